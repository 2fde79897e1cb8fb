namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// An installed engine service, e.g. "QuickLoop$Meters".
    /// </summary>
    public class ServiceListViewItem
    {
        public ServiceListViewItem(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }
    }
}
