/*
 * Base for tree nodes. It holds header, tag, type, parent link and root flag, and builds delimited
 * item-ID paths by walking Parent links upward.
 */
namespace Velnoza.QuickLoop.UI.TreeStructure
{
    public abstract class Node
    {
		public Node()
		{
			IsRoot = false;
		}

		public Node(bool isRoot)
		{
			IsRoot = isRoot;
		}

        // Get complete path
        public string PathToNode(string nodeHeader, string delimiter)
        {
            string path = this.Header;
            Node node = this;
            // Example: leaf "T" under "D" under "C" with nodeHeader "C" gives "D.T" and then
            // "C.D.T". If this node's own header matches, only that header is returned.
            while (node.Header != nodeHeader)
            {
                node = node.Parent;
                path = node.Header + delimiter + path;
            }
            return path;
        }

        // Get complete path
        public string PathToNode(Node node, string delimiter)
        {
            // Matching is by header only, so a nearer ancestor with the same header as node ends
            // the walk early.
            return PathToNode(node.Header, delimiter);
        }

        public string PathToNodeType(NodeType type, string delimiter = ".")
        {
            string path = this.Header;
            Node node = this;
            // The ancestor of the given type is included. Example: "T2" under "D7" under Channel
            // "K" gives "K.D7.T2", and a node that already has the type returns only its own
            // header.
            while (node.Type != type)
            {
                node = node.Parent;
                path = node.Header + delimiter + path;
            }
            return path;
        }

        // Get complete path
        public string PathToRoot(string delimiter)
        {
            string path = this.Header;
            Node node = this;
            while (!node.IsRoot)
            {
                node = node.Parent;
                // Group ancestors are joined with "_" instead of the delimiter, and the root's
                // header is also prepended. Substring(1) then drops the first character of the
                // whole result.
                if (node.Type == NodeType.Group)
                    // Device and/or OPC Server
                    path = node.Header + "_" + path;  // Device can be added to sourcefile for VelnoZa OPC Server
                else
                    path = node.Header + delimiter + path;
            }

            return path.Substring(1);
        }

        public string ForVelnozaOpcServer(string itemId)
        {
            string[] iD = itemId.Split('.');
            // Example: "S.G1.D2.T3" becomes "S.G1_D2.T3". IDs with any other number of parts come
            // back unchanged.
            if (iD.Length == 4) // found group in Source File- combine device and channel with '_'
                itemId = string.Format("{0}.{1}_{2}.{3}", iD[0], iD[1], iD[2], iD[3]);
            return itemId;
        }


        public override string ToString()
        {
            return Header;
        }

        public string Header { get; set; }

        public string Tag { get; set; }

        public bool IsRoot { get; private set; }
		
		public System.Windows.Controls.ContextMenu ContextMenu { get; set; }

        public Node Parent { get; set; }

        public NodeType Type { get; set; }

        public bool IsVelnoza
        {
            get
            {
                // Climbs Parent links to the nearest root, and is true only if that root's Tag is
                // the source-file marker.
                if (IsRoot)
                    return this.Tag == "IsRootSourceFile";
                return this.Parent.IsVelnoza;
            }
        }

    }

}
