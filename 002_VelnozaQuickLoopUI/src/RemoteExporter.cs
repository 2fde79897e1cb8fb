/*
 * Abstract base holding an XML element, exposed and replaceable through Root, with a Localize hook
 * that does nothing unless a subclass overrides it.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Velnoza.QuickLoop.UI
{
    public abstract class RemoteExporter
    {
        private XElement root;

        public RemoteExporter(XElement root)
        {
            this.root = root;
        }

        public XElement Root { get => root; set => root = value; }

        public virtual void Localize(KeyValuePair<int, string>[] language)
        { }

    }
}
