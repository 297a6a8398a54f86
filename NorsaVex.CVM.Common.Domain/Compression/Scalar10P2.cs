/*
 * ScalarEntity subtype without members of its own; ConvertMeasurementIdToScalarEntities flattens
 * it to ScalarEntity.
 */
namespace NorsaVex.CVM.Common.Domain.Compression
{
    using System.Runtime.Serialization;

    [DataContract]
    public class Scalar10P2 : ScalarEntity
    {
    }
}
