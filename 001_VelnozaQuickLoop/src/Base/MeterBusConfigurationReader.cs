using System;
using System.Collections.Generic;
using System.IO;

namespace Velnoza.Base
{
    /// <summary>
    /// Reads the M-Bus source file, lines such as [Tag],Ch1,G1,Dev2,Temp,"Flow temperature".
    /// Fields are separated by commas; a quoted field keeps its commas, and brackets and quotes
    /// are trimmed from each field.
    /// </summary>
    public class MeterBusConfigurationReader
    {
        /// <summary>
        /// One entry per [Tag] line: the item id Channel.Device.Tag, or Channel.Group_Device.Tag
        /// when the line names a group, mapped to the line's sixth field.
        /// </summary>
        public IDictionary<string, string> ReadItemIdDescriptionDictionary(TextReader reader)
        {
            var descriptions = new Dictionary<string, string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                List<string> fields = SplitLine(line);
                if (fields.Count < 5 || !fields[0].Equals("tag", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string device = fields[2] == string.Empty ? fields[3] : fields[2] + "_" + fields[3];
                descriptions[fields[1] + "." + device + "." + fields[4]] = fields.Count > 5 ? fields[5] : string.Empty;
            }

            return descriptions;
        }

        private static List<string> SplitLine(string line)
        {
            var fields = new List<string>();
            bool quoted = false;
            int start = 0;
            for (int i = 0; i <= line.Length; i++)
            {
                if (i < line.Length && line[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (i == line.Length || (line[i] == ',' && !quoted))
                {
                    fields.Add(line.Substring(start, i - start).Trim('[', ']', '"'));
                    start = i + 1;
                }
            }

            return fields;
        }
    }
}
