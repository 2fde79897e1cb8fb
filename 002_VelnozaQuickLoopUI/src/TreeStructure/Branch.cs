/*
 * Tree node types: a Branch keeps child branches in an ObservableCollection and tag leaves in a
 * List, and a Leaf starts typed Tag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Velnoza.QuickLoop.UI.TreeStructure
{
    public class Branch : Node
    {
        public ObservableCollection<Branch> Branches { get; } = new ObservableCollection<Branch>();

        public List<Leaf> Leaves { get; } = new List<Leaf>();

        public Branch() { }

        public Branch(bool isRoot) : base(isRoot) { }

    }

    public class Leaf : Node
    {
        public Leaf()
        {
            Type = NodeType.Tag;
        }
    }

}
