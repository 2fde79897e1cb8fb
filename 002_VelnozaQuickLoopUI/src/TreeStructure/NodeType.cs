/*
 * Kinds of tree node; the loader and the filter search branch on these.
 */
namespace Velnoza.QuickLoop.UI.TreeStructure
{
    public enum NodeType
    {
        Root,
        Channel,
        Group,
        Device,
        Tag,
        ProgId,
        Folder,
        ProgIdFolder,
    }
}
