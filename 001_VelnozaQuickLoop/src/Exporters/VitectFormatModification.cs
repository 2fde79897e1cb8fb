/*
 * Post-processes an already formatted export line, guided by vitec markers in the format string.
 * At hour 0 it can write the marked hour 00 as 24 and move a leading date back one day, so
 * midnight reads as the end of the previous day. Otherwise the vitec markers are stripped from the
 * line.
 */
using System;
using System.Globalization;

namespace Velnoza.QuickLoop.Exporters
{
	class VitectFormatModification
	{
		public static string Apply(string format, DateTime now, string exportLine, string itemID)
		{
			bool isVitectFormat = format.Contains("vitec");
			bool isVitectHourFormat = format.Contains("vitec{1:HH}vitec");
			bool isVitec1Format = format.Contains("{0:yyyy-MM-dd");
			int modifiableHour = 0;
			// For example, a format containing vitec{1:HH}vitec at 00:15 puts vitec00vitec in the
			// line, and that text is replaced by 24.
			if (isVitectFormat && isVitectHourFormat && now.Hour == modifiableHour)
			{
				string vitecHour = "vitec" + modifiableHour.ToString("D2") + "vitec";
				try
				{
					// If the marker is missing, IndexOf returns -1 and Remove throws. The line is
					// then kept unchanged and the failure is logged.
					int position = exportLine.IndexOf(vitecHour);
					exportLine = exportLine.Remove(position, vitecHour.Length);
					exportLine = exportLine.Insert(position, "24");
				}
				catch (Exception e)
				{
					Logger.WriteSystemMessage("Unable to change hour 00 to 24.", "Export line: " + exportLine, "ItemID: " + itemID, "Exception: " + e.ToString());
				}
			}
			else
			{
				exportLine = exportLine.Replace("vitec", "");
			}

			if (isVitectFormat && isVitec1Format && now.Hour == modifiableHour)
			{
				try
				{
					// The line is expected to start with a yyyy-MM-dd date. A line shorter than
					// ten characters throws, and the failure is logged.
					string dateString = exportLine.Substring(0, 10);
					if (DateTime.TryParseExact(dateString, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
					{
						date = date.AddDays(-1);
						string otherText = exportLine.Substring(10);
						exportLine = date.ToString("yyyy-MM-dd") + otherText;
					}
					else
					{
						Logger.WriteDebug("Unable to parse date. Expected date format YYYY-MM-DD.", "Export line: " + exportLine, "Extracted date: " + dateString, "ItemID: " + itemID);
					}
				}
				catch (Exception e)
				{
					Logger.WriteSystemMessage("Unable to change date one day backwards.", "Format: " + format, "ItemID: " + itemID, "Exception: " + e.ToString());
				}
			}
			return exportLine;
		}
	}
}
