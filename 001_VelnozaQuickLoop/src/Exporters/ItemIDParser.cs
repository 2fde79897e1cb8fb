/*
 * Splits an item id in the constructor; any part the id lacks stays empty.
 */
namespace Velnoza.QuickLoop.Exporters
{
    /// <summary>
    /// Splits Channel.Device.Tag or Channel.Group_Device.Tag; the tag is everything after the
    /// second dot.
    /// </summary>
    class ItemIDParser
    {
        public ItemIDParser(string itemID)
        {
            // The limit of 3 keeps later dots in the tag: "Ch1.G1_Dev2.a.b" gives tag "a.b".
            string[] parts = itemID.Split(new[] { '.' }, 3);
            Channel = parts[0];
            if (parts.Length > 1)
            {
                // Only the first underscore splits; with none, IndexOf gives -1, so Group is empty
                // and Substring(0) makes the whole part the Device.
                int underscore = parts[1].IndexOf('_');
                Group = underscore < 0 ? string.Empty : parts[1].Substring(0, underscore);
                Device = parts[1].Substring(underscore + 1);
            }
            Tag = parts.Length > 2 ? parts[2] : string.Empty;
        }

        public string Channel { get; }

        public string Group { get; } = string.Empty;

        public string Device { get; } = string.Empty;

        public string Tag { get; }
    }
}
