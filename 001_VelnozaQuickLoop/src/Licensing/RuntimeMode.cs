/*
 * Two runtime modes; License reports Limited for every licence.
 */
namespace Velnoza.QuickLoop.Licensing
{
    public enum RuntimeMode
    {
        Limited,
        Unlimited,
    }
}
