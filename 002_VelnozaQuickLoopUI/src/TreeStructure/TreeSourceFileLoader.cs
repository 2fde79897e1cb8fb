/*
 * Builds a tree under Branch from a text file with one comma-separated line per node. Each line
 * holds the node type, channel, group, device and tag. Lines are processed in order. Channel,
 * group and device lines record the index of the branch they add, and later lines attach under
 * those most recent parents. So a file must list each parent before its children. Set SourceFile
 * and Branch before calling Load.
 */
namespace Velnoza.QuickLoop.UI.TreeStructure
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class TreeSourceFileLoader
    {
        /// <summary>
        /// Positions of the last added channel, group and device in their parents' Branches lists.
        /// Load never resets them.
        /// </summary>
        private int channelIndex;
        private int groupIndex;
        private int deviceIndex;

        public TreeSourceFileLoader()
        {
        }

        public string SourceFile
        {
            get;
            set;
        }

        public Branch Branch
        {
            get;
            set;
        }

        public void Load()
        {
            using (StreamReader sr = new StreamReader(this.SourceFile, Encoding.Default))
            {
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // A line with fewer than five fields, including an empty line, makes the
                    // indexing below throw. For example, "Tag,C1,,D1,T1" gives type Tag, channel
                    // C1, an empty group, device D1 and tag T1.
                    string[] components = this.SplitConfigurationLine(line, 5);

                    string type = components[0];
                    string channelName = components[1];
                    string groupName = components[2];
                    string deviceName = components[3];
                    string tagName = components[4];

                    this.SortNode(type, channelName, groupName, deviceName, tagName);
                }
            }
        }

        /// <summary>
        /// Takes fields from left to right until count is reached or the text runs out, so any text
        /// after the fifth field is dropped. Brackets and double quotes are trimmed from both ends
        /// of each field.
        /// </summary>
        private string[] SplitConfigurationLine(string line, int count = 5)
        {
            List<string> fields = new List<string>();
            string remainingPart = line;
            do
            {
                string component = this.ExtractComponent(remainingPart);
                fields.Add(component.Trim('[', ']', '\"'));
                // The extra character removed is the comma after the field. When the field is the
                // whole remaining text, there is nothing left to skip. Text that ends in a comma
                // leaves an empty last field.
                remainingPart = remainingPart.Equals(component) ? null : remainingPart.Remove(0, component.Length + 1);
            }
            while (remainingPart != null && count - fields.Count > 0);

            return fields.ToArray();
        }

        private string ExtractComponent(string line)
        {
            // Without a following comma the field is the rest of the line.
            string component = line.IndexOf(',') < 0 ? line : line.Substring(0, line.IndexOf(','));
            // A quoted field runs from the first quote to the next quote, so commas inside the
            // quotes stay in the field. For example, "\"a,b\",x" yields "\"a,b\"", and the caller
            // then continues at "x".
            if (component.Contains('\"'))
            {
                int index = line.IndexOf('\"');
                string lineFromQuotation = line.Substring(index + 1, line.Length - index - 1);
                return '\"' + lineFromQuotation.Substring(0, lineFromQuotation.IndexOf('\"') + 1);
            }

            return component;
        }

        /// <summary>
        /// Type names are matched without regard to case, and "root" or any unknown type adds
        /// nothing. Device and tag lines pick the direct path or the grouped path by whether the
        /// group field is empty.
        /// </summary>
        private void SortNode(string type, string channelName, string groupName, string deviceName, string tagName)
        {
            type = type.ToLower();
            switch (type)
            {
                case "root":
                    break;
                case "channel":
                    this.channelIndex = this.InsertBranch(NodeType.Channel, channelName, this.Branch);
                    break;
                case "group":
                    this.groupIndex = this.InsertBranch(NodeType.Group, groupName, this.Branch.Branches[this.channelIndex]);
                    break;
                case "device":
                    if (groupName == string.Empty)
                    {
                        this.deviceIndex = this.InsertBranch(NodeType.Device, deviceName, this.Branch.Branches[this.channelIndex]);
                    }
                    else
                    {
                        this.deviceIndex = this.InsertBranch(NodeType.Device, deviceName, this.Branch.Branches[this.channelIndex].Branches[this.groupIndex]);
                    }

                    break;
                case "tag":
                    // A tag's group field must match how its device was added. Otherwise
                    // deviceIndex is looked up in the wrong list.
                    if (groupName == string.Empty)
                    {
                        this.InsertLeaf(tagName, this.Branch.Branches[this.channelIndex].Branches[this.deviceIndex]);
                    }
                    else
                    {
                        this.InsertLeaf(tagName, this.Branch.Branches[this.channelIndex].Branches[this.groupIndex].Branches[this.deviceIndex]);
                    }

                    break;
            }
        }

        /// <summary>
        /// Header and Tag both take the name. The returned index is where later lines look up this
        /// branch.
        /// </summary>
        private int InsertBranch(NodeType type, string header, Branch parent)
        {
            Branch branch = new Branch { Header = header, Tag = header, Parent = parent, Type = type };
            parent.Branches.Add(branch);

            return parent.Branches.IndexOf(branch);
        }

        private int InsertLeaf(string header, Branch parent)
        {
            Leaf leaf = new Leaf { Header = header, Tag = header, Parent = parent };
            parent.Leaves.Add(leaf);

            return parent.Leaves.IndexOf(leaf);
        }
    }
}
