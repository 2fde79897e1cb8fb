/*
 * Drives one sampling run. It checks the license, loads tag definitions from the project XML into
 * OPC servers that each hold their trend objects, and opens the OPC clients. It then prepares
 * exporters and polls every 100 ms, sampling whenever the earliest pending trend timestamp has
 * been reached. Run blocks until the loop ends. Halt may be called from other threads, such as the
 * license timer or the service, and only clears IsRunning and stops the remote engine. The shared
 * state between the scheduling helpers and Sample is opcServers, exportManager and each trend
 * object's next-sample timestamp; Sample reads channels in parallel.
 */
using Velnoza.Base;
using Velnoza.Base.FilterFunction;
using Velnoza.QuickLoop.Exporters;
using Velnoza.QuickLoop.Licensing;
using Velnoza.QuickLoop.Opc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Velnoza.QuickLoop
{
    public class QuickLoop
    {
        private ProjectFileHandler projectFile;
        /// <summary>
        /// Untyped list of OPCServer instances, filled only by InsertTrendTypeIntoOpcServer while
        /// the configuration is read; every scheduling helper iterates it by casting each item to
        /// OPCServer.
        /// </summary>
        private ArrayList opcServers = new ArrayList();
        private ExportManager exportManager;
        /// <summary>
        /// Assigned by SetupRemoteExporters during Run and null before that, which is why Halt uses
        /// a null-conditional call on it.
        /// </summary>
        private RemoteExportEngine remoteExporterEngine;

        public string projectName = "";
        /// <summary>
        /// Set true in Run after the license check, and cleared by Halt or when no future timestamp
        /// can be found; the main loop re-reads it on every 100 ms pass.
        /// </summary>
        public bool IsRunning { get; private set;  }

        private LicenseViewModel licenseViewModel;
        /// <summary>
        /// Moment the startup license check passed; the timer callback measures Limited-mode
        /// runtime from this value.
        /// </summary>
        private DateTime runtimeStartDate;
        /// <summary>
        /// Created only at the end of a successful startup check, and disposed in the cleanup at
        /// the end of Run.
        /// </summary>
        private Timer licenseValidationTimer;
        private SolutionSummary solutionSummary;

        /// <summary>
        /// Only stores the handler and copies its project name; nothing is read from disk until
        /// Run.
        /// </summary>
        public QuickLoop(ProjectFileHandler projectFile)
        {
            this.projectFile = projectFile;
            projectName = projectFile.ProjectName;
        }
        
        /// <summary>
        /// Returns false only when the license is neither valid nor in demo mode. Otherwise it logs
        /// a license summary, records the start time and starts the periodic check. Exceptions from
        /// the license model propagate to Run.
        /// </summary>
        private bool StartupLicenseCheck()
        {
            licenseViewModel = new LicenseViewModel();
            solutionSummary = projectFile.GetSolutionSummary();
            // The argument 3 gives up to four reload attempts, as CheckLicenseWithRetries loops
            // retries + 1 times.
            CheckLicenseWithRetries(3);

            if (!licenseViewModel.IsLicenseValid && !licenseViewModel.IsDemoModeActive)
            {
                var errorMessage = $"License is not valid. Error code was '{licenseViewModel.License.LastError.ErrorNumber}:{licenseViewModel.License.LastError.ToString()}'";
                Logger.WriteSystemMessage(errorMessage);
                Logger.WriteToEventlog(errorMessage, System.Diagnostics.EventLogEntryType.Information);
                return false;
            }

            if (licenseViewModel.IsDemoModeActive)
            {
                Logger.WriteSystemMessage("QuickLoop running in demo mode");
            }

            runtimeStartDate = DateTime.Now;
            var validation = licenseViewModel.SolutionValidation;
            var license = licenseViewModel.License;
            var entries = new List<string>()
            {
                $"ID: {license.LicenseID}",
                "Installation ID: " + license.InstallationID,
                "Installation Name: " + (license.InstallationName ?? string.Empty),
                "OPC Servers: " + validation.OpcServerUsageDisplayText,
                "Projects: " + validation.ProjectUsageDisplayText,
                "Tags: " + validation.TagUsageDisplayText,
                $"Runtime: {(license.RuntimeMode == RuntimeMode.Limited ? license.MaxAllowedRuntime.ToString() : license.RuntimeMode.ToString())}",
                $"Product Version: {license.RequiredMajorProductVersion}.X.X.X",
            };
            // The expiration line is added only for licenses that have one, so the summary has
            // eight or nine entries.
            if (license.HasExpirationDate)
            {
                entries.Add($"License Expiration Date: {license.EffectiveEndDate}");
            }
            Logger.WriteSystemMessage("License Information", entries.ToArray());

            // First check one minute after startup, then every five minutes on a thread-pool
            // thread, so a limited runtime can be exceeded by up to that interval before Halt
            // runs.
            licenseValidationTimer = new System.Threading.Timer(LicenseTimerCallback, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5));
            return true;
        }

        /// <summary>
        /// Reloads the license up to retries + 1 times, stopping at the first valid or demo result
        /// and sleeping 100 ms after each failed attempt. Callers read the outcome from
        /// licenseViewModel, since nothing is returned.
        /// </summary>
        private void CheckLicenseWithRetries(int retries = 3)
        {
            for (int retry = 0; retry < retries + 1; retry++)
            {                
                licenseViewModel.ReloadLicense(solutionSummary);

                if (licenseViewModel.IsLicenseValid || licenseViewModel.IsDemoModeActive)
                {
                    break;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Timer callback that halts the loop when the license has become invalid or a Limited
        /// license has run too long. Any exception also halts, so a failing check stops sampling
        /// rather than being ignored.
        /// </summary>
        private void LicenseTimerCallback(object state)
        {
            try
            {
                CheckLicenseWithRetries(3);

                if (!licenseViewModel.IsLicenseValid && !licenseViewModel.IsDemoModeActive)
                {
                    Logger.WriteSystemMessage($"Periodical license check is not valid. Error code was '{licenseViewModel.License.LastError.ErrorNumber}:{licenseViewModel.License.LastError.ToString()}'");
                    Halt();
                    return;
                }
                
                if (licenseViewModel.License.RuntimeMode == RuntimeMode.Limited)
                {
                    // Elapsed time is measured from runtimeStartDate. For example, started at
                    // 08:00 with 2 h allowed, the check at 10:01 exceeds the limit and halts.
                    if (DateTime.Now.Subtract(runtimeStartDate) > licenseViewModel.License.MaxAllowedRuntime)
                    {
                        Logger.WriteSystemMessage($"Limited runtime mode has expired.");
                        Halt();
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.ReportCrash(ex, "Exception during periodical license check.");
                Halt();
            }
        }

        /// <summary>
        /// Blocking entry point, run by the service on its own thread. The steps must stay in this
        /// order. OPC clients need opcServers filled by the configuration read. Exporters must
        /// exist before any Sample call, because each ReadProcess receives exportManager. First
        /// timestamps must be computed before FindNearestTimestamp reads them.
        /// </summary>
        public void Run()
        {
            try
            {
                // A false result is thrown here and caught by the catch below, so both an invalid
                // license and a crash surface as the 'license check failed' QuickLoopException.
                if(!StartupLicenseCheck())
                {
                    throw new QuickLoopException("Terminating QuickLoop because of invalid license");
                }
            }
            catch(Exception ex)
            {
                Logger.ReportCrash(ex, "License check failed.");
                throw new QuickLoopException("Terminating QuickLoop because license check failed");
            }

            IsRunning = true;

            // Read OPC Configuration
            if (ReadOpcConfigurationForTrendObjects(out int numberOfTrendObjects, out int trendType) == false)
            {
                // Configuration errors are already logged inside the reader, so Run just returns.
                return;
            }

            // Initialize EasyDaClient
            try
            {
                // InitClients gets the whole server list plus the read timeout and read options
                // from the project file. A false result ends Run quietly, while an exception ends
                // it with a QuickLoopException.
                if (!QlEasyDAClient.InitClients(opcServers, projectFile.ReadTimeout(), projectFile.DisableAutomaticSubscriptions(), projectFile.DisableAsynchronousReads()))
                {
                    return;
                }
            }
            catch(Exception ex)
            {
                Logger.ReportCrash(ex, "Initializing EasyDAClient Failed");
                throw new QuickLoopException("Terminating QuickLoop because initializing EasyDAClient failed");
            }               

            // Load Description
            if (!string.IsNullOrEmpty(projectFile.SourceFile))
            {
                // Replaces the shared description map. On a read error LoadDescriptions returns an
                // empty map rather than throwing.
                GlobalContext.Descriptions = LoadDescriptions(projectFile.SourceFile);
            }

            // Offset
            TimeSpan offset = projectFile.Offset(trendType);

            //Initialize exporters
            exportManager = new ExportManager(projectFile);
            exportManager.InitializeExporters();

            //Remote exporters
            SetupRemoteExporters();

            // Local and remote exporters are counted together, so either kind alone is enough to
            // continue.
            if (exportManager.ExporterCount + remoteExporterEngine.Exporters.Count() == 0)
            {
                throw new QuickLoopException("Terminating QuickLoop because there are no exporters configured.");
            }

            // Check if a sample should be done at start up...
            if (projectFile.SampleAtStartup() && numberOfTrendObjects > 0)
            {
                Logger.Write("Sample at start up at " + DateTime.Now.ToString());
                // forceSample=true takes every active trend object regardless of its next
                // timestamp, giving one reading before the scheduled loop begins.
                Sample(DateTime.Now, true);
            }

            var startSamplingAt = projectFile.StartSamplingAt();
            // The current time passes through the same Trim call here and at the bottom of the
            // loop, so the start calculation and every loop comparison use identically prepared
            // values.
            DateTime timestampNow = DateTime.Now.Trim(TimeSpan.TicksPerSecond * 1);
            // A start time already passed is moved one day later. For example, 06:00 today with
            // now at 14:30 becomes 06:00 tomorrow.
            startSamplingAt = startSamplingAt < timestampNow ? startSamplingAt.AddDays(1) : startSamplingAt;
            // Gives every trend object its first NextSampleTimestamp from now, the start time and
            // the trend-type offset; this must run before FindNearestTimestamp reads those
            // timestamps.
            CalculateFirstTimestamp(timestampNow, startSamplingAt, offset);

            var nearestSampleTimestamp = new DateTime();
            // The loop runs only when some trend object has a timestamp after now and at least one
            // tag was loaded; otherwise Run logs and goes straight to cleanup.
            if (FindNearestTimestamp(timestampNow, out nearestSampleTimestamp) && numberOfTrendObjects > 0)
            {
                Logger.Write("Starting sampling loop, first sample at " + nearestSampleTimestamp.ToString());

                try
                {
                    // Main sampling loop
                    while (this.IsRunning)
                    {
                        // Each pass compares the trimmed clock with the earliest pending
                        // timestamp, so a sample starts roughly within one sleep interval after it
                        // is due.
                        if (nearestSampleTimestamp <= timestampNow)
                        {
                            Logger.WriteDebug("Starting sampling");
                            // Sample reads every trend object whose NextSampleTimestamp is at or
                            // before timestampNow, so tags due at the same moment are read in one
                            // pass.
                            Sample(timestampNow, false);

                            // timestampNow still holds the pre-sample time here; false means no
                            // trend object has a next timestamp later than it.
                            if (!FindNearestTimestamp(timestampNow, out nearestSampleTimestamp))
                            {
                                Logger.WriteDebug("Sampling took too long time and next sample timestamp has already passed. Will try to find next sample timestamp.", $"TimestampNow: {timestampNow}", $"NearestSampleTimestamp: {nearestSampleTimestamp}");
                                nearestSampleTimestamp = AdjustToFutureTimestamp();
                                // MaxValue is the not-found marker returned after 10000 fruitless
                                // steps, so the loop stops itself.
                                if (nearestSampleTimestamp == DateTime.MaxValue)
                                {
                                    Logger.WriteDebug("Was unable to find next sample timestamp. This will terminate QuickLoop");
                                    IsRunning = false;
                                    break;
                                }
                                else
                                {
                                    Logger.WriteDebug($"Found new sample timestamp at {nearestSampleTimestamp}");
                                }
                            }

                            Logger.WriteDebug($"Waiting for next sample timestamp at {nearestSampleTimestamp}\r\n");
                        }

                        // The 100 ms polling interval also bounds how quickly a Halt from another
                        // thread is noticed between samples.
                        Thread.Sleep(100);
                        timestampNow = DateTime.Now.Trim(TimeSpan.TicksPerSecond * 1);
                    }
                }
                catch (Exception ex)
                {
                    // A crash in the loop is logged and then falls through to the same cleanup as
                    // a normal stop.
                    Logger.ReportCrash(ex, "The sampling loop crashed.");
                }
                Logger.Write("Sampling loop was terminated");
                Logger.Write("");
            }
            else
            {
                Logger.WriteDebug("No timestamps to sample or no tags to sample. QuickLoop will terminate.", $"TimestampNow {timestampNow}", $"NearestSampleTimestamp {nearestSampleTimestamp}");
            }

            // Reached only when Run got past exporter setup. It stops the license timer, the
            // remote engine and the OPC clients.
            licenseValidationTimer.Dispose();
            remoteExporterEngine.Stop();
            QlEasyDAClient.DisposeClients();
        }

        /// <summary>
        /// Parses /OPCServers/OPCServer elements, each with child rows describing one tag, into
        /// TrendObjects grouped per server. Bad rows are logged and skipped. Any other failure
        /// returns false with both out values set to zero.
        /// </summary>
        private bool ReadOpcConfigurationForTrendObjects(out int numberOfTrendObjects, out int trendType)
        {
            Logger.Write("VelnoZa QuickLoop application is loading tags...");

            try
            {
                //read configuration file
                var doc = new XmlDocument();
                doc.Load(projectFile.ProjectFilePath);

                XmlNodeList nodeListOpcServer = doc.SelectNodes("/OPCServers/OPCServer");
                int numberOfTagsLoaded = 0;
                string trendTypeAsString = "";

                foreach (XmlNode node in nodeListOpcServer)
                {
                    // A missing server attribute throws here, outside the per-row try, so the
                    // whole load fails through the outer catch.
                    string machineName = node.Attributes["MachineName"].Value.ToString();
                    string opcServerProgId = node.Attributes["OPCServerProgId"].Value.ToString();

                    foreach (XmlNode subNode in node.ChildNodes)
                    {
                        string tagName = "";
                        string samplePeriodTime = "";                       
                        try
                        {
                            var definitionTypeForDeserialization = subNode.Attributes["DefinitionType"].Value.ToString();
                            // Filter definitions are skipped before their tag attributes are read.
                            // An unknown DefinitionType makes Enum.Parse throw, and that row is
                            // logged and skipped.
                            if ((DefinitionType) Enum.Parse(typeof(DefinitionType), definitionTypeForDeserialization) == DefinitionType.Filter)
                            {
                                continue;
                            }

                            tagName = subNode.Attributes["TagName"].Value.ToString();
                            // trendTypeAsString persists across rows and servers, so the reported
                            // trendType comes from the last row that reached this read.
                            trendTypeAsString = subNode.Attributes["TrendType"].Value.ToString();
                            samplePeriodTime = subNode.Attributes["SamplePeriodTime"].Value.ToString();
                        }
                        catch(Exception ex)
                        {
                            Logger.ReportCrash(ex, "Could not interpret row in project file.", subNode.Name, projectFile.ProjectFilePath);
                            continue;
                        }

                        TrendObject trendObject;
                        try 
                        { 
                            trendObject = new TrendObject(tagName, trendTypeAsString, samplePeriodTime);
                        }
                        catch (Exception ex)
                        {
                            Logger.ReportCrash(ex, "Was unable to parse trend object.", "Name:\t\t" + tagName, "TrendType:\t" + trendTypeAsString, "SamplePeriod:\t" + samplePeriodTime);
                            continue;
                        }

                        // Zero-period tags are logged and left out of both opcServers and the
                        // loaded count.
                        if (trendObject.SampleTime == TimeSpan.Zero)
                        {
                            Logger.WriteDebug(trendObject.Name + "'s sample period is zero and will be ignored.");
                        }
                        else
                        {
                            //insert into opcServers array
                            InsertTrendTypeIntoOpcServer(trendObject, machineName, opcServerProgId);
                            numberOfTagsLoaded++;
                        }
                    }
                }

                var message = $"Loaded {numberOfTagsLoaded} tags";
                Logger.Write(message);
                Logger.Write(" ");

                if (!GlobalContext.RunAsConsoleApplication)
                {
                    Logger.WriteToEventlog(message, System.Diagnostics.EventLogEntryType.Information);
                }

                numberOfTrendObjects = numberOfTagsLoaded;
                // If no row reached the TrendType read, the string is still empty. int.Parse then
                // throws, and the outer catch reports an invalid XML structure and returns false.
                trendType = int.Parse(trendTypeAsString);
                return true;
            }
            catch (Exception ex)
            {
                var errorMessage = "Project file '" + projectFile.ProjectFilePath+ "' does not contain a valid XML structure.";
                Logger.ReportCrash(ex, errorMessage);

                if (!GlobalContext.RunAsConsoleApplication)
                {
                    Logger.WriteToEventlog(errorMessage, System.Diagnostics.EventLogEntryType.Error);
                }

                numberOfTrendObjects = 0;
                trendType = 0;
                return false;
            }
        }

        /// <summary>
        /// Callable from any thread, even before Run has built the remote engine. It does not wait
        /// for the loop, which notices IsRunning on its next pass, after any Sample in progress
        /// finishes.
        /// </summary>
        public void Halt()
        {
            IsRunning = false;
            remoteExporterEngine?.Stop();
        }

        /// <summary>
        /// Reads the source file with the system default encoding and lets
        /// MeterBusConfigurationReader build an item-id to description map. Any failure yields an
        /// empty map so Run continues.
        /// </summary>
        private IDictionary<string, string> LoadDescriptions(string sourceFile)
        {
            try
            {

                using (var sr = new StreamReader(sourceFile, Encoding.Default))
                {
                    //Parse Description information from meter bus source...
                    var reader = new MeterBusConfigurationReader();
                    return reader.ReadItemIdDescriptionDictionary(sr);
                }
            }
            catch(Exception ex)
            {
                Logger.ReportCrash(ex, "Unable to read source file to load descriptions.", sourceFile);
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Always assigns remoteExporterEngine, which Run dereferences afterwards; the engine is
        /// started only when it has at least one exporter.
        /// </summary>
        private void SetupRemoteExporters()
        {
            remoteExporterEngine = new RemoteExportEngine(projectFile);
            remoteExporterEngine.InitializeExporters();
            if (remoteExporterEngine.Exporters.Count() > 0)
            {
                remoteExporterEngine.Start();
                Logger.Write("Remote exporters enabled");
                SummerizeRemoteExporters();
            }
        }

        /// <summary>
        /// Logs one line per timestamp queued in the remote engine, under a single header.
        /// </summary>
        private void SummerizeRemoteExporters()
        {
            var header = "Remote engine - Sorted and queued timestamps.";
            var entries = remoteExporterEngine
                                .QueuedTimestamps
                                .Select(p => "Timestamp " + p.ToString()).ToArray();
            Logger.Write(header, entries);
            Logger.Write(" ");
        }
        
        /// <summary>
        /// Pushes every trend object one cycle ahead until some timestamp lies after the live
        /// clock, checking before each step. If the first check succeeds, nothing is stepped. After
        /// 10000 steps it returns DateTime.MaxValue, the value FindNearestTimestamp sets whenever
        /// it finds nothing.
        /// </summary>
        private DateTime AdjustToFutureTimestamp()
        {
            DateTime nearestSampleTimestamp = DateTime.MaxValue;
            var loops = 10000;
            for(int i = 0; i < loops && !FindNearestTimestamp(DateTime.Now, out nearestSampleTimestamp); i++)
            {
                // We did not find a future sample timestamp after a sample.
                // Then step forward one measurement cycle...
                // This will force our loop to find a new sample timestamp.
                foreach (OPCServer opc in opcServers)
                {
                    foreach (TrendObject trendObject in opc.TrendObjects)
                    {
                        // Every object is advanced, including those whose timestamp is already
                        // ahead of the clock.
                        trendObject.CalculateNextSampleTimestamp();
                    }
                }
            }

            return nearestSampleTimestamp;
        }

        // Samples all our tags!
        private void Sample(DateTime samplingStarted, bool forceSample)
        {
            try
            {
                // Handles servers one after another because Parallel.ForEach blocks, so the method
                // returns only when all reads have finished. An exception from any read ends the
                // whole pass and skips the remaining servers.
                foreach (OPCServer opcServer in opcServers)
                {
                    List<Channel> channels = GetChannels(opcServer, samplingStarted, forceSample);
                    // Thread count is the smaller of the configured Threads and the channel count;
                    // for example, 8 threads and 3 channels gives 3. Zero channels, or a
                    // configured value below 1, lands in the else branch.
                    var threadsInProgram = projectFile.Threads > channels.Count ? channels.Count : projectFile.Threads;

                    if (threadsInProgram > 0)
                    {
                        Parallel.ForEach(channels, new ParallelOptions { MaxDegreeOfParallelism = threadsInProgram }, channel =>
                        {
                            // Each channel gets its own ReadProcess, sharing the same sampling
                            // timestamp and export manager.
                            ReadProcess readProcess = new ReadProcess(channel, opcServer, samplingStarted, exportManager);
                            readProcess.Run();
                        });
                    }
                    else
                    {
                        Logger.WriteDebug($"Thread count < 1!!! Channel count: {channels.Count}, MaxThreads: {threadsInProgram}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ReportCrash(ex, "Sample failed.");
            }
        }
        /// <summary>
        /// Groups the due trend objects of one server by ChannelName. A channel is created on first
        /// use, so SingleOrDefault never sees more than one match.
        /// </summary>
        private List<Channel> GetChannels(OPCServer opcServer, DateTime samplingStarted, bool forceSample)
        {
            List<Channel> channels = new List<Channel>();

            foreach (TrendObject trendObject in opcServer.TrendObjects)
            {
                // Due means NextSampleTimestamp at or before the sampling time, or any object when
                // forceSample is set. Inactive objects are skipped and their timestamps are left
                // unchanged here.
                if (trendObject.NextSampleTimestamp <= samplingStarted || forceSample)
                {
                    if (trendObject.IsActive)
                    {
                        if (projectFile.DebugViewAllTagsToBeSampled)
                        {
                            Console.WriteLine("{0} {1} Sampling '{2}:{3}'", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), opcServer.Name, trendObject.Name);
                        }

                        // In this debug mode only the timestamp is advanced, so scheduling goes on
                        // without contacting the server; such objects are put into no channel.
                        if (projectFile.DebugDontSampleOPCServers)
                        {
                            trendObject.CalculateNextSampleTimestamp();
                        }
                        else
                        {
                            Channel channel = channels.SingleOrDefault(p => p.Name.Equals(trendObject.ChannelName));
                            if (channel == null)
                            {
                                channel = new Channel(trendObject.ChannelName);
                                channels.Add(channel);
                            }
                            channel.AddTrendObject(trendObject);
                        }
                    }
                }
            }
            return channels;
        }

        /// <summary>
        /// Asks every trend object for its first timestamp and returns true if at least one
        /// reported success.
        /// </summary>
        private bool CalculateFirstTimestamp(DateTime timestampNow, DateTime startSamplingAt, TimeSpan offset)
        {
            bool found = false;

            foreach (OPCServer opc in opcServers)
            {
                foreach (TrendObject trendObject in opc.TrendObjects)
                {
                    if (trendObject.CalculateFirstSampleTimestamp(timestampNow, startSamplingAt, offset))
                    {
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Finds the earliest NextSampleTimestamp strictly after timestampNow across all servers.
        /// For example, objects due at 10:00:05 and 10:00:10, with now at 10:00:05, give 10:00:10.
        /// When the result is false, the out value is DateTime.MaxValue.
        /// </summary>
        private bool FindNearestTimestamp(DateTime timestampNow, out DateTime nearestSampleTimestamp)
        {
            bool found = false;
            nearestSampleTimestamp = DateTime.MaxValue;

            foreach (OPCServer opc in opcServers)
            {
                foreach (TrendObject trendObject in opc.TrendObjects)
                {
                    if (trendObject.NextSampleTimestamp < nearestSampleTimestamp && trendObject.NextSampleTimestamp > timestampNow)
                    {
                        nearestSampleTimestamp = trendObject.NextSampleTimestamp;
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Attaches the trend object to the existing server with the same ProgId (passed as
        /// opcServerName) and machine, or creates and appends a new server. Setting the local to
        /// null marks that a match was found.
        /// </summary>
        private void InsertTrendTypeIntoOpcServer(TrendObject trendObject, string machineName, string opcServerName)
        {
            foreach (OPCServer opcServer in opcServers)
            {
                if (opcServer.Name == opcServerName && opcServer.MachineName == machineName)
                {
                    trendObject.OpcServer = opcServer;
                    opcServer.TrendObjects.Add(trendObject);
                    trendObject = null;
                    break;
                }
            }

            if (trendObject != null)
            {
                OPCServer newOpcServer = new OPCServer(machineName, opcServerName);
                opcServers.Add(newOpcServer);
                trendObject.OpcServer = newOpcServer;
                newOpcServer.TrendObjects.Add(trendObject);
            }
        }
    }
}
