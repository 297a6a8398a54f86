namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    /// <summary>
    /// The admin service's database server setting.
    /// </summary>
    public interface IAdminServerConfig
    {
        string GetSqlServer();

        void SetSqlServer(string sqlServer);
    }
}
