/*
 * Stores Dut entities through a plant connection; the registered implementation is the shared
 * MeasurementConnector.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain.Cmm;

    public interface IDutEntityConnector
    {
        void SaveDutsInDatabase(IConnection connection, IEnumerable<DutEntity> duts);
    }
}
