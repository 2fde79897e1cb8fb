/*
 * Runs every export target enabled in the project configuration against one sampling result.
 * InitializeExporters builds the list from boolean project attributes. Each Export call then
 * initializes, executes and cleans up each exporter in turn. Failures are logged per exporter, so
 * a failure in one exporter's Initialize or Execute does not stop the others.
 */
using OpcLabs.EasyOpc.DataAccess;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velnoza.QuickLoop.Exporters
{
	public class ExportManager
	{
		private readonly ProjectFileHandler projectFile;
		private List<ExporterBase> exporters = new List<ExporterBase>();

		public ExportManager(ProjectFileHandler projectFile)
		{
			this.projectFile = projectFile;
		}

		public int ExporterCount => exporters.Count;

		public void InitializeExporters()
		{
			// Each name's position is passed to the factory as the exporter type, so this order
			// must match the numeric ExportType values the factory switches on.
			string[] exporterNames = new string[]
			{
				"ExportConsole",
				"ExportTextFile",
				"ExportSQL",
				"ExportODBC",
				"ExportXML"
			};

			exporters.Clear();
			var exporterFactory = new ExporterFactory(projectFile);
			for (int pos = 0; pos <= exporterNames.GetUpperBound(0); pos++)
			{
				// Boolean.Parse accepts only true or false text, in any case. A missing or other
				// value throws and stops building the list.
				if (Boolean.Parse(projectFile.GetAttribute(exporterNames[pos])))
				{
					ExporterBase exporter = exporterFactory.GetExporter(pos);
					exporters.Add(exporter);
				}
			}
		}

		/// <summary>
		/// Synchronized locks on this instance, so read processes sharing one manager export one at
		/// a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Export(TrendObject[] trendObjects, int startObject, DAVtq[] VTQs, DateTime samplingStarted) {
            foreach (ExporterBase exporter in exporters) {
                try {
                    exporter.Initialize(samplingStarted);
                    exporter.Execute(trendObjects, VTQs);
                } catch (ExportConfigurationException exportFormatException) {
                    Logger.ReportCrash(exportFormatException, "Failed to export data due to bad format in export configuration.");
                } catch (ExporterException exporterException) {
                    Logger.ReportCrash(exporterException, "Failed to export data due to problems with opening target media.");
                } catch (Exception ex) {
                    Logger.ReportCrash(ex, "Failed to export data.");
                } finally {
                    // CleanUp runs even after a failure, and the XML exporter saves its file here.
                    // An exception thrown here is outside the handlers above and leaves Export.
                    exporter.CleanUp();
                }
            }
        }
	}
}
