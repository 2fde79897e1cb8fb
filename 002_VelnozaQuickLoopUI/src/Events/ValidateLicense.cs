/*
 * A stateless event message asking for a license check, with one shared Default instance.
 */
namespace Velnoza.QuickLoop.UI.Events
{
    internal class ValidateLicense
    {
        public ValidateLicense()
        {
        }

        public static readonly ValidateLicense Default = new ValidateLicense();
    }
}
