// A stand-in for the configuration contract of the CVM admin service (IAdminServerConfig): it keeps the SQL server
// setting, first taken from its app.config.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System.Configuration;
    using System.ServiceModel;

    [ServiceContract(Name = "IAdminServerConfig", Namespace = "http://tempuri.org/")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AdminConfigurationService
    {
        private string sqlServer = ConfigurationManager.AppSettings["SqlServer"];

        [OperationContract]
        public string GetSqlServer()
        {
            return sqlServer;
        }

        [OperationContract]
        public void SetSqlServer(string sqlServer)
        {
            this.sqlServer = sqlServer;
        }
    }
}
