/*
 * Contract for exporters that load and save themselves as XML and take texts keyed by integer.
 */
namespace Velnoza.QuickLoop.UI
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    public interface IRemoteExporters
    {
        void Load(XElement root);

        XElement Save();

        void Localize(Dictionary<int, string> language);
    }
}
