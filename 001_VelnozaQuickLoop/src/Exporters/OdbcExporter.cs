/*
 * Runs each formatted export line as an SQL statement against an ODBC data source. Initialize must
 * run first to load the connection string. Execute opens one connection per call and reuses one
 * command for all items.
 */
using OpcLabs.EasyOpc.DataAccess;
using System;
using System.Data;
using System.Data.Odbc;

namespace Velnoza.QuickLoop.Exporters
{
	public class OdbcExporter : ExporterBase
	{
		private string connectionString;

		public OdbcExporter(ProjectFileHandler projectFile) : base(projectFile, ExportType.ExportODBC)
		{
		}

		public override void Initialize(DateTime samplingStarted)
		{
			base.Initialize(samplingStarted);
			connectionString = projectFile.ExportODBCConnectionString;
			// Only null is rejected here; an empty string fails later, when the connection opens.
			if (connectionString == null)
			{
				Logger.WriteDebug("ODBC export connection string is missing");
				throw new ExporterException("ODBC export connection string is missing.");
			}
		}

		public override void Execute(TrendObject[] trendObjects, DAVtq[] vtqs)
		{
			using (OdbcConnection connection = new OdbcConnection(connectionString))
			{
				try
				{
					connection.Open();
				}
				catch (Exception ex)
				{
					throw new ExporterException("Failed to open connection to ODBC data source.", ex);
				}

				using (OdbcCommand cmd = connection.CreateCommand())
				{
					cmd.CommandType = CommandType.Text;

					for (int i = 0; i < trendObjects.Length; i++)
					{
						TrendObject to = trendObjects[i];
						string formattedExport = GetFormattedExportString(trendObjects[i], vtqs[i]);
						// Bad-quality items dropped by the base formatter also return null and end
						// up here, logged with state Null.
						if (string.IsNullOrWhiteSpace(formattedExport))
						{
							string msg = "The SQL-query for ODBC-export is invalid";
							LogInvalidSqlQuery(msg, to.Name, formattedExport);
							continue;
						}
						try
						{
							cmd.CommandText = formattedExport;
							cmd.ExecuteNonQuery();
						}
						catch (Exception ex)
						{
							// The first failing statement stops the remaining items. The query and
							// tag are added to the exception data.
							throw new ExportConfigurationException("ODBC-Export failed: Could not execute query", ex) { Data = { { "Query", cmd.CommandText }, { "Tag", to.Name } } };
						}
					}
				}
			}
		}

		public override void CleanUp()
		{

		}
	}
}
