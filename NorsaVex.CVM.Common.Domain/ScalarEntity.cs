/*
 * Scalar measurement holding one double; Scalar10P1 to Scalar10P5 add no members.
 */
namespace NorsaVex.CVM.Common.Domain
{
    using System.Runtime.Serialization;
    using NorsaVex.CVM.Common.Domain.Compression;

    [DataContract]
    public class ScalarEntity : MeasurementId
    {
        [DataMember]
        public double Value { get; set; }
    }
}
