/*
 * Turns one trend object and its read value into a text line for any export target. Subclasses
 * call Initialize before Execute; Initialize reads the per-target error setting and stores the
 * sampling start. Execute then calls GetFormattedExportString for each item. The format comes from
 * the project attribute named after the export type. It is pre-processed for date and time, filled
 * with positional arguments and passed through VitectFormatModification.
 */
using OpcLabs.EasyOpc.DataAccess;
using System;
using System.Globalization;
using System.Linq;

namespace Velnoza.QuickLoop.Exporters
{
	public abstract class ExporterBase
	{
		protected readonly ProjectFileHandler projectFile;
		protected readonly ExportType exportType;
		/// <summary>
		/// Decides whether bad-quality items are exported with the error format instead of being
		/// dropped. It is set in Initialize.
		/// </summary>
		private bool exportErrors = false;

		public ExporterBase(ProjectFileHandler projectFile, ExportType exportType)
		{
			this.projectFile = projectFile;
			this.exportType = exportType;
		}

		public ExportType ExportType => exportType;

		public abstract void Execute(TrendObject[] trendObjects, DAVtq[] vtqs);
		public virtual void Initialize(DateTime samplingStarted)
		{
			// The key is the enum name plus Error, such as ExportConsoleError. A missing or
			// unparsable value leaves exportErrors false.
			bool.TryParse(projectFile.GetAttribute($"{exportType}Error"), out exportErrors);
			this.samplingStarted = samplingStarted;
		}

		public abstract void CleanUp();

		protected DateTime samplingStarted = DateTime.MinValue;
		protected string GetFormattedExportString(TrendObject trendObject, DAVtq vtq)
		{
			if (trendObject == null) throw new ArgumentNullException("trendObject");
			string formattedExportLine = "";

			// Setup number format.
			var numberFormat = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
			// The decimal symbol comes from the console setting whatever the exportType. An empty
			// setting keeps the current culture's separator.
			if (projectFile.ExportConsoleDecimalSymbol.Length > 0)
			{
				numberFormat.NumberDecimalSeparator = projectFile.ExportConsoleDecimalSymbol;
			}

			var itemIDParser = new ItemIDParser(trendObject.Name);
			bool opcTagIsValid = OpcTagIsValid(vtq);
			string description = GetDescriptionForItemID(trendObject.Name);
			DateTime now = DateTime.Now;
			if (!opcTagIsValid)
			{
				if (exportErrors)
				{
					// Export defective items with special format.
					string format = projectFile.GetAttribute(exportType + "ErrorFormat");
					// These global text-file flags choose the date and time handling for every
					// exporter type, not only the text exporter.
					if (projectFile.ExportTextFile && projectFile.ExportTextFileHeaderActive)
					{
						format = ApplyHeaderTextFormat(format);
					}
					else
					{
						format = DefaultFormat(format, now);
					}

					try
					{
						// In the error format, indices 0, 1 and 5 are the current time, 2 is the
						// machine, 3 the server and 4 the item name. Indices 6 to 9 are channel,
						// group, device and tag parsed from the item name, and 10 is the
						// description. These indices differ from those of the regular format.
						formattedExportLine = String.Format(
							numberFormat,
							format,
							now,
							now,
							trendObject.OpcServer.MachineName,
							trendObject.OpcServer.Name,
							trendObject.Name,
							now,
							itemIDParser.Channel,
							itemIDParser.Group,
							itemIDParser.Device,
							itemIDParser.Tag,
							description
						);
					}
					catch (FormatException e)
					{
						e.Data.Add("format", format);
						e.Data.Add("trendObject.Name", trendObject?.Name);
						throw new ExportConfigurationException("The specified error format is invalid.", e);
					}
					// Error lines get the vitec adjustment only for the text file target.
					if (exportType == ExportType.ExportTextFile)
					{
						formattedExportLine = VitectFormatModification.Apply(format, now, formattedExportLine, trendObject.Name);
					}
				}
				else
				{
					Logger.WriteDebug("Tag '" + trendObject.Name + "' has bad quality and is excluded from export.");
					// Null tells the calling exporter to skip this item.
					return null;
				}
			}
			else
			{
				// OPC Tag seems to be fine.
				var exportLineProcessSteps = new System.Collections.Generic.List<string>();
				// The key is the enum name plus Format, such as ExportSQLFormat.
				string format = projectFile.GetAttribute(exportType + "Format");
				exportLineProcessSteps.Add("Empty format-string:\t" + format);
				if (projectFile.ExportTextFile && projectFile.ExportTextFileHeaderActive)
				{
					format = ApplyHeaderTextFormat(format);
					exportLineProcessSteps.Add("Header format-string:\t" + format);
				}
				else
				{
					format = DefaultFormat(format, now);
					exportLineProcessSteps.Add("Default format-string:\t" + format);
				}

				// Perform regular export.
				try
				{
					// In the regular format, 0 and 1 are the current time, 2 the machine, 3 the
					// server, 4 the item name, 5 the value, 6 the quality and 7 the source
					// timestamp in local time. Indices 8 to 11 are channel, group, device and tag,
					// and 12 is the description. An index above 12 or unbalanced braces raise
					// FormatException.
					formattedExportLine = String.Format(
						numberFormat,
						format,
						now,
						now,
						trendObject.OpcServer.MachineName,
						trendObject.OpcServer.Name,
						trendObject.Name,
						vtq.Value,
						vtq.Quality,
						vtq.Timestamp.ToLocalTime(),
						itemIDParser.Channel,
						itemIDParser.Group,
						itemIDParser.Device,
						itemIDParser.Tag,
						description
					);
					exportLineProcessSteps.Add("Export line populated:\t" + formattedExportLine);
				}
				catch (FormatException e)
				{
					e.Data.Add("format", format);
					e.Data.Add("trendObject.Name", trendObject?.Name);
					e.Data.Add("vtq.Value", vtq?.Value);
					throw new ExportConfigurationException("The specified export format is invalid.", e);
				}
				formattedExportLine = VitectFormatModification.Apply(format, now, formattedExportLine, trendObject.Name);
				exportLineProcessSteps.Add("Export line returned:\t" + formattedExportLine);

				// The collected intermediate strings are logged together as one debug entry.
				Logger.WriteDebug("ExportLine", exportLineProcessSteps.ToArray());
			}
			return formattedExportLine;
		}

		protected void LogInvalidSqlQuery(string msg, string tag, string query)
		{
			string itemId = "Name: " + tag;
			// Labels why a query is blank: Null, Empty or White spaces. Any other text gives an
			// empty label.
			string queryState = query == null ? "Null" :
							    query == string.Empty ? "Empty" :
							    query.All(c => char.IsWhiteSpace(c)) ? "White spaces" : "";
			string queryStateInfo = "State of query: " + queryState;
			Logger.WriteDebug(msg, itemId, queryStateInfo);
		}

		private static bool OpcTagIsValid(DAVtq vtq)
		{
			// A missing VTQ is invalid and a VTQ without quality counts as valid. Otherwise only
			// Good quality passes.
			return !(vtq == null || (vtq.Quality != null && vtq.Quality.QualityChoiceBitField != OpcLabs.EasyOpc.DataAccess.DAQualityChoice.Good));
		}

		private static string GetDescriptionForItemID(string itemID)
		{
			// Item IDs without an entry get an empty description.
			if (GlobalContext.Descriptions.Count > 0 && GlobalContext.Descriptions.ContainsKey(itemID))
			{
				return GlobalContext.Descriptions[itemID];
			}

			return "";
		}

		private static string ApplyHeaderTextFormat(string format)
		{
			// Only the exact placeholders {0} and {1} are rewritten, so {0};{4} becomes
			// {0:yyyyMMdd};{4}. Placeholders that already carry a format are left alone.
			return format.Replace("{0}", "{0:yyyyMMdd}").Replace("{1}", "{1:HH:mm:ss}");
		}

		private static string DefaultFormat(string format, DateTime now)
		{
			// Puts the current date and time into the format as culture-dependent text before
			// String.Format runs. Plain {0} and {1} then no longer act as placeholders, while
			// {0:...} forms are still filled by String.Format.
			return format.Replace("{0}", now.ToShortDateString()).Replace("{1}", now.ToLongTimeString());
		}
	}
}
