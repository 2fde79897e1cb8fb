using System.Collections.Generic;
using System.Linq;
using OpcLabs.EasyOpc;
using OpcLabs.EasyOpc.DataAccess;

namespace Velnoza.QuickLoop.Opc
{
    /// <summary>
    /// The due tags of one channel, read together through the channel's own client.
    /// </summary>
    public class Channel
    {
        private readonly List<TrendObject> trendObjects = new List<TrendObject>();
        private int cursor;

        public Channel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public TrendObject[] TrendObjects => trendObjects.ToArray();

        public void AddTrendObject(TrendObject trendObject)
        {
            trendObjects.Add(trendObject);
        }

        /// <summary>
        /// One value per trend object, in order; null for an item whose read failed.
        /// </summary>
        public DAVtq[] SampleValues(OpcInterface.OpcServerDescriptor server)
        {
            var items = trendObjects.Select(t => new DAItemDescriptor(t.Name)).ToArray();
            var results = QlEasyDAClient.EasyDAClients[Name].ReadMultipleItems(new ServerDescriptor(server.MachineName, server.ServerName), items);
            return results.Select(r => r.Exception == null ? r.Vtq : null).ToArray();
        }

        public void MoveFirstTrendObject()
        {
            cursor = 0;
        }

        /// <summary>
        /// Null after the last trend object.
        /// </summary>
        public TrendObject GetNextTrendObject()
        {
            return cursor < trendObjects.Count ? trendObjects[cursor++] : null;
        }
    }
}
