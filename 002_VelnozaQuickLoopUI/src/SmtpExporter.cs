using System.Xml.Linq;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Adds nothing to RemoteExporter; the XML root is stored as given.
    /// </summary>
    public class SmtpExporter : RemoteExporter
    {
        public SmtpExporter(XElement root) : base (root)
        {
        }
    }
}
