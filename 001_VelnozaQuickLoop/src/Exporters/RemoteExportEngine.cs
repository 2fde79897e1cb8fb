/*
 * Schedules FTP uploads by time of day. InitializeExporters builds an FtpExport for each enabled
 * FTP Exporter element and queues one timestamp per configured time; Start then calls RunDue once
 * a second from a thread-pool timer. RunDue takes the due entries out under the lock, runs them
 * outside it and queues each again a day later, so each configured time stays queued once. RunDue,
 * Enqueue and QueuedTimestamps touch the shared queue only under locker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Velnoza.QuickLoop.Helpers;

namespace Velnoza.QuickLoop.Exporters
{
    /// <summary>
    /// Runs the project's enabled FTP exporters at their times of day: each run uploads every file
    /// in Source, moves the uploaded ones to Storage and deletes Storage files older than
    /// KeepTimeDays (7 when empty). A file that fails to upload stays for the next run.
    /// </summary>
    class RemoteExportEngine
    {
        private readonly ProjectFileHandler projectFile;
        private readonly List<FtpExport> exporters = new List<FtpExport>();
        /// <summary>
        /// Pairs of run time and exporter, kept sorted by time; an exporter with several times has
        /// one entry per time.
        /// </summary>
        private readonly List<KeyValuePair<DateTime, FtpExport>> queue = new List<KeyValuePair<DateTime, FtpExport>>();
        private readonly object locker = new object();
        private Timer timer;

        public RemoteExportEngine(ProjectFileHandler projectFile)
        {
            this.projectFile = projectFile;
        }

        public IEnumerable<FtpExport> Exporters => exporters;

        public IEnumerable<DateTime> QueuedTimestamps
        {
            get
            {
                lock (locker)
                {
                    // Copies the keys while the lock is held, so callers can enumerate them while
                    // the timer changes the queue.
                    return queue.Select(p => p.Key).ToArray();
                }
            }
        }

        public void InitializeExporters()
        {
            exporters.Clear();
            queue.Clear();
            foreach (XElement exporter in projectFile.RemoteExporters)
            {
                if ((string)exporter.Attribute("Type") == "FTP" && bool.TryParse((string)exporter.Attribute("Enabled"), out bool enabled) && enabled)
                {
                    var ftpExport = new FtpExport(exporter);
                    exporters.Add(ftpExport);
                    foreach (TimeSpan time in ftpExport.Times)
                    {
                        Enqueue(NextOccurrence(DateTime.Now, time), ftpExport);
                    }
                }
            }
        }

        public void Start()
        {
            timer = new Timer(state => RunDue(DateTime.Now), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        /// <summary>
        /// Runs every exporter whose time has come and queues that time again for the next day.
        /// </summary>
        internal void RunDue(DateTime now)
        {
            KeyValuePair<DateTime, FtpExport>[] due;
            // Timer ticks can overlap when a run takes longer than a second; removing the due
            // entries under the lock hands each entry to only one RunDue call.
            lock (locker)
            {
                due = queue.Where(p => p.Key <= now).ToArray();
                queue.RemoveAll(p => p.Key <= now);
            }

            foreach (var entry in due)
            {
                try
                {
                    entry.Value.Run(now);
                }
                catch (Exception ex)
                {
                    Logger.ReportCrash(ex, "FTP export failed.");
                }
                // Adding a day to the scheduled time, not to now, keeps the time of day; an entry
                // more than a day overdue stays due and runs again on the following ticks until it
                // catches up.
                Enqueue(entry.Key.AddDays(1), entry.Value);
            }
        }

        private void Enqueue(DateTime timestamp, FtpExport exporter)
        {
            lock (locker)
            {
                queue.Add(new KeyValuePair<DateTime, FtpExport>(timestamp, exporter));
                queue.Sort((a, b) => a.Key.CompareTo(b.Key));
            }
        }

        private static DateTime NextOccurrence(DateTime now, TimeSpan timeOfDay)
        {
            DateTime today = now.Date + timeOfDay;
            // Strictly later than now: at 14:30, a time of 18:00 gives today 18:00, while 02:00 or
            // 14:30 itself gives tomorrow.
            return today > now ? today : today.AddDays(1);
        }

        /// <summary>
        /// One FTP exporter as the configuration tool saves it.
        /// </summary>
        internal class FtpExport
        {
            private readonly string url;
            private readonly NetworkCredential credentials;
            private readonly string source;
            private readonly string storage;
            private readonly int keepTimeDays;

            public FtpExport(XElement exporter)
            {
                XElement server = exporter.Element("Server");
                XElement files = exporter.Element("Files");
                url = (string)server.Element("URL");
                // Unprotect returns the saved text unchanged when it cannot decrypt it, so a
                // password saved as plain text also works.
                credentials = new NetworkCredential((string)server.Element("Login").Attribute("Name"), PasswordProtection.Unprotect((string)server.Element("Login").Attribute("Password")));
                source = (string)files.Element("Source");
                storage = (string)files.Element("Storage");
                keepTimeDays = int.TryParse((string)files.Element("KeepTimeDays"), out int days) ? days : 7;
                // Times are read with the invariant culture, so "02:30" is 2 h 30 min; text
                // TimeSpan.Parse cannot read throws out of the constructor into
                // InitializeExporters.
                Times = exporter.Element("Timestamps").Elements("Time").Select(t => TimeSpan.Parse(t.Value, CultureInfo.InvariantCulture)).ToArray();
            }

            public TimeSpan[] Times { get; }

            public void Run(DateTime now)
            {
                var ftpClient = new FtpClient(url, credentials);
                // Only files directly in Source are sent; a failed upload skips the move, so that
                // file is tried again on the next run.
                foreach (string file in Directory.GetFiles(source))
                {
                    string name = Path.GetFileName(file);
                    try
                    {
                        ftpClient.UploadFile(file, name);
                    }
                    catch (Exception ex)
                    {
                        Logger.ReportCrash(ex, "FTP export failed: the file stays for the next run.", file, url);
                        continue;
                    }

                    try
                    {
                        string stored = Path.Combine(storage, name);
                        // File.Move throws when the target exists, so an older stored copy of the
                        // same name is deleted first.
                        File.Delete(stored);
                        File.Move(file, stored);
                        // Stamping the send time makes the retention check below count from when
                        // the file was sent.
                        File.SetLastWriteTime(stored, now);
                        Logger.Write("FTP export sent " + name);
                    }
                    catch (Exception ex)
                    {
                        Logger.ReportCrash(ex, "FTP export could not move the sent file to storage.", file, storage);
                    }
                }

                // With KeepTimeDays 7 and a run at 03:00, every file in Storage last written
                // before 03:00 seven days earlier is deleted.
                foreach (string stored in Directory.GetFiles(storage).Where(f => File.GetLastWriteTime(f) < now.AddDays(-keepTimeDays)))
                {
                    try
                    {
                        File.Delete(stored);
                    }
                    catch (Exception ex)
                    {
                        Logger.ReportCrash(ex, "FTP export could not delete an old stored file.", stored);
                    }
                }
            }
        }
    }
}
