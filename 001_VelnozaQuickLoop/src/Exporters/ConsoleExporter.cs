/*
 * Writes each sampled value as a formatted line to the application log. Each trend object is
 * paired with the value at the same index and formatted by the shared base logic.
 */
using OpcLabs.EasyOpc.DataAccess;

namespace Velnoza.QuickLoop.Exporters
{
	public class ConsoleExporter : ExporterBase
	{
		public ConsoleExporter(ProjectFileHandler projectFile) : base(projectFile, ExportType.ExportConsole)
		{
		}

		public override void Initialize(System.DateTime samplingStarted)
		{
			base.Initialize(samplingStarted);
		}

		public override void Execute(TrendObject[] trendObjects, DAVtq[] vtqs)
		{
			for (int i = 0; i < trendObjects.Length; i++)
			{
				string formattedOutput = GetFormattedExportString(trendObjects[i], vtqs[i]);
				// Null comes back for bad-quality tags when error export is off, so those items
				// are not logged.
				if (!string.IsNullOrEmpty(formattedOutput))
				{
					Logger.Write(formattedOutput);
				}
			}
		}

		public override void CleanUp()
		{
			// Nothing special done.
		}
	}
}
