/*
 * A data contract that carries one requested node key as a string.
 */
namespace NorsaVex.CVM.Services.Background.Shared
{
    using System.Runtime.Serialization;

    [DataContract]
    public class MoDRequest
    {
        [DataMember]
        public string NodeKey { get; set; }
    }
}
