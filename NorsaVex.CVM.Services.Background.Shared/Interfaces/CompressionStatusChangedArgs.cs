/*
 * Data contract pairing a plant name with its compression status, the argument of
 * ICompressionService.CompressionStatusChanged.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class CompressionStatusChangedArgs
    {
        [DataMember]
        public string Plant { get; set; }

        [DataMember]
        public CompressionStatus Status { get; set; }
    }
}
