namespace NorsaVex.CVM.Common.BackgroundClients.AdminServiceConfiguration {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AdminServiceConfiguration.IAdminServerConfig")]
    public interface IAdminServerConfig {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServerConfig/GetSqlServer", ReplyAction="http://tempuri.org/IAdminServerConfig/GetSqlServerResponse")]
        string GetSqlServer();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServerConfig/GetSqlServer", ReplyAction="http://tempuri.org/IAdminServerConfig/GetSqlServerResponse")]
        System.Threading.Tasks.Task<string> GetSqlServerAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServerConfig/SetSqlServer", ReplyAction="http://tempuri.org/IAdminServerConfig/SetSqlServerResponse")]
        void SetSqlServer(string sqlServer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServerConfig/SetSqlServer", ReplyAction="http://tempuri.org/IAdminServerConfig/SetSqlServerResponse")]
        System.Threading.Tasks.Task SetSqlServerAsync(string sqlServer);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AdminServerConfigClient : System.ServiceModel.ClientBase<NorsaVex.CVM.Common.BackgroundClients.AdminServiceConfiguration.IAdminServerConfig>, NorsaVex.CVM.Common.BackgroundClients.AdminServiceConfiguration.IAdminServerConfig {
        
        public AdminServerConfigClient() {
        }

        public AdminServerConfigClient(string endpointConfigurationName)
            : base(endpointConfigurationName) {
        }

        public AdminServerConfigClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress) {
        }

        public AdminServerConfigClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) {
        }

        public AdminServerConfigClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress) {
        }

        public string GetSqlServer() {
            return base.Channel.GetSqlServer();
        }

        public System.Threading.Tasks.Task<string> GetSqlServerAsync() {
            return base.Channel.GetSqlServerAsync();
        }

        public void SetSqlServer(string sqlServer) {
            base.Channel.SetSqlServer(sqlServer);
        }

        public System.Threading.Tasks.Task SetSqlServerAsync(string sqlServer) {
            return base.Channel.SetSqlServerAsync(sqlServer);
        }
    }
}
