/*
 * Provides a WPF panel for configuring an FTP export: server address and login, a source and
 * storage folder with a keep time in days, and a list of daily upload times. Init fills the pick
 * lists, and every change to the time list raises the bubbling Modified routed event so a host can
 * react to edits. Save serializes the panel into an Exporter element of type FTP, and Load reads
 * the same Server, Files and Timestamps layout back into the controls. A test button uploads one
 * chosen file to the entered server, and Localize replaces the labels and the three message
 * strings that the test uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml.Linq;
using Velnoza.QuickLoop.Helpers;
using MessageBox = System.Windows.MessageBox;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Interaktionslogik für FTPExportXAML.xaml
    /// </summary>
    public partial class FtpExportXAML : UserControl,IRemoteExporters
    {
        /// <summary>
        /// Registered once for the type; Modified bubbles up the element tree, so an ancestor can
        /// listen without a direct reference to this panel.
        /// </summary>
        public static readonly RoutedEvent ModifiedEvent = EventManager.RegisterRoutedEvent("Modified", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (FtpExportXAML));
        
        public FtpExportXAML()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it uses the named controls that call creates.
            Init();
        }

        /// <summary>
        /// Called from the constructor. It clears and refills the three combo boxes, then
        /// subscribes to the time list's collection changes, so a second call adds a second handler
        /// and each list change then raises Modified twice.
        /// </summary>
        public void Init()
        {
            // Day values 0 to 365 are added as ints in order, so an item's index equals its value;
            // LoadFileParameters relies on this by setting SelectedIndex from the stored number.
            cmbKeepTimeDays.Items.Clear();
            for (var i = 0; i < 366; i++)
            {
                cmbKeepTimeDays.Items.Add(i);
            }
            cmbHours.Items.Clear();
            for (var i = 0; i < 24; i++)
            {
                // Hours and minutes are zero-padded text, e.g. 7 becomes "07", and
                // btnNewTime_Click joins them into a string such as "07:05" for TimeSpan parsing.
                string toAdd = i < 10 ? "0" + i : i.ToString();
                cmbHours.Items.Add(toAdd);
            }
            cmbMinutes.Items.Clear();
            for (var i = 0; i < 60; i++)
            {
                string toAdd = i < 10 ? "0" + i : i.ToString();
                cmbMinutes.Items.Add(toAdd);
            }

            ((System.Collections.Specialized.INotifyCollectionChanged)lstTimestamps.Items).CollectionChanged += lstTimestamps_CollectionChanged;
        }

        private void btnSource_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
    
            // The chosen path replaces the text box content.
            txtSource.Text = FolderPathSelector(txtSource.Text);
        }

        /// <summary>
        /// Opens a folder dialog preset to the given path through FolderBrowserHack and returns the
        /// dialog's SelectedPath, which each caller writes straight into its text box.
        /// </summary>
        private string FolderPathSelector(string currentFolderPath)
        {
            var folderPath = new System.Windows.Forms.FolderBrowserDialog();

            folderPath.SelectedPath = currentFolderPath;
            FolderBrowserHack.ShowDialog(folderPath, null);
           
            return folderPath.SelectedPath;

        }
        private void btnStorage_Click(object sender, RoutedEventArgs e)
        {
           
            txtStorage.Text = FolderPathSelector(txtStorage.Text);
        }

        private void btnNewTime_Click(object sender, RoutedEventArgs e)
        {
            // If either combo has no selection, its part is empty, e.g. "07:", so TryParse fails
            // and nothing is added; the same time can be added more than once.
            string strToParseToTimeSpan = $"{cmbHours.SelectedItem}:{cmbMinutes.SelectedItem}";
            TimeSpan timeSpan = TimeSpan.Zero;
            if (TimeSpan.TryParse(strToParseToTimeSpan, out timeSpan))
            {
                lstTimestamps.Items.Add(timeSpan);
            }
        }

        private void btnRemoveTime_Click(object sender, RoutedEventArgs e)
        {
            if (lstTimestamps.SelectedItem != null)
            {
                // Removes by index rather than by value so that, with duplicate times, only the
                // selected entry goes.
                lstTimestamps.Items.RemoveAt(lstTimestamps.SelectedIndex);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            lstTimestamps.Items.Clear();
        }

        /// <summary>
        /// Fires for adds, removals and clears alike, including those made by LoadTimestamps, so
        /// loading a configuration also raises Modified.
        /// </summary>
        private void lstTimestamps_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaiseModifiedEvent();
        }

        private void btnTestUpload_Click(object sender, RoutedEventArgs e)
        {
            // Falls back to C:\ when the source box does not name an existing folder.
            string sourceFolderPath = Directory.Exists(txtSource.Text) ? txtSource.Text : @"C:\";
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.InitialDirectory = sourceFolderPath;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = openFileDialog.FileName;
                // A file that cannot be opened is reported and not uploaded.
                if (FileInUse(filePath))
                {
                    // Message texts come from Localize; before it runs they are empty, so the box
                    // shows just ".".
                    MessageBox.Show($"{fileInUse}.", "", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                    return;
                }

                string fileName = System.IO.Path.GetFileName(filePath);
                NetworkCredential credentials = new NetworkCredential(txtName.Text, txtPassword.Text);
                // The upload uses the values currently in the text boxes, not the last saved
                // configuration, and the remote name is only the file name, e.g. C:\data\a.csv is
                // sent as a.csv.
                FtpClient ftpClient = new FtpClient(txtURL.Text, credentials);

                try
                {
                    ftpClient.UploadFile(filePath, fileName);
                    MessageBox.Show($"{fileSent}.", "",
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                catch (Exception exception)
                {
                    // Any exception from the upload is shown with its message instead of
                    // propagating out of the click handler.
                    MessageBox.Show($"{unableToUploadFile}.\n{exception.Message}", "",
                            MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// Opening with FileMode.Open and default sharing requests exclusive read-write access, so
        /// a file held by another process fails; any exception, including a missing file or denied
        /// access, is treated as in use.
        /// </summary>
        private bool FileInUse(string filePath)
        {
            try
            {
                File.Open(filePath, FileMode.Open).Close();
                return false;
            }
            catch
            {
                return true;
            }
        }
        #region Save and Load
        /// <summary>
        /// Expects an element shaped like Save's output. Element returns null for a missing child,
        /// so a missing Server, Files or Timestamps element, or a missing child or attribute below
        /// them, ends in an exception partway through, with earlier controls already filled.
        /// </summary>
        public void Load(XElement root)
        {
            XElement server = root.Element("Server");
            LoadServerParameters(server);
            XElement files = root.Element("Files");
            LoadFileParameters(files);
            XElement timestamps = root.Element("Timestamps");
            LoadTimestamps(timestamps);
        }

        private void LoadServerParameters(XElement server)
        {
            txtURL.Text = server.Element("URL").Value;
            txtName.Text = server.Element("Login").Attribute("Name").Value;
            // The stored password is passed through PasswordProtection.Unprotect, the counterpart
            // of the Protect call in SaveServerParameters.
            txtPassword.Text = PasswordProtection.Unprotect(server.Element("Login").Attribute("Password").Value);
        }

        private void LoadFileParameters(XElement files)
        {
            txtSource.Text = files.Element("Source").Value;
            txtStorage.Text = files.Element("Storage").Value;
            var keepTimeDays = files.Element("KeepTimeDays").Value;
            // Defaults to 7 days when the stored text is not an integer; the finally applies
            // either the parsed number or the default as the selected index, e.g. "30" selects day
            // 30.
            int itemToSelect = 7;
            try
            {
                itemToSelect = int.Parse(keepTimeDays);
            }
            catch
            {
            }
            finally
            {
                cmbKeepTimeDays.SelectedIndex = itemToSelect;
            }
        }

        private void LoadTimestamps(XElement timestamps)
        {
            lstTimestamps.Items.Clear();
            // Entries that fail TimeSpan.Parse are skipped one by one, so one bad element does not
            // drop the rest.
            foreach(XElement eachElement in timestamps.Elements())
            {
                try
                {
                    TimeSpan timeSpan = TimeSpan.Parse(eachElement.Value);
                    lstTimestamps.Items.Add(timeSpan);
                }
                catch { }
            }
        }
        /// <summary>
        /// Builds Exporter with a Type attribute of FTP and the Server, Files and Timestamps
        /// children in that order, the layout Load reads back.
        /// </summary>
        public XElement Save()
        {
            XElement server = SaveServerParameters();
            XElement file = SaveFileParameters();
            XElement timeStamps = SaveTimestamps();
            XAttribute type = new XAttribute("Type", "FTP");

            XElement exporter = new XElement("Exporter");
            exporter.Add(type);
            exporter.Add(server);
            exporter.Add(file);
            exporter.Add(timeStamps);

            return exporter;
        }

        private XElement SaveServerParameters()
        {
            XElement xelURL = new XElement("URL",txtURL.Text);
            XElement xelLogin = new XElement("Login");
            xelLogin.Add(new XAttribute("Name",txtName.Text));
            xelLogin.Add(new XAttribute("Password", PasswordProtection.Protect(txtPassword.Text)));

            XElement server = new XElement("Server");
            server.Add(xelURL);
            server.Add(xelLogin);

            return server;
        }


        private XElement SaveFileParameters()
        {
            XElement xelSource = new XElement("Source", txtSource.Text);
            XElement xelStorage = new XElement("Storage", txtStorage.Text);
            // Writes the selected day count; with no selection SelectedItem is null and the
            // element is empty, which LoadFileParameters turns back into the default of 7.
            XElement xelKeopDays = new XElement("KeepTimeDays", cmbKeepTimeDays.SelectedItem);
            
            XElement files = new XElement("Files");
            files.Add(xelSource);
            files.Add(xelStorage);
            files.Add(xelKeopDays);

            return files;
        }

        private XElement SaveTimestamps()
        {
            XElement timestamps = new XElement("Timestamps");

            foreach(TimeSpan eachTimestamp in lstTimestamps.Items)
            {
                // Only hours and minutes are written, e.g. 7:05 becomes "07:05"; times come from
                // the hour and minute combos, so days and seconds are zero anyway.
                string timeStr = $"{eachTimestamp.Hours.ToString("00")}:{eachTimestamp.Minutes.ToString("00")}";
                XElement xelTime = new XElement("Time", timeStr);
                timestamps.Add(xelTime);
            }
            return timestamps;
        }

        #endregion Save and Load

        #region Localization
        /// <summary>
        /// Each key is read with the indexer, so a dictionary missing any of the keys 10100 to
        /// 10142 throws KeyNotFoundException and leaves later labels unchanged.
        /// </summary>
        public void Localize(Dictionary<int, string> language)
        {
            grpFTPserver.Header = language[10100];
            lblURL.Content = language[10101];
            lblName.Content = language[10102];
            lblPassword.Content = language[10103];

            grpFolders.Header = language[10110];
            lblSoure.Content = language[10111];
            lblStorage.Content = language[10112];
            lblKeepTimeDays.Content = language[10113];

            grpTimestamps.Header = language[10120];
            lblNewTimestamp.Content = language[10121];
            btnNewTime.Content = language[10122];
            btnRemoveTime.Content = language[10123];
            btnClear.Content = language[10124];

            grpCommands.Header = language[10130];
            btnTestUpload.Content = language[10131];

            fileInUse = language[10140];
            unableToUploadFile = language[10141];
            fileSent = language[10142];
        }
        #endregion Localization
        public event RoutedEventHandler Modified
        {
            add { AddHandler(ModifiedEvent, value); }
            remove { RemoveHandler(ModifiedEvent, value); }
        }

        private void RaiseModifiedEvent()
        {
            var newEvent = new RoutedEventArgs(ModifiedEvent);
            RaiseEvent(newEvent);
        }
        /// <summary>
        /// Raises Modified for whatever control event this handler is attached to.
        /// </summary>
        private void ItemCheckedOrEdited(object sender, RoutedEventArgs e)
        {
            RaiseModifiedEvent();
        }
        private string fileInUse = "";
        private string unableToUploadFile = "";
        private string fileSent = "";

    }
}
