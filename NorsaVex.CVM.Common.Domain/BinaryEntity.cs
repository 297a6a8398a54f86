/*
 * Member-less measurement subtype, stored through IBinaryEntityConnector.
 */
namespace NorsaVex.CVM.Common.Domain
{
    using System.Runtime.Serialization;
    using NorsaVex.CVM.Common.Domain.Compression;

    [DataContract]
    public class BinaryEntity : MeasurementId
    {
    }
}
