using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Returns null when no tab is selected; a selected tab holding anything other than an
    /// InstanceWindow makes the cast throw an InvalidCastException.
    /// </summary>
    public static class TabControlExtensions
    {
        // This extension method is to make it look neater when calling this. It exists to avoid casting to InstanceWindow.
        public static InstanceWindow GetSelectedInstanceWindow(this TabControl tabControl)
        {
            return (InstanceWindow)tabControl.SelectedContent;
        }

        /// <summary>
        /// Removes only the first tab whose content is the very same reference. Returning right
        /// after the removal keeps Items from changing while the loop still enumerates it.
        /// </summary>
        public static void RemoveContent(this TabControl tabControl, object content)
        {
            foreach (TabItem item in tabControl.Items.OfType<TabItem>())
            {
                if (item.Content == content)
                {
                    tabControl.Items.Remove(item);
                    return;
                }
            }
        }
    }
}
