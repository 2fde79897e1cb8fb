/*
 * Each test runs one engine job once against a temporary project that TestProject builds: the
 * service end to end, the licence refusal, text, ODBC and SQL export, and the FTP remote export.
 * Export feeds a single good 1234.5 reading of Ch1.Dev1.Energy straight into an ExportManager
 * without any sampling. FreePort and WaitForPort set up or deliberately miss local servers, and
 * CaptureConsole collects what the engine prints. The tests share the static GlobalContext,
 * Console.Out and an environment variable, so they rely on the assembly-wide switch in
 * TestProject.cs that turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using OpcLabs.EasyOpc.DataAccess;
using Topshelf.Hosts;
using Velnoza.QuickLoop;
using Velnoza.QuickLoop.Exporters;
using Velnoza.QuickLoop.Helpers;
using Velnoza.QuickLoop.Opc;
using Xunit;

namespace VelnozaQuickLoop.Tests
{
    /// <summary>
    /// Each engine job once, through the classes the program joins.
    /// </summary>
    public class EngineJobTests
    {
        /// <summary>
        /// The simulation file holds only Ch1.Dev1.Energy, so Ch1.G1_Dev2.Temp fails and goes
        /// through the error formats: "{4};ERROR" for text, and "{4} failed" for the console, which
        /// this test turns on.
        /// </summary>
        [Fact]
        public void RunningAnInstanceSamplesAtStartupAndExportsToConsoleTextAndXml()
        {
            var project = new TestProject(new Dictionary<string, string> { ["ExportConsoleError"] = "True", ["ExportConsoleErrorFormat"] = "{4} failed" });
            var service = new QuickLoopService("Meters");
            string textFile = Path.Combine(project.OutFolder, "Meters.txt");
            string console = CaptureConsole(() =>
            {
                Assert.True(service.Start(new ConsoleRunHost()));
                // Polls up to 100 times, 100 ms apart, which is about 10 s, until the startup
                // sampling has written both tag lines.
                for (int i = 0; i < 100 && !(File.Exists(textFile) && File.ReadAllLines(textFile).Length >= 2); i++)
                {
                    Thread.Sleep(100);
                }
                service.Stop();
                // Leaves a short pause after Stop before the files and the log are read.
                Thread.Sleep(300);
            });

            // Only the first two lines are compared, because with a 10 s period a later sampling
            // may already have appended more. Here the service read mbus.csv, so {12} carries the
            // description.
            Assert.Equal(new[] { "Ch1.Dev1.Energy;1234.5;Heat energy, kWh", "Ch1.G1_Dev2.Temp;ERROR" }, File.ReadAllLines(textFile).Take(2));
            Assert.Contains("QuickLoop running in demo mode", console);
            Assert.Contains("Ch1.Dev1.Energy=1234.5", console);
            Assert.Contains("Ch1.G1_Dev2.Temp failed", console);
            // OneXmlFilePerSampling is False in the defaults, so exactly one Meters_*.xml must
            // exist. Its root and subroot come from ExportXMLRoot "Meters" and ExportXMLSubRoot
            // "Sampling".
            var xml = XDocument.Load(Directory.GetFiles(project.OutFolder, "Meters_*.xml").Single());
            Assert.Equal("1234.5", xml.Root.Element("Sampling").Element("Value").Value);
            Assert.Contains("Loaded 2 tags", File.ReadAllText(Path.Combine(project.Folder, "LogFiles", "Meters.log")));
        }

        /// <summary>
        /// The first half needs no licence: an instance with no project makes Start return false.
        /// The second writes a License.lic whose content is refused, and then Run throws after
        /// printing error code 9001.
        /// </summary>
        [Fact]
        public void AnUnknownInstanceOrAnInstalledLicenceFileEndsTheStart()
        {
            var project = new TestProject();
            Assert.Contains("Could not find project file", CaptureConsole(() => Assert.False(new QuickLoopService("Unknown").Start(new ConsoleRunHost()))));

            project.Write("System/License.lic", "licence");
            var quickLoop = new QuickLoop(project.Load());
            Assert.Contains("License is not valid. Error code was '9001:", CaptureConsole(() => Assert.Throws<QuickLoopException>(() => quickLoop.Run())));
        }

        [Fact]
        public void TextExportWithHeaderStartsAFileForEachSampling()
        {
            var project = new TestProject(new Dictionary<string, string> { ["ExportTextFileHeaderActive"] = "True", ["ExportTextFileHeader"] = "Date\\tTag", ["ExportTextFileFormat"] = "{0}\\t{4}" });
            var started = new DateTime(2026, 1, 2, 3, 4, 5);
            Export(project.Load(), started);

            string file = Path.Combine(project.OutFolder, "Meters 2026-01-02 03-04-05.txt");
            Assert.Equal(new[] { "Date\tTag", DateTime.Now.ToString("yyyyMMdd") + "\tCh1.Dev1.Energy" }, File.ReadAllLines(file));
        }

        [Fact]
        public void OdbcExportInsertsARowPerValueWithItsDescription()
        {
            // Uses the SQLite3 ODBC driver on a new database file, named by a Guid, so each run
            // starts with an empty table.
            string connectionString = "Driver=SQLite3;Database=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            using (var connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                new OdbcCommand("CREATE TABLE meter_values (tag TEXT, value REAL, description TEXT)", connection).ExecuteNonQuery();
            }
            var project = new TestProject(new Dictionary<string, string>
            {
                ["ExportODBC"] = "True", ["ExportODBCConnectionString"] = connectionString, ["ExportTextFile"] = "False", ["ExportXML"] = "False",
                ["ExportODBCFormat"] = "INSERT INTO meter_values VALUES ('{4}', {5}, '{12}')",
            });
            // Descriptions is static, so it is set just for this export to fill {12}, and then
            // emptied again.
            GlobalContext.Descriptions = new Dictionary<string, string> { ["Ch1.Dev1.Energy"] = "Heat energy, kWh" };
            Export(project.Load(), DateTime.Now);
            GlobalContext.Descriptions = new Dictionary<string, string>();

            using (var connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                var reader = new OdbcCommand("SELECT tag, value, description FROM meter_values", connection).ExecuteReader();
                Assert.True(reader.Read());
                Assert.Equal("Ch1.Dev1.Energy", reader.GetString(0));
                Assert.Equal(1234.5, reader.GetDouble(1));
                Assert.Equal("Heat energy, kWh", reader.GetString(2));
                // Exactly one row, because Export passes a single value.
                Assert.False(reader.Read());
            }
        }

        [Fact]
        public void AnUnreachableSqlServerOrAnInvalidXmlRootIsLoggedAsAFailedExportWhileTheOtherExportersWrite()
        {
            // FreePort returns a port with nothing listening, so the SQL connection fails within
            // the 2 s Connect Timeout. The empty ExportXMLRoot is the bad XML configuration.
            var project = new TestProject(new Dictionary<string, string>
            {
                ["ExportSQL"] = "True", ["ExportSQLConnectionString"] = $"Server=localhost,{FreePort()};Database=q;User Id=a;Password=b;Connect Timeout=2",
                ["ExportSQLFormat"] = "INSERT INTO v VALUES ('{4}', {5})", ["ExportXMLRoot"] = "",
            });
            Export(project.Load(), DateTime.Now);

            // The text exporter still writes. Its {12} field is empty because TestProject emptied
            // GlobalContext.Descriptions and nothing here reads mbus.csv.
            Assert.Equal("Ch1.Dev1.Energy;1234.5;", File.ReadAllLines(Path.Combine(project.OutFolder, "Meters.txt"))[0]);
            // Both failures end up in System/CrashFile.txt under the data folder.
            string crashFile = File.ReadAllText(Path.Combine(project.Folder, "System", "CrashFile.txt"));
            Assert.Contains("Failed to export data due to problems with opening target media.", crashFile);
            Assert.Contains("Failed to export data due to bad format in export configuration.", crashFile);
        }

        [Fact]
        public void FtpExportUploadsMovesAndPrunesAtAQueuedTime()
        {
            // The project is only used for its fresh folder. The FTP root, the source folder and
            // the storage folder are made inside it.
            var root = new TestProject().Folder;
            Directory.CreateDirectory(Path.Combine(root, "ftp"));
            Directory.CreateDirectory(Path.Combine(root, "source"));
            Directory.CreateDirectory(Path.Combine(root, "storage"));
            File.WriteAllText(Path.Combine(root, "source", "values.txt"), "1234.5");
            string old = Path.Combine(root, "storage", "old.txt");
            File.WriteAllText(old, "");
            // Dated eight days back, so that pruning removes it. The empty KeepTimeDays element
            // leaves the limit to the engine.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-8));
            int port = FreePort();
            // Starts pyftpdlib on a free loopback port, writable (-w), rooted at the ftp folder,
            // with user "user" and password "secret" to match FtpExporter.
            using (var server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {port} -w -d {Path.Combine(root, "ftp")} -u user -P secret") { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Reads and discards the server's stderr asynchronously, so a full redirected pipe
                // cannot block the server.
                server.ErrorDataReceived += (s, e) => { };
                server.BeginErrorReadLine();
                WaitForPort(port);
                var project = new TestProject(remoteExporter: FtpExporter($"ftp://127.0.0.1:{port}/", root, "18:30", "06:00"));
                var engine = new RemoteExportEngine(project.Load());
                engine.InitializeExporters();
                DateTime[] queued = engine.QueuedTimestamps.ToArray();

                // Runs only the earliest queued time. That one run uploads values.txt, moves it
                // from source to storage and prunes old.txt.
                engine.RunDue(queued[0]);
                server.Kill();

                // The times 18:30 and 06:00 were given out of order, so the queue must sort them.
                Assert.Equal(queued.OrderBy(t => t), queued);
                Assert.Equal("1234.5", File.ReadAllText(Path.Combine(root, "ftp", "values.txt")));
                Assert.Empty(Directory.GetFiles(Path.Combine(root, "source")));
                Assert.Equal(new[] { "values.txt" }, Directory.GetFiles(Path.Combine(root, "storage")).Select(Path.GetFileName));
                // The time that ran is queued again one day later.
                Assert.Contains(queued[0].AddDays(1), engine.QueuedTimestamps);
            }
        }

        /// <summary>
        /// Builds the FTP exporter element. The password is stored through
        /// PasswordProtection.Protect, and each time string becomes its own Time element, so
        /// "18:30", "06:00" gives &lt;Time&gt;18:30&lt;/Time&gt;&lt;Time&gt;06:00&lt;/Time&gt;.
        /// </summary>
        internal static XElement FtpExporter(string url, string root, params string[] times)
        {
            return XElement.Parse($@"<Exporter Type='FTP' Enabled='true'><Server><URL>{url}</URL><Login Name='user' Password='{PasswordProtection.Protect("secret")}'/></Server>
                <Files><Source>{Path.Combine(root, "source")}</Source><Storage>{Path.Combine(root, "storage")}</Storage><KeepTimeDays/></Files>
                <Timestamps>{string.Concat(times.Select(t => "<Time>" + t + "</Time>"))}</Timestamps></Exporter>");
        }

        /// <summary>
        /// Trend type "0" with a 10 s period on the server that the simulation file names (machine
        /// "", VelnoZa.MBus.2). The value 1234.5 has good quality and is stamped UtcNow, and it is
        /// exported as index 0 of the one-object array.
        /// </summary>
        internal static void Export(ProjectFileHandler projectFile, DateTime samplingStarted)
        {
            var manager = new ExportManager(projectFile);
            manager.InitializeExporters();
            var energy = new TrendObject("Ch1.Dev1.Energy", "0", "00:00:10") { OpcServer = new OPCServer("", "VelnoZa.MBus.2") };
            manager.Export(new[] { energy }, 0, new[] { new DAVtq(1234.5, DateTime.UtcNow, new DAQuality(DAQualityChoice.Good)) }, samplingStarted);
        }

        /// <summary>
        /// Binds port 0 so the system picks a free loopback port, reads that port, then releases
        /// it. The port is returned unheld.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Tries to connect up to 100 times, 100 ms apart. If the port never opens it returns
        /// anyway, and the test fails later.
        /// </summary>
        private static void WaitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter and restores it even when the action throws, in
        /// which case the exception propagates and the text is lost. Only Console.Out is captured,
        /// not Console.Error.
        /// </summary>
        internal static string CaptureConsole(Action action)
        {
            var console = new StringWriter();
            TextWriter original = Console.Out;
            Console.SetOut(console);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return console.ToString();
        }
    }
}
