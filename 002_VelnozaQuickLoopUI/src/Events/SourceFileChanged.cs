/*
 * An event message carrying the path of the chosen source file, fixed at construction.
 */
namespace Velnoza.QuickLoop.UI.Events
{
    internal class SourceFileChanged
    {
        public SourceFileChanged(string sourceFilePath)
        {
            this.SourceFilePath = sourceFilePath;
        }

        public string SourceFilePath
        {
            get;
            private set;
        }
    }
}
