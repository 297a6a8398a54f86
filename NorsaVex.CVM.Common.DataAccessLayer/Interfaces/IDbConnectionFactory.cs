namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces
{
    /// <summary>
    /// Opens connections to plant databases.
    /// </summary>
    public interface IDbConnectionFactory
    {
        /// <summary>
        /// Opens a connection to the database of the plant <paramref name="databaseName"/>; null when the admin
        /// service has no connection string for it.
        /// </summary>
        IConnection Create(string databaseName);
    }
}
