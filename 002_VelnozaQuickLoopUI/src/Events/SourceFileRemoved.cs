/*
 * A stateless event message with one shared instance, Defaut, kept for reuse.
 */
namespace Velnoza.QuickLoop.UI.Events
{
    internal class SourceFileRemoved
    {
        public static readonly SourceFileRemoved Defaut = new SourceFileRemoved();
    }
}
