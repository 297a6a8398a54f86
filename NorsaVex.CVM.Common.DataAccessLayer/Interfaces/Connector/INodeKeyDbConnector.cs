namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain;

    public interface INodeKeyDbConnector
    {
        /// <summary>
        /// The stored node keys equal to the given ones, each with its Id (the given keys' Database and Server).
        /// </summary>
        IEnumerable<NodeKey> LoadNodeKeyBySQL(IConnection connection, IEnumerable<NodeKey> nodeKeys);

        /// <summary>
        /// Every stored node key, with the connection's database as Database.
        /// </summary>
        IEnumerable<NodeKey> LoadAllNodeKeys(IConnection connection);
    }
}
