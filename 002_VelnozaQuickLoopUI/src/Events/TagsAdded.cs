/*
 * An event message wrapping the list view items for added tags. The sequence reference is stored
 * as given, not copied.
 */
namespace Velnoza.QuickLoop.UI.Events
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    public class TagsAdded
    {
        public TagsAdded(IEnumerable<ListViewItem> items)
        {
            this.Items = items;
        }

        public IEnumerable<ListViewItem> Items
        {
            get;
            private set;
        }
    }
}
