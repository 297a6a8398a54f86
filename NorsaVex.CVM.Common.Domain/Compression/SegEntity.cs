/*
 * Measurement base of Seg10P3 and Seg10P6, stored through ISegConnector.
 */
namespace NorsaVex.CVM.Common.Domain.Compression
{
    using System.Runtime.Serialization;

    [DataContract]
    public class SegEntity : MeasurementId
    {
    }
}
