/*
 * Adapts the engine to the service host. Start locates the instance's project file, sets up
 * logging, verifies the OPC client and launches QuickLoop.Run on a dedicated thread, reporting
 * success through its return value. Stop only asks the engine to halt, and the sampling thread
 * winds down on its own.
 */
using OpcLabs.EasyOpc.DataAccess;
using Velnoza.QuickLoop.Opc;
using System;
using System.IO;
using System.Threading;
using Topshelf;

namespace Velnoza.QuickLoop
{
    public class QuickLoopService
    {
        /// <summary>
        /// Instance name from the host; it selects the project file, names the logger and forms the
        /// event log source.
        /// </summary>
        private readonly string instanceName;
        private QuickLoop quickLoop;
        private Thread qlThread;

        public QuickLoopService(string instanceName)
        {
            this.instanceName = instanceName;
        }

        /// <summary>
        /// Returns true once the thread is started; every failure path logs and returns false,
        /// which the host treats as a failed start. License and configuration problems arise later
        /// on the sampling thread and do not affect this result.
        /// </summary>
        public bool Start(HostControl hostControl)
        {
            try
            {
                // Find Project File
                ProjectFileHandler projectFile = ProjectFileHandler.FindInstanceProjectFile(instanceName);

                // Initiate Logger
                Logger.Instance.Initialize(instanceName, projectFile.DebugLog, new System.Diagnostics.EventLog("Application", ".", "QuickLoop (" + instanceName + ")"));

                GlobalContext.RunAsConsoleApplication = hostControl.IsRunningAsConsole();
                SetConsoleTitle();

                // Print debug information
                Logger.DumpProjectInformation(projectFile);

                // Verify access to EasyDAClient and Opc Servers
                if (!QlEasyDAClient.VerifyEasyDAClient())
                {
                    // Verification failed.
                    return false;
                }

                // Start QuickLoop thread
                StartQuickLoopThread(projectFile);

                Logger.WriteToEventlog("QuickLoop was started", System.Diagnostics.EventLogEntryType.Information);
                Logger.Write("QuickLoop was started " + (GlobalContext.RunAsConsoleApplication ? "in console mode" : "as a Service"));

                return true;
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException here is taken to mean no project file was found for this
                // instance.
                Logger.WriteToEventlog("OnStart exception - Could not find project file.", System.Diagnostics.EventLogEntryType.Warning);
                Logger.WriteToEventlog(ex.ToString(), System.Diagnostics.EventLogEntryType.Warning);
            }
            catch (QuickLoopException ex)
            {
                Logger.WriteToEventlog("OnStart exception - " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
                Logger.WriteSystemMessage(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.WriteToEventlog("OnStart exception - Failed to start service.", System.Diagnostics.EventLogEntryType.Warning);
                Logger.WriteToEventlog(ex.ToString(), System.Diagnostics.EventLogEntryType.Warning);
            }

            return false;
        }

        /// <summary>
        /// Does not wait for the sampling thread, so these 'stopped' lines can appear before the
        /// loop's own termination messages.
        /// </summary>
        public void Stop()
        {
            StopQuickLoopThread();

            Logger.WriteToEventlog("QuickLoop was stopped", System.Diagnostics.EventLogEntryType.Information);
            Logger.Write("QuickLoop was stopped (was run " + (GlobalContext.RunAsConsoleApplication ? "in console mode" : "as a Service") + ")");
            Logger.Write("");
        }

        private void StartQuickLoopThread(ProjectFileHandler projectFile)
        {
            // Keeps the existing engine and thread if Start runs again, so only one sampling loop
            // exists per service object.
            if (quickLoop == null)
            {
                quickLoop = new QuickLoop(projectFile);
                qlThread = new Thread(quickLoop.Run) { Name = "Sampling loop" };
                qlThread.Start();
            }
        }

        private void StopQuickLoopThread()
        {
            if (quickLoop != null)
            {
                quickLoop.Halt();
            }
        }

        private void SetConsoleTitle()
        {
            // The title is set only in an interactive session, where a console window can exist.
            if (Environment.UserInteractive)
            {
                var processID = System.Diagnostics.Process.GetCurrentProcess().Id;
                var assemblyInfoTitle = GlobalContext.GetAssemblyInfoTitle();
                Console.Title = string.Format("{0} - {1} - Process ID: {2}", assemblyInfoTitle, instanceName, processID);
            }
        }
    }
}
