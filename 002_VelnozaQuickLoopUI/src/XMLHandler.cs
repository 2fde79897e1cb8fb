/*
 * Reads and writes three kinds of XML file at the path given to the constructor: tag lists with an
 * OPCServers root, solution files with a Projects root holding one Project element per project,
 * and a settings file whose Projects root stores LastSolution and LastLanguage attributes. Every
 * public method loads the file from that path, or overwrites it, on each call, so the instance
 * keeps only the path and the last TrendType seen by Load. Load and Save move tag rows between a
 * DataTable and OPCServer/TrendObject elements. LoadSolution and SaveSolution move one property
 * row per project through matching column and attribute lists. AttributeValueCheck supplies
 * defaults for optional attributes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Velnoza.QuickLoop.UI {
    class XMLHandler {
        /// <summary>
        /// Set once by the constructor; every load and save below reads or writes this file, except
        /// HideFile, whose own parameter shadows it.
        /// </summary>
        private string path = "";
        /// <summary>
        /// Holds the TrendType of the last tag Load parsed successfully, or 0 if none has been
        /// parsed yet; Save takes its trend type as an argument instead.
        /// </summary>
        private int trendType;
        public XMLHandler(string path) {
            this.path = path;
        }

        /// <summary>
        /// Overwrites the file with a document holding only an empty OPCServers root. Load accepts
        /// that root and returns zero rows, and Save needs an existing file because it loads one
        /// first.
        /// </summary>
        public void CreateBasicXml() {
            XDocument doc = new XDocument();
            doc.Add(new XElement("OPCServers"));
            doc.Save(path);
        }


        /// <summary>
        /// Adds a TrendType column and fills it for each row from the TrendObject whose server
        /// ProgId and TagName match. Machine name is not compared, so the first match in document
        /// order wins.
        /// </summary>
        private DataTable AddTrend(DataTable table) {
            var xmlDocument = XDocument.Load(path);
            try {
                // Columns.Add throws if the column already exists; the catch lets this run on a
                // table that already has TrendType.
                table.Columns.Add("TrendType");
            } catch {
                Console.WriteLine("");
            }
            foreach (DataRow row in table.Rows) {
                var server = row["Server"].ToString();
                var tag = row["TagName"].ToString();
                // Joins each OPCServer with a matching OPCServerProgId to its child elements with
                // a matching TagName; the query runs lazily at First() below.
                var trendTypeElement = (from s in xmlDocument.Descendants("OPCServer").Where(s => s.Attribute("OPCServerProgId").Value.ToString() == server)
                                        from t in s.Elements().Where(t => t.Attribute("TagName").Value.ToString() == tag)
                                        select t);
                string trendType = ""; 
                try{
                    // First() throws when nothing matched, and a missing TrendType attribute
                    // throws on .Value; both leave trendType empty.
                    trendType = trendTypeElement.First().Attribute("TrendType").Value.ToString();
                }catch {
                }
                // No match or an empty attribute both give "0". For example, a TrendObject with
                // TrendType="2" gives "2", and an unknown tag gives "0".
                if (string.IsNullOrEmpty(trendType)) {
                    row["TrendType"] = "0";
                } else {
                    row["TrendType"] = trendType;
                }
            }
            return table;
        }

        /// <summary>
        /// Rebuilds the whole document from the table, so elements with no row are gone after the
        /// write. Each row needs the Server, TagName, MachineName, SamplePeriod and DefinitionType
        /// columns. The returned value is always true; failures surface as exceptions.
        /// </summary>
        public bool Save(DataTable tableToSave, int trendType) {
            XDocument doc = XDocument.Load(path);
            // Removes the old root with all its servers and tags; the new root is added after the
            // loop.
            doc.RemoveNodes();
            var opcserversXml = new XElement("OPCServers");
            foreach (DataRow row in tableToSave.Rows) {
                var server = row["Server"].ToString();
                var tag = row["TagName"].ToString();
                var machineName = row["MachineName"].ToString();
                // Weekday and date are written as these constant values on every tag. Only the
                // time comes from the table's SamplePeriod column.
                var SamplePeriodWeekDay = "0";
                var SamplePeriodDate = "0000-00-00";
                var SamplePeriodTime = row["SamplePeriod"].ToString();
                // Kept as an object; the attribute stores its text form, which Load reads back
                // with Enum.Parse.
                var DefinitionType = row["DefinitionType"];
                // Every tag gets the same trendType argument, whatever TrendType it had in the
                // file.
                var tagXml = new XElement("TrendObject",
                                        new XAttribute("TagName", tag),
                                        new XAttribute("TrendType", trendType),
                                        new XAttribute("SamplePeriodWeekDay", SamplePeriodWeekDay),
                                        new XAttribute("SamplePeriodDate", SamplePeriodDate),
                                        new XAttribute("SamplePeriodTime", SamplePeriodTime),
                                        new XAttribute("DefinitionType", DefinitionType)
                    );
                // Groups by ProgId and machine name together. Two rows for server S on machine M
                // share one OPCServer element, and a row for S on machine N gets its own.
                var result = opcserversXml.Descendants("OPCServer")
                                          .Where(s => s.Attribute("OPCServerProgId").Value == server && 
                                                 s.Attribute("MachineName").Value == machineName);

                if (result.Count() != 0) { // server is already present
                    result.First().Add(tagXml);

                } else {
                    // The first row for a server/machine pair creates its OPCServer element, and
                    // later rows find it through the query above.
                    XElement serverXml = new XElement("OPCServer",
                                                new XAttribute("MachineName", machineName),
                                                new XAttribute("OPCServerProgId", server)
                        );
                    serverXml.Add(tagXml);
                    opcserversXml.Add(serverXml);
                }
            }
            doc.Add(opcserversXml);
            doc.Save(path);
            return true;
        }

        /// <summary>
        /// Strips everything up to the last backslash and every ".xml" in the rest.
        /// "C:\\data\\plant.xml" gives "plant". With no backslash, LastIndexOf gives -1, so
        /// Remove(0, 0) keeps the whole string.
        /// </summary>
        public string GetFileName(string filePath) {
            var lastIndex = filePath.LastIndexOf("\\");
            filePath = filePath.Remove(0, lastIndex + 1);
            return filePath.Replace(".xml", "");
        }

        /// <summary>
        /// Meaningful only after Load; it reflects the last tag in document order whose TrendType
        /// parsed as an integer.
        /// </summary>
        public int TrendType {
            get {
                return trendType;
            }
        }


        /// <summary>
        /// Fills the caller's table with one row per TrendObject and returns that same table.
        /// Rows.Add maps values by position, so the table's columns must be in the order server,
        /// tag, sample period, an unfilled column, machine name, definition type.
        /// </summary>
        public DataTable Load(DataTable newDataTable) {
            var xmlDocument = XDocument.Load(path);

            // Clear removes rows but keeps the columns, so the positional Rows.Add below still
            // lines up.
            newDataTable.Clear();
            var rootNode = xmlDocument.Element("OPCServers");
            var opcServers = xmlDocument.Descendants("OPCServers");
            // The first check requires an OPCServers element anywhere, and the second requires it
            // to be the root; either failure rejects the file before any rows are added.
            if (opcServers.Count() <= 0) {
                throw new Exception("Invalid XML Project file");
            }
            if (xmlDocument.Root.Name.ToString() != "OPCServers") {
                throw new Exception("Invalid XML Project file");
            }
            // OPCServer elements lacking OPCServerProgId or MachineName throw on .Value, after
            // earlier rows have already been added.
            foreach (var server in xmlDocument.Descendants("OPCServer")) {
                var opcServerProgId = server.Attribute("OPCServerProgId").Value;
                var machineName = server.Attribute("MachineName").Value;
                foreach (var tag in server.Descendants("TrendObject")) {
                    
                    var itemId = tag.Attribute("TagName").Value;
                    var samplePeriod = tag.Attribute("SamplePeriodTime").Value;
                    try {
                        // Overwritten for each tag. A missing attribute or a non-integer value
                        // keeps the previous value instead of resetting it.
                        trendType = int.Parse(tag.Attribute("TrendType").Value);
                    }catch { }

                    // A missing DefinitionType gives UserDefined silently. An unparsable one is
                    // reported and also gives UserDefined.
                    var definitionType = (Velnoza.Base.FilterFunction.DefinitionType)AttributeValueCheck(tag, "DefinitionType", typeof(Velnoza.Base.FilterFunction.DefinitionType), Velnoza.Base.FilterFunction.DefinitionType.UserDefined);
                    // MatchedByFilter tags are left out of the table, so a Save of this table
                    // would not write them back.
                    if(definitionType != Velnoza.Base.FilterFunction.DefinitionType.MatchedByFilter) {
                        newDataTable.Rows.Add(opcServerProgId, itemId, samplePeriod, null, machineName, definitionType);
                    }
                }
            }

            return newDataTable;
        }

        /// <summary>
        /// Builds a new Projects document from scratch rather than editing the existing file. A
        /// null source path is written as an empty SourceFile attribute.
        /// </summary>
        public void SaveSolution(Project[] projects, String sourceFilePath) {
            var projectsXml = new XElement("Projects");
            projectsXml.Add(new XAttribute("SourceFile", sourceFilePath ?? ""));
            foreach (Project project in projects) {
                var projectXml = ProjectWithAttributes(project.Properties);

                // The RemoteExporters element is written only when there is at least one exporter;
                // LoadProjectsRemoteExporters relies on this when it checks for child elements.
                if (project.RemoteExporters.Count > 0) {
                    var RemoteExportersXml = new XElement("RemoteExporters");
                    foreach (var exporter in project.RemoteExporters) {
                        RemoteExportersXml.Add(exporter.Root);
                    }
                    projectXml.Add(RemoteExportersXml);
                }

                projectsXml.Add(projectXml);
            }
            XDocument doc = new XDocument();
            doc.Add(projectsXml);
            // A failed save is thrown, so the caller reports it and does not mark the solution
            // saved.
            try {
                doc.Save(path);
            }catch(Exception ex) {
                throw new IOException("Unable to save solution " + path, ex);
            }
        }


        /// <summary>
        /// Reads only row 0, so an empty table throws, and any missing column throws too. Bool
        /// values become "True" or "False" through ToString, which bool.Parse reads back on load.
        /// </summary>
        private XElement ProjectWithAttributes(DataTable properties) {
            return new XElement("Project",
                            new XAttribute("ArrayBoundaryCharacter", properties.Rows[0]["ArrayBoundaryCharacter"].ToString()),
                            new XAttribute("ArrayBoundaryCharacterIndex", properties.Rows[0]["ArrayBoundaryCharacterIndex"].ToString()),
                            new XAttribute("Threads", properties.Rows[0]["Threads"].ToString()),
                            new XAttribute("Timeout", properties.Rows[0]["Timeout"].ToString()),
                            new XAttribute("DefaultOpcClientSettings", properties.Rows[0]["DefaultOpcClientSettings"].ToString()),
                            new XAttribute("OpcDisableAsynchronousReads", properties.Rows[0]["OpcDisableAsynchronousReads"].ToString()),
                            new XAttribute("ArrayLimit", properties.Rows[0]["ArrayLimit"].ToString()),
                            new XAttribute("DebugDontSampleOPCServers", properties.Rows[0]["DebugDontSampleOPCServers"].ToString()),
                            new XAttribute("DebugViewAllTagsToBeSampled", properties.Rows[0]["DebugViewAllTagsToBeSampled"].ToString()),
                            new XAttribute("ExportConsole", properties.Rows[0]["ExportConsole"].ToString()),
                            new XAttribute("ExportConsoleFormat", properties.Rows[0]["ExportConsoleFormat"].ToString()),
                            new XAttribute("ExportConsoleError", properties.Rows[0]["ExportConsoleError"].ToString()),
                            new XAttribute("ExportConsoleErrorFormat", properties.Rows[0]["ExportConsoleErrorFormat"].ToString()),
                            new XAttribute("ExportODBC", properties.Rows[0]["ExportODBC"].ToString()),
                            new XAttribute("ExportODBCConnectionString", properties.Rows[0]["ExportODBCConnectionString"].ToString()),
                            new XAttribute("ExportODBCFormat", properties.Rows[0]["ExportODBCFormat"].ToString()),
                            new XAttribute("ExportODBCError", properties.Rows[0]["ExportODBCError"].ToString()),
                            new XAttribute("ExportODBCErrorFormat", properties.Rows[0]["ExportODBCErrorFormat"].ToString()),
                            new XAttribute("ExportSQL", properties.Rows[0]["ExportSQL"].ToString()),
                            new XAttribute("ExportSQLConnectionString", properties.Rows[0]["ExportSQLConnectionString"].ToString()),
                            new XAttribute("ExportSQLFormat", properties.Rows[0]["ExportSQLFormat"].ToString()),
                            new XAttribute("ExportSQLError", properties.Rows[0]["ExportSQLError"].ToString()),
                            new XAttribute("ExportSQLErrorFormat", properties.Rows[0]["ExportSQLErrorFormat"].ToString()),
                            new XAttribute("ExportTextFile", properties.Rows[0]["ExportTextFile"].ToString()),
                            new XAttribute("ExportTextFileFileName", properties.Rows[0]["ExportTextFileFileName"].ToString()),
                            new XAttribute("ExportTextFileFormat", properties.Rows[0]["ExportTextFileFormat"].ToString()),
                            new XAttribute("ExportTextFileHeader", properties.Rows[0]["ExportTextFileHeader"].ToString()),
                            new XAttribute("ExportTextFileHeaderActive", properties.Rows[0]["ExportTextFileHeaderActive"].ToString()),
                            new XAttribute("ExportTextFileError", properties.Rows[0]["ExportTextFileError"].ToString()),
                            new XAttribute("ExportTextFileErrorFormat", properties.Rows[0]["ExportTextFileErrorFormat"].ToString()),
                            new XAttribute("TagListXMLFileName", properties.Rows[0]["TagListXMLFileName"].ToString()),
                            new XAttribute("ExportConsoleDecimalSymbol", properties.Rows[0]["ExportConsoleDecimalSymbol"].ToString()),
                            new XAttribute("SampleAtStartup", properties.Rows[0]["SampleAtStartup"].ToString()),
                            new XAttribute("ExportXML", properties.Rows[0]["ExportXML"].ToString()),
                            new XAttribute("ExportXMLFormat", properties.Rows[0]["ExportXMLFormat"].ToString()),
                            new XAttribute("ExportXMLFolderName", properties.Rows[0]["ExportXMLFolderName"].ToString()),
                            new XAttribute("ExportXMLRoot", properties.Rows[0]["ExportXMLRoot"].ToString()),
                            new XAttribute("ExportXMLSubRoot", properties.Rows[0]["ExportXMLSubRoot"].ToString()),
                            new XAttribute("ExportXMLError", properties.Rows[0]["ExportXMLError"].ToString()),
                            new XAttribute("ExportXMLErrorFormat", properties.Rows[0]["ExportXMLErrorFormat"].ToString()),
                            new XAttribute("OneXmlFilePerSampling", properties.Rows[0]["OneXmlFilePerSampling"].ToString()),
                            new XAttribute("StartFileNameWithProjectName", properties.Rows[0]["StartFileNameWithProjectName"].ToString()),
                            new XAttribute("StartSamplingAt", properties.Rows[0]["StartSamplingAt"].ToString()),
                            new XAttribute("Offset", properties.Rows[0]["Offset"].ToString()),
                            new XAttribute("DebugLog", properties.Rows[0]["DebugLog"].ToString()),
                            new XAttribute("ProjectLocked", properties.Rows[0]["ProjectLocked"].ToString())
                        );
        }

        

        /// <summary>
        /// Expects a Projects root with a LastSolution attribute; if the attribute is absent,
        /// .Value throws.
        /// </summary>
        public String LoadLastSolutionFromRegXml() {
            var xmlDocument = XDocument.Load(path);
            return xmlDocument.Element("Projects").Attribute("LastSolution").Value;
        }
        /// <summary>
        /// Same as above for the LastLanguage attribute.
        /// </summary>
        public String LoadLanguageFromRegXml() {
            var xmlDocument = XDocument.Load(path);
            return xmlDocument.Element("Projects").Attribute("LastLanguage").Value;
        }
        /// <summary>
        /// SetAttributeValue adds or replaces LastLanguage and leaves LastSolution and the other
        /// attributes untouched.
        /// </summary>
        public void SaveLanguageToRegXml(String language) {
            var xmlDocument = XDocument.Load(path);
            xmlDocument.Element("Projects").SetAttributeValue("LastLanguage", language);
            xmlDocument.Save(path);
        }
        private void HideFile(String path, bool hide = true) {
            // OR-ing or masking keeps every other attribute flag of the file and changes only
            // Hidden.
            if (hide) System.IO.File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
                else System.IO.File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.Hidden);
        }
        /// <summary>
        /// Same read-modify-write as SaveLanguageToRegXml, for LastSolution.
        /// </summary>
        public void SaveSolutionToRegXml(String pathToSolution) {
            var xmlDocument = XDocument.Load(path);
            xmlDocument.Element("Projects").SetAttributeValue("LastSolution", pathToSolution);
            xmlDocument.Save(path);
        }

        

        /// <summary>
        /// Turns each child element of the Projects root into one Project, whatever its element
        /// name. Each Project gets a one-row property table, its exporters, and the solution-wide
        /// source file path.
        /// </summary>
        public Solution LoadSolution() {
            var xmlDocument = XDocument.Load(path);
            var rootNode = xmlDocument.Element("Projects");
            var sourceFilePath = LoadOpcServerSourceFile(rootNode);

            var quickLoopProjects = new List<Project>();

            foreach (XElement project in rootNode.Elements()) {
                var name = ProjectName(project);
                DataTable dt = CreateProjectColumns();

                var RowValues = LoadProjectProperties(project);
                // Rows.Add maps values by position, so CreateProjectColumns and
                // LoadProjectProperties must list the same columns in the same order. String
                // values such as "True" are converted to bool for bool columns.
                dt.Rows.Add(RowValues);

                var remoteExporters = LoadProjectsRemoteExporters(project);
                var quickLoopProject = new Project(name, dt, remoteExporters);
                quickLoopProjects.Add(quickLoopProject);


            }
            return new Solution(quickLoopProjects.ToArray(), sourceFilePath);
        }

        private String ProjectName(XElement project) {
            // "C:\\tags\\line1.xml" gives the project name "line1"; a missing TagListXMLFileName
            // throws.
            return Path.GetFileNameWithoutExtension(project.Attribute("TagListXMLFileName").Value);
        }

        private System.Collections.Generic.IReadOnlyList<RemoteExporter> LoadProjectsRemoteExporters(XElement project) {
            var remoteExportersList = new List<RemoteExporter>();
            // Any child element at all is taken to mean a RemoteExporters element is present,
            // because Element() below is dereferenced directly.
            if (project.Elements().Count() == 0) {
                return remoteExportersList.AsReadOnly();
            }
            var remoteExporters = project.Element("RemoteExporters").Elements();
            foreach (var exporter in remoteExporters) {
                var exporterType = exporter.Attribute("Type");

                // Types other than FTP and SMTP are skipped. An exporter without a Type attribute
                // throws on .Value.
                if (exporterType.Value == "FTP")
                    remoteExportersList.Add(new FtpExporter(exporter));
                else if (exporterType.Value == "SMTP")
                    remoteExportersList.Add(new SmtpExporter(exporter));
            }
            return remoteExportersList.AsReadOnly();
        }

        private String LoadOpcServerSourceFile(XElement projects) {
            // SourceFile wins when present. Otherwise the older SourceFileOpcServer attribute is
            // used, and failing both, "". For example, only SourceFileOpcServer="a.xml" gives
            // "a.xml".
            var sourceFileOpcServer = AttributeValueCheck(projects, "SourceFileOpcServer", typeof(string), "").ToString();
            var sourceFileOpcServerTagList = AttributeValueCheck(projects, "SourceFile", typeof(string), sourceFileOpcServer).ToString();
            return sourceFileOpcServerTagList;
        }

        /// <summary>
        /// Column order and types define the row layout that LoadProjectProperties fills and
        /// ProjectWithAttributes reads by name.
        /// </summary>
        private DataTable CreateProjectColumns() {
            return new DataTable("Properties") {
                Columns = {
                        { "ArrayBoundaryCharacter",      typeof(string) },
                        { "ArrayBoundaryCharacterIndex", typeof(string) },
                        { "Threads",                     typeof(string) },
                        { "Timeout",                     typeof(string) },
                        { "DefaultOpcClientSettings",    typeof(string) },
                        { "OpcDisableAsynchronousReads", typeof(string) },
                        { "ArrayLimit",                  typeof(string) },
                        { "DebugDontSampleOPCServers",   typeof(bool) },
                        { "DebugViewAllTagsToBeSampled", typeof(bool) },
                        { "ExportConsole",               typeof(bool) },
                        { "ExportConsoleFormat",         typeof(string) },
                        { "ExportConsoleError",          typeof(bool) },
                        { "ExportConsoleErrorFormat",    typeof(string) },
                        { "ExportODBC",                  typeof(bool) },
                        { "ExportODBCConnectionString",  typeof(string) },
                        { "ExportODBCFormat",            typeof(string) },
                        { "ExportODBCError",             typeof(bool) },
                        { "ExportODBCErrorFormat",       typeof(string) },
                        { "ExportSQL",                   typeof(bool) },
                        { "ExportSQLConnectionString",   typeof(string) },
                        { "ExportSQLFormat",             typeof(string) },
                        { "ExportSQLError",              typeof(bool) },
                        { "ExportSQLErrorFormat",        typeof(string) },
                        { "ExportTextFile",              typeof(bool) },
                        { "ExportTextFileFileName",      typeof(string) },
                        { "ExportTextFileFormat",        typeof(string) },
                        { "ExportTextFileHeader",        typeof(string) },
                        { "ExportTextFileHeaderActive",  typeof(bool) },
                        { "ExportTextFileError",         typeof(bool) },
                        { "ExportTextFileErrorFormat",   typeof(string) },
                        { "TagListXMLFileName",          typeof(string) },
                        { "ExportConsoleDecimalSymbol",  typeof(string) },
                        { "SampleAtStartup",             typeof(bool) },
                        { "ExportXML",                   typeof(bool) },
                        { "ExportXMLFormat",             typeof(string) },
                        { "ExportXMLFolderName",         typeof(string) },
                        { "ExportXMLRoot",               typeof(string) },
                        { "ExportXMLSubRoot",            typeof(string) },
                        { "ExportXMLError",              typeof(bool) },
                        { "ExportXMLErrorFormat",        typeof(string) },
                        { "OneXmlFilePerSampling",       typeof(bool) },
                        { "StartFileNameWithProjectName",typeof(bool) },
                        { "StartSamplingAt",             typeof(string) },
                        { "Offset",                      typeof(string) },
                        { "DebugLog",                    typeof(bool) },
                        { "ProjectLocked",               typeof(bool) }
                    }
            };
        }

        /// <summary>
        /// Attributes read with .Value are required and throw when absent. Those read through
        /// AttributeValueCheck fall back to defaults, for example Threads "1", Timeout "60000", and
        /// StartSamplingAt and Offset "00:00:00". The order must match CreateProjectColumns.
        /// </summary>
        private object[] LoadProjectProperties(XElement project) {
            var rowValues = new List<object> {
                project.Attribute("ArrayBoundaryCharacter").Value,
                project.Attribute("ArrayBoundaryCharacterIndex").Value,
                AttributeValueCheck(project, "Threads", typeof(string), "1"),
                AttributeValueCheck(project, "Timeout", typeof(string), "60000"),
                AttributeValueCheck(project, "DefaultOpcClientSettings", typeof(string), "true"),
                AttributeValueCheck(project, "OpcDisableAsynchronousReads", typeof(string), "false"),
                project.Attribute("ArrayLimit").Value,
                project.Attribute("DebugDontSampleOPCServers").Value,
                project.Attribute("DebugViewAllTagsToBeSampled").Value,
                project.Attribute("ExportConsole").Value,
                project.Attribute("ExportConsoleFormat").Value,
                AttributeValueCheck(project, "ExportConsoleError", typeof(bool), false),
                AttributeValueCheck(project, "ExportConsoleErrorFormat", typeof(string), ""),
                project.Attribute("ExportODBC").Value,
                project.Attribute("ExportODBCConnectionString").Value,
                project.Attribute("ExportODBCFormat").Value,
                AttributeValueCheck(project, "ExportODBCError", typeof(bool), false),
                AttributeValueCheck(project, "ExportODBCErrorFormat", typeof(string), ""),
                project.Attribute("ExportSQL").Value,
                project.Attribute("ExportSQLConnectionString").Value,
                project.Attribute("ExportSQLFormat").Value,
                AttributeValueCheck(project, "ExportSQLError", typeof(bool), false),
                AttributeValueCheck(project, "ExportSQLErrorFormat", typeof(string), ""),
                project.Attribute("ExportTextFile").Value,
                project.Attribute("ExportTextFileFileName").Value,
                project.Attribute("ExportTextFileFormat").Value,
                AttributeValueCheck(project, "ExportTextFileHeader", typeof(string), ""),
                AttributeValueCheck(project, "ExportTextFileHeaderActive", typeof(bool), false),
                AttributeValueCheck(project, "ExportTextFileError", typeof(bool), false),
                AttributeValueCheck(project, "ExportTextFileErrorFormat", typeof(string), ""),
                project.Attribute("TagListXMLFileName").Value,
                project.Attribute("ExportConsoleDecimalSymbol").Value,
                project.Attribute("SampleAtStartup").Value,
                project.Attribute("ExportXML").Value,
                project.Attribute("ExportXMLFormat").Value,
                project.Attribute("ExportXMLFolderName").Value,
                project.Attribute("ExportXMLRoot").Value,
                AttributeValueCheck(project, "ExportXMLSubRoot", typeof(string), ""),
                AttributeValueCheck(project, "ExportXMLError", typeof(bool), false),
                AttributeValueCheck(project, "ExportXMLErrorFormat", typeof(string), ""),
                AttributeValueCheck(project, "OneXmlFilePerSampling", typeof(bool), true),
                AttributeValueCheck(project, "StartFileNameWithProjectName", typeof(bool), true),
                AttributeValueCheck(project, "StartSamplingAt", typeof(string), "00:00:00"),
                AttributeValueCheck(project, "Offset", typeof(string), "00:00:00"),
                AttributeValueCheck(project, "DebugLog", typeof(bool), false),
                AttributeValueCheck(project, "ProjectLocked", typeof(bool), true)
            };
            return rowValues.ToArray();
        }

        /// <summary>
        /// Returns the attribute parsed as string, bool or DefinitionType, chosen by the type's
        /// full name. An absent attribute returns defaultValue without a report. A parse failure,
        /// or an unsupported type whose ArgumentException is caught here too, is reported and
        /// returns defaultValue. For example, ExportXMLError="yes" makes bool.Parse throw, and the
        /// call returns false.
        /// </summary>
        private object AttributeValueCheck(XElement element, String attributeName, Type type, object defaultValue) {
            var elementAttribute = element.Attribute(attributeName);
            try {
                switch (type.ToString()) {
                    case "System.String":
                        return (elementAttribute != null ? elementAttribute.Value : defaultValue);
                    case "System.Boolean":
                        return (elementAttribute != null ? bool.Parse(elementAttribute.Value) : defaultValue);
                    case "Velnoza.Base.FilterFunction.DefinitionType":
                        // Enum.Parse accepts a member name or a number; any other text throws and
                        // falls through to the default.
                        return (elementAttribute != null ? (Velnoza.Base.FilterFunction.DefinitionType)Enum.Parse(typeof(Velnoza.Base.FilterFunction.DefinitionType), elementAttribute.Value) : defaultValue);

                    default:
                        throw new System.ArgumentException("Type " + type.ToString() + " was not implemeneted");


                }
            } catch(Exception ex) {
                MainWindow.ReportCrash(ex, "Parsing of XML attribute failed. Will use default value.", "Attribute: " + attributeName);
                return defaultValue;
            }
        }
    }
}
