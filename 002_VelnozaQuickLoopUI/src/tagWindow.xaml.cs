/*
 * Hosts a tag list view whose items carry OpcTagListViewItemModel objects in their Tag, and turns
 * user actions into messages for registered observers: strings such as "Copy" and "Paste", a
 * TagsAdded event for the selection, and a FilterAdded event for one selected item. The preview
 * mouse handlers share previousMousePosition and the list view's Tag. Mouse-down on an already
 * selected item captures the mouse and stores that item. Moving past the system drag distance
 * starts a copy drag of the whole selection. Mouse-up without a drag narrows the selection to the
 * clicked item. LoadText must run before SetChannelDeviceName, which reads the stored dictionary.
 */
using Velnoza.QuickLoop.UI.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;

using Velnoza.Base;


namespace Velnoza.QuickLoop.UI {
    /// <summary>
    /// Interaction logic for tagWindow.xaml
    /// </summary>
    public partial class TagWindow : UserControl, IObserver, IObservable {
        private List<IObserver> observers = new List<IObserver>();
        private List<String> alreadySampledTags = new List<string>();
        private Dictionary<int, string> language;
        /// <summary>
        /// Recorded on mouse-down relative to the list view; mouse-move measures the drag distance
        /// from this point.
        /// </summary>
        private Point previousMousePosition;
        /// <summary>
        /// These defaults and alreadySet below are kept until LoadText replaces them from the
        /// language dictionary.
        /// </summary>
        private String theTag = "The tag";
        private String alreadySet = "is already set for sampling";

        
        public TagWindow() {
            InitializeComponent();
            InitializeTagBrowser();
        }

        

        /// <summary>
        /// Stores the dictionary for later title updates and sets every menu header and tooltip
        /// from it. The add-tag and add-filter texts are reused as tooltips for their toolbar
        /// buttons. A missing key makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public void LoadText(Dictionary<int, string> language) {
            this.language = language;
            copyMenuItem.Header = language[5000];
            selectAllMenuItem.Header = language[5300];
            unSelectAllMenuItem.Header = language[5400];
            theTag = language[386];
            alreadySet = language[387];

            AddTag.Header = language[12002];
            AddFilter.Header = language[12003];

            ChannelFilter.Header = language[12004];
            DeviceFilter.Header = language[12005];
            TagFilter.Header = language[12006];

            btnAddTag.ToolTip = language[12002];
            btnAddFilter.ToolTip = language[12003];
        }

        
        private void InitializeTagBrowser() {

            tagbrowser.PreviewMouseDown += Tagbrowser_PreviewMouseDown;
            tagbrowser.PreviewMouseUp += Tagbrowser_PreviewMouseUp;
            tagbrowser.PreviewMouseMove += Tagbrowser_PreviewMouseMove;
            tagbrowser.LostMouseCapture += Tagbrowser_LostMouseCapture;
            tagbrowser.SizeChanged += this.Tagbrowser_SizeChanged;
        }


        private void Tagbrowser_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var l = sender as ListView;
            var gv = l.View as GridView;
            
            // The first column gets the list's full width minus the vertical scroll bar width. For
            // example, a 300-wide list with a 17-wide scroll bar gives a 283-wide column.
            var workingWidth = l.ActualWidth -
              SystemParameters.VerticalScrollBarWidth;
            gv.Columns[0].Width = workingWidth;
        }


        #region tagbrowser Drag & Drop


        /// <summary>
        /// Losing capture, including the release done when a drag starts, discards the pending
        /// clicked item, so the next mouse-up leaves the selection alone.
        /// </summary>
        private void Tagbrowser_LostMouseCapture(object sender, MouseEventArgs e)
        {
            ((ListView)sender).Tag = null;
        }

        private void Tagbrowser_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ListView listView = (ListView) sender;

            // Only a press that captured the mouse, which means a press on a selected item, can
            // become a drag.
            if (!listView.IsMouseCaptured)
            {
                return;
            }

            // Marking the move handled keeps it from the list view's own handlers while a press is
            // pending.
            e.Handled = true;

            Point currentPosition = e.GetPosition(listView);
            Vector diff = previousMousePosition - currentPosition;

            // Either axis alone exceeding the system minimum counts; with a minimum of 4, a move
            // of (5, 0) starts a drag. Capture is released first, which clears the stored item
            // through LostMouseCapture.
            if ((Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)) {

                listView.ReleaseMouseCapture();
                StartDrag(listView);
            }
        }

        private void Tagbrowser_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ListView listView = (ListView) sender;

            // Right-clicking is left to the default handling.
            if ((e.ChangedButton == MouseButton.Right))
            {
                e.Handled = false;
                return;
            }

            // The stored item exists only when mouse-down captured the mouse on a selected item
            // and no drag followed. It is cleared at once so each press is handled only once.
            ListViewItem clickedItem = (ListViewItem)listView.Tag;
            listView.Tag = null;
            if (clickedItem == null) {
                return;
            }

            if (!listView.IsMouseCaptured)
            {
                return;
            }

            e.Handled = true;
            listView.ReleaseMouseCapture();

            // Add clicked item to selection.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                clickedItem.IsSelected = !clickedItem.IsSelected;
            }
            // Make clicked item the only selected item.
            else {
                // The list is briefly put in Single mode while the item is selected and is then
                // restored to Extended, so multi-selection stays possible afterwards.
                listView.SelectedItems.Clear();
                listView.SelectionMode = SelectionMode.Single;
                clickedItem.IsSelected = true;
                listView.SelectionMode = SelectionMode.Extended;
            }

            if (!clickedItem.IsKeyboardFocused)
            {
                clickedItem.Focus();
            }
        }

        private void Tagbrowser_PreviewMouseDown(object sender, MouseButtonEventArgs e) {

            ListView listView = (ListView) sender;
            // Every press first drops any item left from an earlier press.
            listView.Tag = null;

            // Remember the current mouse position.
            previousMousePosition = e.GetPosition(listView);

            // Walks up from the element actually hit to its enclosing item. Presses on empty space
            // find no item and are left to default handling.
            ListViewItem clickedItem = (ListViewItem)TagWindow.VisualTree.GetParent(e.OriginalSource, typeof (ListViewItem));
            if (clickedItem == null) {
                return;
            }

            // Clicking an item that is already selected prepares for dragging.
            // This will not change the selection in any way.
            // If the user subsequently releases the mouse button without performing
            // a drag, the selection will be changed to the clicked item alone.
            if (clickedItem.IsSelected && listView.CaptureMouse()) {
                // If CaptureMouse fails, the press falls through to the default selection
                // handling.
                e.Handled = true;
                listView.Tag = clickedItem;
            }
        }


        /// <summary>
        /// Does nothing with an empty selection. Otherwise DoDragDrop blocks until the drop ends,
        /// and it offers only the Copy effect.
        /// </summary>
        private void StartDrag(ListView listView)
        {
            IList selection = listView.SelectedItems;
            if (selection.Count == 0) {
                return;
            }

            DataObject data = new DataObject();
            SaveData(selection, data);

            DragDrop.DoDragDrop(listView, data, DragDropEffects.Copy);
        }


        /// <summary>
        /// Writes the selection in two formats: an array of item models keyed by the array type,
        /// and text made of each model's ToString followed by a newline, so two items A and B give
        /// "A", newline, "B", newline. Each entry must be a ListViewItem whose Tag holds a model.
        /// </summary>
        private void SaveData(IList source, IDataObject target)
        {
            List<OpcTagListViewItemModel> sourceItems = new List<OpcTagListViewItemModel>();
            StringBuilder sourceDescriptions = new StringBuilder();
            foreach (object item in source) {
                OpcTagListViewItemModel sourceItem =
                  ((ListViewItem) item).Tag as OpcTagListViewItemModel;
                sourceItems.Add(sourceItem);
                sourceDescriptions.Append(sourceItem.ToString() + Environment.NewLine);
            }
            target.SetData(typeof (OpcTagListViewItemModel[]), sourceItems.ToArray());
            target.SetData(DataFormats.Text, sourceDescriptions.ToString());
        }
        #endregion tagbrowser Drag & Drop

        /// <summary>
        /// Backed by the header of the content control; the getter returns null when the header is
        /// not a string.
        /// </summary>
        public string Title
        {
            get { return headerContentControl.Header as string; }
            set { headerContentControl.Header = value; }
        }

        public void AddObserver(object o) {
            observers.Add((IObserver) o);
        }

        public void NotifyObservers(object o) {
            foreach (IObserver o2 in observers) {
                o2.Update(o);
            }
        }

        /// <summary>
        /// Only DeviceNodeSelected is acted on. Both the filter menu item and the filter toolbar
        /// button follow whether the selected device is defined in the source file.
        /// </summary>
        public void Update(object obj) {
            if (obj is UI.Events.DeviceNodeSelected)
            {
                UI.Events.DeviceNodeSelected devNodeSelected = obj as UI.Events.DeviceNodeSelected;
                // we should disable the "Add filter function" button if this is an OPC device that doesn't support these kinds of functions
                AddFilter.IsEnabled = devNodeSelected.IsDefinedInSourceFile;
                btnAddFilter.IsEnabled = devNodeSelected.IsDefinedInSourceFile;

            }
        }

        /// <summary>
        /// Copies the current selection into a new list, so the result does not change when the
        /// list view's selection changes later.
        /// </summary>
        public List<ListViewItem> GetSelectedTags()
        {
            List<ListViewItem> tags = new List<ListViewItem>();
            foreach (ListViewItem li in tagbrowser.SelectedItems)
            {
                tags.Add(li);
            }
            return tags;
        }


        public void addAlreadySampledTag(String tag) {
            alreadySampledTags.Add(tag);
        }

        public void SetChannelDeviceName(String channelDevice)
        {
            // Depends on language, so LoadText must have run first.
            this.Title = language[110] + " " + channelDevice;
        }

        public void ClearTags() {
            // Resets the title to the base text only once texts are loaded, then removes all items
            // in either case.
            if (language != null) {
                this.Title = language[110];
            }
            tagbrowser.Items.Clear();
        }

        public void AddItem(ListViewItem tag) {
            tagbrowser.Items.Add(tag);
        }

        private void KeyUpEventHanlder(object sender, KeyEventArgs e) {
            // Modifiers must be exactly Control: Ctrl+A selects every item, Ctrl+C sends "Copy",
            // and a combination such as Ctrl+Shift+A does nothing.
            if(Keyboard.Modifiers == ModifierKeys.Control){
                if(e.Key == Key.A) {
                    foreach(ListViewItem i in tagbrowser.Items) {
                        i.IsSelected = true;
                    }
                }
                if (e.Key == Key.C) {
                    NotifyObservers("Copy");
                }
            }
        }

        private void copyMenuItem_Click(object sender, RoutedEventArgs e) {
            NotifyObservers("Copy");
        }

        private void selectAllMenuItem_Click(object sender, RoutedEventArgs e) {
            foreach (ListViewItem ti in tagbrowser.Items) {
                ti.IsSelected = true;
            }
        }

        private void unSelectAllMenuItem_Click(object sender, RoutedEventArgs e) {
            foreach (ListViewItem ti in tagbrowser.Items) {
                ti.IsSelected = false;
            }
        }


        private void sampleMenuItem_Click(object sender, RoutedEventArgs e) {
            // Sampling is sent as "Copy" followed by "Paste", in that order, so observers receive
            // the copy first.
            NotifyObservers("Copy");
            NotifyObservers("Paste");
        }

        private void AddTag_Click(object sender, RoutedEventArgs e)
        {
            AddTagToProject();
        }

        private void AddFilter_Click(object sender, RoutedEventArgs e)
        {
            // Sends the same filter type as TagFilter_Click.
            AddFilterTagToProject(Velnoza.Base.FilterFunction.FilterTypes.Tag);
        }

        private void ChannelFilter_Click(object sender, RoutedEventArgs e)
        {
            AddFilterTagToProject(Velnoza.Base.FilterFunction.FilterTypes.Channel);
        }

        private void DeviceFilter_Click(object sender, RoutedEventArgs e)
        {
            AddFilterTagToProject(Velnoza.Base.FilterFunction.FilterTypes.Device);
        }

        private void TagFilter_Click(object sender, RoutedEventArgs e)
        {
            AddFilterTagToProject(Velnoza.Base.FilterFunction.FilterTypes.Tag);
        }
        
        private void AddTagToProject()
        {
            // Nothing is sent when no item is selected; otherwise the event wraps all selected
            // items.
            if (tagbrowser.SelectedItems.Count == 0)
                return;
            TagsAdded ta = new UI.Events.TagsAdded(tagbrowser.SelectedItems.Cast<ListViewItem>());
            NotifyObservers(ta);
        }

        private void AddFilterTagToProject(Velnoza.Base.FilterFunction.FilterTypes type)
        {
            // Uses SelectedItem, which is the first selected item even when several are selected.
            // The event carries that item's ServerID and ItemID together with the chosen filter
            // type.
            if (tagbrowser.SelectedItem == null)
                return;
            var opcListViewItemModel = ((ListViewItem)tagbrowser.SelectedItem).Tag as OpcTagListViewItemModel;
            FilterAdded fa = new UI.Events.FilterAdded(type, opcListViewItemModel.ServerID, opcListViewItemModel.ItemID);
            NotifyObservers(fa);
            
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Get the overflow toolbar grid from the template
            ToolBar toolBar = sender as ToolBar;
            // Looks up the template part named OverflowGrid and collapses it. If the template has
            // no such part, the toolbar is left unchanged.
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;

            // Hide the toolbar overflow grid
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
        }


        public static class VisualTree
        {
            /// <summary>
            /// Returns child itself or its nearest visual ancestor whose exact runtime type is
            /// parentType; subclasses don't match. Returns null for input that is not a
            /// DependencyObject or when the top of the tree is reached.
            /// </summary>
            public static object GetParent(object child, Type parentType) {
                DependencyObject parent = child as DependencyObject;
                while (parent != null) {
                    if (parent.GetType() == parentType) {
                        return parent;
                    }
                    else {
                        parent = VisualTreeHelper.GetParent(parent);
                    }
                }
                return null;
            }
        }
    }
}
