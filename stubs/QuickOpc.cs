// Stand-in for QuickOPC, the OPC DA client library, which no registry here serves; the OPC servers
// themselves are devices. It holds only the members QuickLoop calls. Every read and browse answers
// from a simulation file, named by the environment variable OPC_SIMULATION_FILE and read afresh on
// each call:
//   <OpcSimulation>
//     <Server Machine="" ProgId="VelnoZa.MBus.2" Description="M-Bus">
//       <Item ItemId="Ch1.Dev1.Energy" Value="1234.5"/>
//     </Server>
//   </OpcSimulation>
// ProgIds and machine names compare without case, as COM does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using OpcLabs.BaseLib.Licensing;
using OpcLabs.EasyOpc.DataAccess.AddressSpace;

namespace OpcLabs.BaseLib
{
    /// <summary>
    /// Reads the simulation file.
    /// </summary>
    internal static class OpcSimulation
    {
        public static IEnumerable<XElement> Servers(string machineName)
        {
            string path = Environment.GetEnvironmentVariable("OPC_SIMULATION_FILE");
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("No OPC server can be reached: OPC_SIMULATION_FILE is not set.");
            }

            return XDocument.Load(path).Root.Elements("Server")
                .Where(s => string.Equals((string)s.Attribute("Machine") ?? "", machineName ?? "", StringComparison.OrdinalIgnoreCase));
        }

        public static XElement Server(string machineName, string progId)
        {
            return Servers(machineName).FirstOrDefault(s => string.Equals((string)s.Attribute("ProgId"), progId, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"The OPC server '{progId}' on machine '{machineName}' is not available.");
        }
    }
}

namespace OpcLabs.BaseLib.ComponentModel
{
    public class LicensingManagement
    {
        public static LicensingManagement Instance { get; } = new LicensingManagement();

        /// <summary>
        /// The registrations asked for; the stand-in needs no licence key.
        /// </summary>
        public List<string> RegisteredResources { get; } = new List<string>();

        /// <summary>
        /// Only appends a text line to RegisteredResources; the assembly is ignored and no resource
        /// is read, whereas QuickOPC loads the licence from that embedded resource.
        /// </summary>
        public void RegisterManagedResource(string componentName, string licenseName, Assembly assembly, string resourceName)
        {
            RegisteredResources.Add($"{componentName}/{licenseName}: {resourceName}");
        }
    }
}

namespace OpcLabs.BaseLib.Licensing
{
    public enum LicensingContextTypes
    {
        Default,
    }

    public class LicensingContext
    {
        public LicensingContext(LicensingContextTypes contextTypes, string name)
        {
            ContextTypes = contextTypes;
            Name = name;
        }

        public LicensingContextTypes ContextTypes { get; }

        public string Name { get; }
    }

    public interface ILicensingContextHolder
    {
        LicensingContext Context { get; set; }
    }
}

namespace OpcLabs.BaseLib.Forms.Browsing.Specialized
{
    using System.Windows.Forms;

    /// <summary>
    /// Asks for the name of the computer whose OPC servers are browsed.
    /// </summary>
    public class ComputerBrowserDialog
    {
        public string SelectedName { get; set; }

        public DialogResult ShowDialog()
        {
            // A plain text box for typing the name stands in for QuickOPC's dialog, which browses
            // the computers on the network.
            using (var form = new Form { Text = "Computer", Width = 320, Height = 130, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                var name = new TextBox { Left = 10, Top = 10, Width = 280, Text = SelectedName ?? "" };
                var ok = new Button { Text = "OK", Left = 130, Top = 45, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", Left = 215, Top = 45, DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { name, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                var result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    SelectedName = name.Text.Trim();
                }
                return result;
            }
        }
    }
}

namespace OpcLabs.EasyOpc
{
    public class ServerDescriptor
    {
        public ServerDescriptor(string machineName, string serverClass)
        {
            MachineName = machineName;
            ServerClass = serverClass;
        }

        public string MachineName { get; }

        public string ServerClass { get; }
    }

    public class ServerElement
    {
        public string ProgId { get; set; }

        public string Description { get; set; }
    }

    public class ServerElementCollection : Collection<ServerElement>
    {
    }
}

namespace OpcLabs.EasyOpc.DataAccess.AddressSpace
{
    public class DANodeElement
    {
        public string Name { get; set; }

        public string ItemId { get; set; }
    }

    public class DANodeElementCollection : Collection<DANodeElement>
    {
    }
}

namespace OpcLabs.EasyOpc.DataAccess
{
    public enum DAQualityChoice
    {
        Bad = 0x00,
        Uncertain = 0x40,
        Good = 0xC0,
    }

    public class DAQuality
    {
        public DAQuality(DAQualityChoice qualityChoice)
        {
            QualityChoiceBitField = qualityChoice;
        }

        public DAQualityChoice QualityChoiceBitField { get; }

        public override string ToString()
        {
            return $"{QualityChoiceBitField} ({(int)QualityChoiceBitField})";
        }
    }

    public class DAVtq
    {
        public DAVtq(object value, DateTime timestamp, DAQuality quality)
        {
            Value = value;
            Timestamp = timestamp;
            Quality = quality;
        }

        public object Value { get; }

        /// <summary>
        /// In UTC, as OPC servers report it.
        /// </summary>
        public DateTime Timestamp { get; }

        public DAQuality Quality { get; }
    }

    public class DAVtqResult
    {
        public DAVtqResult(DAVtq vtq)
        {
            Vtq = vtq;
        }

        public DAVtqResult(Exception exception)
        {
            Exception = exception;
        }

        public DAVtq Vtq { get; }

        public Exception Exception { get; }
    }

    public class DAItemDescriptor
    {
        public DAItemDescriptor(string itemId)
        {
            ItemId = itemId;
        }

        public string ItemId { get; }
    }

    public class DATimeouts
    {
        public int ReadItem { get; set; } = 60000;
    }

    public class DAMode
    {
        public bool AllowAsynchronousMethod { get; set; } = true;
    }

    public class DAInstanceParameters
    {
        public DATimeouts Timeouts { get; } = new DATimeouts();

        public DAMode Mode { get; } = new DAMode();
    }

    public class EasyDAClient : IDisposable, ILicensingContextHolder
    {
        /// <summary>
        /// Isolated is stored but has no effect in this stub; in QuickOPC it stops the client from
        /// sharing its connections with other clients.
        /// </summary>
        public bool Isolated { get; set; }

        /// <summary>
        /// The reads in this stub answer at once from the file and never consult the read timeout
        /// or the asynchronous-mode flag, both of which QuickOPC applies to its server calls.
        /// </summary>
        public DAInstanceParameters InstanceParameters { get; } = new DAInstanceParameters();

        LicensingContext ILicensingContextHolder.Context { get; set; } = new LicensingContext(LicensingContextTypes.Default, "");

        /// <summary>
        /// One result per item, in order: its value with Good quality and the current time, or the
        /// exception for an item or server the simulation does not have.
        /// </summary>
        public DAVtqResult[] ReadMultipleItems(ServerDescriptor serverDescriptor, DAItemDescriptor[] itemDescriptors)
        {
            XElement server;
            try
            {
                server = BaseLib.OpcSimulation.Server(serverDescriptor.MachineName, serverDescriptor.ServerClass);
            }
            catch (Exception ex)
            {
                return itemDescriptors.Select(i => new DAVtqResult(ex)).ToArray();
            }

            return itemDescriptors.Select(item =>
            {
                var element = server.Elements("Item").FirstOrDefault(i => (string)i.Attribute("ItemId") == item.ItemId);
                if (element == null)
                {
                    return new DAVtqResult(new InvalidOperationException($"The item '{item.ItemId}' does not exist in '{serverDescriptor.ServerClass}'."));
                }

                string text = (string)element.Attribute("Value") ?? "";
                object value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? (object)number : text;
                return new DAVtqResult(new DAVtq(value, DateTime.UtcNow, new DAQuality(DAQualityChoice.Good)));
            }).ToArray();
        }

        public ServerElementCollection BrowseServers(string machineName)
        {
            var servers = new ServerElementCollection();
            foreach (var server in BaseLib.OpcSimulation.Servers(machineName))
            {
                servers.Add(new ServerElement { ProgId = (string)server.Attribute("ProgId"), Description = (string)server.Attribute("Description") ?? "" });
            }
            return servers;
        }

        /// <summary>
        /// The branches directly below itemId ("" is the top): item ids are paths split at '.'.
        /// </summary>
        public DANodeElementCollection BrowseBranches(string machineName, string serverClass, string itemId)
        {
            return Browse(machineName, serverClass, itemId, leaves: false);
        }

        public DANodeElementCollection BrowseLeaves(string machineName, string serverClass, string itemId)
        {
            return Browse(machineName, serverClass, itemId, leaves: true);
        }

        private DANodeElementCollection Browse(string machineName, string serverClass, string itemId, bool leaves)
        {
            string prefix = string.IsNullOrEmpty(itemId) ? "" : itemId + ".";
            var nodes = new DANodeElementCollection();
            foreach (string id in BaseLib.OpcSimulation.Server(machineName, serverClass).Elements("Item").Select(i => (string)i.Attribute("ItemId")))
            {
                if (!id.StartsWith(prefix, StringComparison.Ordinal))
                {
                    continue;
                }

                string rest = id.Substring(prefix.Length);
                int dot = rest.IndexOf('.');
                if (leaves == (dot < 0))
                {
                    string name = leaves ? rest : rest.Substring(0, dot);
                    if (!nodes.Any(n => n.Name == name))
                    {
                        nodes.Add(new DANodeElement { Name = name, ItemId = prefix + name });
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Dispose releases nothing in this stub, unlike QuickOPC's client, which frees its
        /// connections to servers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
