/*
 * Data contract carrying a plant name, a version number and a list of alarm ids.
 */
namespace NorsaVex.CVM.Common.Domain.TrafficLightService
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class TrafficDeltaContainer
    {
        [DataMember]
        public string Plant { get; set; }

        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public List<int> AlarmIds { get; set; }
    }
}
