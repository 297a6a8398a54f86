namespace NorsaVex.CVM.Common.Domain
{
    using System.Collections.Generic;

    /// <summary>
    /// Two items are equal when they have the same node key and the same timestamp.
    /// </summary>
    public class NodeKeyBaseComparer : IEqualityComparer<NodeKeyBase>
    {
        public bool Equals(NodeKeyBase x, NodeKeyBase y)
        {
            return Equals(x.NodeKey, y.NodeKey) && x.TimeStamp == y.TimeStamp;
        }

        public int GetHashCode(NodeKeyBase obj)
        {
            return (obj.NodeKey?.GetHashCode() ?? 0) ^ obj.TimeStamp.GetHashCode();
        }
    }
}
