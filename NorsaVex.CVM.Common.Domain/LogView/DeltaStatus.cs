/*
 * Plant name paired with a version number, serialised as a data contract.
 */
namespace NorsaVex.CVM.Common.Domain.LogView
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DeltaStatus
    {
        [DataMember]
        public string Plant { get; set; }

        [DataMember]
        public int Version { get; set; }
    }
}
