namespace NorsaVex.CVM.Common.Domain.Setup.TreeStructure
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain.Setup.Enums;

    /// <summary>
    /// A node of a plant's tree; its DbNodeKey is the Id of the node's node key.
    /// </summary>
    public class TreeNode
    {
        public int DbNodeKey { get; set; }

        public string Name { get; set; }

        public SetupNodeType NodeType { get; set; }

        public bool Visible { get; set; }

        public bool Enabled { get; set; }

        public TreeNode Parent { get; set; }

        public List<TreeNode> Children { get; } = new List<TreeNode>();
    }
}
