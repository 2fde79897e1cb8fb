/*
 * Main window of an OPC tag configuration tool, which coordinates licensing, language, solution
 * files and the project windows shown as tabs. At startup the constructor prepares the common
 * application data folder and its RegXml settings file, loads the language, and reopens the last
 * saved solution. The window is the hub of an observer scheme: the OPC browser, tag browser,
 * language window and project windows call Update with typed messages or prefixed strings, and the
 * window forwards license results to every registered observer. Saving writes all project tables
 * into a .qls solution through XMLHandler and records the solution path and language back into
 * RegXml. Failures are written to a crash text file by the static ReportCrash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.ServiceProcess;
using System.Reflection;
using Microsoft.Win32;
using System.IO;
using OpcLabs.BaseLib.Forms.Browsing.Specialized;
using OpcLabs.BaseLib;
using Velnoza.QuickLoop.Licensing;
using Velnoza.QuickLoop.UI.FilterFunction;
using System.Diagnostics;
using System.Windows.Controls;
using Velnoza.QuickLoop.UI.Events;
using System.Linq.Expressions;
using Velnoza.QuickLoop.UI.TreeStructure;
using Velnoza.Base.FilterFunction;
using System.Xml.Linq;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IObserver, IObservable
    {
        /// <summary>
        /// Set by LoadDataFolder to the product folder under the common application data directory.
        /// The LogFiles and System subfolders, the RegXml file and the crash file all derive from
        /// it.
        /// </summary>
        private static string dataFolderPath = "";
        /// <summary>
        /// Receivers of NotifyObservers, which are mainly the open project windows. It is cleared
        /// whenever the tabs are cleared, so after a solution is opened or closed it holds only the
        /// projects added since.
        /// </summary>
        private List<IObserver> observers = new List<IObserver>();
        /// <summary>
        /// Solution file name without folder or extension, shown in the window title; an empty
        /// string means no solution has a name yet.
        /// </summary>
        private string solutionName = "";

        /// <summary>
        /// Holds the license state; created in the constructor, reloaded when the window loads and
        /// revalidated on each Update(ValidateLicense) call.
        /// </summary>
        private LicenseViewModel licenseViewModel;

        /// <summary>
        /// Project file path taken from a "SampleAllOcc" message. Together with isOcc it sends the
        /// next non-string object passed to Update to the project window whose projectFilePath
        /// equals this value.
        /// </summary>
        private string projectOcc = "";
        private LanguageHandler languageHandler = new LanguageHandler();

        /// <summary>
        /// Static because the static ReportCrash appends to it; stays empty until LoadDataFolder
        /// runs, and is then the System\CrashFile.txt path.
        /// </summary>
        private static string crashFilePath = "";

        // XMLHandler
        XMLHandler xmlHandler;

        /// <summary>
        /// Texts of the active language keyed by integer id. It is replaced each time a language is
        /// loaded, and every text lookup in this window reads it, so a missing id throws
        /// KeyNotFoundException.
        /// </summary>
        static Dictionary<int, string> currentLanguageDictionary;

        // Prefered filetype ".qls"
        private string programPath = "";
        private string solutionPath = "";
        private string regXmlPath = "";
        /// <summary>
        /// Dialog filters and titles start as English defaults; LoadText replaces most of them from
        /// the language dictionary.
        /// </summary>
        private string xmlDialogFilter = "XML files (*.xml)|*.xml";
        private string qlsDialogFilter = "QLS files (*.qls)|*.qls";
        private string csvDialogFilter = "CSV files (*.csv)|*.csv";
        private string xmlOpenDialog = "Load Project XML";
        private string newProject = "New Project";
        private string opcBrowseTitle = "OPC Server Browser";
        private string tagBrowseTitle = "Tags On Device";
        private string newSolution = "New Solution";
        private string openSolution = "Open Solution";
        private string windowTitle = "QuickLoop Configuration Tool";
        private string saveSolutionAsTitle = "Save Solution As";

        /// <summary>
        /// Confirmation texts for closing a solution and exiting, overwritten from the dictionary
        /// by LoadText.
        /// </summary>
        private string sureToClose = "Are you sure you want to close the current solution?";
        private string sureToCloseHeader = "Close Solution";
        private string saveSolutionExit = "Do you want to save the current solution before exit?";
        private string saveSolutionExitHeader = "Close Solution";
        private string sureToExit = "Are you sure you want to exit?";
        private string sureToExitHeader = "Exit";

        /// <summary>
        /// Set by a "SampleAllOcc" message and cleared after the next non-string object has been
        /// routed to the project in projectOcc.
        /// </summary>
        private bool isOcc;

        // Status bar text
        private bool mouseOverMenuItem;

        /// <summary>
        /// True while the pointer is over a toolbar button; prevents a second hover from
        /// overwriting the cached status text.
        /// </summary>
        private bool mouseOverButton;
        /// <summary>
        /// Status bar texts shown while hovering menu items and buttons; LoadText replaces them
        /// with the current language.
        /// </summary>
        private string newSolStatus = "Create a new solution";
        private string newProStatus = "Create a new project";
        private string openSolStatus = "Open an existing solution";
        private string openProStatus = "Add an existing project to this solution";
        private string saveSolStatus = "Save the current solution";
        private string saveSolAsStatus = "Save the current solution as";
        private string exitStatus = "Close the program";
        private string viewWinStatus = "Choose which windows to display";
        private string opcViewStatus = "Show/Hide the OPC server browser";
        private string tagViewStatus = "Show/Hide the tag selection window";
        private string viewResetStatus = "Dock all windows to the same configuration as before floating";
        private string languageStatus = "Choose language";
        private string solutionLoadedNotifier = "Solution loaded";
        private string solutionSavedNotifier = "Solution saved:";
        private string projectLoadedNotifier = "Solution loaded";
        private string openHelpStatus = "Open help file for QuickLoop";
        private string openAboutStatus = "Display information about QuickLoop version and licence";
        private string manageLicenseStatus = "Manage QuickLoop License";
        /// <summary>
        /// Status bar text that was showing before a hover or "MouseOver" message replaced it;
        /// mouse-leave handlers put it back.
        /// </summary>
        private string statusbarCache = "";

        /// <summary>
        /// The list will keep all currently enabled tags to place in clipboard
        /// </summary>
        List<System.Windows.Controls.ListViewItem> listForCopy;

        /// <summary>
        /// Set by an "AddAgain" message.
        /// </summary>
        private bool addInstanceAgain = false;
        /// <summary>
        /// Adds " DEMO" to the window title and, when true, blocks opening projects and solutions.
        /// </summary>
        private bool isDemo;
        /// <summary>
        /// Summary computed by the last Update(ValidateLicense); the run-as-service license check
        /// reuses it instead of recomputing.
        /// </summary>
        private SolutionSummary lastUpdatedSolutionSummary;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            // Steps run in order: the data folder and RegXml path must exist before LoadLanguage
            // and LoadLastSolution read them, and InitializeComponent must run before the browser
            // controls are wired. Any exception launches a debugger prompt and writes a crash
            // report instead of propagating out of the constructor.
            try
            {
                // Prepare the application data folder
                LoadDataFolder();

                licenseViewModel = new LicenseViewModel();

                // Only warns; startup continues with the evaluation key, showing its last error
                // number and text.
                if (licenseViewModel.IsUsingProtectionPlusEvaluationKey)
                {
                    System.Windows.MessageBox.Show("Warning: ("
                            + licenseViewModel.License.LastError.ErrorNumber + ") " + licenseViewModel.License.LastError.ToString(),
                            "Warning",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                }

                // Runs once the window is loaded. The license is first reloaded against an empty
                // summary and then set on the grid's state object for binding. The final Update
                // revalidates against the real solution, which LoadLastSolution may already have
                // opened in the constructor.
                Loaded += (sender, args) =>
                {
                    // VelnoZa LicenseViewModel related
                    licenseViewModel.ReloadLicense(SolutionSummary.Empty);

                    ((StateProperties)MainGrid.DataContext).LicenseViewModel = licenseViewModel;

                    Update(ValidateLicense.Default);
                };

                // VelnoZa LicenseViewModel related
                ContentRendered += (object sender, EventArgs args) =>
                {
                    // Runs after the first render so the message box appears over a visible
                    // window. Demo mode lists its limits; otherwise an invalid license opens
                    // license management straight away.
                    if (licenseViewModel.IsDemoModeActive)
                    {
                        StringBuilder message = new StringBuilder();

                        message.AppendLine(string.Format("OPC Servers: {0}", licenseViewModel.License.MaxAllowedOpcServers));
                        message.AppendLine(string.Format("Projects: {0}", licenseViewModel.License.MaxAllowedProjects));
                        message.AppendLine(string.Format("Tags: {0}", licenseViewModel.License.MaxAllowedTags));

                        // A limited runtime shows total hours, for example a MaxAllowedRuntime of
                        // 90 minutes gives "1.5 hours"; Unlimited mode shows the word instead.
                        string runtime = licenseViewModel.License.RuntimeMode == RuntimeMode.Unlimited
                            ? "Unlimited"
                            : string.Format("{0} hours", licenseViewModel.License.MaxAllowedRuntime.TotalHours);

                        message.AppendLine(string.Format("Engine runtime: {0}", runtime));

                        System.Windows.MessageBox.Show(message.ToString(), "Demo Mode");
                    }
                    else if (!licenseViewModel.IsLicenseValid)
                    {
                        licenseViewModel.ManageLicense();
                    }
                };

                // Creates the named controls from XAML; every control access below depends on this
                // having run.
                InitializeComponent();

                // Template parts are only reachable once the toolbar is loaded. The overflow grid
                // is hidden and the main panel border's margin is zeroed; each lookup is
                // null-checked because FindName returns null when the template lacks that part.
                MainToolBar.Loaded += delegate (object sender, RoutedEventArgs e)
                {
                    ToolBar toolBar = sender as ToolBar;

                    FrameworkElement overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;

                    if (overflowGrid != null)
                    {
                        overflowGrid.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    FrameworkElement mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;

                    if (mainPanelBorder != null)
                    {
                        mainPanelBorder.Margin = new Thickness();
                    }
                };

                // The OPC browser notifies both this window and the tag browser, and the tag
                // browser notifies this window, so browser events reach Update here.
                OPCbrowse.AddObserver(this);
                OPCbrowse.AddObserver(tagBrowse);
                OPCbrowse.Title = opcBrowseTitle;
                tagBrowse.AddObserver(this);
                tagBrowse.Title = tagBrowseTitle;

                // Get program path
                programPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location);

                // LoadText reads the dictionary that LoadLanguage fills, and LoadLastSolution
                // comes last so the project windows it creates receive text from that dictionary.
                LoadLanguage();
                LoadText();

                LoadLastSolution();
            }
            catch (Exception ex)
            {
                // Asks to attach a debugger before the crash report is shown.
                Debugger.Launch();

                ReportCrash(ex,
                            "Application can't load properly");
            }
        }

        /// <summary>
        /// Add observer
        /// </summary>
        /// <param name="o"></param>
        public void AddObserver(object o)
        {
            // The argument is cast to IObserver, so passing any other type throws
            // InvalidCastException.
            observers.Add((IObserver)o);
        }

        /// <summary>
        /// Notify observers
        /// </summary>
        /// <param name="o"></param>
        public void NotifyObservers(object o)
        {
            // Observers are called in the order they were added; an exception in one stops
            // delivery to the rest and propagates to the caller.
            foreach (IObserver item in observers)
            {
                item.Update(o);
            }
        }

        /// <summary>
        /// Builds the folder chain under the common application data directory and resolves the
        /// RegXml and crash file paths. It only creates what is missing, so it can be called again
        /// before each RegXml write.
        /// </summary>
        private void LoadDataFolder()
        {
            // The parent folder is created first, then the product folder beneath it, which
            // replaces the first value of dataFolderPath.
            dataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Velnoza";

            if (!Directory.Exists(dataFolderPath))
            {
                Directory.CreateDirectory(dataFolderPath);
            }

            dataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Velnoza\\QuickLoop";

            if (!Directory.Exists(dataFolderPath))
            {
                Directory.CreateDirectory(dataFolderPath);
            }

            if (!Directory.Exists(dataFolderPath + "\\LogFiles"))
            {
                Directory.CreateDirectory(dataFolderPath + "\\LogFiles");
            }

            if (!Directory.Exists(dataFolderPath + "\\System"))
            {
                Directory.CreateDirectory(dataFolderPath + "\\System");
            }

            // A missing RegXml is created fresh, and one that does not parse as XML is backed up
            // and replaced.
            regXmlPath = dataFolderPath + "\\System\\RegXml.xml";
            if (!File.Exists(dataFolderPath + "\\System\\RegXml.xml"))
            {
                CreateRegXmlFile();
            }
            else if (!IsXmlFileValid(regXmlPath))
            {
                HandleCorruptRegXMLFile();
            }

            // An empty crash file is created up front so ReportCrash only has to append.
            crashFilePath = dataFolderPath + "\\System\\CrashFile.txt";

            if (!File.Exists(crashFilePath))
            {
                StreamWriter sw = new StreamWriter(crashFilePath);
                sw.Close();
            }
        }
        /// <summary>
        /// Only checks that the file parses as XML; any exception, including a missing or locked
        /// file, yields false.
        /// </summary>
        private bool IsXmlFileValid(string filePath)
        {
            try
            {
                System.Xml.Linq.XDocument.Load(filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a root "Projects" element with empty LastSolution and LastLanguage attributes,
        /// overwriting any file at regXmlPath. Empty values make LoadLanguage fall back to English
        /// and LoadLastSolution open nothing.
        /// </summary>
        private void CreateRegXmlFile()
        {
            XDocument xDoc = new XDocument();
            XElement xElem = new XElement("Projects");

            xElem.Add(new XAttribute("LastSolution", ""));
            xElem.Add(new XAttribute("LastLanguage", ""));
            xDoc.Add(xElem);
            xDoc.Save(regXmlPath);
        }

        /// <summary>
        /// The unreadable file is copied to "RegXML_" plus a random name in the same folder before
        /// it is overwritten, so its content survives. The user is told the backup name, then a
        /// fresh file is written.
        /// </summary>
        private void HandleCorruptRegXMLFile()
        {
            string randomFilename = Path.GetRandomFileName();
            string newFilePath = Path.Combine(Path.GetDirectoryName(regXmlPath), string.Format("RegXML_{0}", randomFilename));
            File.Copy(regXmlPath, newFilePath);

            StringBuilder sb = new StringBuilder();
            sb.Append("RegXml-file is invalid and cannot be used. Creating a new RegXML-file.");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(string.Format("The old RegXML-file was renamed to: {0}", Path.GetFileName(newFilePath)));

            System.Windows.MessageBox.Show(
                sb.ToString(),
                "Invalid RegXML-file",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk,
                MessageBoxResult.OK);

            CreateRegXmlFile();
        }

        /// <summary>
        /// Load currently used language and the available languages
        /// </summary>
        private void LoadLanguage()
        {
            // Fills the handler's list of languages before one is chosen.
            languageHandler.GetAvailableLanguages();

            // Load current language
            try
            {
                // An empty stored language or any failure reading RegXml falls back to English.
                XMLHandler xml = new XMLHandler(regXmlPath);
                string lang = xml.LoadLanguageFromRegXml();
                if (string.IsNullOrEmpty(lang))
                {
                    languageHandler.LoadLanguage("English");
                }
                else
                {
                    languageHandler.LoadLanguage(lang);
                }
            }
            catch
            {
                languageHandler.LoadLanguage("English");
            }

            // Cached in the static field that all text lookups use.
            currentLanguageDictionary = languageHandler.CurrentLanguageDictionary;
        }

        /// <summary>
        /// An empty stored path opens nothing. If opening fails, the crash is reported and an error
        /// text is shown, but the constructor carries on with whatever state OpenSolutionFromPath
        /// reached.
        /// </summary>
        private void LoadLastSolution()
        {
            XMLHandler Xml = new XMLHandler(regXmlPath);
            string solution_path = Xml.LoadLastSolutionFromRegXml();

            if (string.IsNullOrEmpty(solution_path))
            {
                return;
            }

            try
            {
                OpenSolutionFromPath(solution_path);
            }
            catch (Exception e)
            {
                ReportCrash(e, "Open last solution");
                Dialogs.ShowError(currentLanguageDictionary[391]);
            }
        }

        /// <summary>
        /// Load all language dependent text
        /// </summary>
        private void LoadText()
        {
            // Applies the current language to menus, titles, tooltips, status texts and every open
            // project window. A missing dictionary id throws into the catch; controls set before
            // that point keep the new text and the rest keep the old.
            try
            {
                // Menu items
                System.Windows.Data.Binding filemBinding = new System.Windows.Data.Binding();
                // Top-level menu headers are set through one-way bindings to a dictionary string
                // rather than by assignment.
                filemBinding.Mode = System.Windows.Data.BindingMode.OneWay;
                // High trace level is set on the file menu binding only, so WPF binding
                // diagnostics are reported for that header alone.
                PresentationTraceSources.SetTraceLevel(filemBinding, PresentationTraceLevel.High);
                filemBinding.Source = currentLanguageDictionary[10];
                BindingOperations.SetBinding(fileMenu, HeaderedItemsControl.HeaderProperty, filemBinding);

                // File menu
                file_new.Header = currentLanguageDictionary[20];
                file_new_solution.Header = currentLanguageDictionary[21];
                file_new_project.Header = currentLanguageDictionary[22];
                file_open.Header = currentLanguageDictionary[23];
                file_open_solution.Header = currentLanguageDictionary[24];
                file_open_project.Header = currentLanguageDictionary[25];
                file_save.Header = currentLanguageDictionary[26];
                file_SaveAs.Header = currentLanguageDictionary[27];
                file_exit.Header = currentLanguageDictionary[28];
                file_CloseSolution.Header = currentLanguageDictionary[29];

                // View menu
                System.Windows.Data.Binding viewmBinding = new System.Windows.Data.Binding();
                viewmBinding.Mode = System.Windows.Data.BindingMode.OneWay;
                viewmBinding.Source = currentLanguageDictionary[11];
                BindingOperations.SetBinding(viewMenu, HeaderedItemsControl.HeaderProperty, viewmBinding);
                view_reset.Header = currentLanguageDictionary[33];

                // Project
                System.Windows.Data.Binding projectmBinding = new System.Windows.Data.Binding();
                projectmBinding.Mode = System.Windows.Data.BindingMode.OneWay;
                projectmBinding.Source = currentLanguageDictionary[12];
                BindingOperations.SetBinding(projectMenu, HeaderedItemsControl.HeaderProperty, projectmBinding);

                project_new_project.Header = currentLanguageDictionary[40];
                project_open_project.Header = currentLanguageDictionary[41];
                project_runAsService.Header = currentLanguageDictionary[42];
                project_delete.Header = currentLanguageDictionary[43];
                project_SaveAs.Header = currentLanguageDictionary[44];
                menuLockProject.Header = currentLanguageDictionary[45];
                menuUnLockProject.Header = currentLanguageDictionary[46];
                menuLockProjects.Header = currentLanguageDictionary[47];
                menuUnLockProjects.Header = currentLanguageDictionary[48];

                // Help
                System.Windows.Data.Binding helpmBinding = new System.Windows.Data.Binding();
                helpmBinding.Mode = System.Windows.Data.BindingMode.OneWay;
                helpmBinding.Source = currentLanguageDictionary[13];
                BindingOperations.SetBinding(helpMenu, HeaderedItemsControl.HeaderProperty, helpmBinding);

                help_contents.Header = currentLanguageDictionary[50];
                help_abouts.Header = currentLanguageDictionary[51];
                help_manageLicense.Header = currentLanguageDictionary[52];

                // Tools
                System.Windows.Data.Binding toolmBinding = new System.Windows.Data.Binding();
                toolmBinding.Mode = System.Windows.Data.BindingMode.OneWay;
                toolmBinding.Source = currentLanguageDictionary[14];
                BindingOperations.SetBinding(toolsMenu, HeaderedItemsControl.HeaderProperty, toolmBinding);

                machineMenu.Header = currentLanguageDictionary[16];
                localMenu.Header = currentLanguageDictionary[17];

                // Local CSV
                menuSelectSourceFile.Header = currentLanguageDictionary[80];
                menuRemoveSourceFile.Header = currentLanguageDictionary[81];
                menuReloadSourceFile.Header = currentLanguageDictionary[82];
                menuLocationSourceFile.Header = currentLanguageDictionary[83];

                // Sample tags
                SampleOccurencesOfTag.Header = currentLanguageDictionary[600];

                // Language
                System.Windows.Data.Binding languagemBinding = new System.Windows.Data.Binding();
                languagemBinding.Mode = System.Windows.Data.BindingMode.OneWay;
                languagemBinding.Source = currentLanguageDictionary[15];
                BindingOperations.SetBinding(languageMenu, HeaderedItemsControl.HeaderProperty, languagemBinding);

                // VelnoZa texts
                xmlDialogFilter = currentLanguageDictionary[300];
                xmlOpenDialog = currentLanguageDictionary[310];
                newProject = currentLanguageDictionary[320];
                newSolution = currentLanguageDictionary[350];
                openSolution = currentLanguageDictionary[360];
                saveSolutionAsTitle = currentLanguageDictionary[370];

                sureToClose = currentLanguageDictionary[380];
                sureToCloseHeader = currentLanguageDictionary[381];
                saveSolutionExit = currentLanguageDictionary[382];
                saveSolutionExitHeader = currentLanguageDictionary[383];
                sureToExit = currentLanguageDictionary[384];
                sureToExitHeader = currentLanguageDictionary[385];

                // The browser titles are both stored and pushed to the controls, since the
                // controls were titled with the defaults in the constructor.
                opcBrowseTitle = currentLanguageDictionary[100];
                OPCbrowse.Title = opcBrowseTitle;
                tagBrowseTitle = currentLanguageDictionary[110];
                tagBrowse.Title = tagBrowseTitle;

                // Rebuilt from the executable's version info on every call, so the language switch
                // does not change it.
                windowTitle = GetAssemblyInfoTitel();

                
                // With a solution the title is "<base> - <name>"; " DEMO" is appended in demo mode
                // either way.
                if (solutionName.Length == 0)
                {
                    Title = windowTitle + (isDemo ? " DEMO" : "");
                }
                else
                {
                    Title = windowTitle + " - " + solutionName + (isDemo ? " DEMO" : "");
                }

                // OPC and TAG browse
                OPCbrowse.LoadText(currentLanguageDictionary);
                tagBrowse.LoadText(currentLanguageDictionary);

                // ToolTip
                newSolutionToolButtonTextBlock.Text = currentLanguageDictionary[11001];
                openSolutionToolButtonTextBlock.Text = currentLanguageDictionary[11002];
                saveSolutionToolButtonTextBlock.Text = currentLanguageDictionary[11003];
                solutionInformationToolButtonTextBlock.Text = currentLanguageDictionary[11004];
                newProjectToolButtonTextBlock.Text = currentLanguageDictionary[11005];
                openProjectToolButtonTextBlock.Text = currentLanguageDictionary[11006];

                // ToolTip Buttons
                openSolButton.ToolTip = currentLanguageDictionary[220];
                saveAllButton.ToolTip = currentLanguageDictionary[210];
                newSolutionButton.ToolTip = currentLanguageDictionary[200];
                openProjectButton.ToolTip = currentLanguageDictionary[230];
                newProjectButton.ToolTip = currentLanguageDictionary[212];
                imgInformation.ToolTip = currentLanguageDictionary[211];

                // Status bar text
                solutionLoadedNotifier = currentLanguageDictionary[7021];
                solutionSavedNotifier = currentLanguageDictionary[7022];
                newSolStatus = currentLanguageDictionary[7023];
                newProStatus = currentLanguageDictionary[7024];
                openSolStatus = currentLanguageDictionary[7025];
                openProStatus = currentLanguageDictionary[7026];
                saveSolStatus = currentLanguageDictionary[7027];
                saveSolAsStatus = currentLanguageDictionary[7028];
                exitStatus = currentLanguageDictionary[7029];
                viewWinStatus = currentLanguageDictionary[7030];
                opcViewStatus = currentLanguageDictionary[7031];
                tagViewStatus = currentLanguageDictionary[7032];
                viewResetStatus = currentLanguageDictionary[7033];
                languageStatus = currentLanguageDictionary[7034];
                projectLoadedNotifier = currentLanguageDictionary[7001];
                openHelpStatus = currentLanguageDictionary[7044];
                openAboutStatus = currentLanguageDictionary[7045];
                manageLicenseStatus = currentLanguageDictionary[7052];

                statusBarLicenseStatusHeader.Text = currentLanguageDictionary[7900];
                statusBarOpcServers.Text = currentLanguageDictionary[7901];
                statusBarProjects.Text = currentLanguageDictionary[7902];
                statusBarTags.Text = currentLanguageDictionary[7903];
                statusBarEngineRuntime.Text = currentLanguageDictionary[7907];

                // The license status text is bound to LicenseViewModel.LicenseStatus, resolved
                // from the element's data context. The converter gets the dictionary as its
                // parameter so the status text follows the chosen language.
                System.Windows.Data.Binding licenseStatusBinding = new System.Windows.Data.Binding();
                licenseStatusBinding.Path = new System.Windows.PropertyPath("LicenseViewModel.LicenseStatus");
                licenseStatusBinding.Mode = System.Windows.Data.BindingMode.OneWay;
                licenseStatusBinding.Converter = new LicenseStatusLanguageDictionaryConverter();
                licenseStatusBinding.ConverterParameter = currentLanguageDictionary;

                BindingOperations.SetBinding(statusBarLicenseStatusValue, System.Windows.Documents.Run.TextProperty, licenseStatusBinding);

                // Project windows already open are retranslated as well.
                foreach (var wnd in InstanceWindows)
                {
                    wnd.LoadText(currentLanguageDictionary);
                }
            }
            catch (Exception e)
            {
                Dialogs.ShowError("Error in language file. Language could not be read");

                ReportCrash(e,
                            "MainWindows.LoadText()");
            }
        }

        /// <summary>
        /// Reads company, product and version from the running assembly's file version info. For
        /// company "A", product "B" and version "1.2" the result is "A B v1.2".
        /// </summary>
        private string GetAssemblyInfoTitel()
        {
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            string CompanyName = myFileVersionInfo.CompanyName;
            string ProductName = myFileVersionInfo.ProductName;
            string ProductVersion = myFileVersionInfo.ProductVersion;
            return String.Format("{0} {1} v{2}", CompanyName, ProductName, ProductVersion);
        }

        /// <summary>
        /// Update strings coming from observers
        /// </summary>
        /// <param name="o"></param>
        private void UpdateStringObservers(object o)
        {
            // Dispatches on the string content. Tests run in order and most use StartsWith, so an
            // earlier prefix wins. A string that matches none of them falls through to the last
            // branch and is treated as a language name.
            string udp_str = o.ToString();

            if (udp_str.Equals("ClearTags"))
            {
                tagBrowse.ClearTags();
            }
            else if (udp_str.StartsWith("SampleAllOcc"))
            {
                // "SampleAllOcc" is 12 characters; the remainder is the project file path.
                projectOcc = udp_str.Remove(0,12);
                isOcc = true;
            }
            else if (udp_str.StartsWith("Tags added to current project"))
            {
                // Ignored
            }
            else if (udp_str.StartsWith("StatusBar"))
            {
                // "StatusBar" is 9 characters. The text is also cached, so a later mouse-leave
                // restores it rather than what was showing before.
                string text = udp_str.Remove(0, 9);
                statusbarCache = text;
                statusBarLabel.Text = text;
            }
            else if (udp_str.StartsWith("AlreadySet"))
            {
                // Strips the 10-character "AlreadySet" prefix and passes the rest to the tag
                // browser.
                tagBrowse.addAlreadySampledTag(udp_str.Remove(0, 10));
            }
            else if (udp_str.StartsWith("Copy"))
            {
                // Keeps the tag browser's selected items until a "Paste" message delivers them.
                listForCopy = tagBrowse.GetSelectedTags();
            }
            else if (udp_str.StartsWith("SaveSolution"))
            {
                // A sender that is not a dialog saves to the current solution path without asking
                // for one.
                saveSolutionXml(new Object(), new System.ComponentModel.CancelEventArgs());
            }
            else if (udp_str.StartsWith("SaveRegXml"))
            {
                // SaveRegXml writes only when a solution path exists and the solution is marked
                // saved.
                SaveRegXml();
            }
            else if (udp_str.StartsWith("SetChannelDevice"))
            {
                // "SetChannelDevice" is 16 characters; the remainder goes to the tag browser.
                tagBrowse.SetChannelDeviceName(udp_str.Remove(0, 16));
            }
            else if (udp_str.StartsWith("MouseOver"))
            {
                // "MouseOver" is 9 characters. The current text is cached so a "MouseLeft" message
                // can restore it.
                statusbarCache = statusBarLabel.Text.ToString();
                statusBarLabel.Text = udp_str.Remove(0, 9);
            }
            else if (udp_str.StartsWith("MouseLeft"))
            {
                statusBarLabel.Text = statusbarCache;
            }
            else if (udp_str.StartsWith("AddAgain"))
            {
                // Only sets the flag; nothing else happens for this message.
                addInstanceAgain = true;
            }
            else if (udp_str.StartsWith("AddToCache"))
            {
                // "AddToCache" is 10 characters; the remainder becomes ActiveProject, which
                // getCurrentActiveProject matches against project file paths.
                StateProperties state = (StateProperties)this.Resources["States"];
                state.ActiveProject = udp_str.Remove(0, 10);
            }
            else if (addInstanceAgain && o is InstanceWindow)
            {
                try
                {
                    var tb = CreateTabItem((InstanceWindow)o);
                    instanceBrowser.Items.Insert(0, tb);
                    addInstanceAgain = false;
                }
                catch
                {
                    // Ignore, try again on the next notification
                }
            }
            else if (udp_str.StartsWith("ISOKTORUN"))
            {
                // A saved solution pushes its path to every project window; without a path the
                // save-all flow opens a Save dialog.
                if (solutionPath.Length > 0)
                {
                    foreach (InstanceWindow item in InstanceWindows)
                    {
                        item.SolutionPath = solutionPath;
                    }
                }
                else
                {
                    saveAllClick(new Object(), new System.EventArgs());
                }
            }
            else if (udp_str.StartsWith("Paste"))
            {
                if (listForCopy != null)
                {
                    // The text after "Paste" is compared with each window's readable title with
                    // asterisks removed. A matching window receives all copied items, and the list
                    // is then emptied so a second paste adds nothing.
                    string name = udp_str.Replace("Paste", "");
                    foreach (InstanceWindow item in InstanceWindows)
                    {
                        string title = item.MakeTitleReadable();
                        title = title.Replace("*", "");
                        if (name == title)
                        {
                            foreach (System.Windows.Controls.ListViewItem tmpItem in listForCopy)
                            {
                                item.PasteListViewItem(tmpItem);
                            }
                            listForCopy.Clear();
                        }
                    }
                }
            }
            else
            {
                try
                {
                    // Loads the language, refreshes every text, makes sure the data folder exists,
                    // and stores the choice in RegXml. An unknown name ends in a crash report that
                    // includes the received string.
                    languageHandler.LoadLanguage(udp_str);
                    currentLanguageDictionary = languageHandler.CurrentLanguageDictionary;
                    LoadText();
                    LoadDataFolder();
                    XMLHandler xml_lang = new XMLHandler(regXmlPath);
                    xml_lang.SaveLanguageToRegXml(udp_str);
                }
                catch (Exception e)
                {
                    ReportCrash(e,
                                "Set language failed",
                                "Observer object is: " + o.ToString());
                }
            }
        }

        /// <summary>
        /// Fills the license section of the status bar. The status text has a fixed precedence:
        /// demo mode first, then valid license and valid solution, otherwise invalid.
        /// </summary>
        private void UpdateLicenseView(LicenseValidated licenseValidated)
        {
            string licenseStatus;

            if (licenseValidated.IsDemoModeActive)
            {
                licenseStatus = currentLanguageDictionary[7906];
            }
            else if (licenseValidated.IsLicenseValid && licenseValidated.SolutionValidation.IsSolutionValid)
            {
                licenseStatus = currentLanguageDictionary[7905];
            }
            else
            {
                licenseStatus = currentLanguageDictionary[7904];
            }

            statusBarLicenseStatusValue.Text = licenseStatus;
            statusBarOpcServersValue.Text = licenseValidated.SolutionValidation.OpcServerUsageDisplayText;
            statusBarProjectsValue.Text = licenseValidated.SolutionValidation.ProjectUsageDisplayText;
            statusBarTagsValue.Text = licenseValidated.SolutionValidation.TagUsageDisplayText;

            // Each usage (OPC servers, projects, tags) gets a valid or invalid icon from its own
            // check.
            UpdateLicenseProperty(statusBarOpcServersImage, licenseValidated.SolutionValidation.IsOpcServerUsageValid);
            UpdateLicenseProperty(statusBarProjectsImage, licenseValidated.SolutionValidation.IsProjectUsageValid);
            UpdateLicenseProperty(statusBarTagsImage, licenseValidated.SolutionValidation.IsTagUsageValid);

            // Limited mode shows the TimeSpan in its default format, for example "02:00:00" for
            // two hours; any other mode shows a dictionary text.
            if (licenseValidated.SolutionValidation.License.RuntimeMode == RuntimeMode.Limited)
            {
                statusBarEngineRuntimeValue.Text = licenseValidated.SolutionValidation.License.MaxAllowedRuntime.ToString();
            }
            else
            {
                statusBarEngineRuntimeValue.Text = currentLanguageDictionary[7908];
            }

            System.Windows.Media.Animation.Storyboard licenseStoryboard = statusBarItemLicense.TryFindResource("LicenseStoryboard") as System.Windows.Media.Animation.Storyboard;

            // The warning animation runs when the active rule fails. In demo mode that rule is the
            // solution's usage check; otherwise it is the license itself, so a valid license over
            // its limits does not animate.
            if (licenseValidated.IsDemoModeActive ? !licenseValidated.SolutionValidation.IsSolutionValid : !licenseValidated.IsLicenseValid)
            {
                licenseStoryboard.Begin();
            }
            else
            {
                licenseStoryboard.Stop();
            }
        }

        /// <summary>
        /// Loads the icon from the application's resources through a pack URI.
        /// </summary>
        private void UpdateLicenseProperty(System.Windows.Controls.Image image, bool valid)
        {
            if (valid)
            {
                image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/LicensePropertyValid.png"));
            }
            else
            {
                image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/LicensePropertyInvalid.png"));
            }
        }

        /// <summary>
        /// Observer interface update function
        /// </summary>
        /// <param name="o"></param>
        public void Update(object obj)
        {
            // Entry point for every observed message; the branch is chosen by the runtime type of
            // obj. ValidateLicense recomputes the summary, validates the license against it,
            // refreshes the status bar and broadcasts the result to every observer.
            if (obj is ValidateLicense)
            {
                lastUpdatedSolutionSummary = GetSolutionSummary();
                licenseViewModel.ValidateLicense(lastUpdatedSolutionSummary);

                var licenseValidated = new LicenseValidated(
                     isValid: licenseViewModel.IsLicenseValid,
                     isDemo: licenseViewModel.IsDemoModeActive,
                     summary: lastUpdatedSolutionSummary,
                     solutionValidation: licenseViewModel.SolutionValidation,
                     manageLicense: new Action(licenseViewModel.ManageLicense));

                UpdateLicenseView(licenseValidated);
                NotifyObservers(licenseValidated);
            }
            else if (obj is TagsAdded)
            {
                // Tags go to the project in the selected tab, so a tab must be selected.
                TagsAdded tagsAdded = obj as TagsAdded;
                var iw = ((instanceBrowser.SelectedItem as TabItem).Content as InstanceWindow);

                foreach (var item in tagsAdded.Items)
                {
                    iw.PasteListViewItem(item);
                }
            }
            else if (obj is FilterAdded)
            {
                var filterAdded = obj as FilterAdded;
                var instanceWindow = ((instanceBrowser.SelectedItem as TabItem).Content as InstanceWindow);
                // The filter tag is inserted into the selected tab's project only.
                instanceWindow.InsertFilterTag(filterAdded.OpcServer, filterAdded.ItemID);
            }
            else if (obj is SourceFileChanged)
            {
                // Every project window receives the new source file.
                var sourceFileChanged = obj as SourceFileChanged;

                foreach (var instanceWindow in InstanceWindows)
                {
                    instanceWindow.Update(sourceFileChanged);
                }
            }
            else
            {
                // Right after a "SampleAllOcc" message, the next non-string object goes to the
                // project whose path equals projectOcc, and the flag is then cleared. String
                // messages in between leave the flag set.
                if (isOcc && obj.GetType() != typeof(string))
                {
                    foreach (var item in InstanceWindows)
                    {
                        if (item.projectFilePath == projectOcc)
                        {
                            // An object that is not a ListViewItem becomes null through the
                            // as-cast and is passed on as null.
                            var tmp = obj as System.Windows.Controls.ListViewItem;
                            item.PasteListViewItem(tmp);
                        }
                    }
                    isOcc = false;
                }

                else if (obj is string)
                {
                    try
                    {
                        // A failure while handling a string is reported together with that string
                        // instead of propagating.
                        UpdateStringObservers(obj);
                    }
                    catch (Exception e)
                    {
                        ReportCrash(e,
                                    "Observer pattern, string method failed",
                                    obj);
                    }
                }
                else if (obj is ListViewItem)
                {
                    // Loose list items are handed to the tag browser.
                    tagBrowse.AddItem((ListViewItem)obj);
                }
                else if (obj is InstanceWindow)
                {
                    // A project is rejected when its path, with asterisks removed, equals an open
                    // project's path. Otherwise it becomes the first tab, is selected, and is
                    // registered to receive license results.
                    InstanceWindow inst_window = ((InstanceWindow)obj);

                    foreach (var item in InstanceWindows)
                    {
                        if (item.projectFilePath.Replace("*", "") == inst_window.projectFilePath.Replace("*", ""))
                        {
                            Dialogs.ShowError(currentLanguageDictionary[394]);
                            return;
                        }
                    }

                    inst_window.MakeTitleReadable();
                    var tb = CreateTabItem(inst_window);
                    instanceBrowser.Items.Insert(0, tb);
                    instanceBrowser.SelectedItem = tb;
                    statusBarLabel.Text = projectLoadedNotifier + inst_window.projectFilePath.Replace("*", "");

                    // Registered so the copy receives license validation results.
                    AddObserver(inst_window);
                }

                else if (obj is SampleAllOccurrencesWin)
                {
                    SetActiveProjects((SampleAllOccurrencesWin)obj);
                }

            }
        }

        /// <summary>
        /// Wraps a project window in a tab. The header is bound to the window's Title rather than
        /// just copied, so it can follow later title changes.
        /// </summary>
        private TabItem CreateTabItem(InstanceWindow instanceWindow)
        {
            var tabItem = new TabItem()
            {
                Header = instanceWindow.Title,
                Content = instanceWindow,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
            };

            var myBinding = new System.Windows.Data.Binding();
            myBinding.Path = new System.Windows.PropertyPath("Title");
            myBinding.Source = instanceWindow;

            BindingOperations.SetBinding(tabItem, HeaderedContentControl.HeaderProperty, myBinding);
            instanceWindow.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            return tabItem;
        }

        /// <summary>
        /// Creates a project at the path picked in the Save dialog, then revalidates the license
        /// for the larger solution.
        /// </summary>
        private void saveXml(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveProjectFromPath(((SaveFileDialog)sender).FileName);
            Update(ValidateLicense.Default);
        }

        /// <summary>
        /// Creates an empty project window, writes a basic XML file at the given path, and puts the
        /// window first in the tabs. SolutionPath is set before the source file is passed on,
        /// because relative source paths need it.
        /// </summary>
        private void SaveProjectFromPath(string pathToProject)
        {
            var inst_name = new InstanceWindow();
            inst_name.LoadText(currentLanguageDictionary);
            inst_name.AddObserver(this);

            inst_name.projectFilePath = pathToProject;
            inst_name.Title = pathToProject;

            inst_name.MakeTitleReadable();

            // The title in the listview needs a solutionpath to make source files relative
            inst_name.SolutionPath = solutionPath;
            inst_name.Update(new SourceFileChanged(OPCbrowse.SourceFile));

            // Overwrites any existing file at that path with the basic project structure.
            xmlHandler = new XMLHandler(inst_name.projectFilePath);
            xmlHandler.CreateBasicXml();

            var tb = CreateTabItem(inst_name);
            instanceBrowser.Items.Insert(0, tb);
            instanceBrowser.SelectedItem = tb;

            AddObserver(inst_name);
        }

        /// <summary>
        /// Event handler to create new XML-category, file dialog saveFileDialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void newXmlFileClick(Object sender, EventArgs e)
        {
            // The project is created only in the FileOk handler, so cancelling the dialog changes
            // nothing.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = xmlDialogFilter;
            saveFileDialog.Title = newProject;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(saveXml);
            saveFileDialog.ShowDialog();
        }

        /// <summary>
        /// Event handler to save the project, saveFileDialog2_FileOk
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveSolutionAs(Object sender, EventArgs e)
        {
            // Always asks for a path; saveSolutionXml then saves to the chosen file.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = qlsDialogFilter;
            saveFileDialog.Title = saveSolutionAsTitle;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(saveSolutionXml);
            saveFileDialog.ShowDialog();
        }

        /// <summary>
        /// A solution with no path needs a Save dialog first; otherwise it saves directly to the
        /// known path.
        /// </summary>
        private void saveAllClick(Object sender, EventArgs e)
        {
            if (solutionPath.Length == 0)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = qlsDialogFilter;
                saveFileDialog.Title = saveSolutionAsTitle;
                saveFileDialog.OverwritePrompt = true;
                saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(saveSolutionXml);
                saveFileDialog.ShowDialog();
            }
            else
            {
                saveSolutionXml(new Object(), new System.ComponentModel.CancelEventArgs());
            }
        }

        /// <summary>
        /// Event handler to save XML-file, saveFileDialog_FileOk
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveSolutionXml(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The path comes from the dialog when there is one. Any other sender passes an empty
            // string, which leaves the current solution path in effect.
            if (sender is SaveFileDialog)
            {
                var tmpDialog = (sender as SaveFileDialog);
                saveSolutionXmlFromPath(tmpDialog.FileName);
            }
            else
            {
                saveSolutionXmlFromPath("");
            }
        }

        /// <summary>
        /// The parameter shadows the field, which is reached through this. A path updates title,
        /// name and field: "C:\x\Plant.qls" gives "Plant.qls", and dropping its last four
        /// characters gives "Plant". An empty path gives an empty name, Remove(-4) throws, and the
        /// catch keeps the old title and path, so the save goes to the current file.
        /// </summary>
        private void saveSolutionXmlFromPath(string solutionPath)
        {
            ((StateProperties)this.Resources["States"]).solutionLoaded = true;

            // Update title
            try
            {
                string str = solutionPath.Remove(0, solutionPath.LastIndexOf("\\") + 1);
                Title = windowTitle + " - " + str.Remove(str.Length - 4) + (isDemo ? " DEMO" : "");
                solutionName = str.Remove(str.Length - 4);
                this.solutionPath = solutionPath;
            }
            catch
            {
                // Keep the current title and path
            }


            var projects = new List<Project>();
            var tagsToSaveInFile = new List<DataTable>();

            // Built after the path update so it targets the file being saved.
            var xmlHandler = new XMLHandler(this.solutionPath);

            // Save all projects
            foreach (var wnd in InstanceWindows)
            {
                if (wnd != null)
                {

                    var instWnd = wnd;

                    // Only projects whose own Save returns true are written into the solution.
                    if (instWnd.Save())
                    {
                        DataTable dataTable = instWnd.GetProperties();
                        tagsToSaveInFile.Add(dataTable);
                        var remoteExporters = instWnd.GetRemoteExporters();
                        Project project = new Project(dataTable, remoteExporters);
                        projects.Add(project);
                    }
                }
            }

            // Save solution
            try
            {
                // The solution file holds every saved project's table and remote exporters, plus
                // the OPC browser's source file.
                xmlHandler.SaveSolution(projects.ToArray(), OPCbrowse.SourceFile);
            }
            catch (Exception ex)
            {
                // After a failed save the title, status bar and RegXml stay as they were.
                ReportCrash(ex,
                            "Save solution to .qls");
                return;
            }

            // Removing the asterisk clears the modified marker that ModifiedSolution checks.
            OPCbrowse.Title = OPCbrowse.Title.Replace("*", " ");
            imgInformation.ToolTip = this.solutionPath == null ? "" : this.solutionPath;
            statusBarLabel.Text = solutionSavedNotifier + " " + this.solutionPath;
            ((StateProperties)this.Resources["States"]).SavedSolution = true;
            // Must come after SavedSolution is set, because SaveRegXml returns early while it is
            // false.
            SaveRegXml();

        }

        /// <summary>
        /// File reader for project properties
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loadXmlClick(Object sender, EventArgs e)
        {

            // Demo mode shows an error instead of the Open dialog.
            if (isDemo)
            {
                Dialogs.ShowError(currentLanguageDictionary[395]);
            }
            else
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = xmlDialogFilter;
                openFileDialog.Title = xmlOpenDialog;
                openFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(openXml);
                openFileDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Runs when the Open dialog is confirmed. The project XML is loaded into the new window's
        /// table first, so a read error stops before anything is shown. Duplicates are then
        /// rejected by exact path, and the new tab is added first before the license is
        /// revalidated.
        /// </summary>
        private void openXml(Object sender, System.ComponentModel.CancelEventArgs e)
        {

            if (isDemo)
            {
                Dialogs.ShowError(currentLanguageDictionary[395]);
            }
            else
            {
                InstanceWindow instance = new InstanceWindow();

                try
                {
                    // Read errors show the exception message and leave the open tabs unchanged.
                    xmlHandler = new XMLHandler(((OpenFileDialog)sender).FileName);
                    xmlHandler.Load(instance.TagsToSave);
                }
                catch (Exception ex)
                {
                    Dialogs.ShowError("XML Reading Error: " + ex.Message);
                    return;
                }

                instance.LoadText(currentLanguageDictionary);
                instance.AddObserver(this);
                instance.projectFilePath = ((OpenFileDialog)sender).FileName;

                instance.Title = ((OpenFileDialog)sender).FileName;

                instance.MakeTitleReadable();

                // The title in the listview needs a solutionpath to make source files relative
                instance.SolutionPath = solutionPath;

                // Set tag counter here
                instance.nrTagsLabel.Text = "Nr Tags: " + instance.TagsToSave.Rows.Count;
                // The source file is passed on after SolutionPath is set, so relative source paths
                // resolve against the solution.
                instance.Update(new SourceFileChanged(OPCbrowse.SourceFile));
                instance.UpdateTagCounter(instance.TagsToSave.Rows.Count);

                // A comparison that throws for one window is skipped and the check moves on.
                foreach (var wnd in InstanceWindows)
                {
                    try
                    {
                        if (wnd.projectFilePath == instance.projectFilePath)
                        {
                            Dialogs.ShowError("Project already open!");
                            return;
                        }
                    }
                    catch
                    {
                        // Ignore
                    }
                }

                // Registered before its tab is created, so it also receives later license results.
                AddObserver(instance);

                var tb = CreateTabItem(instance);
                instanceBrowser.Items.Insert(0, tb);
                instanceBrowser.SelectedItem = tb;
                statusBarLabel.Text = projectLoadedNotifier + instance.projectFilePath.ToString().Replace("*", "");

                Update(ValidateLicense.Default);
            }
        }

        /// <summary>
        /// The language window notifies this window with the chosen language name, which lands in
        /// the fallback branch of UpdateStringObservers.
        /// </summary>
        private void languageMenu_Click(object sender, RoutedEventArgs e)
        {
            LanguageWindow languageWindow = new LanguageWindow(languageHandler);
            languageWindow.AddObserver(this);

            languageWindow.Show();
        }

        /// <summary>
        /// Event handler for solution opened, loads the solution from the selected file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void solution_opened(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs when the Open dialog is confirmed, with the chosen file name.
            OpenFileDialog dialog = sender as OpenFileDialog;
            OpenSolutionFromPath(dialog.FileName);
        }

        /// <summary>
        /// Path, name, title and state flags are set before the file is read. The solution is
        /// loaded before the tabs are cleared, so a read failure leaves the old tabs in place.
        /// </summary>
        private void OpenSolutionFromPath(string solutionPath)
        {
            this.solutionPath = solutionPath;
            solutionName = Path.GetFileNameWithoutExtension(solutionPath);

            // UPDATE TITLE AND IMAGE INFORMATION
            imgInformation.ToolTip = solutionPath;
            Title = windowTitle + " - " + solutionName;

            // Used for browserwindow buttons
            ((StateProperties)this.Resources["States"]).solutionLoaded = true;
            ((StateProperties)this.Resources["States"]).SavedSolution = true;


            // LOAD SOLUTION DATA

            XMLHandler xml = new XMLHandler(solutionPath);
            var solution = xml.LoadSolution();
            instanceBrowser.Items.Clear();
            // Clearing observers drops the previous projects, so only the projects added below
            // receive license results.
            observers.Clear();

            // LOAD ALL PROJECTS OF THE SOLUTION
            foreach (var project in solution.Projects)
            {
                // Tabs are appended in file order, not inserted first, so the tab order matches
                // the solution file.
                var instanceWindow = new InstanceWindow();
                instanceWindow.SetProperties(project.Properties);
                instanceWindow.LoadText(currentLanguageDictionary);
                instanceWindow.SolutionPath = solutionPath;
                instanceWindow.AddObserver(this);
                instanceWindow.SetRemoteExporters(project.RemoteExporters);
                var tb = CreateTabItem(instanceWindow);
                instanceBrowser.Items.Add(tb);
                instanceWindow.ClearTitle();
                AddObserver(instanceWindow);
            }

            OPCbrowse.SourceFile = solution.SourceFile;

            // Selects the first project when the solution has any, then revalidates the license
            // for the new content.
            if (instanceBrowser.Items.Count > 0)
            {
                instanceBrowser.SelectedIndex = 0;
            }

            Update(ValidateLicense.Default);
        }

        /// <summary>
        /// Open solution eventhandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void file_open_solution_Click(object sender, RoutedEventArgs e)
        {
            // Demo mode blocks opening. Otherwise confirmation is asked only when a solution path
            // is already set.
            if (isDemo)
            {
                Dialogs.ShowError(currentLanguageDictionary[395]);
            }
            else
            {
                if (solutionPath.Length == 0 || MessageBoxResult.Yes == Dialogs.ShowYesNo(sureToClose, MessageBoxImage.Warning, sureToCloseHeader))
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.Filter = currentLanguageDictionary[301];
                    openFileDialog.Title = openSolution;
                    openFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(solution_opened);
                    openFileDialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Close window event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void file_exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Open a new solution and close the current
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void newSolutionButton_Click(object sender, RoutedEventArgs e)
        {
            // The current solution is cleared before the dialog opens, so cancelling leaves an
            // empty solution.
            if (solutionPath.Length == 0 || MessageBoxResult.Yes == Dialogs.ShowYesNo(sureToClose, MessageBoxImage.Warning, sureToCloseHeader))
            {
                ClearSolution();

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = currentLanguageDictionary[301];
                saveFileDialog.Title = newSolution;
                saveFileDialog.OverwritePrompt = true;
                saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(NewSolution);
                saveFileDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Only records the chosen path and title; no file is written here. The name is found as in
        /// saveSolutionXmlFromPath, by dropping the last four characters of the file name.
        /// </summary>
        private void NewSolution(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (sender is SaveFileDialog)
            {
                var tmpDialog = (sender as SaveFileDialog);
                solutionPath = tmpDialog.FileName;
                ((StateProperties)this.Resources["States"]).solutionLoaded = true;
                ((StateProperties)this.Resources["States"]).BlankSolution = true;
                // Update title
                string str = solutionPath.Remove(0, solutionPath.LastIndexOf("\\") + 1);
                Title = windowTitle + " - " + str.Remove(str.Length - 4) + (isDemo ? " DEMO" : "");
                solutionName = str.Remove(str.Length - 4);
            }
        }

        /// <summary>
        /// Resets to the empty state: no source file, no tabs, no observers, no path. The base
        /// title is set and the state flags are updated.
        /// </summary>
        private void ClearSolution()
        {
            OPCbrowse.SourceFile = "";
            instanceBrowser.Items.Clear();
            observers.Clear();
            
            Title = windowTitle + (isDemo ? " DEMO" : "");

            solutionName = "";
            solutionPath = "";
            imgInformation.ToolTip = "";

            ((StateProperties)this.Resources["States"]).solutionLoaded = false ;
            ((StateProperties)this.Resources["States"]).BlankSolution = true;
        }

        /// <summary>
        /// The close confirmation comes first. A modified solution then asks Yes/No/Cancel, and the
        /// license is revalidated for the empty solution at the end.
        /// </summary>
        private void closeSolution_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxResult.No == Dialogs.ShowYesNo(sureToClose, MessageBoxImage.Warning, sureToCloseHeader))
            {
                return;
            }

            if (ModifiedSolution())
            {
                // Only Yes saves. No closes without saving, and Cancel keeps the solution open.
                MessageBoxResult result = Dialogs.ShowYesNoCancel(saveSolutionExit, MessageBoxImage.Question, saveSolutionExitHeader);
                if (MessageBoxResult.Cancel == result)
                {
                    return;
                }
                if (MessageBoxResult.Yes == result)
                {
                    saveAllClick(sender, e);
                }
            }
            ClearSolution();
            Update(ValidateLicense.Default);
        }

        /// <summary>
        /// Action when mouse moves over menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseOverMenuItem(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Chooses the status text for the hovered item by control name. Unlisted items show
            // their header with underscores removed, since an underscore marks the access key.
            var senderItem = (System.Windows.Controls.MenuItem)e.OriginalSource;
            string tmp = "";
            switch (senderItem.Name.ToString())
            {
                case "file_new_solution":
                    tmp = newSolStatus;
                    break;
                case "file_new_project":
                    tmp = newProStatus;
                    break;
                case "file_open_solution":
                    tmp = openSolStatus;
                    break;
                case "file_open_project":
                    tmp = openProStatus;
                    break;
                case "file_save":
                    tmp = saveSolStatus;
                    break;
                case "file_SaveAs":
                    tmp = saveSolAsStatus;
                    break;
                case "file_exit":
                    tmp = exitStatus;
                    break;
                case "view_windows":
                    tmp = viewWinStatus;
                    break;
                case "opcBrowseWinSelecter":
                    tmp = opcViewStatus;
                    break;
                case "tagBrowseWinSelecter":
                    tmp = tagViewStatus;
                    break;
                case "view_reset":
                    tmp = viewResetStatus;
                    break;
                case "languageMenu":
                    tmp = languageStatus;
                    break;
                case "project_new_project":
                    tmp = newProStatus;
                    break;
                case "project_open_project":
                    tmp = openProStatus;
                    break;
                case "help_contents":
                    tmp = openHelpStatus;
                    break;
                case "help_abouts":
                    tmp = openAboutStatus;
                    break;
                case "help_manageLicense":
                    tmp = manageLicenseStatus;
                    break;
                case "project_runAsService":
                    tmp = currentLanguageDictionary[7047];
                    break;
                case "project_delete":
                    tmp = currentLanguageDictionary[7048];
                    break;
                case "project_SaveAs":
                    tmp = currentLanguageDictionary[7046];
                    break;
                case "machineMenu":
                    tmp = currentLanguageDictionary[7049];
                    break;
                default:
                    tmp = senderItem.Header.ToString().Replace("_", "");
                    break;

            }
            // The status bar text is cached only on the first hover. Moving straight from item to
            // item keeps the original text for the restore, and a failed read caches an empty
            // string.
            if (!mouseOverMenuItem)
            {
                try
                {
                    statusbarCache = statusBarLabel.Text.ToString();
                    statusBarLabel.Text = tmp;
                }
                catch
                {
                    statusbarCache = "";
                    statusBarLabel.Text = tmp;
                }
                mouseOverMenuItem = true;
            }
            else
            {
                statusBarLabel.Text = tmp;
                mouseOverMenuItem = true;
            }
        }

        /// <summary>
        /// Action when mouse leaved menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseLeftMenuItem(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the cached text, dropping underscores, and clears the hover flag.
            statusBarLabel.Text = statusbarCache.Replace("_", "");
            mouseOverMenuItem = false;
        }

        // MODIFIED SOLUTION
        private bool ModifiedSolution()
        {
            // A solution counts as modified when any project title or the OPC browser title
            // contains an asterisk. A true result also clears BlankSolution and SavedSolution,
            // which makes SaveRegXml skip until the next successful save.
            bool check = false;
            foreach (var wnd in InstanceWindows)
            {
                if (wnd != null)
                {
                    if (wnd.Title.Contains("*"))
                    {
                        check = true;
                    }
                }
            }

            check = check || (OPCbrowse.Title.Contains("*"));

            if (check)
            {
                ((StateProperties)this.Resources["States"]).BlankSolution = false;
                ((StateProperties)this.Resources["States"]).SavedSolution = false;
            }
            return check;
        }

        /// <summary>
        /// asks a user if she/he would like to save the solution on window close.
        /// </summary>
        private void SaveSolutionShutdown()
        {
            // Computed first for its side effects on the state flags. An unnamed blank solution
            // needs no prompt.
            var curSolAndTagsWindowToSave = ModifiedSolution();

            if ((solutionPath.Length == 0) && ((StateProperties)this.Resources["States"]).BlankSolution)
            {
                return;
            }
            else if (curSolAndTagsWindowToSave)
            {
                // Any answer other than No saves, then each project window's tags_Unloaded runs; a
                // failure in one window does not stop the others.
                if (Dialogs.ShowYesNo(saveSolutionExit, MessageBoxImage.Question, saveSolutionExitHeader) != MessageBoxResult.No)
                {
                    saveAllClick(new Object(), new System.EventArgs());
                    foreach (var wnd in InstanceWindows)
                    {
                        try
                        {
                            wnd.tags_Unloaded(this, new RoutedEventArgs());
                        }
                        catch
                        {
                            // Ignore
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the regxml file
        /// </summary>
        private void SaveRegXml()
        {
            // Writes only when the solution has a path and is marked saved. A path whose file no
            // longer exists is stored as empty, so the next start opens nothing. The current
            // language is stored either way.
            if (solutionPath.Length == 0 || !((StateProperties)this.Resources["States"]).SavedSolution)
            {
                return;
            }
            else
            {
                // Save language to regXml
                LoadDataFolder();
                XMLHandler xmlRegLang = new XMLHandler(regXmlPath);
                
                if (File.Exists(solutionPath))
                {
                    xmlRegLang.SaveSolutionToRegXml(solutionPath);
                }
                else
                {
                    xmlRegLang.SaveSolutionToRegXml("");
                }

                xmlRegLang.SaveLanguageToRegXml(languageHandler.CurrentLanguage);
            }
        }

        /// <summary>
        /// Window close event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Answering No cancels the close; any other answer offers to save and then updates
            // RegXml.
            if (MessageBoxResult.No == Dialogs.ShowYesNo(sureToExit, MessageBoxImage.Question, sureToExitHeader))
            {
                e.Cancel = true;
            }
            else
            {
                SaveSolutionShutdown();

                SaveRegXml();
            }
        }

        /// <summary>
        /// Writes error report to crashFile, creates new file if there isn't one in QuickLoop system folder
        /// </summary>
        /// <param name="e">Exception</param>
        /// <param name="description">Text diescription of error</param>
        /// <param name="optionalObjects">Additional objects to report</param>
        public static void ReportCrash(Exception e,
                                       string description,
                                       params object[] optionalObjects)
        {
            // The message box blocks until it is dismissed, and then the report is appended to the
            // crash file. Array arguments in optionalObjects are written one element per line, and
            // any failure while writing is swallowed.
            var result = System.Windows.MessageBox.Show("Application crash due to:\n\n " +
                                                     description +
                                                     "\n\n" +
                                                     "Trying to write error help text to: " +
                                                     crashFilePath,
                                                     "VelnoZa QuickLoop Interface crash",
                                                     System.Windows.MessageBoxButton.OK,
                                                     System.Windows.MessageBoxImage.Error);

            // Try and make a written crashFile
            try
            {
                StreamWriter sw = File.AppendText(crashFilePath);
                sw.WriteLine("Date:             " + System.DateTime.Now.ToString());
                sw.WriteLine("Thread ID:        " + System.Threading.Thread.CurrentThread.ManagedThreadId);
                sw.WriteLine("Error message:    " + e.Message);
                sw.WriteLine("Application:      " + e.Source);
                sw.WriteLine("Method:           " + e.TargetSite);
                sw.WriteLine("Exception type:   " + e.GetType());
                // Records only whether an inner exception exists; its details follow in their own
                // section.
                bool temp = e.InnerException != null;
                sw.WriteLine("Inner exception:  " + temp.ToString());
                sw.WriteLine("Description:      " + description);

                sw.WriteLine("");
                sw.WriteLine(" --- Optional objects ---");
                foreach (var opObj in optionalObjects)
                {
                    if (opObj.GetType().IsArray)
                    {
                        foreach (var arrObj in (Array)opObj)
                        {
                            sw.WriteLine(arrObj.ToString());
                        }
                    }
                    else
                    {
                        sw.WriteLine(opObj);
                    }
                }

                sw.WriteLine("");
                sw.WriteLine(" --- Call stack --- ");
                sw.WriteLine("");
                sw.WriteLine(e.StackTrace);
                sw.WriteLine("");

                // Only one level of inner exception is written in full; deeper ones are noted as
                // present or absent.
                if (e.InnerException != null)
                {
                    sw.WriteLine("");
                    sw.WriteLine(" === Inner exception == ");
                    sw.WriteLine("");
                    sw.WriteLine("Error message:    " + e.InnerException.Message);
                    sw.WriteLine("Exception type:   " + e.InnerException.GetType());
                    temp = e.InnerException.InnerException != null;
                    sw.WriteLine("Inner exception:  " + temp.ToString());
                    sw.WriteLine("");
                    sw.WriteLine(" --- Inner call stack --- ");
                    sw.WriteLine("");

                    sw.WriteLine(e.InnerException.StackTrace);
                    sw.WriteLine("");
                }

                sw.WriteLine("---------------------------------------------------------------------------------------");
                sw.Close();

            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Both browser flags go to false and then to true, and the grid returns to fixed star
        /// proportions. With 1000 pixels of width the columns get 250 and 750; the rows split the
        /// height 40 to 60.
        /// </summary>
        private void view_reset_Click(object sender, RoutedEventArgs e)
        {
            // Reset window layout
            ((StateProperties)this.Resources["States"]).tagBrowserLoaded = false;
            ((StateProperties)this.Resources["States"]).opcBrowserLoaded = false;
            ((StateProperties)this.Resources["States"]).tagBrowserLoaded = true;
            ((StateProperties)this.Resources["States"]).opcBrowserLoaded = true;

            leftColumn.Width = new GridLength(25, GridUnitType.Star);
            rightColumn.Width = new GridLength(75, GridUnitType.Star);
            topRow.Height = new GridLength(40, GridUnitType.Star);
            bottomRow.Height = new GridLength(60, GridUnitType.Star);
        }

        /// <summary>
        /// Action when mouse moves over a button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseOverButton(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Same caching scheme as MouseOverMenuItem, but unlisted buttons show their tooltip
            // with underscores removed.
            var senderItem = (System.Windows.Controls.Button)e.OriginalSource;
            string tmp = "";
            switch (senderItem.Name.ToString())
            {
                case "newSolutionButton":
                    tmp = newSolStatus;
                    break;
                case "openSolButton":
                    tmp = openSolStatus;
                    break;
                case "saveAllButton":
                    tmp = saveSolStatus;
                    break;
                case "saveAsButton":
                    tmp = saveSolAsStatus;
                    break;
                default:
                    tmp = senderItem.ToolTip.ToString().Replace("_", "");
                    break;

            }
            if (!mouseOverButton)
            {
                try
                {
                    statusbarCache = statusBarLabel.Text.ToString();
                    statusBarLabel.Text = tmp;
                }
                catch
                {
                    statusbarCache = "";
                    statusBarLabel.Text = tmp;
                }
                mouseOverButton = true;
            }
            else
            {
                statusBarLabel.Text = tmp;
                mouseOverButton = true;
            }
        }

        /// <summary>
        /// Action when mouse leaved a button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseLeftButton(object sender, System.Windows.Input.MouseEventArgs e)
        {
            statusBarLabel.Text = statusbarCache.Replace("_", "");
            mouseOverButton = false;
        }

        /// <summary>
        /// Fills the sampling window with every project path and preselects the selected tab's
        /// title. With no tab selected the lookup throws, and the exception is ignored.
        /// </summary>
        private void SetActiveProjects(SampleAllOccurrencesWin window)
        {
            foreach (var wnd in InstanceWindows)
            {
                if (wnd != null)
                {
                    string instProject = wnd.projectFilePath;
                    window.AddProject(instProject);
                }
            }
            try
            {
                var current = (instanceBrowser.SelectedItem as TabItem).Content as InstanceWindow;
                window.SelectProject(current.Title);
            }
            catch
            {
                // No project selected
            }
        }

        /// <summary>
        /// Collects the paths of visible projects, with asterisks removed, and updates RegXml
        /// first. The service window gets a license check that uses the last cached summary and
        /// refreshes the license view on every call.
        /// </summary>
        private void project_runAsService_Click(object sender, RoutedEventArgs e)
        {
            var tagLists = new List<string>();
            foreach (var wnd in InstanceWindows)
            {
                if (wnd != null)
                {
                    if (wnd.Visibility != System.Windows.Visibility.Collapsed)
                    {
                        var str = wnd.projectFilePath.Replace("*", "");
                        tagLists.Add(str);
                    }
                }
            }

            SaveRegXml();

            Func<bool> checkLicense = () =>
            {
                bool result = licenseViewModel.CheckLicense(lastUpdatedSolutionSummary, true);
                Update(ValidateLicense.Default);

                return result;
            };

            var serviceWin = new ServiceWin(currentLanguageDictionary, tagLists.ToArray(), checkLicense);
            serviceWin.Owner = this;
            serviceWin.ShowDialog();
        }

        /// <summary>
        /// Event handler when selecting Machine in the tools MenuItem.
        /// Assigns the OPCBrowseWindow machine menu item the selected machine name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void machineMenu_Click(object sender, RoutedEventArgs e)
        {
            // An empty selected name, as after a cancelled dialog, leaves the machine unchanged.
            var browserDialog = new ComputerBrowserDialog();
            browserDialog.ShowDialog();

            if (string.IsNullOrEmpty(browserDialog.SelectedName))
            {
                return;
            }

            ((StateProperties)this.Resources["States"]).MachineName = browserDialog.SelectedName;
            OPCbrowse.MachineName = browserDialog.SelectedName;
        }

        /// <summary>
        /// After confirmation, the project's tab and observer entry are removed. ActiveProject is
        /// cleared so the next lookup falls back to the selected tab, and the license is
        /// revalidated.
        /// </summary>
        private void project_delete_Click(object sender, RoutedEventArgs e)
        {
            var instanceWindow = getCurrentActiveProject();
            if (instanceWindow != null)
            {
                if (((Dialogs.ShowYesNo(currentLanguageDictionary[398] + " " + instanceWindow.Title, System.Windows.MessageBoxImage.Warning, "")) == System.Windows.MessageBoxResult.Yes))
                {
                    TabControlExtensions.RemoveContent(instanceBrowser, instanceWindow);
                    observers.Remove(instanceWindow);
                    (this.Resources["States"] as StateProperties).ActiveProject = null;
                    Update(ValidateLicense.Default);
                }
            }
        }

        private void project_SaveAs_Click(object sender, EventArgs e)
        {
            getCurrentActiveProject().SaveAs();
        }

        private void menuLockProject_Click(object sender, EventArgs e)
        {
            // Disables the selected project, then saves the solution to its current path.
            this.StateProperties.SelectedProject.IsEnabled = false;
            saveSolutionXmlFromPath(solutionPath);
        }

        private void menuUnLockProject_Click(object sender, EventArgs e)
        {
            this.StateProperties.SelectedProject.IsEnabled = true;
            saveSolutionXmlFromPath(solutionPath);
        }

        private void menuLockProjects_Click(object sender, EventArgs e)
        {
            // All serves only for its side effect: the lambda always returns true, so every
            // project window is visited.
            InstanceWindows.All(p => { p.IsEnabled = false; return true; });
            saveSolutionXmlFromPath(solutionPath);
        }

        private void menuUnLockProjects_Click(object sender, EventArgs e)
        {
            InstanceWindows.All(p => { p.IsEnabled = true; return true; });
            saveSolutionXmlFromPath(solutionPath);
        }

        /// <summary>
        /// When ActiveProject is unset it is seeded from the selected tab's path. The first window
        /// whose path equals ActiveProject is returned, or null when none matches.
        /// </summary>
        private InstanceWindow getCurrentActiveProject()
        {
            if ((this.Resources["States"] as StateProperties).ActiveProject == null
                && TabControlExtensions.GetSelectedInstanceWindow(instanceBrowser) != null)
            {
                (this.Resources["States"] as StateProperties).ActiveProject =
                    TabControlExtensions.GetSelectedInstanceWindow(instanceBrowser).projectFilePath;
            }
            foreach (var item in InstanceWindows)
            {
                if (item != null)
                {
                    var tmp = item;
                    StateProperties state = (this.Resources["States"] as StateProperties);
                    if (tmp.projectFilePath == state.ActiveProject)
                    {
                        return tmp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Open help file with F1 button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens the same help file as the Help menu item.
            if (e.Key == System.Windows.Input.Key.F1)
            {
                help_contents_Click(sender, e);
            }
        }

        private void help_contents_Click(object sender, RoutedEventArgs e)
        {
            // The help file is looked for next to the executable; when it is missing, nothing
            // happens.
            string path = this.programPath + @"\HelpQL.chm";
            if (File.Exists(path) == true)
            {
                System.Diagnostics.Process.Start(path);
            }
        }

        /// <summary>
        /// The license is revalidated after the management dialog closes, so any change shows at
        /// once.
        /// </summary>
        private void help_manageLicense_Click(object sender, RoutedEventArgs e)
        {
            licenseViewModel.ManageLicense();
            Update(ValidateLicense.Default);
        }

        private void help_abouts_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AboutBox ab = new AboutBox();
                ab.Show();
            }
            catch (Exception error)
            {
                ReportCrash(error,
                               "About box");
            }

        }

        /// <summary>
        /// Clears the machine name in both the shared state and the OPC browser.
        /// </summary>
        private void localMenu_Click(object sender, RoutedEventArgs e)
        {
            ((StateProperties)this.Resources["States"]).MachineName = "";
            OPCbrowse.MachineName = "";
        }

        private void SelectSourceFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Title = currentLanguageDictionary[701]; // Select Source File
            openDialog.Filter = csvDialogFilter;
            // ShowDialog returns a nullable bool, and Value is true only when the user confirms a
            // file.
            if (openDialog.ShowDialog().Value)
            {
                OPCbrowse.SourceFile = openDialog.FileName;
            }
        }

        private void RemoveSourceFile_Click(object sender, RoutedEventArgs e)
        {
            OPCbrowse.SourceFile = "";
        }

        private void ReloadSourceFile_Click(object sender, RoutedEventArgs e)
        {
            // Assigning the current value back runs the property's setter again, which the Reload
            // menu relies on.
            OPCbrowse.SourceFile = OPCbrowse.SourceFile;
        }

        private void LocationSourceFile_Click(object sender, RoutedEventArgs e)
        {
            OPCbrowse.GotoSourceFileLocationMenu_Click(sender, e);
        }

        private void imgInformation_Click(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace path does nothing. Otherwise the solution's folder is opened,
            // and each failure is reported with the path involved.
            if (string.IsNullOrWhiteSpace(solutionPath))
            {
                return;
            }
            string directoryPath;
            try
            {
                directoryPath = Path.GetDirectoryName(solutionPath);
            }
            catch (Exception ex)
            {
                ReportCrash(ex,
                            "Unable to resolve solution's folder",
                            "Solution path: " + solutionPath);
                return;
            }
            try
            {
                Process.Start(directoryPath);
            }
            catch (Exception ex)
            {
                ReportCrash(ex,
                            "Unable to navigate to solution's folder",
                            "Soltion path: " + directoryPath);
            }
        }

        /// <summary>
        /// Counts usage for license checks. The value named projectUsage counts user-defined tag
        /// rows across all projects, plus every tag matched by filter tags in the source file,
        /// without removing duplicates. For example, 3 and 2 user-defined rows plus 4 filter
        /// matches give 9. opcServerUsage counts distinct Server values; the third argument is the
        /// number of project windows.
        /// </summary>
        public SolutionSummary GetSolutionSummary()
        {
            var instWnds = InstanceWindows;
            var ff = new FilterFunctions();

            int projectUsage = (from wnd in instWnds
                                from row in wnd.TagsToSave.AsEnumerable()
                                where ff.IsUserDefined(row)
                                select row["TagName"]).Concat(SelectMatchedByFilterTags(OPCbrowse.SourceFile)).Count();
            int opcServerUsage = (from wnd in instWnds
                                  from row in wnd.TagsToSave.AsEnumerable()
                                  select row["Server"]).Distinct().Count();

            int instCount = InstanceWindows.Count();

            return new SolutionSummary(opcServerUsage, projectUsage, instCount);
        }

        /// <summary>
        /// No source file means no matches. Otherwise the file is loaded into a tree, and the
        /// TagName of every row whose filter type is Tag is expanded into the source tags it
        /// matches in that tree.
        /// </summary>
        public IEnumerable<string> SelectMatchedByFilterTags(string sourceFile)
        {
            if (string.IsNullOrWhiteSpace(sourceFile))
            {
                return Enumerable.Empty<string>();
            }

            var loader = new TreeSourceFileLoader();
            loader.SourceFile = sourceFile;
            loader.Branch = new Branch(true);
            loader.Load();
            var ff = new FilterFunctions();

            // ToArray fixes the filter list before expansion; the matches are produced lazily when
            // the result is enumerated.
            return InstanceWindows.SelectMany(wnd => wnd.TagsToSave.AsEnumerable())
                .Select(row => row["TagName"])
                .Where(tag => ff.TagsFilterType(tag.ToString()) == FilterTypes.Tag).ToArray()
                .SelectMany(filter => ff.SearchMatchedByFilterTag(filter.ToString(), loader.Branch));
        }

        /// <summary>
        /// All project windows hosted in the tab control.
        /// </summary>
        public IEnumerable<InstanceWindow> InstanceWindows
        {
            get
            {
                // Evaluated on every use, so it always reflects the current tabs; tabs whose
                // content is not an InstanceWindow are skipped.
                return instanceBrowser.Items.OfType<TabItem>().Select(ti => ti.Content).OfType<InstanceWindow>();
            }
        }

        private void SampleOccurencesOfTag_Click(object sender, RoutedEventArgs e)
        {
            OPCbrowse.SetSampleOccurencesOnChannel_MenuClick();
        }

        /// <summary>
        /// Keeps the selected-project state and the lock menu headers in step with the selected
        /// tab.
        /// </summary>
        private void instanceBrowser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetCurrentSelectedProject();
            SetLockProjectMenuTitles();
        }

        private void SetCurrentSelectedProject()
        {
            if (instanceBrowser.SelectedItem is TabItem)
            {
                this.StateProperties.SelectedProject = (instanceBrowser.SelectedItem as TabItem).Content as InstanceWindow;
            }
        }

        /// <summary>
        /// Headers take the form "&lt;dictionary text&gt; (&lt;project title&gt;)", so the lock
        /// items name the project they act on.
        /// </summary>
        private void SetLockProjectMenuTitles()
        {
            if (instanceBrowser.SelectedItem is TabItem)
            {
                var selected = (instanceBrowser.SelectedItem as TabItem).Content as InstanceWindow;
                menuLockProject.Header = string.Format("{0} ({1})",
                                                        currentLanguageDictionary[45],
                                                        selected.Title);
                menuUnLockProject.Header = string.Format("{0} ({1})",
                                                        currentLanguageDictionary[46],
                                                        selected.Title);
            }
        }

        /// <summary>
        /// The "States" resource as StateProperties; the as-cast gives null if the resource has
        /// another type.
        /// </summary>
        private StateProperties StateProperties
        {
            get
            {
                return (this.Resources["States"] as StateProperties);
            }
        }

        private void projectMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Evaluated each time the menu opens: lock-all is offered when any project is enabled,
            // unlock-all when any is disabled.
            this.StateProperties.CanLockAllProjects = InstanceWindows.Any(iw => iw.IsEnabled);
            this.StateProperties.CanUnlockAllProjects = InstanceWindows.Any(iw => !iw.IsEnabled);
        }

        public void SourceFileRemoved()
        {
            // Counts the filter rows shown across all projects. When there are any, the user is
            // shown an informational message.
            var count = (from w in InstanceWindows
                         from drw in w.tags.Items.Cast<DataRowView>().Where(drw => w.IsFilter(drw))
                         select drw).Count();

            if (count > 0)
            {
                string msg = currentLanguageDictionary[13000];
                string caption = currentLanguageDictionary[13001];
                System.Windows.MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
        }
    }
}
