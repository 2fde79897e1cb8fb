/*
 * Provides one project tab of a WPF OPC tag-sampling tool: it holds the project's tag list in a
 * DataTable bound to a ListView, and the export settings for console, text file, SQL, ODBC, XML
 * and FTP output. It saves and loads both through XMLHandler and a one-row properties DataTable.
 * It talks to its host and to the child windows it opens (advanced settings, trend type, sample
 * period) through an observer pattern. Outgoing messages are mostly strings with a prefix such as
 * "StatusBar", "Paste" or "AddToCache", and Update decodes the incoming ones. LoadText must run
 * before most handlers, because they read the language dictionary. Any edit goes through Modified,
 * which appends "*" to Title; Save, ClearTitle and the unload prompt strip that asterisk again.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Xml.Linq;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Data;

using Microsoft.Win32;

using Velnoza.Base.FilterFunction;

using Velnoza.QuickLoop.Licensing;

using Velnoza.QuickLoop.UI.Events;
using Velnoza.QuickLoop.UI.TreeStructure;
using Velnoza.QuickLoop.UI.FilterFunction;


namespace Velnoza.QuickLoop.UI
{
    [DebuggerDisplay("InstanceWindow: {Title}")]
    public partial class InstanceWindow : UserControl, IObserver, IObservable
    {
        /// <summary>
        /// Shared by every instance, because the field is static. Its value is written into the
        /// MachineName column of each newly added tag row, and AddTagToSample compares it with
        /// existing rows when checking for duplicates.
        /// </summary>
        static string machineName = "";
        public static string MachineName { get { return machineName; }  set { machineName = value; } }

        #region Dependency properties

        /// <summary>
        /// Holds the text shown as the tab title. SetProperties first sets it to the full project
        /// file path, and MakeTitleReadable then shortens it to the bare file name. A trailing "*"
        /// marks unsaved changes, which is why most callers strip "*" before using Title as a name
        /// or path.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(InstanceWindow), new PropertyMetadata(""));
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        #endregion

        #region IObservable Members
        /// <summary>
        /// Receivers of every NotifyObservers call. They are notified synchronously, in the order
        /// they were added.
        /// </summary>
        private List<IObserver> observers = new List<IObserver>();

        /// <summary>
        /// These built-in English defaults for dialog, notifier and status-bar texts are used until
        /// LoadText replaces most of them with entries from the language dictionary.
        /// </summary>
        private string xmlDialogFilter = "XML files (*.xml)|*.xml";
        private string newProject = "New Project";
        private string xmlOpenDialog = "Load Tags";

        private string txtDialogFilter = "Text files (*.txt)|*.txt";
        private string txtOpenDialog = "Select Text File For Output";

        #region Notifiers & Headers
        private string saveProjectExit = "Do you want to save the project before closing?";
        private string saveProjectExitHeader = "Save Project";
        
        private string saveProjectAsHeader = "Save Project As";

        /// <summary>
        /// Both start empty and are filled only by LoadText, so XML check or uncheck events raised
        /// before LoadText post a bare "StatusBar" message.
        /// </summary>
        private string exportXmlNotifier = "";
        private string notExportXmlNotifier = "";

        private string advancedSettingsNotifier = "Advanced settings modified";

        private string xmlFileLoadedNotifier = "Loaded:";
        private string projectSavedNotifier = "Saved";

        private string allTagsClearedNotifier = "All tags have been deleted";
        private string textFileOpenedNotifier = "has been selected";

        private string tagAddedNotifier = "Tags added to current project";

        private string textFileCheckNotifier = "Write to textfile has been selected";
        private string textFileUnCheckNotifier = "Write to textfile has been unselected";

        private string consoleCheckNotifier = "Write to console has been selected";
        private string consoleUnCheckNotifier = "Write to console has been unselected";

        private string sqlCheckNotifier = "Write to sql database has been selected";
        private string sqlUnCheckNotifier = "Write to sql database has been unselected";

        private string odbcCheckNotifier = "Write to odbc database has been selected";
        private string odbcUnCheckNotifier = "Write to odbc database has been unselected";

        private string allTagsSelectedNotifier = "All tags have been selected";
        private string followingTagsDeletedNotifier = "The folowing tags have been deleted:";

        private string sampleAtStartUpNotifier = "Sample at startup selected";
        private string sampleNotAtStartUpNotifier = "Sample at startup unselected";

        private string unSelectedNotifier = "All items have been unselected";

        private string projectStartedNotifier = "Project running";

        private string closedNotifier = "Closed: ";
        #endregion
        #region tooltip
        private string newProStatus = "Add a new project to the current solution";
        private string openProStatus = "Add an existing project to the current solution";
        private string saveProStatus = "Save the current project";
        private string runStatus = "Start QuickLoop and run the project";
        private string selectStatus = "Select all tags in the project";
        private string deleteStatus = "Delete the currently selected tag/tags";
        private string advancedStatus = "Open advanced settings";
        private string trendStatus = "Set the trendtype for all tags";
        #endregion
        #region other properties
        /// <summary>
        /// Advanced settings are kept as strings. Update receives them from AdvancedWin in this
        /// order, advanced_Click sends them in this order, and GetProperties writes them back out.
        /// </summary>
        private string decimalSymbol        = ".";
        private string arrayLimit           = "2";
        private string arrayBoundChar       = ".";
        private string arrayBoundCharIndex  = "1";
        private string threads              = "1";
        private string timeout              = "60000";
        private string opcDisableAutomaticSubscriptions = "True";
        private string opcDisableAsynchronousReads = "False";
        /// <summary>
        /// Trend timing values. TrendTypeClick passes them to TrendWin, and Update's
        /// "NEWFIRSTSAMPLE" and "Offset" branches replace them.
        /// </summary>
        private string firstSampleAtTextBox = "00:00:00";
        private string offset = "00:00:00";

        private string solutionPath = "";

        #endregion
        #endregion
        #region global variables

        /// <summary>
        /// Full path of the project XML, possibly carrying a trailing "*". Save, SaveCopy and
        /// GetProperties strip the asterisk before using it. It must be set before Save or
        /// GetProperties is called, because both call Replace on it.
        /// </summary>
        public string projectFilePath;

        private GridView gridOverTags;
        private GridViewColumn gridTag;
        private GridViewColumn gridServer;
        private GridViewColumn gridSample;

        private bool alreadyUnLoaded        = false;  // True when tags_Unloaded has been called
        private bool settingProperties      = false;  // True when the SetProperties method is called
        private bool IsDemo                 = false;
        #region XMLTable
        /// <summary>
        /// Backing table for the tag list. Its column order (Server, TagName, SamplePeriod,
        /// Selected, MachineName, DefinitionType) is relied on by every positional Rows.Add in this
        /// class.
        /// </summary>
        private DataTable tagsToSave        = null;
        private XMLHandler xmlHandler       = null;
        /// <summary>
        /// Trend type chosen in TrendWin. XMLHandler loads it from the project file and writes it
        /// back with every save.
        /// </summary>
        private int trendType               = 0;
        #endregion
        #region Language Handling
        /// <summary>
        /// Text lookup by numeric key, set by LoadText. Many handlers index it directly, so a
        /// missing key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, string> language;
        #endregion
        /// <summary>
        /// Set by MouseOverButton and cleared by MouseLeftButton, so the name lookup runs only on
        /// the first enter after a leave.
        /// </summary>
        private bool mouseOverButton;
        #region Observer Pattern Variables
        private InputValidator textBoxValidator;
        /// <summary>
        /// Most recent license result received through Update. CheckLicense reads it right after
        /// asking observers to validate.
        /// </summary>
        private LicenseValidated lastLicenseValidatedEvent;

        /// <summary>
        /// Path of the tree source file used to expand filter tags. It arrives through Update as a
        /// SourceFileChanged event. While it is blank or points to a missing file, Save writes the
        /// tag table unchanged.
        /// </summary>
        private string sourceFilePath;
        #endregion
        #endregion

        /// <summary>
        /// OPC server ProgID compared against a row's Server value. Only tags on this server can be
        /// turned into filter tags.
        /// </summary>
        private const string PiiGABMBusOPCServer = "VelnoZa.MBus.2";

        public InstanceWindow()
        {
            // InitializeComponent must run first, because the handlers below use XAML-created
            // elements such as InstanceSettings, contentControl and tags.
            InitializeComponent();
            // Once the toolbar template is applied, its overflow area is hidden and its main
            // border margin is zeroed. The lookups go by template part name, and a part that is
            // absent is skipped.
            InstanceSettings.Loaded += (sender, e) =>
            {
                ToolBar toolBar = sender as ToolBar;
                var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
                if (overflowGrid != null)
                {
                    overflowGrid.Visibility = Visibility.Collapsed;
                }

                var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
                if (mainPanelBorder != null)
                {
                    mainPanelBorder.Margin = new Thickness();
                }
            };

            this.contentControl.GotFocus += contentControl_GotFocus;

            // Builds the tag table and list view. This must happen before SetProperties or
            // LoadText, because both touch tagsToSave or the grid columns.
            this.InitializeTagsListView();
        }

        /// <summary>
        /// Creates the tag DataTable, binds the ListView to it, builds the three display columns
        /// and wires the drag-and-drop handlers.
        /// </summary>
        private void InitializeTagsListView()
        {
            this.tagsToSave = new DataTable("Tags");
            this.tagsToSave.Columns.Add("Server", typeof(string));
            this.tagsToSave.Columns.Add("TagName", typeof(string));
            this.tagsToSave.Columns.Add("SamplePeriod", typeof(string));
            this.tagsToSave.Columns.Add("Selected", typeof(bool));
            this.tagsToSave.Columns.Add("MachineName", typeof(string));
            // No type is given for DefinitionType, so the column stores the DefinitionType enum
            // values as objects. Readers recover them with Enum.Parse on ToString().
            this.tagsToSave.Columns.Add("DefinitionType");

            // Binding a ListView to a DataTable yields DataRowView items through the table's
            // default view, which is why the handlers below cast items to DataRowView.
            Binding toSaveBinding = new Binding() { Source = tagsToSave, Mode = BindingMode.OneWay};
            // Sends detailed trace output for this binding to the debug listeners.
            System.Diagnostics.PresentationTraceSources.SetTraceLevel(toSaveBinding, System.Diagnostics.PresentationTraceLevel.High);
            BindingOperations.SetBinding(tags, ItemsControl.ItemsSourceProperty, toSaveBinding);

            tags.HorizontalContentAlignment = HorizontalAlignment.Left;

            this.gridOverTags = new GridView();
            this.gridTag = new GridViewColumn();
            this.gridServer = new GridViewColumn();
            this.gridSample = new GridViewColumn();

            // These English headers are placeholders; LoadText overwrites them with language keys
            // 400, 410 and 420. GridHeaderMouseDown identifies a clicked column by the header
            // object set here or there.
            this.gridTag.Header = "Tag";
            this.gridTag.Width = 400;
            this.gridTag.DisplayMemberBinding = new System.Windows.Data.Binding("TagName");

            this.gridServer.Header = "Server";
            this.gridServer.Width = 200;
            this.gridServer.DisplayMemberBinding = new System.Windows.Data.Binding("Server");

            this.gridSample.Header = "Sample Period";
            this.gridSample.Width = 150;
            this.gridSample.DisplayMemberBinding = new System.Windows.Data.Binding("SamplePeriod");

            // The visible column order is Server, Tag, Sample Period, which differs from the order
            // the columns were created in.
            this.gridOverTags.Columns.Add(this.gridServer);
            this.gridOverTags.Columns.Add(this.gridTag);
            this.gridOverTags.Columns.Add(this.gridSample);

            tags.View = this.gridOverTags;

            // Each change in container generation gives MarkFilterTagsAsInvalid a chance to
            // recolor filter rows once their containers exist.
            tags.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

            // handledEventsToo is true, so the drop is processed even if an inner element has
            // already marked the event as handled.
            tags.AddHandler(ListView.DropEvent, new DragEventHandler(Tags_Drop), true);
            tags.DragEnter += new DragEventHandler(Tags_DragEnter);
            tags.DragOver += new DragEventHandler(Tags_DragOver);
        }

        /// <summary>
        /// Recoloring only happens while FilterTagsAreInvalid is set; the host sets that property.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (FilterTagsAreInvalid)
            {
                this.MarkFilterTagsAsInvalid();
            }
        }

        #region IObserver Members
        /// <summary>
        /// Single entry point for messages from the license service, child windows and the host.
        /// The runtime type of the argument chooses the branch, and string messages are further
        /// told apart by their prefix.
        /// </summary>
        public void Update(object o)
        {
            if (o is LicenseValidated)
            {
                this.lastLicenseValidatedEvent = (LicenseValidated)o;
            }
            else if (o is string)
            {
                string updatedString = (string)o;
                // "NewSamplePeriod" is exactly 15 characters long, so Remove(0, 15) strips the
                // prefix. For example, "NewSamplePeriod" followed by a period value leaves just
                // that value, which is stored in the validator and written into every selected
                // row.
                if (updatedString.StartsWith("NewSamplePeriod"))
                {
                    Modified();
                    updatedString = updatedString.Remove(0, 15);
                    textBoxValidator.samplePeriodTime = updatedString;
                    foreach (DataRowView view in tags.SelectedItems)
                    {
                        view["SamplePeriod"] = updatedString;
                    }
                }
                else if (updatedString.StartsWith("TrendType"))
                {
                    Modified();
                    // Replace removes every "TrendType" occurrence. For example, "TrendType3"
                    // leaves "3" and sets trendType to 3. If parsing fails, the old trendType is
                    // kept, a crash report is filed, and the status bar is still updated.
                    string trendTypeString = updatedString.Replace("TrendType", "");
                    try
                    {
                        trendType = int.Parse(trendTypeString);
                    }
                    catch (Exception e)
                    {
                        MainWindow.ReportCrash(e, "Unable to parse TrendType from TrendType window", new object[]{"Observer code " + updatedString});
                    }
                    this.NotifyObservers("StatusBar" + language[7042]); //Update status bar to inform the user
                }
                else if (updatedString.StartsWith("NEWFIRSTSAMPLE"))
                {
                    // The remainder after removing the prefix is stored without checking; it is
                    // later written to the StartSamplingAt property.
                    firstSampleAtTextBox = updatedString.Replace("NEWFIRSTSAMPLE", "");
                }
                else if (updatedString.StartsWith("Offset"))
                {
                    offset = updatedString.Replace("Offset", "");
                }
            }
            else if (o is string[])
            {
                try
                {
                    // The index order here must match the array built in advanced_Click. If the
                    // array has fewer than eight elements, an exception is thrown partway through,
                    // so the earlier fields are already changed while Modified and the status
                    // message are skipped.
                    string[] Settings = (string[])o;
                    #region Sets all passed settings to the variables defined earlier in this class
                    decimalSymbol = Settings[0];
                    arrayLimit = Settings[1];
                    arrayBoundChar = Settings[2];
                    arrayBoundCharIndex = Settings[3];
                    threads = Settings[4];
                    timeout = Settings[5];
                    opcDisableAutomaticSubscriptions = Settings[6];
                    opcDisableAsynchronousReads = Settings[7];
                    #endregion

                    Modified();
                    this.NotifyObservers("StatusBar" + advancedSettingsNotifier); // update statusbar
                }
                catch (Exception e)
                {
                    MainWindow.ReportCrash(e, "Parameters for advanced settings failed");
                }
            }
            else if (o is SourceFileChanged)
            {
                this.SourceFileChanged((SourceFileChanged) o);
            }
        }
        #endregion

        /// <summary>
        /// Only stores the path. The file is read later, by LoadSourceFile, each time filter tags
        /// are expanded.
        /// </summary>
        private void SourceFileChanged(SourceFileChanged sfc)
        {
            this.sourceFilePath = sfc.SourceFilePath;
        }

        /// <summary>
        /// Returns defaultValue when the column is missing or its value cannot be cast to string,
        /// for example DBNull. Older project data can therefore lack OpcDisableAsynchronousReads
        /// and still load.
        /// </summary>
        private string GetDataRowStringValue(DataRow row, string property, string defaultValue = "")
        {
            try
            {
                return (string)row[property];
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets all properties to corresponding tab page
        /// </summary>
        /// <param name="properties">A datatable contaning all tag properties</param>
        public void SetProperties(DataTable properties)
        {
            // Suppresses the asterisk in Modified while the assignments below raise Checked and
            // Unchecked handlers. Those handlers still post their status messages. The row must
            // exist and hold non-null values of the cast types, or the casts throw before the flag
            // is reset.
            this.settingProperties = true;
            #region Sets all corresponding properties
            // Advanced Settings
            #region Fields
            this.arrayBoundChar         = (string)properties.Rows[0]["ArrayBoundaryCharacter"];
            // Every other column is cast directly, so a missing or DBNull value in any of them
            // throws; only OpcDisableAsynchronousReads goes through the tolerant helper.
            this.arrayBoundCharIndex    = (string)properties.Rows[0]["ArrayBoundaryCharacterIndex"];
            this.threads                = (string)properties.Rows[0]["Threads"];
            this.timeout                = (string)properties.Rows[0]["Timeout"];
            this.opcDisableAutomaticSubscriptions = (string)properties.Rows[0]["DefaultOpcClientSettings"];
            this.opcDisableAsynchronousReads = GetDataRowStringValue(properties.Rows[0], "OpcDisableAsynchronousReads");
            this.arrayLimit             = (string)properties.Rows[0]["ArrayLimit"];
            #endregion

            // Output Settings
            #region Console Fields
            this.checkConsole.IsChecked = (bool)properties.Rows[0]["ExportConsole"];
            this.consoleBox.Text        = (string)properties.Rows[0]["ExportConsoleFormat"];
            this.cbConsoleError.IsChecked = (bool)properties.Rows[0]["ExportConsoleError"];
            this.txtConsoleError.Text   = (string)properties.Rows[0]["ExportConsoleErrorFormat"];

            #endregion

            #region ODBC Fields
            this.exportODBCCheck.IsChecked  = (bool)properties.Rows[0]["ExportODBC"];
            this.ODBCConnectionBox.Text     = (string)properties.Rows[0]["ExportODBCConnectionString"];
            this.ODBCInsertBox.Text         = (string)properties.Rows[0]["ExportODBCFormat"];
            #endregion

            #region SQL Fields
            this.exportSQLCheck.IsChecked   = (bool)properties.Rows[0]["ExportSQL"];
            this.SQLConnectionBox.Text      = (string)properties.Rows[0]["ExportSQLConnectionString"];
            this.SQLInsertBox.Text          = (string)properties.Rows[0]["ExportSQLFormat"];
            #endregion
            
            #region TextFile Fields
            this.checkTextFile.IsChecked    = (bool)properties.Rows[0]["ExportTextFile"];
            this.textFilePath.Text   = (string)properties.Rows[0]["ExportTextFileFileName"];
            this.exprotTextFileBox.Text     = (string)properties.Rows[0]["ExportTextFileFormat"];
            this.exportTextFileHeader.Text  = (string)properties.Rows[0]["ExportTextFileHeader"];
            this.CheckHeaderActive.IsChecked = (bool)properties.Rows[0]["ExportTextFileHeaderActive"];
            this.cbTextError.IsChecked      = (bool)properties.Rows[0]["ExportTextFileError"];
            this.txtTextError.Text          = (string)properties.Rows[0]["ExportTextFileErrorFormat"];
            #endregion
            #region misc Fields
            // Title and projectFilePath both get the full stored path here. MakeTitleReadable
            // later shortens Title only.
            this.Title                  = (string)properties.Rows[0]["TagListXMLFileName"];
            projectFilePath             = (string)properties.Rows[0]["TagListXMLFileName"];
            this.decimalSymbol          = (string)properties.Rows[0]["ExportConsoleDecimalSymbol"];
            this.startUpSampleCheck.IsChecked = (bool)properties.Rows[0]["SampleAtStartup"];
            this.exportXmlCheck.IsChecked = (bool)properties.Rows[0]["ExportXML"];
            this.exprotXmlFileBox.Text  = (string)properties.Rows[0]["ExportXMLFormat"];
            this.xmlFilePath.Text         = (string)properties.Rows[0]["ExportXMLFolderName"];
            this.rootXmlBox.Text        = (string)properties.Rows[0]["ExportXMLRoot"];
            this.txtSubRoot.Text = (string)properties.Rows[0]["ExportXmlSubRoot"];
            this.cbOneXmlFilePerSampling.IsChecked = (bool)properties.Rows[0]["OneXmlFilePerSampling"];
            this.cbStartFileNameWithProjectName.IsChecked = (bool)properties.Rows[0]["StartFileNameWithProjectName"];
            this.firstSampleAtTextBox   = (string)properties.Rows[0]["StartSamplingAt"];
            this.offset                 = (string)properties.Rows[0]["Offset"];
            this.cbDebugLog.IsChecked = (bool)properties.Rows[0]["DebugLog"];
            // The whole control is enabled exactly when ProjectLocked is true. GetProperties
            // writes IsEnabled back to the same column.
            this.IsEnabled              = (bool)properties.Rows[0]["ProjectLocked"];
            #endregion
            #endregion

            // The handler is built from the full path, because MakeTitleReadable has not shortened
            // Title yet at this point.
            xmlHandler = new XMLHandler(Title.Replace("*", ""));
            #region Sets all Tags (in the listview)
            try
            {
                // On failure the warning is shown and tagsToSave keeps its previous contents.
                // MakeTitleReadable, called inside the message, already shortens Title here.
                tagsToSave = xmlHandler.Load(tagsToSave);
                trendType = xmlHandler.TrendType;
            }
            catch
            {
                //If it doesn't work the programmer needs to notify the user about the error and tell the user how to solve it, in this case load the file manually.
                Dialogs.ShowWarning("Could not find XML project file for " + MakeTitleReadable() + ". Please reload it manually");
            }
            #endregion

            // Cleared before MakeTitleReadable, which sets Title directly without calling Modified
            // and so never adds an asterisk.
            this.settingProperties = false;

            // This method also trims the path and extension of the filename from Title
            MakeTitleReadable();
            // Shows the row count of whatever table ended up in tagsToSave.
            UpdateTagCounter(tagsToSave.Rows.Count);
        }

        #region Language Method
        /// <summary>
        /// Load all text for language support of entire tab and children controls
        /// </summary>
        /// <param name="language">A string array with all strings loaded from the XML</param>
        public void LoadText(Dictionary<int, string> language)
        {
            // The dictionary is kept and read later by handlers and child windows, so this call
            // must happen before user interaction.
            this.language = language;
            #region Tags Listview Header
            this.gridTag.Header = language[400];
            this.gridServer.Header = language[410];
            this.gridSample.Header = language[420];
            #endregion
            #region Example and information labels
            #region Console
            
            this.dateLabel1.Content = language[1000];
            this.timeLabel1.Content = language[1100];
            this.machineLabel1.Content = language[1200];
            this.progidLabel1.Content = language[1300];
            this.tagLabel1.Content = language[1400];
            this.valueLabel1.Content = language[1500];
            this.qualityLabel1.Content = language[1600];
            this.timestampLabel1.Content = language[1700];
            this.exampleLabel1.Content = language[1800];
            this.lblConsoleChannel.Content = language[1702];
            this.lblConsoleGroup.Content = language[1703];
            this.lblConsoleMeter.Content = language[1704];
            this.lblConsoleTag.Content = language[1705];
            this.lblConsoleErrorDate.Content = language[1000];
            this.lblConsoleErrorTime.Content = language[1100];
            this.lblConsoleErrorMachine.Content = language[1200];
            this.lblConsoleErrorOpcServer.Content = language[1300];
            this.lblConsoleErrorItemId.Content = language[1400];
            // Replace swaps every matching digit or substring in the whole string, not only the
            // first one. The error labels are derived from the value labels this way rather than
            // read under their own keys.
            this.lblConsoleErrorTimestamp.Content = language[1700].Replace('7', '5'); //This is a bit "Fuzky" but decrements the string by one
            this.lblConsoleErrorChannel.Content = language[1702].Replace('8', '6');
            this.lblConsoleErrorGroup.Content = language[1703].Replace('9', '7');
            this.lblConsoleErrorMeter.Content = language[1704].Replace("10", "8");
            this.lblConsoleErrorTag.Content = language[1705].Replace("11", "9");
            this.lblConsoleErrorDescription.Content = language[1706].Replace("12", "10");
            #endregion
            #region Textfile
            this.dateLabel2.Content = language[1000];
            this.timeLabel2.Content = language[1100];
            this.machineLabel2.Content = language[1200];
            this.progidLabel2.Content = language[1300];
            this.tagLabel2.Content = language[1400];
            this.valueLabel2.Content = language[1500];
            this.qualityLabel2.Content = language[1600];
            this.timestampLabel2.Content = language[1700];
            this.exampleLabel2.Content = language[1800];
            this.lblTextChannel.Content = language[1702];
            this.lblTextGroup.Content = language[1703];
            this.lblTextMeter.Content = language[1704];
            this.lblTextTag.Content = language[1705];
            this.lblTextErrorDate.Content = language[1000];
            this.lblTextErrorTime.Content = language[1100];
            this.lblTextErrorMachine.Content = language[1200];
            this.lblTextErrorOpcServer.Content = language[1300];
            this.lblTextErrorItemId.Content = language[1400];
            this.lblTextErrorTimestamp.Content = language[1700].Replace('7', '5');
            this.lblTextErrorChannel.Content = language[1702].Replace('8', '6');
            this.lblTextErrorGroup.Content = language[1703].Replace('9', '7');
            this.lblTextErrorMeter.Content = language[1704].Replace("10", "8");
            this.lblTextErrorTag.Content = language[1705].Replace("11", "9");
            this.lblTextErrorDescription.Content = language[1706].Replace("12", "10");
            #endregion
            #region SQL
            this.dateLabel3.Content = language[1000];
            this.timeLabel3.Content = language[1100];
            this.machineLabel3.Content = language[1200];
            this.progidLabel3.Content = language[1300];
            this.tagLabel3.Content = language[1400];
            this.valueLabel3.Content = language[1500];
            this.qualityLabel3.Content = language[1600];
            this.timestampLabel3.Content = language[1700];
            this.exampleLabel3.Content = language[1800];
            #endregion
            #region ODBC
            this.dateLabel4.Content = language[1000];
            this.timeLabel4.Content = language[1100];
            this.machineLabel4.Content = language[1200];
            this.progidLabel4.Content = language[1300];
            this.tagLabel4.Content = language[1400];
            this.valueLabel4.Content = language[1500];
            this.qualityLabel4.Content = language[1600];
            this.timestampLabel4.Content = language[1700];
            this.exampleLabel4.Content = language[1800];
            #endregion
            #region XML
            this.dateLabel5.Content = language[1000];
            this.timeLabel5.Content = language[1100];
            this.machineLabel5.Content = language[1200];
            this.progidLabel5.Content = language[1300];
            this.tagLabel5.Content = language[1400];
            this.valueLabel5.Content = language[1500];
            this.qualityLabel5.Content = language[1600];
            this.timestampLabel5.Content = language[1700];
            this.exampleLabel5.Content = language[1800];
            #endregion
            #endregion
            #region Notifiers
            // These two keys are read only here; they feed the XML check and uncheck status
            // messages.
            exportXmlNotifier = language[7050];
            notExportXmlNotifier = language[7051];
            #endregion
            #region Checkbox settings
            this.consoleExpLabel.Content = language[1900];
            this.textfileExpLabel.Content = language[1010];
            this.btnXmlOutputDirectory.Content = language[1030];
            this.browseForTxtLabel.Content = language[1020];
            this.openTextFileButton.Content = language[1030];
            this.checkConsole.Content = language[500];
            this.lblConsoleErrorText.Content = language[501];
            this.checkTextFile.Content = language[510];
            this.lblTextExportErrorText.Content = language[511];
            this.exportSQLCheck.Content = language[520];
            this.exportODBCCheck.Content = language[530];
            this.startUpSampleCheck.Content = language[540];
            this.Sampleperiodlabel.Text = language[550];

            this.sqlConnectionLbl.Content = language[580];
            this.odbcConnectionlbl.Content = language[590];
            
            this.consoleExpander.Header = language[560];
            this.textExpander.Header = language[570];
            this.odbcExpander.Header = language[593];
            this.sqlExpander.Header = language[592];

            this.insertlbl1.Content = language[591];
            this.insertlbl2.Content = language[591];
                        
            this.exportXmlCheck.Content = language[594];
            this.xmlExpander.Header = language[595];

            this.cbFtpExport.Content = language[596];
            this.expFtp.Header = language[597];
            #endregion
            #region others
            this.rootXmlLabel.Content = language[1040];
            this.subRootLabel.Content = language[1041];
            this.cbOneXmlFilePerSampling.Content = language[1042];
            this.cbStartFileNameWithProjectName.Content = language[1043];
            this.textInputBox.Content = language[1050];
            this.browseForXmlLabel.Content = language[1060];
            #endregion
            #region toolTip
            //StandardToolbar
            this.saveButtonXml.ToolTip = language[240];
            this.runButtonXml.ToolTip = language[250];
            this.selectAllButtonXml.ToolTip = language[260];
            this.deleteButtonXml.ToolTip = language[270];
            this.advancedButton.ToolTip = language[280];
            this.trendTypButton.ToolTip = language[291];
            //Amount of filter tags
            lblNumberOfFilterTagsText.Content = language[12010];
            #endregion
            #region Dialogs
            this.xmlDialogFilter    = language[300];
            this.xmlOpenDialog      = language[310];
            this.newProject         = language[320];

            this.txtDialogFilter    = language[330];
            this.txtOpenDialog      = language[340];

            this.saveProjectExit    = language[388];
            this.saveProjectExitHeader = language[389];

            this.saveProjectAsHeader = language[390];
            #endregion
            #region List view
            this.newProjectMenuItem.Header = language[5200];
            this.pasteMenuItem.Header = language[5100];


            this.selectAllMenuItem.Header = language[5300];
            this.unSelectAllMenuItem.Header = language[5400];
            this.samplePeriodMenuItem.Header = language[5500];
            #endregion
            #region Notifiers
            this.advancedSettingsNotifier   = language[7000];
            this.xmlFileLoadedNotifier      = language[7001];
            this.projectSavedNotifier       = language[7002];

            this.allTagsClearedNotifier     = language[7003];
            this.textFileOpenedNotifier     = language[7004];

            this.tagAddedNotifier           = language[7005];

            this.textFileCheckNotifier      = language[7006];
            this.textFileUnCheckNotifier    = language[7007];

            this.consoleCheckNotifier       = language[7008];
            this.consoleUnCheckNotifier     = language[7009];

            this.sqlCheckNotifier           = language[7010];
            this.sqlUnCheckNotifier         = language[7011];

            this.odbcCheckNotifier          = language[7012];
            this.odbcUnCheckNotifier        = language[7013];

            this.allTagsSelectedNotifier    = language[7014];
            this.followingTagsDeletedNotifier = language[7015];

            this.sampleAtStartUpNotifier    = language[7016];
            this.sampleNotAtStartUpNotifier = language[7017];

            this.unSelectedNotifier         = language[7018];
            this.projectStartedNotifier     = language[7019];
            this.closedNotifier             = language[7020];
            #endregion
            #region StatusBar
            this.newProStatus               = language[7035];
            this.openProStatus              = language[7036];
            this.saveProStatus              = language[7037];
            this.runStatus                  = language[7038];
            this.selectStatus               = language[7039];
            this.deleteStatus               = language[7040];
            this.advancedStatus             = language[7041];
            this.trendStatus                = language[7043];
            #endregion

            this.SetToFilterTag.ToolTip = language[12007];
            this.MatchedByFilter.ToolTip = language[12001];
            this.SetToFilterMenuItem.Header = language[12007];

            #region Clear combo boxes
            // The combo boxes are cleared first, so calling LoadText again to switch language does
            // not duplicate entries.
            this.InputBox1.Items.Clear();
            this.cmbConsoleErrorOptions.Items.Clear();
            this.InputBox2.Items.Clear();
            this.cmbTextErrorOptions.Items.Clear();
            this.InputBox3.Items.Clear();
            this.InputBox4.Items.Clear();
            this.InputBox5.Items.Clear();
            #endregion
            #region Console
            // Each combo lists output placeholders. IncludeOutputOption inserts the part from the
            // first "{" of the chosen entry into the matching format box, and an entry without "{"
            // inserts nothing.
            this.InputBox1.Items.Add(language[10070]);
            this.InputBox1.Items.Add(language[1000]);
            this.InputBox1.Items.Add(language[1100]);
            this.InputBox1.Items.Add(language[1200]);
            this.InputBox1.Items.Add(language[1300]);
            this.InputBox1.Items.Add(language[1400]);
            this.InputBox1.Items.Add(language[1500]);
            this.InputBox1.Items.Add(language[1600]);
            this.InputBox1.Items.Add(language[1700]);
            this.InputBox1.Items.Add(language[1702]);
            this.InputBox1.Items.Add(language[1704]);
            this.InputBox1.Items.Add(language[1705]);
            this.InputBox1.Items.Add(language[1706]);

            // Selecting index 0 raises SelectionChanged, which reaches IncludeOutputOption with
            // the first entry.
            this.InputBox1.SelectedIndex = 0;

            this.cmbConsoleErrorOptions.Items.Add(language[10070]);
            this.cmbConsoleErrorOptions.Items.Add(language[1000]);
            this.cmbConsoleErrorOptions.Items.Add(language[1100]);
            this.cmbConsoleErrorOptions.Items.Add(language[1200]);
            this.cmbConsoleErrorOptions.Items.Add(language[1300]);
            this.cmbConsoleErrorOptions.Items.Add(language[1400]);
            // The error combos use the same digit-swapped texts as the error labels, and they omit
            // the value and quality entries.
            this.cmbConsoleErrorOptions.Items.Add(language[1700].Replace('7', '5'));
            this.cmbConsoleErrorOptions.Items.Add(language[1702].Replace('8', '6'));
            this.cmbConsoleErrorOptions.Items.Add(language[1704].Replace("10", "8"));
            this.cmbConsoleErrorOptions.Items.Add(language[1705].Replace("11", "9"));
            this.cmbConsoleErrorOptions.Items.Add(language[1706].Replace("12", "10"));

            this.cmbConsoleErrorOptions.SelectedIndex = 0;
            #endregion
            #region Textfile
            this.InputBox2.Items.Add(language[10070]);
            this.InputBox2.Items.Add(language[1000]);
            this.InputBox2.Items.Add(language[1100]);
            this.InputBox2.Items.Add(language[1200]);
            this.InputBox2.Items.Add(language[1300]);
            this.InputBox2.Items.Add(language[1400]);
            this.InputBox2.Items.Add(language[1500]);
            this.InputBox2.Items.Add(language[1600]);
            this.InputBox2.Items.Add(language[1700]);
            this.InputBox2.Items.Add(language[1702]);
            this.InputBox2.Items.Add(language[1704]);
            this.InputBox2.Items.Add(language[1705]);
            this.InputBox2.Items.Add(language[1706]);

            this.InputBox2.SelectedIndex = 0;

            this.cmbTextErrorOptions.Items.Add(language[10070]);
            this.cmbTextErrorOptions.Items.Add(language[1000]);
            this.cmbTextErrorOptions.Items.Add(language[1100]);
            this.cmbTextErrorOptions.Items.Add(language[1200]);
            this.cmbTextErrorOptions.Items.Add(language[1300]);
            this.cmbTextErrorOptions.Items.Add(language[1400]);
            this.cmbTextErrorOptions.Items.Add(language[1700].Replace('7', '5'));
            this.cmbTextErrorOptions.Items.Add(language[1702].Replace('8', '6'));
            this.cmbTextErrorOptions.Items.Add(language[1704].Replace("10", "8"));
            this.cmbTextErrorOptions.Items.Add(language[1705].Replace("11", "9"));
            this.cmbTextErrorOptions.Items.Add(language[1706].Replace("12", "10"));

            this.cmbTextErrorOptions.SelectedIndex = 0;
            #endregion
            #region SQL
            this.InputBox3.Items.Add(language[10070]);
            this.InputBox3.Items.Add(language[1000]);
            this.InputBox3.Items.Add(language[1100]);
            this.InputBox3.Items.Add(language[1200]);
            this.InputBox3.Items.Add(language[1300]);
            this.InputBox3.Items.Add(language[1400]);
            this.InputBox3.Items.Add(language[1500]);
            this.InputBox3.Items.Add(language[1600]);
            this.InputBox3.Items.Add(language[1700]);
            this.InputBox3.Items.Add(language[1702]);
            this.InputBox3.Items.Add(language[1704]);
            this.InputBox3.Items.Add(language[1705]);
            this.InputBox3.Items.Add(language[1706]);
            this.InputBox3.SelectedIndex = 0;
            #endregion
            #region ODBC
            this.InputBox4.Items.Add(language[10070]);
            this.InputBox4.Items.Add(language[1000]);
            this.InputBox4.Items.Add(language[1100]);
            this.InputBox4.Items.Add(language[1200]);
            this.InputBox4.Items.Add(language[1300]);
            this.InputBox4.Items.Add(language[1400]);
            this.InputBox4.Items.Add(language[1500]);
            this.InputBox4.Items.Add(language[1600]);
            this.InputBox4.Items.Add(language[1700]);
            this.InputBox4.Items.Add(language[1702]);
            this.InputBox4.Items.Add(language[1704]);
            this.InputBox4.Items.Add(language[1705]);
            this.InputBox4.Items.Add(language[1706]);
            this.InputBox4.SelectedIndex = 0;
            #endregion
            #region XML
            this.InputBox5.Items.Add(language[10070]);
            this.InputBox5.Items.Add(language[1000]);
            this.InputBox5.Items.Add(language[1100]);
            this.InputBox5.Items.Add(language[1200]);
            this.InputBox5.Items.Add(language[1300]);
            this.InputBox5.Items.Add(language[1400]);
            this.InputBox5.Items.Add(language[1500]);
            this.InputBox5.Items.Add(language[1600]);
            this.InputBox5.Items.Add(language[1700]);
            this.InputBox5.Items.Add(language[1702]);
            this.InputBox5.Items.Add(language[1704]);
            this.InputBox5.Items.Add(language[1705]);
            this.InputBox5.Items.Add(language[1706]);
            this.InputBox5.SelectedIndex = 0;
            #endregion
            #region Input Validator
            // The validator comes from the wrapping element's DataContext set in XAML. Update and
            // defaultSamplePeriod_KeyUp use it, so they depend on this line having run.
            textBoxValidator = (InputValidator)wrapTextBox.DataContext;
            textBoxValidator.setLanguage(language);
            #endregion

            LocalizeRemoteExporters();
        }

        /// <summary>
        /// The FTP exporter control is cast to IRemoteExporters so it can receive the same
        /// dictionary.
        /// </summary>
        private void LocalizeRemoteExporters()
        {
            ((IRemoteExporters)this.ftpExporter).Localize(this.language);
        }
        #endregion

        #region Observer Methods
        /// <summary>
        /// The argument must implement IObserver, or the cast throws. Duplicate registrations are
        /// not filtered out, so the same observer added twice is notified twice.
        /// </summary>
        public void AddObserver(object o)
        {
            this.observers.Add((IObserver)o);
        }

        /// <summary>
        /// Iterates the live list, so an observer that adds observers during Update causes an
        /// InvalidOperationException from the enumerator.
        /// </summary>
        public void NotifyObservers(object o)
        {
            foreach (IObserver observer in this.observers)
            {
                observer.Update(o);
            }
        }

        #endregion

        #region Get/Set Methods
        /// <summary>
        /// Sets any XML tags file for the instance
        /// </summary>
        /// <param name="tags">A datatable contaning all tags that should be saved to XML</param>
        public void SetTagsToSave(DataTable tags)
        {

            // IsDemo stays false within the shown code, so this limit branch is skipped.
            if(IsDemo && tags.Rows.Count > 2)
            {
                Dialogs.ShowInformation(language[396]);
                return;
            }

            tagsToSave = tags;
            // The list view is bound to a table instance, so it is bound to the new one.
            BindingOperations.SetBinding(this.tags, ItemsControl.ItemsSourceProperty, new Binding() { Source = tagsToSave, Mode = BindingMode.OneWay });
            // Refreshes the counter only. Modified is not called, so Title does not gain an
            // asterisk.
            UpdateTagCounter(tagsToSave.Rows.Count);
        }


        /// <summary>
        /// Creates a new datatable with all properties (used in QuickLoop)
        /// </summary>
        /// <returns>A datatable with properties</returns>
        public DataTable GetProperties()
        {
            // Builds a one-row table whose columns mirror the names SetProperties reads. Rows.Add
            // fills values by position, so the value list below must keep exactly the same order
            // and count as the columns.
            DataTable properties = new DataTable("Properties");
            #region Adds all columns
            #region Advanced
            properties.Columns.Add("ArrayBoundaryCharacter", typeof(string));
            properties.Columns.Add("ArrayBoundaryCharacterIndex", typeof(string));
            properties.Columns.Add("Threads", typeof(string));
            properties.Columns.Add("Timeout", typeof(string));
            properties.Columns.Add("DefaultOpcClientSettings", typeof(string));
            properties.Columns.Add("OpcDisableAsynchronousReads", typeof(string));
            properties.Columns.Add("ArrayLimit", typeof(string));
            // These two debug columns, and the error columns for ODBC, SQL and XML, are always
            // written as false and "". The UI has no inputs for them.
            properties.Columns.Add("DebugDontSampleOPCServers", typeof(bool));
            properties.Columns.Add("DebugViewAllTagsToBeSampled", typeof(bool));
            #endregion
            #region console
            properties.Columns.Add("ExportConsole", typeof(bool));
            properties.Columns.Add("ExportConsoleFormat", typeof(string));
            properties.Columns.Add("ExportConsoleError", typeof(bool));
            properties.Columns.Add("ExportConsoleErrorFormat", typeof(string));
            #endregion
            #region odbc
            properties.Columns.Add("ExportODBC", typeof(bool));
            properties.Columns.Add("ExportODBCConnectionString", typeof(string));
            properties.Columns.Add("ExportODBCFormat", typeof(string));
            properties.Columns.Add("ExportODBCError", typeof(bool));
            properties.Columns.Add("ExportODBCErrorFormat", typeof(string));
            #endregion
            #region sql
            properties.Columns.Add("ExportSQL", typeof(bool));
            properties.Columns.Add("ExportSQLConnectionString", typeof(string));
            properties.Columns.Add("ExportSQLFormat", typeof(string));
            properties.Columns.Add("ExportSQLError", typeof(bool));
            properties.Columns.Add("ExportSQLErrorFormat", typeof(string));
            #endregion
            #region textfile
            properties.Columns.Add("ExportTextFile", typeof(bool));
            properties.Columns.Add("ExportTextFileFileName", typeof(string));
            properties.Columns.Add("ExportTextFileFormat", typeof(string));
            properties.Columns.Add("ExportTextFileHeader", typeof(string));
            properties.Columns.Add("ExportTextFileHeaderActive", typeof(bool));
            properties.Columns.Add("ExportTextFileError", typeof(bool));
            properties.Columns.Add("ExportTextFileErrorFormat", typeof(string));
            #endregion
            #region misc
            properties.Columns.Add("TagListXMLFileName", typeof(string));
            properties.Columns.Add("ExportConsoleDecimalSymbol", typeof(string));
            properties.Columns.Add("SampleAtStartup", typeof(bool));
            properties.Columns.Add("ExportXML", typeof(bool));
            properties.Columns.Add("ExportXMLFormat", typeof(string));
            properties.Columns.Add("ExportXMLFolderName", typeof(string));
            properties.Columns.Add("ExportXMLRoot", typeof(string));
            properties.Columns.Add("ExportXmlSubRoot", typeof(string));
            properties.Columns.Add("ExportXMLError", typeof(bool));
            properties.Columns.Add("ExportXMLErrorFormat", typeof(string));
            properties.Columns.Add("OneXmlFilePerSampling", typeof(bool));
            properties.Columns.Add("StartFileNameWithProjectName", typeof(bool));
            properties.Columns.Add("StartSamplingAt", typeof(string));
            properties.Columns.Add("Offset", typeof(string));
            properties.Columns.Add("DebugLog", typeof(bool));
            properties.Columns.Add("ProjectLocked", typeof(bool));
            #endregion
            #endregion
            // The header text is stored only when the header checkbox is ticked; otherwise an
            // empty string is written while the active flag records false.
            string textFileHeader = "";
            if (CheckHeaderActive.IsChecked.Value == true)
                textFileHeader = exportTextFileHeader.Text;

            properties.Rows.Add(
                #region Advanced    
                this.arrayBoundChar,
                this.arrayBoundCharIndex,
                this.threads,
                this.timeout,
                this.opcDisableAutomaticSubscriptions,
                this.opcDisableAsynchronousReads,
                this.arrayLimit,         
                false, 
                false, 
                #endregion
                #region console
                this.checkConsole.IsChecked, 
                this.consoleBox.Text,
                this.cbConsoleError.IsChecked,
                this.txtConsoleError.Text,
                #endregion
                #region odbc
                this.exportODBCCheck.IsChecked, 
                this.ODBCConnectionBox.Text,            
                this.ODBCInsertBox.Text,
                false,
                "",
                #endregion
                #region sql
                this.exportSQLCheck.IsChecked,
                this.SQLConnectionBox.Text,
                this.SQLInsertBox.Text,
                false,
                "",
                #endregion
                #region textfile
                this.checkTextFile.IsChecked, 
                this.textFilePath.Text,
                this.exprotTextFileBox.Text,
                textFileHeader,
                this.CheckHeaderActive.IsChecked.Value,
                this.cbTextError.IsChecked,
                this.txtTextError.Text,
                #endregion
                #region misc
                this.projectFilePath.Replace("*", ""),             
                this.decimalSymbol,
                this.startUpSampleCheck.IsChecked,     
                this.exportXmlCheck.IsChecked, 
                this.exprotXmlFileBox.Text,
                this.xmlFilePath.Text,
                this.rootXmlBox.Text,
                this.txtSubRoot.Text,
                false, 
                "",
                this.cbOneXmlFilePerSampling.IsChecked,
                this.cbStartFileNameWithProjectName.IsChecked,
                this.firstSampleAtTextBox,
                this.offset,
                this.cbDebugLog.IsChecked,
                this.IsEnabled
                #endregion
                );

            return properties;
        }
        #endregion

        #region Clicked handling
        /// <summary>
        /// Save's result is ignored here; on failure Save has already shown a warning.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void clear_Click(object sender, RoutedEventArgs e)
        {
            // Clear empties the bound table in place, so the list view updates without rebinding.
            tagsToSave.Clear();
            this.NotifyObservers("StatusBar" + allTagsClearedNotifier);
            Modified();
        }

        /// <summary>
        /// CheckFileExists is false, so the user may name a file that does not exist yet. openTxt
        /// runs only when the dialog is confirmed.
        /// </summary>
        private void openTextFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                CheckFileExists = false,
                Filter = txtDialogFilter,
                Title = txtOpenDialog
            };
            openFileDialog.FileOk += new CancelEventHandler(openTxt);
            openFileDialog.ShowDialog();
        }

        /// <summary>
        /// Handler method for when a text file for output has been selected
        /// </summary>
        public void openTxt(object sender, CancelEventArgs e)
        {
            // The sender must be the OpenFileDialog that raised FileOk, because its FileName is
            // read directly.
            textFilePath.Text = ((OpenFileDialog)sender).FileName;
            this.NotifyObservers("StatusBar" + ((OpenFileDialog)sender).FileName + " " + textFileOpenedNotifier);
            Modified();
        }

        private void btnXmlOutputDirectoryn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = folderDialog.ShowDialog();
            // On cancel the previous path is kept, but Modified still runs whatever the dialog
            // result.
            xmlFilePath.Text = result == System.Windows.Forms.DialogResult.OK ? folderDialog.SelectedPath : xmlFilePath.Text;
            Modified();
        }

        /// <summary>
        /// Same pattern as openTxt, but it fills the XML output path from a file dialog's FileName.
        /// </summary>
        public void OpenXmlOutput(object sender, CancelEventArgs e)
        {
            xmlFilePath.Text = ((OpenFileDialog)sender).FileName;
            this.NotifyObservers("StatusBar" + ((OpenFileDialog)sender).FileName);
            Modified();
        }

        /// <summary>
        /// Adds a filter row using the current default sample period and the shared machine name.
        /// Selected is left null. Adding the row asks observers to revalidate the license and marks
        /// the project modified.
        /// </summary>
        public void InsertFilterTag(string opcServer, string itemId)
        {
            if (FilterTagAlreadyExist(opcServer, itemId))
            {
                return;
            }

            tagsToSave.Rows.Add(opcServer, itemId, defaultSamplePeriod.Text, null, machineName, DefinitionType.Filter);
            this.NotifyObservers(ValidateLicense.Default);
            Modified();
        }

        /// <summary>
        /// Matches on server and tag name only, ignoring machine name. The duplicate message box is
        /// shown from inside this check, so callers only need to stop.
        /// </summary>
        public bool FilterTagAlreadyExist(string opcServer, string itemId)
        {
            foreach (DataRowView view in tags.Items)
            {
                string server = view.Row["Server"].ToString();
                string tagName = view.Row["TagName"].ToString();
                if (opcServer == server && tagName == itemId)
                {
                    MessageBox.Show(
                        language[12008], language[12009], MessageBoxButton.OK,
                        MessageBoxImage.Information, MessageBoxResult.OK);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Treats a pasted list item like a single-item drop. Its Tag is expected to hold an
        /// OpcTagListViewItemModel.
        /// </summary>
        public void PasteListViewItem(ListViewItem listViewItem)
        {
            OpcTagListViewItemModel opcTagItem = listViewItem.Tag as OpcTagListViewItemModel;
            AddTagToSample(new OpcTagListViewItemModel[] { opcTagItem });
        }

        /// <summary>
        /// The drop effect is recomputed from the current keys. Copy and Move both add copies of
        /// the dragged items to the table, and None adds nothing.
        /// </summary>
        private void Tags_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            MakeDropEffect(e);
            if (e.Effects == DragDropEffects.Copy || e.Effects == DragDropEffects.Move)
            {
                // The payload is read under the full type name of the model array, the same format
                // CanLoadData checks for.
                OpcTagListViewItemModel[] opcTagItems = e.Data.GetData(typeof(OpcTagListViewItemModel[]).FullName) as OpcTagListViewItemModel[];
                AddTagToSample(opcTagItems);
            }
        }

        private void Tags_DragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
            MakeDropEffect(e);
        }

        /// <summary>
        /// DragOver repeats the DragEnter logic so the cursor follows modifier keys pressed during
        /// the drag.
        /// </summary>
        private void Tags_DragOver(object sender, DragEventArgs e)
        {
            Tags_DragEnter(sender, e);
        }

        /// <summary>
        /// Chooses the effect in priority order: no usable data or Alt gives None. Ctrl gives Copy
        /// if the source allows it, and Shift gives Move if allowed. With no modifier, Move is
        /// preferred over Copy, and None is used if neither is allowed.
        /// </summary>
        private void MakeDropEffect(DragEventArgs e)
        {
            if (!CanLoadData(e.Data))
            {
                e.Effects = DragDropEffects.None;
            }
            else if ((e.KeyStates & DragDropKeyStates.AltKey) == DragDropKeyStates.AltKey)
            {
                e.Effects = DragDropEffects.None;
            }
            else if ((e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey &&
                     (e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else if ((e.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey &&
                     (e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move)
            {
                e.Effects = DragDropEffects.Move;
            }
            else if ((e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move)
            {
                e.Effects = DragDropEffects.Move;
            }
            else if ((e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private bool CanLoadData(IDataObject source)
        {
            return source.GetDataPresent(typeof(OpcTagListViewItemModel[]));
        }

        /// <summary>
        /// Works in two passes: it first scans every dragged item against the existing rows, and
        /// only if none is a duplicate does it add them all. A single duplicate therefore cancels
        /// the whole batch.
        /// </summary>
        private void AddTagToSample(OpcTagListViewItemModel[] opcTagItems)
        {
            if (IsDemo && tagsToSave.Rows.Count > 2)
            {
                Dialogs.ShowInformation(language[396]);
                return;
            }

            DefinitionType definitionType = DefinitionType.UserDefined;
            foreach (OpcTagListViewItemModel opcTagItem in opcTagItems)
            {
                foreach (DataRowView view in tags.Items)
                {
                    // Rows are compared by "server.item" plus machine name. For example, ServerID
                    // "S" with ItemID "A.B" gives "S.A.B". The first duplicate found is reported
                    // to observers with the "AlreadySet" prefix.
                    string serverAndTag = view.Row["Server"] + "." + view.Row["TagName"];
                    if (serverAndTag == opcTagItem.ServerID + "." + opcTagItem.ItemID &&
                        MachineName.ToString() == view.Row["MachineName"].ToString())
                    {
                        this.NotifyObservers("AlreadySet" + serverAndTag);
                        return;
                    }
                }
            }

            foreach (OpcTagListViewItemModel opcTagItem in opcTagItems)
            {
                // Every added row uses the current text of defaultSamplePeriod as its sample
                // period and is marked UserDefined.
                tagsToSave.Rows.Add(opcTagItem.ServerID, opcTagItem.ItemID, defaultSamplePeriod.Text, null, machineName, definitionType);
            }

            this.NotifyObservers("StatusBar" + tagAddedNotifier + " " + Title.Replace("*", ""));
            // Adding rows asks observers to revalidate the license, as do inserting filter tags
            // and deleting tags.
            this.NotifyObservers(ValidateLicense.Default);
            Modified();
        }

        /// <summary>
        /// Each output checkbox pair follows the same pattern: enable and expand the matching
        /// expander, post a status message and mark the project modified. These handlers also fire
        /// when SetProperties assigns IsChecked, where Modified is suppressed.
        /// </summary>
        private void checkTextFile_Checked(object sender, RoutedEventArgs e)
        {
            textExpander.IsEnabled = true;
            textExpander.IsExpanded = true;
            this.NotifyObservers("StatusBar" + textFileCheckNotifier);
            Modified();
        }

        private void checkTextFile_Unchecked(object sender, RoutedEventArgs e)
        {
            textExpander.IsEnabled = false;
            textExpander.IsExpanded = false;
            this.NotifyObservers("StatusBar" + textFileUnCheckNotifier);
            Modified();
        }

        private void checkConsole_Checked(object sender, RoutedEventArgs e)
        {
            consoleExpander.IsEnabled = true;
            consoleExpander.IsExpanded = true;
            this.NotifyObservers("StatusBar" + consoleCheckNotifier);
            Modified();
        }

        private void checkConsole_Unchecked(object sender, RoutedEventArgs e)
        {
            consoleExpander.IsEnabled = false;
            consoleExpander.IsExpanded = false;
            this.NotifyObservers("StatusBar" + consoleUnCheckNotifier);
            Modified();
        }

        private void exportSQLCheck_Checked(object sender, RoutedEventArgs e)
        {
            sqlExpander.IsEnabled = true;
            sqlExpander.IsExpanded = true;
            this.NotifyObservers("StatusBar" + sqlCheckNotifier);
            Modified();
        }

        private void exportSQLCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            sqlExpander.IsEnabled = false;
            sqlExpander.IsExpanded = false;
            this.NotifyObservers("StatusBar" + sqlUnCheckNotifier);
            Modified();
        }

        private void exportODBCCheck_Checked(object sender, RoutedEventArgs e)
        {
            odbcExpander.IsEnabled = true;
            odbcExpander.IsExpanded = true;
            this.NotifyObservers("StatusBar" + odbcCheckNotifier);
            Modified();
        }

        private void exportODBCCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            odbcExpander.IsEnabled = false;
            odbcExpander.IsExpanded = false;
            this.NotifyObservers("StatusBar" + odbcUnCheckNotifier);
            Modified();
        }

        /// <summary>
        /// Opens the advanced settings window
        /// </summary>
        private void advanced_Click(object sender, RoutedEventArgs e)
        {
            // The array order must match the string[] branch of Update, because AdvancedWin
            // reports its edits back through that branch. The window is modeless, so Update may
            // run at any later time.
            AdvancedWin advancedWin = new AdvancedWin(
                new string[]
                {
                    decimalSymbol,
                    arrayLimit,
                    arrayBoundChar,
                    arrayBoundCharIndex,
                    threads,
                    timeout,
                    opcDisableAutomaticSubscriptions.ToString(),
                    opcDisableAsynchronousReads.ToString()
                },
                Title.Replace("*", ""));
            advancedWin.setLanguage(language);
            advancedWin.addObserver(this);
            advancedWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            advancedWin.Show();
        }

        private void selectAllTags(object sender, RoutedEventArgs e)
        {
            // Focus is moved to the list so that keyboard shortcuts handled in tags_KeyUp apply
            // right away.
            tags.SelectAll();
            tags.Focus();
            this.NotifyObservers("StatusBar" + allTagsSelectedNotifier);
        }

        /// <summary>
        /// Deletes all selected tags from the project
        /// </summary>
        private void DeleteSelected(object sender, RoutedEventArgs e)
        {
            string deletedTags = string.Empty;
            // Iterates backwards because Delete removes the row from SelectedItems and shifts
            // later indices.
            for (int i = tags.SelectedItems.Count - 1; i >= 0; i--)
            {
                DataRowView view = (DataRowView)tags.SelectedItems[i];
                // Builds a leading-comma list, for example ",B,A" for selected A then B, and
                // Remove(0, 1) drops the first comma. Names appear in reverse selection order.
                deletedTags = deletedTags + "," + view["TagName"];
                view.Delete();
            }

            // Nothing is reported or marked modified when no row was selected.
            if (!string.IsNullOrEmpty(deletedTags))
            {
                this.NotifyObservers("StatusBar" + followingTagsDeletedNotifier + " " + deletedTags.Remove(0, 1));
                this.NotifyObservers(ValidateLicense.Default);
                Modified();
            }
        }

        public DataTable TagsToSave { get { return this.tagsToSave; } }

        private void tags_KeyUp(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so combinations such as Ctrl+Shift+V or
            // Ctrl+Shift+S are ignored. Paste only asks the observers, passing the title without
            // "*"; rows are not added here.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V)
            {
                if (IsDemo && tagsToSave.Rows.Count > 2)
                {
                    Dialogs.ShowInformation(language[396]);
                    return;
                }
                this.NotifyObservers("Paste" + Title.ToString().Replace("*", ""));
                Modified();
            }
            else if (e.Key == Key.Delete && sender == tags)
            {
                // The Delete key acts only when the event came from the tag list itself, so Delete
                // pressed inside text boxes does not remove tags.
                DeleteSelected(new object(), new RoutedEventArgs());
                Modified();
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.S)
            {
                this.NotifyObservers("SaveSolution");
            }
        }

        /// <summary>
        /// Setting the checkbox raises its Checked or Unchecked handler when the value changes,
        /// which posts a status message and marks the project modified.
        /// </summary>
        public void SetSampleAtStartup(bool sampleAtStartup)
        {
            startUpSampleCheck.IsChecked = sampleAtStartup;
        }

        private void StartupSampleCheck_Checked(object sender, RoutedEventArgs e)
        {
            this.NotifyObservers("StatusBar" + sampleAtStartUpNotifier);
            Modified();
        }

        private void startUpSampleCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            this.NotifyObservers("StatusBar" + sampleNotAtStartUpNotifier);
            Modified();
        }

        private void cbDebugLog_Changed(object sender, RoutedEventArgs e)
        {
            Modified();
        }

        private void DockableContent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            tags.Focus();
        }

        private void pasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (IsDemo && tagsToSave.Rows.Count > 2)
            {
                Dialogs.ShowInformation(language[396]);
                return;
            }
            this.NotifyObservers("Paste" + Title.Replace("*", ""));
            Modified();
        }

        /// <summary>
        /// Writes the project to projectFilePath. When a readable source file is set, filter rows
        /// are expanded into matched rows first. On success the asterisk is removed from Title; on
        /// failure a warning is shown and false is returned.
        /// </summary>
        public bool Save()
        {
            string xmlFile = projectFilePath.Replace("*", "");

            xmlHandler = new XMLHandler(xmlFile);
            DataTable dataTable = string.IsNullOrWhiteSpace(this.sourceFilePath) ||
                                  !File.Exists(this.sourceFilePath)
                ? this.tagsToSave
                : InsertMatchedByFilterTags(this.tagsToSave);
            if (xmlHandler.Save(dataTable, trendType))
            {
                Title = Title.Replace("*", "");
                this.NotifyObservers("StatusBar" + xmlFile + " " + projectSavedNotifier);
                return true;
            }
            else
            {
                //Could not save the resource file e.g. not enough write rights for the selected folder.
                Dialogs.ShowWarning(language[702] + " " + xmlFile);
                return false;
            }
        }
        /// <summary>
        /// Handler method for creating a new project
        /// </summary>
        public void saveNewProject(object sender, CancelEventArgs e)
        {
            // Builds a separate instance for the chosen file and creates its XML skeleton.
            // Observers receive the instance object itself, and then its empty table is saved to
            // the new file.
            InstanceWindow newProject = new InstanceWindow();
            newProject.Title = ((SaveFileDialog)sender).FileName;
            newProject.projectFilePath = ((SaveFileDialog)sender).FileName;
            newProject.LoadText(this.language);

            newProject.xmlHandler = new XMLHandler(newProject.Title);
            newProject.xmlHandler.CreateBasicXml();
            NotifyObservers(newProject);
            newProject.Save();
            // Refreshes this instance's counter, not the new project's.
            UpdateTagCounter(tagsToSave.Rows.Count);
        }

        /// <summary>
        /// Handler for when a new project is to be created
        /// </summary>
        public void newProjectClick(object sender, EventArgs e)
        {
            // OverwritePrompt asks before replacing an existing file. saveNewProject runs only
            // after the user confirms.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = xmlDialogFilter,
                Title = newProject,
                OverwritePrompt = true
            };
            saveFileDialog.FileOk += new CancelEventHandler(saveNewProject);
            saveFileDialog.ShowDialog();
        }


        public void SaveAs()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = xmlDialogFilter,
                Title = saveProjectAsHeader,
                OverwritePrompt = true
            };
            saveFileDialog.FileOk += new CancelEventHandler(saveAsDialog_FileOk);
            saveFileDialog.ShowDialog();
        }

        /// <summary>
        /// Handler method for saving a copy of the project to another XML file
        /// </summary>
        public void saveAsDialog_FileOk(object sender, CancelEventArgs e)
        {
            // The copy is written to the new file name; this instance keeps its own path and
            // title.
            SaveCopy(((SaveFileDialog)sender).FileName);
            UpdateTagCounter(tagsToSave.Rows.Count);
        }

        private void unSelectAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            tags.UnselectAll();
            tags.Focus();
            this.NotifyObservers("StatusBar" + unSelectedNotifier);
        }

        /// <summary>
        /// Asks observers to validate and relies on the reply arriving through Update as a
        /// LicenseValidated before this call returns. A null field means no reply has ever arrived.
        /// When the engine cannot run, license management is offered and the run is still refused.
        /// </summary>
        private bool CheckLicense()
        {
            this.NotifyObservers(ValidateLicense.Default);
            if (null == this.lastLicenseValidatedEvent)
            {
                MessageBox.Show("Can not perform license check. Project will not be started.",
                                "License Check",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                return false;
            }

            if (this.lastLicenseValidatedEvent.CanRunEngine)
            {
                return true;
            }
            
            this.lastLicenseValidatedEvent.ManageLicense();
            this.NotifyObservers(ValidateLicense.Default);
            return false;
        }

        /// <summary>
        /// Handler methof for when the run button is clicked
        /// </summary>
        private void runButtonXml_Click(object sender, RoutedEventArgs e)
        {
            // Validate if the license has already been set. This method will update 
            // license label in main window.            
            this.NotifyObservers("ISOKTORUN");

            // Order matters: the license is checked first, then the project is saved and observers
            // are told to save their registry XML, and only then is the engine started. Save's
            // result is not checked before the engine starts.
            try
            {
                if (!CheckLicense())
                {
                    return;
                }

                this.Save();
                this.NotifyObservers("SaveRegXml");

                // A project with no output target enabled is not started, though it has already
                // been saved.
                if (!HasWorkToDo())
                {
                    MessageBox.Show("No export configured. Nothing to do.", "Run", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The engine receives Title, which is usually the shortened project name rather
                // than the full path.
                EngineHandler.ExecuteEngine(Title);
            }
            catch(Exception ae)
            {
                MainWindow.ReportCrash(ae, string.Format("Starting QuickLoop project '{0}' manually", this.Title));
            }
            // This status line is reached after a successful start or a caught exception, but not
            // after the early returns above.
            this.NotifyObservers("StatusBar" + projectStartedNotifier + " " + Title.Replace("*", ""));
        }

        /// <summary>
        /// True when at least one of the six output checkboxes is ticked. Value throws if any
        /// checkbox holds an indeterminate null state.
        /// </summary>
        private bool HasWorkToDo()
        {
            return checkConsole.IsChecked.Value  || 
                   checkTextFile.IsChecked.Value ||
                   exportXmlCheck.IsChecked.Value   || 
                   exportSQLCheck.IsChecked.Value   ||
                   exportODBCCheck.IsChecked.Value  ||
                   cbFtpExport.IsChecked.Value;            
        }

        //Gets IsAdmin object (check for special rights)
        private bool isAdmin()
        {
            // Tests whether the current Windows identity belongs to the built-in Administrators
            // role.
            return (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator));      
        }

        /// <summary>
        /// Property for setting the path to the Solution XML file
        /// </summary>
        public string SolutionPath { get { return this.solutionPath; } set { this.solutionPath = value; } }
        #endregion

        #region List view
        #region SamplePeriodMenuItem

        /// <summary>
        /// Opens the editor preset with the first selected row's period. SamplePeriodWin reports
        /// back through Update's NewSamplePeriod branch, which applies the value to every selected
        /// row.
        /// </summary>
        private void samplePeriodMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (tags.SelectedItem == null)
                return;

            string samplePeriod = ((System.Data.DataRowView)(tags.SelectedItem))["SamplePeriod"].ToString();
            SamplePeriodWin samplePer = new SamplePeriodWin(language, samplePeriod);
            samplePer.AddObserver(this);
            samplePer.Show();
        }
        #endregion
        #region Tags Unloaded
        private void tags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the first selected row to decide whether the make-filter controls are enabled.
            if (tags.SelectedIndex >= 0)
                this.EnableControlsToMakeTagAFilter(tags.SelectedIndex);
            //In case the focus isn't inside the tags when we're going to use the shortcut for sampleperiodchange
            tags.Focus();
            for (int i = 0; i < tags.SelectedItems.Count; i++)
            {
                DataRowView view = (DataRowView)tags.SelectedItems[i];
                if (!view["SamplePeriod"].ToString().Equals(((DataRowView)tags.SelectedItems[0])["SamplePeriod"].ToString()))
                {
                    break;
                }
                view["SamplePeriod"].ToString();
            }
            // Pulls the current source value of defaultSamplePeriod's Text binding into the box.
            this.defaultSamplePeriod.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        private void defaultSamplePeriod_KeyUp(object sender, KeyEventArgs e)
        {
            TimeSpan samPeriod = TimeSpan.Zero;
            // Applies only on Enter, when the validator reports valid input and the text parses as
            // a TimeSpan. For example, "1:30:00" is written as "00.01:30:00" in the dd.hh:mm:ss
            // format. Modified still runs on every key release.
            if( e.Key == Key.Return && textBoxValidator.getIsValid() && TimeSpan.TryParse(defaultSamplePeriod.Text, out samPeriod))
            {               
                foreach (object item in tags.SelectedItems)
                {
                    ((DataRowView)item)["SamplePeriod"] = samPeriod.ToString("dd\\.hh\\:mm\\:ss");
                }
            }
            Modified();
        }

        /// <summary>
        /// When the tab is closed, prompt the user if he wants to save it
        /// </summary>
        public void tags_Unloaded(object sender, RoutedEventArgs e)
        {
            // Prompts only when unsaved changes exist. alreadyUnLoaded keeps a second call from
            // showing the prompt again; any call that skips the prompt resets the flag.
            if (Title.Contains("*"))//If Title contains an asterisk, the project has been modified
            {
                if (sender is MainWindow && !alreadyUnLoaded)
                {

                    alreadyUnLoaded = true;
                    MessageBoxResult result = MessageBoxResult.None;
                    // A sender whose runtime type is exactly MainWindow gets Yes/No; a subclass of
                    // MainWindow gets Yes/No/Cancel.
                    if (sender.GetType() != typeof(MainWindow))
                        result = Dialogs.ShowYesNoCancel(saveProjectExit + " " + Title.Replace("*", "") + " ?",
                                                                MessageBoxImage.Question,
                                                                saveProjectExitHeader);
                    else
                        result = Dialogs.ShowYesNo(saveProjectExit + " " + Title.Replace("*", "") + " ?",
                                                    MessageBoxImage.Question,
                                                    saveProjectExitHeader);

                    if (MessageBoxResult.Yes == result)
                    {
                        //Save the tabpage to XML, still need to check for error (if not saved correctly)
                        Save();
                        this.NotifyObservers("StatusBar" + closedNotifier + " " + Title.Replace("*", ""));
                    }
                    else if (MessageBoxResult.No == result)
                    {
                        this.NotifyObservers("StatusBar" + closedNotifier + " " + Title.Replace("*", ""));
                    }
                    else
                    {
                        // Cancel asks the host to keep or restore this tab: an "AddAgain" message
                        // is sent, followed by this instance itself.
                        this.NotifyObservers("AddAgain");
                        this.NotifyObservers(this);
                    }
                }
                else
                {
                    this.alreadyUnLoaded = false;
                }
            }
            UpdateTagCounter(tagsToSave.Rows.Count);
        }
        #endregion
        #endregion
        #region Other Button clicks
        #region Enter/Leave

        /// <summary>
        /// Displays a helptext in the statusbar
        /// </summary>
        private void MouseOverButton(object sender, MouseEventArgs e)
        {
            // OriginalSource must be a Button, because the cast is outside the try block.
            Button button = (Button)e.OriginalSource;
            string StatusText = "";
            if (!mouseOverButton)
            {
                try
                {
                    // Known toolbar buttons map to localized status texts. Other buttons use their
                    // tooltip with "_" removed. A null tooltip throws inside the try and is
                    // ignored silently, so no message is sent.
                    switch (button.Name.ToString())
                    {
                        case "newProjectButton":
                            StatusText = newProStatus;
                            break;
                        case "openButtonXml":
                            StatusText = openProStatus;
                            break;
                        case "saveButtonXml":
                            StatusText = saveProStatus;
                            break;
                        case "runButtonXml":
                            StatusText = runStatus;
                            break;
                        case "selectAllButtonXml":
                            StatusText = selectStatus;
                            break;
                        case "deleteButtonXml":
                            StatusText = deleteStatus;
                            break;
                        case "advancedButton":
                            StatusText = advancedStatus;
                            break;
                        case "trendTypButton":
                            StatusText = trendStatus;
                            break;
                        default:
                            StatusText = button.ToolTip.ToString().Replace("_", "");
                            break;
                    }
                    this.NotifyObservers("MouseOver" + StatusText);
                }
                catch
                {

                }
                mouseOverButton = true;
            }
            else
            {
                this.NotifyObservers("MouseOver" + StatusText);
                mouseOverButton = true;
            }
        }

        /// <summary>
        /// Trims the path and extension of the project file from the title
        /// </summary>
        public string MakeTitleReadable()
        {
            // Example: "C:\Data\Tags.xml" has its last backslash at index 7, so Remove(0, 8)
            // leaves "Tags.xml", and removing ".xml" gives "Tags". Without a backslash the index
            // is -1 and nothing is removed. Replace is case-sensitive and strips every ".xml"
            // occurrence.
            string trimmedTitle = Title;
            int indexOfBackSlash = trimmedTitle.LastIndexOf("\\");
            trimmedTitle = Title.Remove(0, indexOfBackSlash + 1);
            Title = trimmedTitle.Replace(".xml", "");
            // The tooltip keeps the full path; informationButton_Click reads it to open the
            // project's folder.
            this.informationButton.ToolTip = projectFilePath;
            return Title;
        }

        /// <summary>
        /// Resets the status bar
        /// </summary>
        private void MouseLeftButton(object sender, MouseEventArgs e)
        {
            this.NotifyObservers("MouseLeft");
            mouseOverButton = false;
        }
        #endregion
        #region trendTypeClick

        /// <summary>
        /// Opens a new window for choosing the style of trending the data from OPC
        /// </summary>
        private void TrendTypeClick(object sender, RoutedEventArgs e)
        {
            // TrendWin reports back through Update's "TrendType", "NEWFIRSTSAMPLE" and "Offset"
            // branches, which replace trendType, firstSampleAtTextBox and offset.
            xmlHandler = new XMLHandler(projectFilePath);
            TrendWin frm = new TrendWin(language, trendType, Title.Replace("*", ""), firstSampleAtTextBox, offset);
            frm.addObserver(this);
            frm.Show();
        }
        #endregion
        #endregion


        /// <summary>
        /// Handler method for when the xml checkbox is checked
        /// </summary>
        private void exportXmlCheck_Checked(object sender, RoutedEventArgs e)
        {
            xmlExpander.IsExpanded = true;
            this.NotifyObservers("StatusBar" + this.exportXmlNotifier); // update statusbar
            Modified();
        }

        /// <summary>
        /// Handler method for when the xml checkbox is unchecked
        /// </summary>
        private void exportXmlCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            xmlExpander.IsExpanded = false;
            this.NotifyObservers("StatusBar" + this.notExportXmlNotifier); // update statusbar
            Modified();
        }

        private void cbFtpExport_Checked(object sender, RoutedEventArgs e)
        {
            // The FTP pair differs from the other outputs: it posts no status message, only
            // toggling the expander and marking the project modified.
            expFtp.IsExpanded = true;
            expFtp.IsEnabled = true;
            Modified();
        }

        private void cbFtpExport_Unchecked(object sender, RoutedEventArgs e)
        {
            expFtp.IsExpanded = false;
            expFtp.IsEnabled = false;
            Modified();
        }


        private void contentControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sent each time the tab's content gains focus, carrying the full path, including any
            // "*".
            this.NotifyObservers("AddToCache" + this.projectFilePath);
        }

        /// <summary>
        /// Saves the content of current project to another XML file
        /// e.g. Save as...
        /// </summary>
        /// <param name="title">The new project title e.g. "C:\\Tags2.xml"</param>
        public void SaveCopy(string title)
        {
            // The copy's tags are loaded from the file at projectFilePath, not from the in-memory
            // table, so edits that have not been saved are not part of the copy.
            InstanceWindow copy = new InstanceWindow();
            xmlHandler = new XMLHandler(projectFilePath);//projectFilePath not updated alongside title
            DataTable dataTable;
            try
            {
                xmlHandler.Load(copy.TagsToSave);
            }
            catch (Exception e)
            {
                // A read failure aborts the copy before any file is created.
                Dialogs.ShowError("XML Reading Error: " + e.Message);
                return;
            }
            copy.Title = title;
            copy.projectFilePath = title;
            copy.MakeTitleReadable();
            copy.LoadText(this.language);

            // The copy gets the same observers as this instance, so its later messages reach the
            // same host.
            foreach (IObserver observer in this.observers)
            {
                copy.AddObserver(observer);
            }

            dataTable = string.IsNullOrWhiteSpace(this.sourceFilePath) ||
                        !File.Exists(this.sourceFilePath)
                ? copy.tagsToSave
                : InsertMatchedByFilterTags(copy.tagsToSave);

            // The new file gets a fresh XML skeleton and is written with this instance's trend
            // type; the result of Save is not checked.
            xmlHandler = new XMLHandler(title);
            xmlHandler.CreateBasicXml();
            xmlHandler.Save(dataTable, trendType);

            NotifyObservers(copy);
        }


        /// <summary>
        /// Executes when the user changes the pre-selected string in the output option statement
        /// </summary>
        private void inputBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            this.OutputOptionSelection(sender, e);
        }

        /// <summary>
        /// Puts the actual output option from 'user defined options' to the active textbox
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">The event args</param>
        private void OutputOptionSelection(object sender, RoutedEventArgs e)
        {
            // The destination box is chosen by the combo's XAML Name, so renaming a combo box in
            // XAML breaks its mapping.
            ComboBox comboInput = sender as ComboBox;
            TextBox txtDestination = null;
            if (comboInput.Name == "InputBox1")
            {
                txtDestination = consoleBox;
            }
            else if (comboInput.Name == "cmbConsoleErrorOptions")
            {
                txtDestination = txtConsoleError;
            }
            else if (comboInput.Name == "InputBox2")
            {
                txtDestination = exprotTextFileBox;
            }
            else if (comboInput.Name == "cmbTextErrorOptions")
            {
                txtDestination = txtTextError;
            }
            else if (comboInput.Name == "InputBox3")
            {
                txtDestination = SQLInsertBox;
            }
            else if (comboInput.Name == "InputBox4")
            {
                txtDestination = ODBCInsertBox;
            }
            else if (comboInput.Name == "InputBox5")
            {
                txtDestination = exprotXmlFileBox;
            }
            this.IncludeOutputOption(comboInput, txtDestination);
        }

        /// <summary>Includes an output option into the textbox belonging to the input combo box</summary>
        /// <remarks>
        /// The cmbOutputOptionSource contains texts like 'My text {TagName}' the includion mechanism
        /// cut of the first part 'My text ' if we already have some defined text in the output option
        /// such a console we know we hav {Value} available so more text is boring.
        /// </remarks>
        /// <param name="cmbOutputOptionSource">Input contains the available output options</param>
        /// <param name="txtDestinationOutputOption">TextBox to be updated with an output option.</param>
        private void IncludeOutputOption(ComboBox cmbOutputOptionSource, TextBox txtDestinationOutputOption)
        {
            // Clearing the items in LoadText raises selection changes with no selected item, and
            // those stop here.
            if (cmbOutputOptionSource.SelectedItem == null)
            {
                return;
            }

            string outputOption = cmbOutputOptionSource.SelectedItem.ToString();

            int insertIndex = txtDestinationOutputOption.SelectionStart;
            // Only the part from the first "{" onward is inserted. For example, an entry "My text
            // {TagName}" inserts "{TagName}" at the caret, and the caret is placed just after it.
            int iCurlyBraceIndex = outputOption.IndexOf('{');

            if (iCurlyBraceIndex < 0)
            {
                // i.e. "Don't select any option...."
                return;
            }

            outputOption = outputOption.Substring(iCurlyBraceIndex);

            txtDestinationOutputOption.Text = txtDestinationOutputOption.Text.Insert(insertIndex, outputOption);
            txtDestinationOutputOption.SelectionStart = insertIndex + outputOption.Length;
            txtDestinationOutputOption.Focus();

            // Resetting to index 0 lets the same option be picked again and raises
            // SelectionChanged once more. That second pass inserts nothing when the first entry
            // has no "{".
            cmbOutputOptionSource.SelectedIndex = 0;
        }

        #region Other methods
        #region Drag&Drop
        /// <summary>
        /// The comparisons below use object reference equality between header content and header
        /// objects. They match because each clicked header's content is the same object assigned to
        /// the column's Header.
        /// </summary>
        private void GridHeaderMouseDown(object sender, MouseEventArgs e)
        {
            if (typeof(GridViewColumnHeader) != e.OriginalSource.GetType()) return;
            GridViewColumnHeader column = (GridViewColumnHeader)e.OriginalSource;
            if (column.Content == this.gridTag.Header)
            {
                SortDataTable(tagsToSave, "TagName");
            }
            else if (column.Content == this.gridSample.Header)
            {
                SortDataTable(tagsToSave, "SamplePeriod");
            }
            else if (column.Content == this.gridServer.Header)
            {
                SortDataTable(tagsToSave, "Server");
            }
        }

        /// <summary>
        /// Sorts the datatable used to generate the list with tags
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="sort"></param>
        private void SortDataTable(DataTable dataTable, string sort)
        {
            // Null or empty tables are left alone.
            if (dataTable == null)
                return;
            if (dataTable.Rows.Count <= 0)
                return;

            // Sorted rows are copied into a clone first, because clearing the original detaches
            // the rows that Select returned.
            DataTable tempTable = dataTable.Clone();
            DataRow[] sortedRows;
            // Sorting is ascending on the column's string values. Sample periods in the fixed
            // dd.hh:mm:ss form therefore sort in time order.
            sortedRows = dataTable.Select(null, sort);
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                object[] objArray = new object[dataTable.Columns.Count];
                for (int j = 0; j < dataTable.Columns.Count; j++)
                {
                    objArray[j] = sortedRows[i][j];
                }
                DataRow tempRow = tempTable.NewRow();
                tempRow.ItemArray = objArray;
                tempTable.Rows.Add(tempRow);
            }

            //Clears and copies the sorted datatable to the original datatable
            dataTable.Rows.Clear();
            for (int i = 0; i < tempTable.Rows.Count; i++)
            {
                object[] objArray = new object[dataTable.Columns.Count];
                for (int j = 0; j < dataTable.Columns.Count; j++)
                {
                    objArray[j] = tempTable.Rows[i][j];
                }
                DataRow tempRow = dataTable.NewRow();
                tempRow.ItemArray = objArray;
                dataTable.Rows.Add(tempRow);
            }
        }
        #endregion

        #region Modified methods

        #region xmlRoot modified method
        /// <summary>
        /// Method to check if the xml root provided by the user is well formated
        /// </summary>
        /// <param name="sender"></param>
        private void CheckXmlRootName(object sender, RoutedEventArgs e)
        {
            // Marks the project modified on every invocation. The root text is valid when it
            // parses as XML and every nesting level has at most one child element; for example
            // "<a><b/></a>" stays white, while "<a><b/><c/></a>" turns red.
            this.Modified();
            XContainer rootXmlElement;
            try
            {
                rootXmlElement = XElement.Parse(this.rootXmlBox.Text);
                this.rootXmlBox.Background = Brushes.White;
            }
            catch
            {
                this.rootXmlBox.Background = Brushes.Red;
                return;
            }
            while (rootXmlElement.Elements().Count() > 0)
            {
                if (rootXmlElement.Elements().Count() == 1)
                {
                    rootXmlElement = rootXmlElement.FirstNode as XElement;
                    Console.WriteLine(rootXmlElement);
                }
                else
                {
                    this.rootXmlBox.Background = Brushes.Red;
                    return;
                }
            }
        }
        #endregion

        #region xmlExport modified method
        /// <summary>
        /// Method for checking if the xml export is well formated
        /// </summary>
        /// <param name="sender"></param>
        private void CheckXmlExport(object sender, RoutedEventArgs e)
        {
            this.Modified();
            XElement temp;

            try
            {
                // Checks well-formedness only; the parsed element itself is not used.
                temp = XElement.Parse(this.exprotXmlFileBox.Text);
                exprotXmlFileBox.Background = Brushes.White;
            }
            catch
            {
                exprotXmlFileBox.Background = Brushes.Red;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// The tooltip, set by MakeTitleReadable, supplies the full project path. Its folder is
        /// started as a process, and the shell opens it as a directory; any failure is sent to
        /// crash reporting.
        /// </summary>
        private void informationButton_Click(object sender, EventArgs e)
        {
            if (this.informationButton.ToolTip == null)
            {
                return;
            }

            string projectPath = this.informationButton.ToolTip.ToString();
            if (string.IsNullOrEmpty(projectPath)) return;

            string projectFolder;
            try
            {
                projectFolder = Path.GetDirectoryName(projectPath);
            }
            catch (Exception ex)
            {
                MainWindow.ReportCrash(ex, "Unable to resolve project's folder",
                                           new object[] {"Project path: " + projectPath});
                return;
            }

            try
            {
                Process.Start(projectFolder);
            }
            catch (Exception ex)
            {
                MainWindow.ReportCrash(ex, "Unable to navigate to project's folder",
                                           new object[] {"Project path: " + projectPath});
            }

        }
        #endregion


        /// <summary>
        /// Each exporter's root element must carry an "Enabled" attribute, or the attribute lookup
        /// returns null and the Value access throws. Only FTP exporters are applied; other types
        /// are skipped.
        /// </summary>
        public void SetRemoteExporters(IEnumerable<RemoteExporter> remoteExporters)
        {
            foreach (RemoteExporter remoteExporter in remoteExporters)
            {
                XElement xElement = remoteExporter.Root;
                bool enabled = bool.Parse(xElement.Attribute("Enabled").Value);

                if (remoteExporter is FtpExporter)
                {
                    this.ftpExporter.Load(xElement);
                    this.cbFtpExport.IsChecked = enabled;
                }
            }
        }

        /// <summary>
        /// The list always holds exactly one entry: the FTP exporter built from the current control
        /// state.
        /// </summary>
        public IReadOnlyList<RemoteExporter> GetRemoteExporters()
        {
            List<RemoteExporter> remoteExporters = new List<RemoteExporter>();
            FtpExporter ftpExporter = this.GetFtpExporterXMLConent();
            remoteExporters.Add(ftpExporter);

            return remoteExporters.AsReadOnly();
        }

        private FtpExporter GetFtpExporterXMLConent()
        {
            XElement xData = this.ftpExporter.Save();

            // Add an attribute showing if the exporter is enabled.
            XAttribute xAttribute = new XAttribute("Enabled", this.cbFtpExport.IsChecked);
            xData.Add(xAttribute);

            FtpExporter ftpExporter = new FtpExporter(xData);
            return ftpExporter;
        }

        /// <summary>
        /// Removes every "*" from the title without saving.
        /// </summary>
        public void ClearTitle()
        {
            this.Title = this.Title.Replace("*", "");
        }

        /// <summary>
        /// Builds a new table with the same schema as the parameter and walks the rows in list view
        /// order. For each Filter row it first adds one MatchedByFilter row per match from the
        /// source tree, then the filter row itself. For example, a filter with two matches produces
        /// three rows.
        /// </summary>
        private DataTable InsertMatchedByFilterTags(DataTable tagsToSave)
        {
            DataTable dataTable = tagsToSave.Clone();
            Branch tree = this.LoadSourceFile();
            foreach (DataRowView view in tags.Items)
            {
                string server = view.Row["Server"].ToString();
                string tagDescription = view.Row["TagName"].ToString();
                string samplingPeriod = view.Row["SamplePeriod"].ToString();
                string type = view.Row["DefinitionType"].ToString();
                DefinitionType definitionType =
                    (DefinitionType)Enum.Parse(typeof(DefinitionType), type);
                if (definitionType == DefinitionType.Filter)
                {
                    FilterFunctions filterFunctions = new FilterFunctions();

                    IReadOnlyList<string> matches =
                        filterFunctions.SearchMatchedByFilterTag(
                            tagDescription,
                            tree);
                    foreach (string match in matches)
                    {
                        // Matches already present as user-defined rows are left out, so a tag
                        // never appears twice.
                        if (!this.IsFilterTagDuplicated(match))
                        {
                            dataTable.Rows.Add(
                                server,
                                match,
                                samplingPeriod,
                                null,
                                machineName,
                                DefinitionType.MatchedByFilter);
                        }
                    }
                }
                dataTable.Rows.Add(
                    server,
                    tagDescription,
                    samplingPeriod,
                    null,
                    machineName,
                    definitionType);
            }
            return dataTable;
        }

        /// <summary>
        /// Reads the source file on every call; each Save, SaveCopy and matched-tag view loads the
        /// tree again.
        /// </summary>
        private Branch LoadSourceFile()
        {
            TreeSourceFileLoader loader = new TreeSourceFileLoader {SourceFile = this.sourceFilePath, Branch = new Branch(true),};

            loader.Load();
            return loader.Branch;
        }

        private bool IsUserDefined(DataRowView view)
        {
            var type = view.Row["DefinitionType"].ToString();
            return (DefinitionType) Enum.Parse(typeof(DefinitionType), type) == DefinitionType.UserDefined;
        }

        private bool IsVelnozaOpcServer(DataRowView view)
        {
            return view.Row["Server"].ToString() == PiiGABMBusOPCServer;
        }

        /// <summary>
        /// True when any UserDefined row has this tag name. The server column is not part of the
        /// comparison.
        /// </summary>
        private bool IsFilterTagDuplicated(string filterTag)
        {
            return tags.Items.Cast<DataRowView>().Where(this.IsUserDefined)
                .Select(v => v).Where(v => v["TagName"].ToString() == filterTag).Count() > 0;
        }

        public bool IsFilter(DataRowView view)
        {
            string value = view.Row["DefinitionType"].ToString();
            return (DefinitionType) Enum.Parse(typeof(DefinitionType), value) ==
                   DefinitionType.Filter;
        }

        /// <summary>
        /// The query is lazy: the source file is loaded immediately, but matching and
        /// TimeSpan.Parse run only when the result is enumerated. An unparsable sample period then
        /// throws at that point.
        /// </summary>
        private IEnumerable<TagViewModel> MatchedTags()
        {
            Branch sourceFile = this.LoadSourceFile();
            FilterFunctions ff = new FilterFunctions();
            return tags.Items.Cast<DataRowView>().Where(this.IsFilter)
                .Select(
                    view =>
                        new
                        {
                            Server = view.Row["Server"].ToString(),
                            Filter = view.Row["TagName"].ToString(),
                            SamplingPeriod = TimeSpan.Parse(view.Row["SamplePeriod"].ToString())
                        })
                .Select(
                    tag =>
                        new
                        {
                            Properties = tag,
                            Matches = ff.SearchMatchedByFilterTag(tag.Filter, sourceFile)
                        })
                .SelectMany(
                    tag => tag.Matches.Select(
                        matchedTagName => new TagViewModel(
                            "", tag.Properties.Server,
                            tag.Properties.Filter,
                            matchedTagName,
                            tag.Properties.SamplingPeriod)))
                .Select(tag => tag)
                .Where(tag => !this.IsFilterTagDuplicated(tag.TagName));

        }

        private void MatchedByFilter_Click(object sender, RoutedEventArgs e)
        {
            
            // Unlike CanTagBeMadeFilter, this requires the source file to exist on disk, not just
            // a non-blank path.
            if (string.IsNullOrWhiteSpace(this.sourceFilePath) ||
                !File.Exists(this.sourceFilePath))
            {
                Dialogs.ShowInformation(language[704]);
                return;
            }
            MatchedByFilterViewModel viewModel =
                new MatchedByFilterViewModel(
                    this.MatchedTags(),
                    this.language[410],
            this.language[400],
                    this.language[420],
                    this.language[12000],
                    this.language[12010]);
            MatchedByFilterWindow window =
                new MatchedByFilterWindow
                {
                    Title = this.language[12001],
                    DataContext = viewModel
                    ,
                };
            window.ShowDialog();
        }

        /// <summary>
        /// True only for UserDefined rows on the PiiGABMBusOPCServer server while a source file
        /// path is set. The file itself may be missing.
        /// </summary>
        private bool CanTagBeMadeFilter(DataRowView view)
        {

            string server = view.Row["Server"].ToString();
            string type = view.Row["DefinitionType"].ToString();
            DefinitionType definitionType =
                (DefinitionType) Enum.Parse(typeof(DefinitionType), type);
            return (server == PiiGABMBusOPCServer) &&
                   (definitionType == DefinitionType.UserDefined) &&
                   !string.IsNullOrWhiteSpace(this.sourceFilePath);
        }

        private void MakeTagToFilter_Click(object sender, RoutedEventArgs e)
        {
            int selectedIndex = this.tags.SelectedIndex;
            if (selectedIndex < 0)
            {
                return;
            }
            DataRowView view = tags.Items[selectedIndex] as DataRowView;
            if (this.CanTagBeMadeFilter(view))
            {
                string itemID = view["TagName"].ToString();
                string serverID = view["Server"].ToString();
                // Keeps the third dot-separated segment and wildcards the first two. For example,
                // "A.B.C.D" becomes "*.*.C". An ID with fewer than three segments throws
                // IndexOutOfRangeException.
                string filterTagName =
                    string.Format(
                        "*.*.{0}",
                        itemID.Split(new char[] {'.'})[2]);
                // Refuses the change when another row on the same server already holds that filter
                // name, using the same message as FilterTagAlreadyExist.
                if (tags.Items.Cast<DataRowView>().Where(this.IsVelnozaOpcServer)
                       .Select(v => v).Where(v => v["TagName"].ToString() != itemID)
                       .Select(v => v["TagName"].ToString())
                       .Select(v => v)
                       .Where(v => v == filterTagName).Count() > 0)
                {
                    MessageBox.Show(
                        language[12008], language[12009], MessageBoxButton.OK,
                        MessageBoxImage.Information, MessageBoxResult.OK);
                    return;
                }
                // The row is rewritten in place, so the bound list view updates directly. Modified
                // is not called here.
                view["TagName"] = filterTagName;
                view["DefinitionType"] = DefinitionType.Filter;
            }
            this.NotifyObservers(Events.ValidateLicense.Default);
        }

        /// <summary>
        /// The toolbar button and the context menu item always share the same enabled state.
        /// </summary>
        private void EnableControlsToMakeTagAFilter(int selectedIndex)
        {
            DataRowView view = tags.Items[selectedIndex] as DataRowView;
            bool enableControls = this.CanTagBeMadeFilter(view);
            this.SetToFilterTag.IsEnabled = enableControls;
            this.SetToFilterMenuItem.IsEnabled = enableControls;
        }

        /// <summary>
        /// The label text is fixed English; LoadText does not localize it.
        /// </summary>
        public void UpdateTagCounter(int numberOfTags)
        {
            this.nrTagsLabel.Text = string.Format("Nr tags: {0}", numberOfTags);
        }

        private void MarkFilterTagsAsInvalid()
        {
            // Containers exist only after generation has finished, and only for rows in view in a
            // virtualized list, so rows without one are skipped.
            if (this.tags.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (ListViewItem item in tags.Items.Cast<DataRowView>()
                    .Where(drw => IsFilter(drw))
                    .Select(row => tags.ItemContainerGenerator.ContainerFromItem(row)).OfType<ListViewItem>())
                {
                   item.Background = Brushes.Red;
                }
            }
        }

        public bool FilterTagsAreInvalid { get; set; }

        private void ItemCheckedOrEdited(object sender, RoutedEventArgs e)
        {
            Modified();
        }

        /// <summary>
        /// Central change marker: it refreshes the tag counter and appends a single "*" to Title.
        /// The asterisk is skipped while SetProperties is running, and it is never added twice.
        /// </summary>
        private void Modified()
        {
            if (this.tagsToSave != null)
            {
                this.UpdateTagCounter(this.tagsToSave.Rows.Count);
            }
            if (!Title.Contains("*") && !settingProperties)
            {
                Title += "*";
            }
        }
    }
}
