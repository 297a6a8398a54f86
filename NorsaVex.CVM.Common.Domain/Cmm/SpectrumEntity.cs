/*
 * Base of Spectrum10P3 and Spectrum10P6, stored through ISpectrumEntityConnector.
 */
namespace NorsaVex.CVM.Common.Domain.Cmm
{
    using System.Runtime.Serialization;
    using NorsaVex.CVM.Common.Domain.Compression;

    [DataContract]
    public class SpectrumEntity : MeasurementId
    {
    }
}
