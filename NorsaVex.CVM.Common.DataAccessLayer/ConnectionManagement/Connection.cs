namespace NorsaVex.CVM.Common.DataAccessLayer.ConnectionManagement
{
    using NorsaVex.CVM.Common.DataAccessLayer.Connector;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.Domain.Cmm;

    using Npgsql;

    /// <summary>
    /// An open Npgsql connection to the database of one plant.
    /// </summary>
    public class Connection : IConnection
    {
        public Connection(string databaseName, NpgsqlConnection db)
        {
            this.DatabaseName = databaseName;
            this.Db = db;
        }

        /// <summary>
        /// The plant's name, given to the node keys read through this connection as their Database.
        /// </summary>
        public string DatabaseName { get; }

        public NpgsqlConnection Db { get; }

        /// <summary>
        /// Only <see cref="Cmm"/> is read this way; any other type fails the cast.
        /// </summary>
        public IDbGenericConnector<T> CreateConnector<T>() where T : class
        {
            return (IDbGenericConnector<T>)new DbGenericConnector<Cmm>(() => CmmTable.Load(this), cmm => CmmTable.Save(this, cmm));
        }

        public void Dispose()
        {
            this.Db.Dispose();
        }
    }
}
