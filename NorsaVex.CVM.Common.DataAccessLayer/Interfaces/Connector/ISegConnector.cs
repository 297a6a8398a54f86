/*
 * Stores Seg entities through a plant connection; the registered implementation is the shared
 * MeasurementConnector.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain.Compression;

    public interface ISegConnector
    {
        void SaveSegsInDatabase(IConnection connection, IEnumerable<SegEntity> segs);
    }
}
