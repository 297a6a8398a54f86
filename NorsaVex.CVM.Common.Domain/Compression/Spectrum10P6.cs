/*
 * SpectrumEntity subtype without members of its own, found by MeasurementId's known-type scan.
 */
namespace NorsaVex.CVM.Common.Domain.Compression
{
    using System.Runtime.Serialization;
    using NorsaVex.CVM.Common.Domain.Cmm;

    [DataContract]
    public class Spectrum10P6 : SpectrumEntity
    {
    }
}
