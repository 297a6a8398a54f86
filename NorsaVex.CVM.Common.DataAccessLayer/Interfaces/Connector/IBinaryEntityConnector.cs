namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain;

    public interface IBinaryEntityConnector
    {
        /// <summary>Stores the binaries; returns the number of rows stored.</summary>
        int SaveBinariesInDatabase(IConnection connection, IEnumerable<BinaryEntity> binaries);
    }
}
