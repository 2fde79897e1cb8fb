/*
 * Drives the engine executable and the Windows services it installs. Listing asks the service
 * control manager directly. Install and uninstall run the engine hidden, capture its output and
 * turn a nonzero exit code into an exception. Start and stop block until the service reaches the
 * target state. Run opens the engine in its own window and returns at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Runs the engine, QuickLoop.exe beside this program, and controls its Windows services, which
    /// are named QuickLoop$&lt;instance&gt;. Failures are thrown to the caller.
    /// </summary>
    public static class EngineHandler
    {
        private const string ServicePrefix = "QuickLoop$";

        /// <summary>
        /// The path is resolved from this assembly's location on each use, not from the working
        /// directory, so the engine must sit in the same folder.
        /// </summary>
        private static string EnginePath => Path.Combine(Path.GetDirectoryName(typeof(EngineHandler).Assembly.Location), "QuickLoop.exe");

        public static IEnumerable<ServiceListViewItem> GetEngineServices()
        {
            // The prefix match ignores case, and each item keeps the full service name with its
            // prefix; ToList runs the query once, here.
            return ServiceController.GetServices()
                .Where(s => s.ServiceName.StartsWith(ServicePrefix, StringComparison.OrdinalIgnoreCase))
                .Select(s => new ServiceListViewItem(s.ServiceName))
                .ToList();
        }

        public static void InstallEngineService(string serviceName)
        {
            RunEngine("install", serviceName);
        }

        public static void UninstallEngineService(string serviceName)
        {
            RunEngine("uninstall", serviceName);
        }

        public static void StartEngineService(string serviceName)
        {
            // The prefix is added here, so callers pass the bare instance name, not the
            // ServiceName that GetEngineServices lists.
            using (var service = new ServiceController(ServicePrefix + serviceName))
            {
                service.Start();
                // If the service is not running within 30 seconds, this throws
                // System.ServiceProcess.TimeoutException. Start itself throws if the service is
                // missing or already running.
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            }
        }

        public static void StopEngineService(string serviceName)
        {
            using (var service = new ServiceController(ServicePrefix + serviceName))
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>
        /// Runs the project in the engine's own console window.
        /// </summary>
        public static void ExecuteEngine(string projectTitle)
        {
            Process.Start(new ProcessStartInfo(EnginePath, $"run -instance:\"{projectTitle}\"") { UseShellExecute = true });
        }

        private static void RunEngine(string command, string instanceName)
        {
            var startInfo = new ProcessStartInfo(EnginePath, $"{command} -instance:\"{instanceName}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var engine = Process.Start(startInfo))
            {
                // Stderr is drained asynchronously while stdout is read to the end, so a child
                // that fills the stderr pipe cannot leave both processes waiting on each other.
                var error = engine.StandardError.ReadToEndAsync();
                string output = engine.StandardOutput.ReadToEnd();
                engine.WaitForExit();
                if (engine.ExitCode != 0)
                {
                    // Both captured streams are put into the message, stdout first, so the
                    // engine's own explanation reaches the caller.
                    throw new InvalidOperationException($"QuickLoop.exe {command} for '{instanceName}' failed ({engine.ExitCode}): {output}{error.Result}");
                }
            }
        }
    }
}
