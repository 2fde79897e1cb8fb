/*
 * Appends formatted export lines as XML elements to a file per day or per sampling. Initialize
 * loads or creates the document for a file name derived from the sampling start. Execute parses
 * each line as an element and adds it under the root or under the newest sub-root, and CleanUp
 * saves the document. All three use the xmlExportFile field, so they must run in that order for
 * each sampling.
 */
using OpcLabs.EasyOpc.DataAccess;
using System;
using System.IO;
using System.Xml.Linq;

namespace Velnoza.QuickLoop.Exporters
{
	public class XmlExporter : ExporterBase
	{
		private XDocument xmlExportFile;

		public XmlExporter(ProjectFileHandler projectFile) : base(projectFile, ExportType.ExportXML)
		{
		}

		public override void Initialize(DateTime samplingStarted)
		{
			// This flag is separate from the ExportXML attribute that made ExportManager create
			// this exporter.
			if (!projectFile.XmlExport)
			{
				throw new ExporterException("XML export is not enabled in project configuration!");
			}

			base.Initialize(samplingStarted);
			string filename = GetFilename();
			if (File.Exists(filename))
			{
				OpenXmlFile(filename);
			}
			else
			{
				NewXmlFile();
			}

			// A new file already got its sub-root in NewXmlFile.
			if (projectFile.UseXmlSubRoot && File.Exists(filename) && xmlExportFile != null && xmlExportFile.Root != null)
			{
				// Each sampling appended to an existing file gets its own new sub-root, which
				// Execute then finds as Root.LastNode.
				InsertXmlSubRoot();
			}
		}

		private void NewXmlFile()
		{
			XElement root = null;
			try
			{
				// An invalid XML name throws here, such as an empty one or one with spaces. The
				// document is then set to null, so CleanUp saves nothing.
				root = new XElement(projectFile.ExportXMLRoot);
				xmlExportFile = new XDocument();
				xmlExportFile.Add(root);
			}
			catch (Exception ex)
			{
				xmlExportFile = null;
				throw new ExportConfigurationException("XML export failed: Root name is invalid.", ex);
			}

			if (projectFile.UseXmlSubRoot && xmlExportFile != null && xmlExportFile.Root != null)
			{
				InsertXmlSubRoot();

			}
		}

		private void OpenXmlFile(String path)
		{
			try
			{
				// Load failures, including a malformed existing file, are reported as problems
				// with the target media.
				xmlExportFile = XDocument.Load(path);
			}
			catch (Exception ex)
			{
				throw new ExporterException("Failed to open XML export file.", ex);
			}
		}

		public override void Execute(TrendObject[] trendObjects, DAVtq[] vtqs)
		{
			// Without a loaded or created document, all items are skipped without an error.
			if (xmlExportFile != null && xmlExportFile.Root != null)
			{
				for (int i = 0; i < trendObjects.Length; i++)
				{
					string exportLine = GetFormattedExportString(trendObjects[i], vtqs[i]);
					if (!string.IsNullOrEmpty(exportLine))
					{
						try
						{
							if (!string.IsNullOrEmpty(exportLine))
							{
								// Each line must be exactly one well-formed element. Otherwise an
								// exception carrying the line and item is thrown, and the
								// remaining items are skipped.
								var newXmlLine = XElement.Parse(exportLine);
								// With sub-roots, elements go into the root's last child, which
								// Initialize has just appended.
								if (projectFile.UseXmlSubRoot)
								{
									(xmlExportFile.Root.LastNode as XElement).Add(newXmlLine);
								}
								else
								{
									xmlExportFile.Root.Add(newXmlLine);
								}
							}
						}
						catch (Exception ex)
						{
							throw new ExportConfigurationException("XML Export failed: Invalid export format.", ex) {
								Data = {
									{ "format", exportLine },
									{ "valueIndex", i },
									{ "trendObjects[valueIndex]", trendObjects[i] },
									{ "vtqs[valueIndex]", vtqs[i] },
								},
							};
						}
					}
				}
			}
		}

		public override void CleanUp()
		{
			// ExportManager calls this in a finally block, so the document is saved even when
			// Execute failed part way.
			SaveXmlExport();
		}

		private void SaveXmlExport()
		{
			if (xmlExportFile == null)
			{
				return;
			}

			string filename = GetFilename();
			try
			{
				xmlExportFile.Save(filename);
			}
			catch (Exception ex)
			{
				throw new ExporterException("Unable to save XML-file.", ex) { Data = { { "XML File Name", filename } } };
			}
		}

		private string GetFilename()
		{
			// Adding half a second rounds the start to the nearest second for the name: a start at
			// 12:30:59.6 gives 12-31-00.
			DateTime exportTime = samplingStarted.AddMilliseconds(500);
			string fileName = "";
			if (projectFile.OneXmlFilePerSampling)
			{
				fileName = exportTime.ToString("yyyy-MM-dd HH-mm-ss");
			}
			else
			{
				fileName = exportTime.ToString("yyyy-MM-dd");
			}

			var exportFileName = "";
			if (projectFile.StartFileNameWithProjectName())
			{
				exportFileName = projectFile.ProjectName + "_" + fileName + ".xml";
			}
			else
			{
				exportFileName = fileName + ".xml";
			}

			// Set filename of xml-file.
			return Path.Combine(projectFile.ExportXMLFolderName, exportFileName);
		}

		private void InsertXmlSubRoot()
		{
			XElement subRoot = new XElement(projectFile.ExportXMLSubRoot);
			xmlExportFile.Root.Add(subRoot);
		}
	}
}
