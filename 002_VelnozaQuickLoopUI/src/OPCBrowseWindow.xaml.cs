/*
 * A WPF user control shows a tree with two roots: nodes read from a CSV source file, and OPC Data
 * Access servers browsed live through EasyDAClient. It passes the tags of the selected node to its
 * registered observers. NodeSelected reloads the CSV tree, starts a server browse on a new thread,
 * or walks up to the owning server in PrepareBrowseDevices. Browse calls run off the UI thread and
 * post their results back with Dispatcher.BeginInvoke; inserting branches then starts the leaf
 * browse, whose tags reach observers as ListViewItem objects. Observers also get plain strings
 * such as "ClearTags", event objects and sample-occurrence windows, and anything this control
 * receives through Update is passed on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Velnoza.QuickLoop.UI.TreeStructure;
using OpcLabs.EasyOpc;
using OpcLabs.EasyOpc.DataAccess;
using OpcLabs.EasyOpc.DataAccess.AddressSpace;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Velnoza.QuickLoop.UI.Events;
using Microsoft.Win32;
using System.Diagnostics;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Interaction logic for OPCBrowseWindow.xaml
    /// </summary>
    public partial class OPCBrowseWindow : UserControl, IObserver
    {
        /// <summary>
        /// Text table keyed by number and filled by LoadText. Menu headers, tooltips, titles and
        /// dialogs index it directly, so those paths need LoadText to have run and the keys to
        /// exist, or the dictionary indexer throws.
        /// </summary>
        private Dictionary<int, string> language = null;
        /// <summary>
        /// Shared signature for BrowseDevices and BrowseTags, so that each can be started
        /// asynchronously with the delegate's BeginInvoke.
        /// </summary>
        private delegate void BrowseBranchHandler(string serverID, Branch branch, string itemID);
        private delegate void BrowseLeafHandler(string serverID, Branch branch, string itemID);
        private BrowseBranchHandler browserDel = null;
        private BrowseLeafHandler browserDelLeaf = null;
        /// <summary>
        /// One client serves the server, branch and leaf browses, which all run off the UI thread.
        /// </summary>
        private EasyDAClient client = null;
        private Branch treeStructure = null;
        private Branch sourceFileNode = null;
        private Branch opcServersNode = null;
        private string sourceFile = null;
        private List<IObserver> observers = new List<IObserver>();
        /// <summary>
        /// Set only while UpdateTreeSource rebinds the TreeView, so that NodeSelected ignores the
        /// selection changes the rebind raises.
        /// </summary>
        private bool updateing = false;
        private string currentPath = "";

        /// <summary>
        /// Host passed to every browse call. When it is empty, PrepareBrowseOpcServers shows
        /// language[100] as the title instead of the name.
        /// </summary>
        private string machineName = "";

        public OPCBrowseWindow()
        {
            InitializeComponent();

            // The tree has a hidden top node holding two roots. Their Tag strings are compared by
            // value in NodeSelected, InsertOpcTags and Node.IsVelnoza, so they must stay in step.
            sourceFileNode = new Branch(isRoot: true);
            sourceFileNode.Header = "VelnoZa M-Bus OPC Server (.csv)";
            sourceFileNode.Tag = "IsRootSourceFile";
            sourceFileNode.ContextMenu = SourceFileMenu();

            opcServersNode = new Branch(isRoot: true);
            opcServersNode.Header = "OPC Servers";
            opcServersNode.Tag = "IsRootOpcServers";
            opcServersNode.Type = NodeType.ProgIdFolder;

            treeStructure = new Branch();
            treeStructure.Branches.Add(sourceFileNode);
            treeStructure.Branches.Add(opcServersNode);

            UpdateTreeSource();

            currentPath = Path.GetDirectoryName(Application.ResourceAssembly.Location) + @"\Images\";

            try
            {
                client = new EasyDAClient();
            }
            catch (Exception exc)
            {
                MainWindow.ReportCrash(exc, "Failed instantiate EasyDAClient for browsing");
            }

            ((OpcLabs.BaseLib.Licensing.ILicensingContextHolder)client).Context = new OpcLabs.BaseLib.Licensing.LicensingContext(((OpcLabs.BaseLib.Licensing.ILicensingContextHolder)client).Context.ContextTypes, "QuickLoop"); 

        }

        /// <summary>
        /// Releases the shared browse client when the control is collected.
        /// </summary>
        ~OPCBrowseWindow()
        {
            if (client != null)
                client.Dispose();
        }

        public string MachineName
        {
            get
            {
                return machineName;
            }

            set
            {
                machineName = value;
            }
        }

        public string SourceFile
        {
            get
            {
                return sourceFile;
            }

            // Any assignment, even of the same value, clears the CSV children, tells observers to
            // clear tags, rebuilds the tree from the file and then announces SourceFileChanged. A
            // null or empty path only rebinds the tree and leaves the source-file root without
            // children.
            set
            {
                sourceFile = value;
                sourceFileNode.Branches.Clear();

                NotifyObservers("ClearTags");
                if (string.IsNullOrEmpty(sourceFile))
                {
                    UpdateTreeSource();
                }
                else
                {
                    LoadSourceFile();
                }

                SourceFileChanged sourceFileChanged = new SourceFileChanged(sourceFile);
                NotifyObservers(sourceFileChanged);

            }
        }

        public string Title
        {
            get
            {
                return headeredContentControl.Header as string;
            }
            set
            {
                headeredContentControl.Header = value;
            }
        }

        #region IOberserver
        /// <summary>
        /// The cast throws InvalidCastException for an object that is not an IObserver. Observers
        /// are called in the order added, and duplicates are called once per entry.
        /// </summary>
        public void AddObserver(object o)
        {
            observers.Add((IObserver)o);
        }

        /// <summary>
        /// Relays whatever this control receives, such as messages from a SampleAllOccurrencesWin
        /// it registered with, to its own observers unchanged.
        /// </summary>
        public void Update(object o)
        {
            NotifyObservers(o);
        }

        public void NotifyObservers(object o)
        {
            foreach (IObserver observer in observers)
            {
                observer.Update(o);
            }
        }
        #endregion

        public void LoadText(Dictionary<int, string> language)
        {
            this.language = language;

            // TreeView ContextMenu
            Image image1 = new Image();
            image1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/QuickLoopInterface;component/Images/AddSourceFile.png"));
            // Items 0 to 3 are taken by position, so SourceFileMenu must keep adding them in the
            // order set, remove, reload, location, which pairs them with keys 80 to 83.
            MenuItem item = sourceFileNode.ContextMenu.Items[0] as MenuItem;
            item.Header = language[80];
            item.Icon = image1;

            Image image2 = new Image();
            image2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/QuickLoopInterface;component/Images/DeleteSourceFile.png"));
            MenuItem item2 = sourceFileNode.ContextMenu.Items[1] as MenuItem;
            item2.Header = language[81];
            item2.Icon = image2;

            Image image3 = new Image();
            image3.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/QuickLoopInterface;component/Images/Update.png"));
            MenuItem item3 = sourceFileNode.ContextMenu.Items[2] as MenuItem;
            item3.Header = language[82];
            item3.Icon = image3;

            Image image4 = new Image();
            image4.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/QuickLoopInterface;component/Images/Open.png"));
            MenuItem item4 = sourceFileNode.ContextMenu.Items[3] as MenuItem;
            item4.Header = language[83];
            item4.Icon = image4;

            // Source File Buttons
            SetSourceFile.ToolTip = language[80];
            RemoveSourceFile.ToolTip = language[81];
            ReloadSourceFile.ToolTip = language[82];
            LocationOfSourceFile.ToolTip = language[83];

            // Tags button
            SetSampleOccurrences.ToolTip = language[600];
        }

        /// <summary>
        /// Menu for the source-file root. Each item's handler is bound here, and its English header
        /// stands until LoadText replaces it.
        /// </summary>
        private ContextMenu SourceFileMenu()
        {
            ContextMenu menu = new ContextMenu();

            MenuItem item = new MenuItem();
            item.Header = "Set source file (.csv)";
            item.Click += new RoutedEventHandler(SelectSourceFileMenu_Click);
            menu.Items.Add(item);

            item = new MenuItem();
            item.Header = "Remove source file (.csv)";
            item.Click += new RoutedEventHandler(RemoveSourceFileMenu_Click);
            menu.Items.Add(item);

            item = new MenuItem();
            item.Header = "Reload source file (.csv)";
            item.Click += new RoutedEventHandler(ReloadSoureFileMenu_Click);
            menu.Items.Add(item);

            item = new MenuItem();
            item.Header = "Location of source file (.csv)";
            item.Click += new RoutedEventHandler(GotoSourceFileLocationMenu_Click);
            menu.Items.Add(item);

            return menu;
        }

        /// <summary>
        /// Rebuilds the CSV subtree under sourceFileNode from the current sourceFile through
        /// TreeSourceFileLoader. Any exception from the load is caught and reported with
        /// language[700] instead of propagating.
        /// </summary>
        void LoadSourceFile()
        {
            TreeSourceFileLoader load = new TreeSourceFileLoader();
            load.SourceFile = sourceFile;
            load.Branch = sourceFileNode ;
            sourceFileNode.Branches.Clear();
            
            try
            {
                load.Load();
            }
            catch (Exception)
            {
                Dialogs.ShowInformation(language[700]);
            }
        }

        void UpdateTreeSource()
        {
            updateing = true;
            // Clearing ItemsSource before assigning the same collection makes the TreeView drop
            // its items and generate them again.
            opcTree.ItemsSource = null;   // Update TreView!
            opcTree.ItemsSource = treeStructure.Branches;
            updateing = false;
        }

        #region Browseing - TreeView/OPC

        /// <summary>
        /// The source-file root reloads the CSV tree, but only when a file is set. The OPC-servers
        /// root clears and browses the server list again. Any other node goes to
        /// PrepareBrowseDevices. Passing null for e browses the servers, as if that root were
        /// selected.
        /// </summary>
        private void NodeSelected(object sender, RoutedEventArgs e)
        {
            if (updateing)
                return;

            Branch selectedBranch = opcServersNode;  // Select Browse OPC-Servers as default value

            if (e != null)
            {
                // The event source must be the TreeView. A selected item that is not a Branch
                // becomes null and is ignored below.
                selectedBranch = (e.Source as TreeView).SelectedItem as Branch;
            }

            // Reloading the source file removes a selected child node, which leaves no selection.
            if (selectedBranch == null)
                return;

            if (selectedBranch.Tag == "IsRootSourceFile" && !string.IsNullOrEmpty(sourceFile))
            {
                sourceFileNode.Branches.Clear();
                LoadSourceFile();
            }
            else if (selectedBranch.Tag == "IsRootOpcServers")
            {
                NotifyObservers(DeviceNodeSelected.FromOpcServer);
                opcServersNode.Branches.Clear();
                PrepareBrowseOpcServers();
            }
            else
            {
                PrepareBrowseDevices(selectedBranch);
            }
        }

        /// <summary>
        /// ProgId of the VelnoZa server. Its server node gets NodeType.Root, and CSV tags are shown
        /// under this server ID.
        /// </summary>
        static string VelnozaProgId = "VelnoZa.MBus.2";

        /// <summary>
        /// The title changes only after LoadText has run. The browse runs on a new thread so the UI
        /// stays responsive, with the machine name passed as the thread argument.
        /// </summary>
        public void PrepareBrowseOpcServers()
        {
            if (string.IsNullOrEmpty(machineName) && language != null)
                Title = language[100];
            else if (language != null)
                Title = machineName;   
            
            Thread workerThread = new Thread(BrowseOpcServers);
            workerThread.Start(machineName);
        }

        /// <summary>
        /// Runs on the worker thread. If BrowseServers throws, the crash is reported and nothing is
        /// posted, so the servers node stays empty after NodeSelected cleared it. On success,
        /// insertion is posted so that the tree is changed on the UI thread.
        /// </summary>
        void BrowseOpcServers(object machine)
        {
            ServerElementCollection opcServers = new ServerElementCollection();
            try
            {
                opcServers = client.BrowseServers(machine.ToString());
            }
            catch (Exception exc)
            {
                MainWindow.ReportCrash(exc, string.Format("Failed to browse OPC-servers [{0}.{1}()]", this.GetType().Name, MethodBase.GetCurrentMethod().Name));
                return;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                InsertOpcServers(opcServers);
            }));       
        }
               
        /// <summary>
        /// Clears the observers' tags, then adds one child per server with header "ProgId
        /// (Description)" and the ProgId as Tag, which later serves as serverID. The VelnoZa server
        /// is typed Root and all others ProgId, and that type decides the node types
        /// InsertOpcDevices assigns beneath them.
        /// </summary>
        public void InsertOpcServers(ServerElementCollection opcServers)
        {
            NotifyObservers("ClearTags");

            foreach (ServerElement opcServer in opcServers)
            {
                Branch sbranch = new Branch();
                sbranch.Header = opcServer.ProgId + " (" + opcServer.Description + ")";
                sbranch.Tag = opcServer.ProgId;

                if (opcServer.ProgId == VelnozaProgId)
                {
                    sbranch.Type = NodeType.Root;
                }
                else
                {
                    sbranch.Type = NodeType.ProgId;
                }

                sbranch.Parent = opcServersNode;
                opcServersNode.Branches.Add(sbranch);
            }
        }

        /// <summary>
        /// Matches the source-file root header: "velnoza" ignores case, but ".csv" does not.
        /// </summary>
        bool PiiGABandCSV(TreeStructure.Node node)
        {
            // Example: "VelnoZa M-Bus OPC Server (.csv)" matches, while "OPC Servers" and any
            // header without ".csv" do not.
            return node.Header.ToLower().Contains("velnoza") && node.Header.Contains(".csv");
        }

        /// <summary>
        /// Walks up from the selected node to the node directly below a root. Under the CSV root it
        /// only displays the stored leaves. Under the OPC-servers root that node is a server, and
        /// its Tag, the ProgId, becomes the server ID for an asynchronous branch browse of the
        /// selected node. A root itself matches neither case, so selecting the CSV root with no
        /// file set does nothing.
        /// </summary>
        void PrepareBrowseDevices(Branch selectedBranch)
        {
            // Find root-branch, containing ProgID 
            Branch workingBranch = selectedBranch;
            string lastBranch = ""; 
            while (!workingBranch.IsRoot)
            {
                // The CSV nodes were built by the loader, so nothing is browsed here. Observers
                // are updated only when the selection has leaves, and those tags use the VelnoZa
                // ProgId.
                if (PiiGABandCSV(workingBranch.Parent) && workingBranch.Parent.IsRoot)
                {
                    NotifyObservers("ClearTags");

                    // A node without leaves ends here with the tag list cleared and no channel or
                    // tags sent.
                    if (selectedBranch.Leaves.Count > 0)
                    {
                        // Example: for a selected node "D1" whose parent's Tag is "C1", observers
                        // get "SetChannelDeviceC1.D1".
                        NotifyObservers("SetChannelDevice" + selectedBranch.Parent.Tag + "." + selectedBranch.Header);
                        NotifyObservers(DeviceNodeSelected.FromSourceFile);
                        InsertOpcTags(selectedBranch, VelnozaProgId);
                    }
                    return; // Source File is Velnoza Opc-Server - has already been browsed; just display
                }
                else if (workingBranch.Parent.IsRoot)
                {
                    NotifyObservers(DeviceNodeSelected.FromOpcServer);
                    // The browsed item ID is the selected node's Tag, its ItemId from an earlier
                    // browse. When the server node itself is selected the headers match, so the
                    // browse starts with an empty item ID.
                    if (workingBranch.Header != selectedBranch.Header)
                        lastBranch = selectedBranch.Tag;
                    selectedBranch.Branches.Clear();    // No need to browse several times (Browsing performance)
                    browserDel = new BrowseBranchHandler(BrowseDevices);
                    // BrowseDevices runs asynchronously and posts its result back through the
                    // Dispatcher; this method returns at once.
                    browserDel.BeginInvoke(workingBranch.Tag, selectedBranch, lastBranch, null, null);
                    return;
                }
                lastBranch = workingBranch.Header;
                workingBranch = workingBranch.Parent as Branch;
            }
        }

        /// <summary>
        /// Runs off the UI thread. A failed BrowseBranches is reported and ends the chain, so no
        /// leaf browse follows for this node.
        /// </summary>
        void BrowseDevices(string serverID, Branch branch, string itemID)
        {
            DANodeElementCollection nodeElements = new DANodeElementCollection();
            try
            {
                nodeElements = client.BrowseBranches(machineName, serverID, itemID);
            }
            catch (Exception exc)
            {
                MainWindow.ReportCrash(exc, "Failed to browse OPC-devices in OPC-server", serverID);
                return;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                InsertOpcDevices(nodeElements, branch, serverID, itemID);
            }));
        }

        /// <summary>
        /// Runs on the UI thread, and each child's type follows its parent's. Under ProgId a child
        /// is a Channel; under Channel or Group it is a Device. Under a Device the parent is
        /// promoted to Group and the child becomes a Device. Any other parent type, including the
        /// VelnoZa server typed Root, gives Folder. Example: server (ProgId) &gt; Channel &gt;
        /// Device, and browsing that Device again turns it into a Group of Devices.
        /// </summary>
        void InsertOpcDevices(DANodeElementCollection nodeElements, Branch parent, string serverID, string itemID)
        {
            foreach (DANodeElement noodeElement in nodeElements)
            {
                Branch branch = new Branch(); 
                branch.Header = noodeElement.Name;
                branch.Tag = noodeElement.ItemId;

                if (parent.Type == NodeType.ProgId)
                    branch.Type = NodeType.Channel;
                else if (parent.Type == NodeType.Channel)
                    branch.Type = NodeType.Device;
                else if (parent.Type == NodeType.Group)
                    branch.Type = NodeType.Device;
                else if (parent.Type == NodeType.Device)
                {    // Source File Nodes: Branch has several devices - General Device added: Parent is group
                    parent.Type = NodeType.Group;
                    branch.Type = NodeType.Device;
                }
                else
                    branch.Type = NodeType.Folder;

                branch.Parent = parent;

                // Each add is queued on the Dispatcher again, so the children appear after this
                // method returns, in foreach order.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>   
                {
                    parent.Branches.Add(branch);
                }));
            }

            // The leaf browse uses the same server and item ID, so the selected node's tags are
            // listed whether or not it has child branches.
            browserDelLeaf = new BrowseLeafHandler(BrowseTags);
            browserDelLeaf.BeginInvoke(serverID, parent, itemID, null, null);
        }

        /// <summary>
        /// Nothing is posted for a null or empty result, so the branch's Leaves and the observers'
        /// tag list stay as they were. A failure is reported and likewise changes nothing.
        /// </summary>
        void BrowseTags(string serverID, Branch branch, string itemID)
        {
            DANodeElementCollection leafElements;
            try
            {
                leafElements = client.BrowseLeaves(machineName, serverID, itemID);
            }
            catch (Exception exc)
            {
                MainWindow.ReportCrash(exc, "Failed to browse OPC-tags in OPC-server", serverID, itemID);
                return;
            }

            if (leafElements != null)
                if (leafElements.Count > 0)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        InsertOpcTags(leafElements, branch, serverID);
                    }));
                }
        }

        /// <summary>
        /// Replaces the branch's stored leaves with the browse result. Observers get the
        /// channel/device string, then ClearTags, then one ListViewItem per leaf, so the list is
        /// emptied before it is refilled.
        /// </summary>
        void InsertOpcTags(DANodeElementCollection leafElements, Branch branch, string serverID)
        {
            branch.Leaves.Clear();

            NotifyObservers("SetChannelDevice" + branch.Parent.Tag + "." + branch.Header);
            NotifyObservers("ClearTags");

            foreach (DANodeElement leafElement in leafElements)
            {
                Leaf leaf = new Leaf(); 
                leaf.Header = leafElement.Name;
                leaf.Tag = leafElement.ItemId;
                leaf.Type = NodeType.Tag;
                leaf.Parent = branch;
                branch.Leaves.Add(leaf);
                DisplayOpcTag(leafElement.Name, leafElement.ItemId, serverID);
            }
        }

        /// <summary>
        /// Observers receive a ListViewItem that shows the tag name, has AllowDrop set and carries
        /// a model with name, item ID and server ID in its Tag.
        /// </summary>
        void DisplayOpcTag(string tagName, string itemID, string serverID)
        {
            OpcTagListViewItemModel tag = new OpcTagListViewItemModel()
                {
                    Name = tagName,
                    ItemID = itemID,
                    ServerID = serverID
                };

            ListViewItem item = new ListViewItem { Content = tagName, Tag = tag, AllowDrop = true };

            NotifyObservers(item);
        }

        /// <summary>
        /// Shows leaves already stored by the CSV loader without browsing. Its only caller passes
        /// VelnozaProgId as serverID.
        /// </summary>
        void InsertOpcTags(Branch branch, string serverID)
        {
            foreach (Leaf leaf in branch.Leaves)
            {
                string itemID = "";

                // Under a Group in the CSV tree the path starts at the top-level node, so
                // "X.G.D.T" becomes "X.G_D.T" via ForVelnozaOpcServer. Outside a Group the path
                // starts at the nearest Channel ancestor, e.g. "C.D.T".
                if (leaf.Parent.Parent.Type == NodeType.Group &&  leaf.Parent.Parent.Parent.Parent.Tag == "IsRootSourceFile")
                {
                    itemID = leaf.PathToNode(branch.Parent.Parent, ".");
                    itemID = leaf.ForVelnozaOpcServer(itemID);
                }
                else if (leaf.Parent.Parent.Type == NodeType.Group)
                    itemID = leaf.PathToNode(branch.Parent.Parent, ".");
                else
                    itemID = leaf.PathToNodeType(NodeType.Channel);
                DisplayOpcTag(leaf.Header, itemID, serverID);
            }
        }
        #endregion

            
        #region ContextMenu's and Commands

        /// <summary>
        /// For a node directly under the CSV root, builds a fresh one-item menu on each right-click
        /// and makes it the tree's menu. The header ends in "(header)", which
        /// SampleOccurencesMenu_Click parses back. The CSV root uses its own menu, and any other
        /// selection leaves opcTree.ContextMenu as it was.
        /// </summary>
        private void TreeMouseRightClick(object sender, RoutedEventArgs e)
        {
            if (opcTree.SelectedItem is Branch)
            {
                Branch selectedBranch = opcTree.SelectedItem as Branch;
                if (selectedBranch.Parent != null && selectedBranch.Parent.IsRoot && PiiGABandCSV(selectedBranch.Parent))
                {
                    Image image = new Image();
                    image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/QuickLoopInterface;component/Images/Tags.png"));
                    MenuItem item = new MenuItem();
                    item.Header = language[600] + "...(" + selectedBranch.Header + ")";
                    item.Click += SampleOccurencesMenu_Click;
                    item.Icon = image;

                    selectedBranch.ContextMenu = new ContextMenu();
                    selectedBranch.ContextMenu.Items.Add(item);
                    opcTree.ContextMenu = selectedBranch.ContextMenu;
                }
                else if (selectedBranch.IsRoot && PiiGABandCSV(selectedBranch))
                {
                    opcTree.ContextMenu = selectedBranch.ContextMenu;
                }
            }
        }

        /// <summary>
        /// Only a Channel node whose parent is the source-file root passes, since IsVelnoza on a
        /// root checks that marker Tag. Observers receive the window before it is shown, and the
        /// window reports back through this control's Update.
        /// </summary>
        private void SampleOccurencesToolbar_Click(object sender, RoutedEventArgs e)
        {
            if (!(opcTree.SelectedItem is Branch))
                return;

            Branch selectedBranch = opcTree.SelectedItem as Branch;
            if (selectedBranch.Type == NodeType.Channel && selectedBranch.Parent.IsRoot && selectedBranch.Parent.IsVelnoza)
            {
                SampleAllOccurrencesWin sampleOccuresWin = new SampleAllOccurrencesWin(selectedBranch);
                sampleOccuresWin.LoadText(language);
                sampleOccuresWin.AddObserver(this);
                NotifyObservers(sampleOccuresWin);
                sampleOccuresWin.Show();
            }
        }

        private void SampleOccurencesMenu_Click(object sender, RoutedEventArgs e)
        {
            // Takes the text after the first "(" and drops the last ")", so "Sample...(Ch1)" gives
            // "Ch1" and "Sample...(Ch(1))" gives "Ch(1)". For this to work, language[600] must not
            // contain "(".
            string sourceFileNodeName = (sender as HeaderedItemsControl).Header.ToString();
            sourceFileNodeName = sourceFileNodeName.Substring(sourceFileNodeName.IndexOf("(") + 1);
            sourceFileNodeName = sourceFileNodeName.Remove(sourceFileNodeName.Length - 1);
            Branch sourceFileBranch = null; 
            // Only top-level CSV nodes are searched. If none has the parsed header, the window is
            // created with null.
            foreach (Branch branch in sourceFileNode.Branches)
            {
                if (branch.Header == sourceFileNodeName)
                {
                    sourceFileBranch = branch;
                    break;
                }
            }

            SampleAllOccurrencesWin sampleOccuresWin = new SampleAllOccurrencesWin(sourceFileBranch);
            sampleOccuresWin.LoadText(language);   
            sampleOccuresWin.AddObserver(this);
            NotifyObservers(sampleOccuresWin);
            sampleOccuresWin.Show();
        }

        /// <summary>
        /// Same check and window as the toolbar handler, but public so it can be called from
        /// outside this control.
        /// </summary>
        public void SetSampleOccurencesOnChannel_MenuClick()
        {
            if (!(opcTree.SelectedItem is Branch))
                return; 

            Branch selectedBranch = opcTree.SelectedItem as Branch;
            if (selectedBranch.Type == NodeType.Channel && selectedBranch.Parent.IsRoot && selectedBranch.Parent.IsVelnoza)
            {
                SampleAllOccurrencesWin sampleOccuresWin = new SampleAllOccurrencesWin(selectedBranch);
                sampleOccuresWin.LoadText(language);
                sampleOccuresWin.AddObserver(this);
                NotifyObservers(sampleOccuresWin);
                sampleOccuresWin.Show();
            }
        }

        /// <summary>
        /// ShowDialog returns false on cancel, which keeps the current file. The setter already
        /// loads the file; LoadSourceFile clears the node first, so the second load replaces the
        /// children rather than adding to them, and UpdateTreeSource then rebinds the tree.
        /// </summary>
        private void SelectSourceFileMenu_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = language[701];
            dlg.Filter = "(*.csv)|*.csv";
            if (dlg.ShowDialog().Value)
            {
                SourceFile = dlg.FileName;
                LoadSourceFile();
                UpdateTreeSource();
                return;
            }
        }

        private void RemoveSourceFileMenu_Click(object sender, RoutedEventArgs e)
        {
            // Assigning an empty string clears the CSV subtree and the tag list, and the setter
            // announces the change.
            SourceFile = "";
        }

        void ReloadSoureFileMenu_Click(object sender, RoutedEventArgs e)
        {
            LoadSourceFile();
            // Reassigning the property runs the setter again, so the file is read again, tags are
            // cleared and SourceFileChanged is sent even though the path is unchanged.
            SourceFile = SourceFile;
        }

        public void GotoSourceFileLocationMenu_Click(object sender, RoutedEventArgs e)
        {
            // File.Exists is also false for a null or empty path, so an unset file only shows
            // language[703].
            if (!File.Exists(sourceFile))
            {
                Dialogs.ShowInformation(language[703]);
                return;
            }

            // Starts a process on the directory that holds the source file.
            Process p = new Process();
            p.StartInfo.FileName = Path.GetDirectoryName(sourceFile);
            p.Start();
        }

        /// <summary>
        /// Hides the overflow part of the toolbar's template when it is present. A template without
        /// an element named OverflowGrid is left untouched.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

    }
}
