/*
 * Exposes the admin service's SQL server setting through IAdminServerConfig by passing each getter
 * or setter call to a generated AdminServerConfigClient. The base receives a service name, and
 * CreateClient supplies the client that each lambda runs against.
 */
namespace NorsaVex.CVM.Common.BackgroundClients
{
    using AdminServerConfigClient = NorsaVex.CVM.Common.BackgroundClients.AdminServiceConfiguration.AdminServerConfigClient;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;

    public class AdminServerConfiguration :
        ClientBase<AdminServerConfigClient>, IAdminServerConfig
    {
        public AdminServerConfiguration()
            : base("NorsaVex.CVM.Services.Background.Admin.AdminService")
        {
        }

        protected override AdminServerConfigClient CreateClient()
        {
            return new AdminServerConfigClient();
        }

        public string GetSqlServer()
        {
            // The value is returned as the client reports it; nothing is cached here.
            return ExecuteFunctionOnClient(client => client.GetSqlServer());
        }

        public void SetSqlServer(string sqlServer)
        {
            ExecuteActionOnClient(client => client.SetSqlServer(sqlServer));
        }

    }
}
