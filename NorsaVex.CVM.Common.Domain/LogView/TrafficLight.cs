/*
 * Node key paired with its alarm count, serialised as a data contract.
 */
namespace NorsaVex.CVM.Common.Domain.LogView
{
    using System.Runtime.Serialization;

    [DataContract]
    public class TrafficLight
    {
        [DataMember]
        public NodeKey NodeKey { get; set; }

        [DataMember]
        public int AlarmCount { get; set; }
    }
}
