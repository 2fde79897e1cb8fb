/*
 * The Write methods and ReportCrash all go through Output under one static lock, on a single
 * instance whose Initialize sets the log path, debug flag and event log. WriteDebug drops messages
 * unless Initialize switched debug logging on; WriteToEventlog falls back to Output when the event
 * log cannot be used; ReportCrash logs through Output and then appends to the crash file.
 * File-write failures in Output and ReportCrash are caught rather than passed to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Velnoza.QuickLoop
{
    /// <summary>
    /// Writes every line to the console and appends it, time-stamped, to the instance's log file
    /// DataFolderPath\LogFiles\&lt;instance&gt;.log once Initialize has named the instance. Crashes go
    /// to DataFolderPath\System\CrashFile.txt as well. Safe to call from any thread.
    /// </summary>
    class Logger
    {
        /// <summary>
        /// One static lock for console, log file and crash file, so the lines of one entry from
        /// different threads are not interleaved.
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// Null until Initialize; while it is null, Output writes to the console only.
        /// </summary>
        private string logFilePath;
        private bool debugLog;
        private EventLog eventLog;

        public static Logger Instance { get; } = new Logger();

        public void Initialize(string instanceName, bool debugLog, EventLog eventLog)
        {
            string folder = GlobalContext.DataFolderPath + "\\LogFiles";
            Directory.CreateDirectory(folder);
            logFilePath = folder + "\\" + instanceName + ".log";
            this.debugLog = debugLog;
            this.eventLog = eventLog;
        }

        public static void Write(string message, params string[] lines)
        {
            Output(message, lines);
        }

        public static void WriteDebug(string message, params string[] details)
        {
            if (Instance.debugLog)
            {
                Output("DEBUG: " + message, details);
            }
        }

        public static void WriteSystemMessage(string message, params string[] details)
        {
            Output("SYSTEM: " + message, details);
        }

        /// <summary>
        /// Before Initialize, or where the event log cannot be written, the message goes to the
        /// console and log file instead; the caller never sees a failure.
        /// </summary>
        public static void WriteToEventlog(string message, EventLogEntryType type)
        {
            try
            {
                Instance.eventLog.WriteEntry(message, type);
            }
            catch (Exception)
            {
                // A Warning entry, for example, becomes "WARNING: message".
                Output(type.ToString().ToUpperInvariant() + ": " + message, new string[0]);
            }
        }

        public static void ReportCrash(Exception exception, string description, params object[] details)
        {
            // Details come first and the exception text last; null details or a null exception
            // become empty lines.
            string[] lines = details.Select(d => d?.ToString() ?? "").Concat(new[] { exception?.ToString() ?? "" }).ToArray();
            Output("ERROR: " + description, lines);
            try
            {
                string systemFolder = GlobalContext.DataFolderPath + "\\System";
                Directory.CreateDirectory(systemFolder);
                // Output has already released the lock, so taking it here does not nest.
                lock (locker)
                {
                    File.AppendAllLines(systemFolder + "\\CrashFile.txt", new[] { DateTime.Now + " " + description }.Concat(lines.Select(l => "\t" + l)));
                }
            }
            catch (Exception)
            {
                // The crash is in the log already.
            }
        }

        public static void DumpProjectInformation(ProjectFileHandler projectFile)
        {
            // The Exporters line names each export attribute that parses as true, case ignored:
            // ExportTextFile="True" with ExportXML="false" lists only ExportTextFile.
            Write("Project information",
                "Project name:\t" + projectFile.ProjectName,
                "Tag list:\t" + projectFile.ProjectFilePath,
                "Source file:\t" + projectFile.SourceFile,
                "Threads:\t" + projectFile.Threads,
                "Read timeout:\t" + projectFile.ReadTimeout(),
                "Sample at startup:\t" + projectFile.SampleAtStartup(),
                "Start sampling at:\t" + projectFile.StartSamplingAt(),
                "Exporters:\t" + string.Join(", ", new[] { "ExportConsole", "ExportTextFile", "ExportSQL", "ExportODBC", "ExportXML" }.Where(e => bool.TryParse(projectFile.GetAttribute(e), out bool on) && on)),
                "Debug log:\t" + projectFile.DebugLog);
        }

        private static void Output(string message, string[] lines)
        {
            lock (locker)
            {
                Console.WriteLine(message);
                foreach (string line in lines)
                {
                    Console.WriteLine("\t" + line);
                }

                if (Instance.logFilePath != null)
                {
                    try
                    {
                        // Each entry starts with the time in the fixed format yyyy-MM-dd HH:mm:ss,
                        // and its detail lines follow with a leading tab.
                        File.AppendAllLines(Instance.logFilePath, new[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message }.Concat(lines.Select(l => "\t" + l)));
                    }
                    catch (Exception ex)
                    {
                        // Reported on the console only, so a bad log path never throws to the
                        // caller.
                        Console.WriteLine("\tCould not write the log file: " + ex.Message);
                    }
                }
            }
        }
    }
}
