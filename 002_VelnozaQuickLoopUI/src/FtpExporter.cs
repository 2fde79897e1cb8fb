using System.Xml.Linq;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// The FTP exporter's settings as FtpExportXAML saves them; the engine runs them.
    /// </summary>
    public class FtpExporter : RemoteExporter
    {
        public FtpExporter(XElement root) : base (root)
        {
        }
    }
}
