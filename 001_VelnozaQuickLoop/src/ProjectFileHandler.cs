using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Velnoza.QuickLoop.Licensing;

namespace Velnoza.QuickLoop
{
    /// <summary>
    /// The settings of one project: the attributes of its Project element in the solution (.qls)
    /// that RegXml names as the last solution. The project's tag list is the file at
    /// ProjectFilePath. Defaults are those the configuration tool applies when it reads a solution.
    /// </summary>
    public class ProjectFileHandler
    {
        private readonly XElement solution;
        private readonly XElement project;

        private ProjectFileHandler(string instanceName, XElement solution, XElement project)
        {
            ProjectName = instanceName;
            this.solution = solution;
            this.project = project;
        }

        /// <summary>
        /// DataFolderPath\System\RegXml.xml gives the last solution; the instance's project is the
        /// one whose tag-list file name, less ".xml", is the instance name.
        /// </summary>
        public static ProjectFileHandler FindInstanceProjectFile(string instanceName)
        {
            if (string.IsNullOrEmpty(instanceName))
            {
                throw new ArgumentException("No instance name was given (-instance:<name>).", nameof(instanceName));
            }

            string regXmlPath = GlobalContext.DataFolderPath + "\\System\\RegXml.xml";
            if (!File.Exists(regXmlPath))
            {
                throw new ArgumentException($"'{regXmlPath}' does not exist.", nameof(instanceName));
            }

            string solutionPath = (string)XDocument.Load(regXmlPath).Root.Attribute("LastSolution");
            if (string.IsNullOrEmpty(solutionPath) || !File.Exists(solutionPath))
            {
                throw new ArgumentException($"The last solution '{solutionPath}' named in '{regXmlPath}' does not exist.", nameof(instanceName));
            }

            XElement solution = XDocument.Load(solutionPath).Root;
            XElement project = solution.Elements().FirstOrDefault(p => InstanceName((string)p.Attribute("TagListXMLFileName")) == instanceName);
            if (project == null)
            {
                throw new ArgumentException($"The solution '{solutionPath}' has no project '{instanceName}'.", nameof(instanceName));
            }

            return new ProjectFileHandler(instanceName, solution, project);
        }

        /// <summary>
        /// The service window's rule: the file name with ".xml" removed.
        /// </summary>
        private static string InstanceName(string tagListPath)
        {
            return tagListPath?.Substring(tagListPath.LastIndexOfAny(new[] { '\\', '/' }) + 1).Replace(".xml", "");
        }

        /// <summary>
        /// The attribute's value, or null when the project has no such attribute.
        /// </summary>
        public string GetAttribute(string attributeName)
        {
            return (string)project.Attribute(attributeName);
        }

        private string Text(string attributeName, string defaultValue = "")
        {
            return GetAttribute(attributeName) ?? defaultValue;
        }

        private bool Flag(string attributeName, bool defaultValue = false)
        {
            return bool.TryParse(GetAttribute(attributeName), out bool value) ? value : defaultValue;
        }

        private int Number(string attributeName, int defaultValue)
        {
            return int.TryParse(GetAttribute(attributeName), out int value) ? value : defaultValue;
        }

        public string ProjectName { get; }

        public string ProjectFilePath => Text("TagListXMLFileName");

        public string SourceFile => (string)solution.Attribute("SourceFile") ?? (string)solution.Attribute("SourceFileOpcServer") ?? "";

        public bool DebugLog => Flag("DebugLog");

        public int Threads => Number("Threads", 1);

        public bool DebugViewAllTagsToBeSampled => Flag("DebugViewAllTagsToBeSampled");

        public bool DebugDontSampleOPCServers => Flag("DebugDontSampleOPCServers");

        public string ExportConsoleDecimalSymbol => Text("ExportConsoleDecimalSymbol");

        public bool ExportTextFile => Flag("ExportTextFile");

        public bool ExportTextFileHeaderActive => Flag("ExportTextFileHeaderActive");

        public string ExportTextFileFileName => Text("ExportTextFileFileName");

        public string ExportTextFileHeader => Text("ExportTextFileHeader");

        public string ExportODBCConnectionString => GetAttribute("ExportODBCConnectionString");

        public string ExportSQLConnectionString => GetAttribute("ExportSQLConnectionString");

        public bool XmlExport => Flag("ExportXML");

        public bool UseXmlSubRoot => !string.IsNullOrEmpty(ExportXMLSubRoot);

        public string ExportXMLRoot => Text("ExportXMLRoot");

        public string ExportXMLSubRoot => Text("ExportXMLSubRoot");

        public bool OneXmlFilePerSampling => Flag("OneXmlFilePerSampling", true);

        public string ExportXMLFolderName => Text("ExportXMLFolderName");

        /// <summary>
        /// The Exporter elements below the project's RemoteExporters.
        /// </summary>
        public IEnumerable<XElement> RemoteExporters => project.Elements("RemoteExporters").Elements("Exporter");

        public bool StartFileNameWithProjectName()
        {
            return Flag("StartFileNameWithProjectName", true);
        }

        public int ReadTimeout()
        {
            return Number("Timeout", 60000);
        }

        /// <summary>
        /// The configuration tool stores this flag as DefaultOpcClientSettings.
        /// </summary>
        public bool DisableAutomaticSubscriptions()
        {
            return Flag("DefaultOpcClientSettings", true);
        }

        public bool DisableAsynchronousReads()
        {
            return Flag("OpcDisableAsynchronousReads");
        }

        public bool SampleAtStartup()
        {
            return Flag("SampleAtStartup");
        }

        /// <summary>
        /// Only trend types 2 and 3 have an offset.
        /// </summary>
        public TimeSpan Offset(int trendType)
        {
            return trendType == 2 || trendType == 3 ? TimeSpan.Parse(Text("Offset", "00:00:00"), CultureInfo.InvariantCulture) : TimeSpan.Zero;
        }

        /// <summary>
        /// Today at the StartSamplingAt time of day.
        /// </summary>
        public DateTime StartSamplingAt()
        {
            return DateTime.Today + TimeSpan.Parse(Text("StartSamplingAt", "00:00:00"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Distinct OPC servers, tags other than filter rows, and projects over the whole solution.
        /// </summary>
        public SolutionSummary GetSolutionSummary()
        {
            var projects = solution.Elements().ToList();
            var servers = new List<XElement>();
            foreach (var tagList in projects.Select(p => (string)p.Attribute("TagListXMLFileName")).Where(File.Exists))
            {
                servers.AddRange(XDocument.Load(tagList).Root.Elements("OPCServer"));
            }

            int opcServers = servers.Where(s => s.HasElements).Select(s => (string)s.Attribute("OPCServerProgId")).Distinct().Count();
            int tags = servers.SelectMany(s => s.Elements()).Count(t => (string)t.Attribute("DefinitionType") != "Filter");
            return new SolutionSummary(opcServers, tags, projects.Count);
        }
    }
}
