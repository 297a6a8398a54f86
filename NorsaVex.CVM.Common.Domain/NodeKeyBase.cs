namespace NorsaVex.CVM.Common.Domain
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of everything stored against a node: the node key, its database id and the time.
    /// </summary>
    [DataContract]
    public class NodeKeyBase
    {
        [DataMember]
        public NodeKey NodeKey { get; set; }

        [DataMember]
        public int NodeKeyId { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }
    }
}
