/*
 * Creates a new exporter for a numeric export type, sharing the given project file handler. The
 * integer is compared with the ExportType enum values, so a list position or a cast enum value
 * both work.
 */
using System;

namespace Velnoza.QuickLoop.Exporters
{
	public class ExporterFactory
	{
		private readonly ProjectFileHandler projectFile;

		public ExporterFactory(ProjectFileHandler projectFile)
		{
			this.projectFile = projectFile;
		}

		public ExporterBase GetExporter(int type)
		{
			switch (type)
			{
				case (int)ExportType.ExportConsole:
					{
						return new ConsoleExporter(projectFile);
					}
				case (int)ExportType.ExportTextFile:
					{
						return new TextExporter(projectFile);
					}
				case (int)ExportType.ExportSQL:
					{
						return new SqlExporter(projectFile);
					}
				case (int)ExportType.ExportODBC:
					{
						return new OdbcExporter(projectFile);
					}
				case (int)ExportType.ExportXML:
					{
						return new XmlExporter(projectFile);
					}
			}

			// Any value outside the five cases, such as a negative position, is rejected here.
			throw new ArgumentException($"Unknown exporter type {type}.", nameof(type));
		}
	}
}
