using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// One project of a solution: its settings (one row, the columns of the solution's Project
    /// attributes) and its remote exporters.
    /// </summary>
    public class Project
    {
        public Project(string name, DataTable properties, IReadOnlyList<RemoteExporter> remoteExporters)
        {
            Name = name;
            Properties = properties;
            RemoteExporters = remoteExporters;
        }

        /// <summary>
        /// The name is the tag list's file name without its extension.
        /// </summary>
        public Project(DataTable properties, IReadOnlyList<RemoteExporter> remoteExporters)
            : this(Path.GetFileNameWithoutExtension(properties.Rows[0]["TagListXMLFileName"].ToString()), properties, remoteExporters)
        {
        }

        public string Name { get; }

        public DataTable Properties { get; }

        public IReadOnlyList<RemoteExporter> RemoteExporters { get; }
    }
}
