/*
 * An event message for a newly added filter. The constructor stores the filter type, server and
 * item ID, then rewrites the item ID into a wildcard pattern that matches the type.
 */
namespace Velnoza.QuickLoop.UI.Events
{
    using Velnoza.Base.FilterFunction;

    public class FilterAdded
    {
        public FilterAdded(FilterTypes type, string opcServer, string itemID)
        {
            this.FilterType = type;
            this.ItemID = itemID;
            this.OpcServer = opcServer;
            this.MakeFilterTagName();
        }

        public FilterTypes FilterType
        {
            get;
            private set;
        }

        public string ItemID
        {
            get;
            private set;
        }

        public string OpcServer
        {
            get;
            private set;
        }

        private void MakeFilterTagName()
        {
            // The item ID is split on dots and needs at least three parts for the Channel, Device
            // and Tag cases. For example, "C1.D1.T1" becomes "C1.*.T1" for Channel, "*.D1.T1" for
            // Device and "*.*.T1" for Tag. Any other type keeps the ID unchanged.
            string[] components = this.ItemID.Split(new char[] { '.' });
            switch (this.FilterType)
            {
                case FilterTypes.Channel:
                    this.ItemID = string.Format("{0}.*.{1}", components[0], components[2]);
                    break;
                case FilterTypes.Device:
                    this.ItemID = string.Format("*.{0}.{1}", components[1], components[2]);
                    break;
                case FilterTypes.Tag:
                    this.ItemID = string.Format("*.*.{0}", components[2]);
                    break;
                default:
                    break;
            }
        }
    }
}
