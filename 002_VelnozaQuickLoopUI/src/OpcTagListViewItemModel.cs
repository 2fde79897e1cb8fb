using System;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// A tag offered by the tag browser, carried by drag and drop and the clipboard.
    /// </summary>
    [Serializable]
    public class OpcTagListViewItemModel
    {
        public string ServerID { get; set; }

        public string ItemID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The clipboard line: server and item id, as in "VelnoZa.MBus.2.Ch1.Dev1.Energy".
        /// </summary>
        public override string ToString()
        {
            return ServerID + "." + ItemID;
        }
    }
}
