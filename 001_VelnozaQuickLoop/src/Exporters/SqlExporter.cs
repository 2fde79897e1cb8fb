/*
 * Writes each formatted export line as an SQL statement to a SQL Server database through
 * SqlClient. Initialize loads the connection string and must come before Execute. Execute opens
 * one connection per call and runs one statement per item on a reused command. Its handlers pass
 * configuration errors through unchanged and report the others as connection problems.
 */
using OpcLabs.EasyOpc.DataAccess;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Velnoza.QuickLoop.Exporters
{
	public class SqlExporter : ExporterBase
	{
		private string connectionString;

		public SqlExporter(ProjectFileHandler projectFile) : base(projectFile, ExportType.ExportSQL)
		{
		}

		public override void Initialize(DateTime samplingStarted)
		{
			base.Initialize(samplingStarted);
			connectionString = projectFile.ExportSQLConnectionString;
			if (connectionString == null)
			{
				Logger.WriteDebug("SQL export connection string is missing");
				throw new ExporterException("SQL export connection string is missing");
			}
		}

		public override void Execute(TrendObject[] trendObjects, DAVtq[] vtqs)
		{
			try
			{
				using (SqlConnection connection = new SqlConnection(connectionString))
				{
					connection.Open();

					using (SqlCommand cmd = connection.CreateCommand())
					{
						cmd.CommandType = CommandType.Text;

						for (int i = 0; i < trendObjects.Length; i++)
						{
							TrendObject to = trendObjects[i];
							string formattedExport = GetFormattedExportString(trendObjects[i], vtqs[i]);
							// Null from the base formatter, returned for excluded bad-quality
							// items, also lands here and is logged as Null.
							if (string.IsNullOrWhiteSpace(formattedExport))
							{
								string msg = "The SQL-query for SQL-export is invalid";
								LogInvalidSqlQuery(msg, to.Name, formattedExport);
								continue;
							}
							try
							{
								cmd.CommandText = formattedExport;
								cmd.ExecuteNonQuery();
							}
							catch (SqlException ex)
							{
								throw new ExportConfigurationException("SQL-Export failed: Could not execute query", ex) { Data = { { "Query", cmd.CommandText }, { "Tag", to.Name } } };
							}
						}
					}
				}
			}
			catch (ArgumentException ex)
			{
				// SqlConnection rejects a malformed connection string with ArgumentException.
				throw new ExporterException("Badly formatted connection string.", ex);
			}
			catch (ExportConfigurationException)
			{
				// Rethrown as it is, so the general handler below does not rewrap query and format
				// errors as connection failures.
				throw;
			}
			catch (Exception ex)
			{
				throw new ExporterException("Failed to open connection to SQL database.", ex);
			}
		}

		public override void CleanUp()
		{
		}
	}
}
