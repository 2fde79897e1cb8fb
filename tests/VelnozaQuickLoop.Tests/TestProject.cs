/*
 * Builds a throwaway data folder the way the configuration tool writes it, and points the engine's
 * process-wide inputs at it. These inputs are GlobalContext.DataFolderPath, an empty
 * GlobalContext.Descriptions and the OPC_SIMULATION_FILE variable, so the newest TestProject
 * always wins. The chain written is RegXml.xml, then the solution Demo.qls, which names mbus.csv,
 * then the project "Meters" with its attributes, then the tag list Meters.xml. Load resolves an
 * instance through that same chain with ProjectFileHandler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Velnoza.QuickLoop;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VelnozaQuickLoop.Tests
{
    /// <summary>
    /// A data folder with RegXml, a solution of one project "Meters" as the configuration tool
    /// writes it, its tag list, a source file and an OPC simulation file, all in a new temporary
    /// folder.
    /// </summary>
    class TestProject
    {
        /// <summary>
        /// Energy exists in both the simulation file and the source file. Temp exists in neither,
        /// so it always produces error output.
        /// </summary>
        public static readonly string[][] DefaultTags =
        {
            new[] { "Ch1.Dev1.Energy", "UserDefined" },
            new[] { "Ch1.G1_Dev2.Temp", "UserDefined" },
        };

        /// <summary>
        /// Unique for each instance, because the "N" format gives 32 hex digits. The folder is not
        /// deleted afterwards.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "ql-" + Guid.NewGuid().ToString("N"));

        public string OutFolder => Path.Combine(Folder, "out");

        public TestProject(Dictionary<string, string> settings = null, string[][] tags = null, string trendType = "0", XElement remoteExporter = null)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "System"));
            Directory.CreateDirectory(OutFolder);
            GlobalContext.DataFolderPath = Folder;
            GlobalContext.Descriptions = new Dictionary<string, string>();
            // The simulation file holds a single item with value 1234.5.
            Environment.SetEnvironmentVariable("OPC_SIMULATION_FILE", Write("sim.xml",
                "<OpcSimulation><Server Machine='' ProgId='VelnoZa.MBus.2'><Item ItemId='Ch1.Dev1.Energy' Value='1234.5'/></Server></OpcSimulation>"));
            string source = Write("mbus.csv", "[Root],,,,,\n[Channel],Ch1,,,,\n[Device],Ch1,,Dev1,,\n[Tag],Ch1,,Dev1,Energy,\"Heat energy, kWh\"\n");

            // Every tag gets the same trendType and a 10 s period. Each entry's second element
            // becomes the DefinitionType.
            string tagList = Write("Meters.xml", new XElement("OPCServers",
                new XElement("OPCServer", new XAttribute("MachineName", ""), new XAttribute("OPCServerProgId", "VelnoZa.MBus.2"),
                    (tags ?? DefaultTags).Select(t => new XElement("TrendObject", new XAttribute("TagName", t[0]), new XAttribute("TrendType", trendType),
                        new XAttribute("SamplePeriodWeekDay", "0"), new XAttribute("SamplePeriodDate", "0000-00-00"),
                        new XAttribute("SamplePeriodTime", "00.00:00:10"), new XAttribute("DefinitionType", t[1]))))).ToString());

            var attributes = new Dictionary<string, string>
            {
                ["ArrayBoundaryCharacter"] = ".", ["ArrayBoundaryCharacterIndex"] = "1", ["Threads"] = "1", ["Timeout"] = "60000",
                ["DefaultOpcClientSettings"] = "True", ["OpcDisableAsynchronousReads"] = "False", ["ArrayLimit"] = "2",
                ["DebugDontSampleOPCServers"] = "False", ["DebugViewAllTagsToBeSampled"] = "False",
                ["ExportConsole"] = "True", ["ExportConsoleFormat"] = "{4}={5}", ["ExportConsoleError"] = "False", ["ExportConsoleErrorFormat"] = "",
                ["ExportODBC"] = "False", ["ExportODBCConnectionString"] = "", ["ExportODBCFormat"] = "",
                ["ExportSQL"] = "False", ["ExportSQLConnectionString"] = "", ["ExportSQLFormat"] = "",
                ["ExportTextFile"] = "True", ["ExportTextFileFileName"] = Path.Combine(OutFolder, "Meters.txt"), ["ExportTextFileFormat"] = "{4};{5};{12}",
                ["ExportTextFileHeader"] = "", ["ExportTextFileHeaderActive"] = "False", ["ExportTextFileError"] = "True", ["ExportTextFileErrorFormat"] = "{4};ERROR",
                ["TagListXMLFileName"] = tagList, ["ExportConsoleDecimalSymbol"] = ".", ["SampleAtStartup"] = "True",
                ["ExportXML"] = "True", ["ExportXMLFormat"] = "<Value Tag=\"{4}\">{5}</Value>", ["ExportXMLFolderName"] = OutFolder,
                ["ExportXMLRoot"] = "Meters", ["ExportXMLSubRoot"] = "Sampling", ["OneXmlFilePerSampling"] = "False",
                ["StartFileNameWithProjectName"] = "True", ["StartSamplingAt"] = "00:00:00", ["Offset"] = "00:00:00",
                ["DebugLog"] = "False", ["ProjectLocked"] = "True",
            };
            // Each entry in settings replaces the default of the same key, or adds a new key.
            foreach (var setting in settings ?? new Dictionary<string, string>())
            {
                attributes[setting.Key] = setting.Value;
            }

            // Attributes whose value is null are dropped, which is how a test removes a default.
            var project = new XElement("Project", attributes.Where(a => a.Value != null).Select(a => new XAttribute(a.Key, a.Value)));
            if (remoteExporter != null)
            {
                project.Add(new XElement("RemoteExporters", remoteExporter));
            }
            string solution = Write("Demo.qls", new XElement("Projects", new XAttribute("SourceFile", source), project).ToString());
            Write("System/RegXml.xml", new XElement("Projects", new XAttribute("LastSolution", solution), new XAttribute("LastLanguage", "English")).ToString());
        }

        /// <summary>
        /// The name is relative to Folder and may include "System/". That folder exists from the
        /// constructor, but any other subfolder must be created first. Returns the full path.
        /// </summary>
        public string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        public ProjectFileHandler Load(string instanceName = "Meters")
        {
            return ProjectFileHandler.FindInstanceProjectFile(instanceName);
        }
    }
}
