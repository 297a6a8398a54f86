namespace NorsaVex.CVM.Common.Domain
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Key of a node in a plant. Two keys are equal when they name the same node; the database Id
    /// takes no part, so a key sent without Id matches the stored one.
    /// </summary>
    [DataContract]
    public class NodeKey
    {
        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int MachineState { get; set; }

        [DataMember]
        public int NodeId { get; set; }

        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public int SetupNo { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as NodeKey;
            return other != null && Database == other.Database && Server == other.Server && NodeId == other.NodeId
                && SetupNo == other.SetupNo && MachineState == other.MachineState;
        }

        public override int GetHashCode()
        {
            return (Database ?? "").GetHashCode() ^ (Server ?? "").GetHashCode() ^ NodeId ^ (SetupNo << 8) ^ (MachineState << 16);
        }
    }
}
