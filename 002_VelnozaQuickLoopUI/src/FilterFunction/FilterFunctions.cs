/*
 * Filter helpers for the tag tree and for data grid rows. SearchMatchedByFilterTag classifies a
 * dotted three-part pattern such as "C1.*.T1", "*.D1.T1" or "*.*.T1" by where its asterisks sit.
 * It then walks the loaded source-file tree, which runs from root to channels, then to optional
 * groups, then to devices and their tag leaves. It returns the dot-joined paths of the tags whose
 * names match. IsFilter and IsUserDefined read a row's DefinitionType column as a DefinitionType
 * value.
 */
namespace Velnoza.QuickLoop.UI.FilterFunction
{
    using Velnoza.Base.FilterFunction;
    using System.Data;
    using System.Linq;
    using System.Collections.Generic;
    using Velnoza.QuickLoop.UI.TreeStructure;

    /// <summary>
    /// Class wich consist of filter functions  which are used in application
    /// </summary>
    public class FilterFunctions
    {
        /// <summary>
        /// A pattern classified as None returns an empty list. Channel, Device and Tag patterns are
        /// split on dots and need at least three parts. The third part is the tag name, and every
        /// match must equal it exactly.
        /// </summary>
        public IReadOnlyList<string> SearchMatchedByFilterTag(string filter, Branch sourceFile)
        {
            List<string> tagPaths = new List<string>();
            FilterTypes type = TagsFilterType(filter);
            string[] parts = filter.Split(new char[] { '.' });

            if (type == FilterTypes.Channel)
            {
                tagPaths = this.MatchedByFilterForChannel(parts[0], parts[2], sourceFile);
            }
            else if (type == FilterTypes.Device)
            {
                // A device part containing an underscore is cut to the text after the first
                // underscore before comparing. For example, "*.P_Pump1.T1" searches for devices
                // named "Pump1". A device part without an underscore is used as it is.
                string modifiedDeviceName = parts[1].Contains("_") ? parts[1].Substring(parts[1].IndexOf('_') + 1) : parts[1];
                tagPaths = this.MatchedByFilterForDevice(modifiedDeviceName, parts[2], sourceFile);
            }
            else if (type == FilterTypes.Tag)
            {
                tagPaths = this.MatchedByFilterForTag(parts[2], sourceFile);
            }

            return tagPaths;
        }

        /// <summary>
        /// Only top-level branches whose header equals the channel name are searched. Under each of
        /// them, group branches are descended one more level to reach their devices, while devices
        /// sitting directly under the channel are checked at once. Other child types are ignored.
        /// </summary>
        private List<string> MatchedByFilterForChannel(string channelFilter, string tagFilter, Branch sourceFile)
        {
            List<string> tagPaths = new List<string>();
            foreach (Branch node in sourceFile.Branches)
            {
                if (node.Header == channelFilter)
                {
                    foreach (Branch childNode in node.Branches)
                    {
                        if (childNode.Type == NodeType.Group)
                        {
                            foreach (Branch dNode in childNode.Branches)
                            {
                                foreach (Leaf tagNode in dNode.Leaves)
                                {
                                    if (tagNode.Header == tagFilter)
                                    {
                                        string itemTag = tagNode.PathToRoot(".");
                                        tagPaths.Add(itemTag);
                                    }
                                }
                            }

                            continue;
                        }
                        else if (childNode.Type == NodeType.Device)
                        {
                            foreach (Leaf tagNode in childNode.Leaves)
                            {
                                if (tagNode.Header == tagFilter)
                                {
                                    string itemTag = tagNode.PathToRoot(".");
                                    tagPaths.Add(itemTag);
                                }
                            }
                        }
                    }
                }
            }

            return tagPaths;
        }

        /// <summary>
        /// Every channel is searched. A device matches when its header equals deviceFilter, whether
        /// it sits inside a group or directly under the channel. Group and channel headers are not
        /// compared.
        /// </summary>
        private List<string> MatchedByFilterForDevice(string deviceFilter, string tagFilter, Branch sourceFile)
        {
            List<string> tagPaths = new List<string>();
            foreach (Branch node in sourceFile.Branches)
            {
                foreach (Branch childNode in node.Branches)
                {
                    if (childNode.Type == NodeType.Group)
                    {
                        foreach (Branch dNode in childNode.Branches)
                        {
                            if (dNode.Header == deviceFilter)
                            {
                                foreach (Leaf tagNode in dNode.Leaves)
                                {
                                    if (tagNode.Header == tagFilter)
                                    {
                                        string itemTag = tagNode.PathToRoot(".");
                                        tagPaths.Add(itemTag);
                                    }
                                }
                            }
                        }

                        continue;
                    }
                    else if (childNode.Type == NodeType.Device)
                    {
                        if (childNode.Header == deviceFilter)
                        {
                            foreach (Leaf tagNode in childNode.Leaves)
                            {
                                if (tagNode.Header == tagFilter)
                                {
                                    string itemTag = tagNode.PathToRoot(".");
                                    tagPaths.Add(itemTag);
                                }
                            }
                        }
                    }
                }
            }

            return tagPaths;
        }

        /// <summary>
        /// Collects every leaf named tagFilter in any device of any channel, at both the direct
        /// depth and the grouped depth. Leaves placed directly on channels or groups are not
        /// visited.
        /// </summary>
        private List<string> MatchedByFilterForTag(string tagFilter, Branch sourceFile)
        {
            List<string> tagPaths = new List<string>();
            foreach (Branch node in sourceFile.Branches)
            {
                foreach (Branch childNode in node.Branches)
                {
                    if (childNode.Type == NodeType.Group)
                    {
                        foreach (Branch dNode in childNode.Branches)
                        {
                            foreach (Leaf tagNode in dNode.Leaves)
                            {
                                if (tagNode.Header == tagFilter)
                                {
                                    string itemTag = tagNode.PathToRoot(".");
                                    tagPaths.Add(itemTag);
                                }
                            }
                        }

                        continue;
                    }
                    else if (childNode.Type == NodeType.Device)
                    {
                        foreach (Leaf tagNode in childNode.Leaves)
                        {
                            if (tagNode.Header == tagFilter)
                            {
                                string itemTag = tagNode.PathToRoot(".");
                                tagPaths.Add(itemTag);
                            }
                        }
                    }
                }
            }

            return tagPaths;
        }

        /// <summary>
        /// Checks whether the row defines a filter
        /// </summary>
        /// <param name="view">it is row in bounded datagrid (current row)</param>
        /// <returns>true, it is row for filter, false it is row for regular tag (not for filter)</returns>
        public bool IsFilter(DataRowView view)
        {
            // Enum.Parse throws when the column text is not a DefinitionType name or number. Its
            // name comparison is case-sensitive.
            string definitionType = view.Row["DefinitionType"].ToString();

            return ((DefinitionType)System.Enum.Parse(typeof(DefinitionType), definitionType)) == DefinitionType.Filter;
        }

        /// <summary>
        /// Uses the same parsing as IsFilter, but works on a DataRow and tests for UserDefined.
        /// </summary>
        public bool IsUserDefined(DataRow row)
        {
            string definitionType = row["DefinitionType"].ToString();

            return ((DefinitionType)System.Enum.Parse(typeof(DefinitionType), definitionType)) == DefinitionType.UserDefined;
        }

        /// <summary>
        /// The result depends only on the number of asterisks and the first character. One asterisk
        /// not at the start gives Channel, one asterisk at the start gives Device, and two
        /// asterisks give Tag. Zero, or three or more, give None. An empty string yields None
        /// without indexing, because the count is checked first.
        /// </summary>
        public FilterTypes TagsFilterType(string tag)
        {
            int numberOfFilterCharacters = tag.Count(f => f == '*');
            if (numberOfFilterCharacters == 1 && tag[0] != '*')
            {
                return FilterTypes.Channel;
            }
            else if (numberOfFilterCharacters == 1 && tag[0] == '*')
            {
                return FilterTypes.Device;
            }
            else if (numberOfFilterCharacters == 2)
            {
                return FilterTypes.Tag;
            }

            return FilterTypes.None;
        }
    }
}
