/*
 * Stores spectrum entities through a plant connection; the registered implementation is the shared
 * MeasurementConnector instance.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain.Cmm;

    public interface ISpectrumEntityConnector
    {
        void SaveSpectrumsInDatabase(IConnection connection, IEnumerable<SpectrumEntity> spectrums);
    }
}
