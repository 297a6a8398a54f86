/*
 * Tells whether a plant's database exists by opening a connection through the injected factory and
 * closing it at once.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.ConnectionManagement
{
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;

    using Npgsql;

    public class DatabaseHandler : IDatabaseHandler
    {
        private readonly IDbConnectionFactory connectionFactory;

        public DatabaseHandler(IDbConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// False when the plant has no connection string or its database is not on the server.
        /// </summary>
        public bool DatabaseExist(string databaseName)
        {
            try
            {
                using (IConnection connection = this.connectionFactory.Create(databaseName))
                {
                    // A null from the factory, meaning no connection string, gives false; using
                    // skips disposing a null.
                    return connection != null;
                }
            }
            catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.InvalidCatalogName)
            {
                // Only an unknown database name counts as missing; any other Postgres error still
                // reaches the caller.
                return false;
            }
        }
    }
}
