namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces
{
    public interface IDatabaseHandler
    {
        /// <summary>
        /// True when the admin service maps the plant <paramref name="databaseName"/> to a database that exists.
        /// </summary>
        bool DatabaseExist(string databaseName);
    }
}
