namespace NorsaVex.CVM.Common.DataAccessLayer.ConnectionManagement
{
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;

    using Npgsql;

    using Unity;

    /// <summary>
    /// Opens a plant's database with the connection string the admin service gives for the plant.
    /// </summary>
    public class DbConnectionFactory : IDbConnectionFactory
    {
        private readonly IUnityContainer container;

        public DbConnectionFactory(IUnityContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Resolved on each use, so the admin client registered by any module serves.
        /// </summary>
        private IAdminServer AdminServer => this.container.Resolve<IAdminServer>();

        public IConnection Create(string databaseName)
        {
            string connectionString = this.AdminServer.GetConnectionString(databaseName);
            if (string.IsNullOrEmpty(connectionString))
            {
                return null;
            }

            // Mono leaves an ambient transaction on a thread whose WCF client failed to open; the plant database
            // takes no part in it.
            var db = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(connectionString) { Enlist = false }.ConnectionString);
            db.Open();
            return new Connection(databaseName, db);
        }
    }
}
