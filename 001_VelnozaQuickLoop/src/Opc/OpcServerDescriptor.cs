/*
 * Immutable pair of machine name and server ProgId; Channel.SampleValues turns it into the OPC
 * library's ServerDescriptor for each read.
 */
namespace Velnoza.QuickLoop.Opc.OpcInterface
{
    public class OpcServerDescriptor
    {
        public OpcServerDescriptor(string machineName, string serverName)
        {
            MachineName = machineName;
            ServerName = serverName;
        }

        public string MachineName { get; }

        /// <summary>
        /// The server's ProgId.
        /// </summary>
        public string ServerName { get; }
    }
}
