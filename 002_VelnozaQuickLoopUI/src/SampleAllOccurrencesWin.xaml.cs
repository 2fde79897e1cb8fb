using OpcLabs.EasyOpc.DataAccess;
using OpcLabs.EasyOpc.DataAccess.AddressSpace;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Velnoza.QuickLoop.UI.TreeStructure;
using System.Threading;

namespace Velnoza.QuickLoop.UI
{
	/// <summary>
	/// Interaction logic for SampleAllOccurrencesWin.xaml
	/// </summary>
	public partial class SampleAllOccurrencesWin : Window
	{
		/// <summary>
		/// Each tag found sends two notifications to every observer: a project marker string, then
		/// the list item.
		/// </summary>
		List<IObserver> observers = new List<IObserver>();
		Dictionary<int, string> language;

        string machineName;
        string server;
        string channel;

        ProgressBar progressBar;

        TreeStructure.Branch channelBranch;


        /// <summary>
        /// This overload sets the machine, server and channel read by StartBrowse, and leaves
        /// channelBranch null.
        /// </summary>
        [Obsolete("This constructor overload is no longer supported but kept for future use. Use the other constructor overload instead")]
		public SampleAllOccurrencesWin(string machineName, string server, string channel)
		{
			InitializeComponent();

            this.machineName = machineName;
            this.server = server;
            this.channel = channel;
            this.Title = channel;

            tagName.Focus();
        }

        /// <summary>
        /// The branch header is used both as the title and as the root name when tag paths are
        /// built.
        /// </summary>
        public SampleAllOccurrencesWin(TreeStructure.Branch channelBranch)
        {
            InitializeComponent();

            this.channelBranch = channelBranch;
            this.Title = channelBranch.Header;

            tagName.Focus();
        }

        /// <summary>
        /// The cast throws an InvalidCastException if the object does not implement IObserver.
        /// </summary>
        public void AddObserver(object o)
		{
			observers.Add((IObserver)o);
		}
		public void NotifyObservers(object o)
		{
			foreach (IObserver oserver in observers)
			{
				oserver.Update(o);
			}
		}

		/// <summary>
		/// Keys 9000 to 9004 must all be in the table, or the indexer throws a
		/// KeyNotFoundException.
		/// </summary>
		public void LoadText(Dictionary<int, string> language)
		{
			this.language = language;

			groupBox1.Header = language[9000];
			tagNameLbl.Content = language[9001];
			projLbl.Content = language[9002];
			buttonCancel.Content = language[9003];
			buttonOk.Content = language[9004];
		}

		//ok button click
		private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // A search still runs while its progress bar is shown; OK and Return wait for it.
            if (progressBar != null && stackPanel.Children.Contains(progressBar))
            {
                return;
            }

            // SendOccurenceTag reads the selected project's Tag, so a project must be chosen
            // before the search starts.
            if (projComBox.SelectedItem == null)
            {
                Dialogs.ShowError("No project selected");
                return;
            }
            
            //Starts the search for the tag name in the device
            Thread t = new Thread(new ParameterizedThreadStart(BrowseChannel));
            t.Start(tagName.Text);
            
            //add progress bar in dialog box and starts it animation
            progressBar = new ProgressBar();
            progressBar.FlowDirection = FlowDirection.LeftToRight;
            progressBar.Height = 15;
            progressBar.Width = 50;
            progressBar.HorizontalAlignment = HorizontalAlignment.Left;
            progressBar.Margin = new Thickness(2, 2, 0, 0);
            progressBar.IsIndeterminate = true;
            stackPanel.Children.Add(progressBar);

            //add animation to the bar
            Duration duration = new Duration(TimeSpan.FromSeconds(200));
            DoubleAnimation doubleanimation = new DoubleAnimation(5, duration);
            progressBar.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);
        }

        //Remove the progress bar when the search is over
        void Finish()
        {
            stackPanel.Children.Remove(progressBar);
        }

        //Add projects in comboBox
        public void AddProject(String project)
		{
			ComboBoxItem cbItem = new ComboBoxItem();

			//removing the * at the end of the name if exists
			project = project.Replace("*", "");

			cbItem.Tag = project;

			// Example: "C:\P\Meters.xml*" is stored in Tag as "C:\P\Meters.xml" and shown as
			// "Meters". Without a backslash, LastIndexOf returns -1 and nothing is removed.
			int index = project.LastIndexOf('\\');
			project = project.Remove(0, index + 1);

			project = project.Replace(".xml", "");

			cbItem.Content = project;

			projComBox.Items.Add(cbItem);
			// Each added project becomes the selection, so the last one added is selected by
			// default.
			projComBox.SelectedItem = cbItem;
		}
		public void SelectProject(String project)
        {
            // Matches the shown name, not the full path kept in Tag. The first match wins, and no
            // match leaves the selection as it was.
            foreach (ComboBoxItem item in projComBox.Items)
            {
                if (item.Content.ToString() == project)
                {
                    projComBox.SelectedItem = item;
                    break;
                }
            }
        }

		/// <summary>
		/// Input "A, B" searches for "A" and then "B". Only leading spaces are trimmed, so a
		/// trailing space stays part of the name.
		/// </summary>
		void BrowseChannel(object tagsName)
		{
			String[] tags = null;
			tags = tagsName.ToString().Split(',');
			foreach (String tag in tags)
			{
				String searchTag;
				searchTag = tag.TrimStart(' ');

				//Do the activities for the channel resulted from the browser 
				try {
					foreach (Branch branch in channelBranch.Branches) {
						if(branch.Type == NodeType.Group) {
							foreach(Branch meter in branch.Branches) {
								// In C# 5 and later each foreach iteration gets its own loop
								// variable, so every queued action sees its own meter.
								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
										//for each device in the conceted (branch), we search for the tag with the same name as the one defined in the textbox
										AddTagInInterface(searchTag, meter);
									}));
								// The sleeps spread the queued actions out. A channel with one
								// group of 10 meters adds 10 × 20 ms plus 10 ms for each tag
								// searched.
								Thread.Sleep(20);
							}
						} else if(branch.Type == NodeType.Device) {
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
								//for each device in the conceted (branch), we search for the tag with the same name as the one defined in the textbox
								AddTagInInterface(searchTag, branch);
							}));
						}
						Thread.Sleep(10);
					}
				}
				catch {}
			}
			// This is queued after every search action at the same priority, so the progress bar
			// is removed only after all of them have run.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {//Remove the progress bar
				Finish();
			}));
		}

		/// <summary>
		/// Queues one search per meter in the group, without the delays BrowseChannel adds.
		/// </summary>
		void BrowseGroup(string searchTag, Branch group) {
			foreach(Branch meter in group.Branches)
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
				{
					//for each device in the group, we search for the tag with the same name as the one defined in the textbox (search tags)
					AddTagInInterface(searchTag, meter);
				}));
			}
		}

        [Obsolete("This method is no longer supported but kept for future use. Use BrowseDevices instead")]
        void StartBrowse(object tagname)
        {
            // Browses the OPC server directly rather than the loaded tree. Hits report the server
            // given to the constructor.
            EasyDAClient client = new EasyDAClient();
            //DANodeElementCollection of all devices on the computer
            DANodeElementCollection deviceNodeElements = client.BrowseBranches(machineName, server, channel);
            
            //for each device in the client (DANodeElement)
            foreach (DANodeElement deviceNodeElement in deviceNodeElements)
            {
                //DANodeElementCollection of all tags in the selected device
                DANodeElementCollection tagElements = client.BrowseLeaves(
                "", server, deviceNodeElement.ItemId);
                
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    //for each device in the client (DANodeElement), we search for the tag with the same name as the one defined in the textbox
                    AddTagInInterface(tagname.ToString(), tagElements);
                }));
            }
            client.Dispose();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {//Remove the progress bar
                Finish();
            }));
        }

        //Cancel button clicked
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// this method display the tag with the same name in the tag list, it is call by all the device in the client while the search is not over
		/// </summary>
		/// <param name="tagName"> tag name defined in the textbox (seach bar)</param>
		/// <param name="device"> device whose tags are searched</param>
		void AddTagInInterface(string tagName, Branch device) {
			//for all the tags in this device
			foreach(Leaf tagElement in device.Leaves) {
				//if the tag name is the same as the one defined in the textbox (searchbox)
				//add this tag in the list (calling SendOccurenceTag)
				if (tagName == tagElement.Header) {
					// The match is exact and case-sensitive. The path is built from the channel
					// root with dots and then passed through ForVelnozaOpcServer.
					string pathTag = tagElement.PathToNode(channelBranch.Header, ".");
                    pathTag = tagElement.ForVelnozaOpcServer(pathTag);
                    try {
						// The server ID is fixed here, whatever the window was created with.
						SendOccurenceTag("VelnoZa.MBus.2", pathTag);
					}
					catch {
						// This runs on the UI thread, so the rethrown exception does not reach
						// BrowseChannel's catch.
						throw;
					}
				}
            }
        }

        /// <summary>
        /// Must run on the UI thread because it reads projComBox. Example: Tag "C:\P\A.xml" first
        /// sends "SampleAllOccC:\P\A.xml", then the item, so the project is announced before its
        /// tag.
        /// </summary>
        void SendOccurenceTag(string server, string itemID)
        {
            ListViewItem lvitem = new ListViewItem();
            OpcTagListViewItemModel model = new OpcTagListViewItemModel();

            model.ServerID = server;
            model.ItemID = itemID;

            lvitem.Tag = model;

            NotifyObservers("SampleAllOcc" + ((ComboBoxItem)projComBox.SelectedItem).Tag.ToString());
			NotifyObservers(lvitem);

		}

		/// <summary>
		/// this method display the tag with the same name in the tag list, it is call by all the device in the client while the search is not over
		/// </summary>
		/// <param name="tagName"> tag name defined in the textbox (seach bar)</param>
		/// <param name="tagElements"> list of tags in the device</param>
		[Obsolete("This method is no longer supported but kept for future use. Use the other method overload instead")]
        void AddTagInInterface(string tagName, DANodeElementCollection tagElements)
		{	
			//for all the tags in this device
            foreach (DANodeElement tagElement in tagElements)
            {
            	//if the tag name is the same as the one defined in the textbox (searchbox)
            	//add this tag in the list (calling SendOccurenceTag)
                if (tagName == tagElement.Name)
                {
                    SendOccurenceTag(server, tagElement.ItemId);
                }
            }
		}

		/// <summary>
		/// Return behaves like OK, including the project check. Escape closes the window without
		/// searching.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			if (e.Key == Key.Return)
			{
				buttonOk_Click(this, e);
			}
            else if(e.Key == Key.Escape)
            {
                this.Close();
            }
		}
	}
}
