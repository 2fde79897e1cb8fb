/*
 * Marker strings for the source-file root and the OPC-servers root tags.
 */
namespace Velnoza.QuickLoop.UI
{
    public static class NodeTagConstants
    {
        public const string VelnozaRootTag = "IsRootSourceFile";
        public const string OpcServersRootTag = "IsRootOpcServers";
    }
}
