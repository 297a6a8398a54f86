namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain;

    public interface IScalarDbConnector
    {
        /// <summary>Stores the scalars; returns the number of rows stored.</summary>
        int SaveScalars(IConnection connection, IEnumerable<ScalarEntity> scalars);
    }
}
