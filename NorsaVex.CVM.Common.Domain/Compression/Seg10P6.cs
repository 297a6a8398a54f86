/*
 * SegEntity subtype without members of its own, found by MeasurementId's known-type scan.
 */
namespace NorsaVex.CVM.Common.Domain.Compression
{
    using System.Runtime.Serialization;

    [DataContract]
    public class Seg10P6 : SegEntity
    {
    }
}
