namespace NorsaVex.CVM.Common.BackgroundClients.LicenceService {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LicenceServiceClient : System.ServiceModel.ClientBase<ILicenceService>, ILicenceService
    {
        public LicenceServiceClient()
        {
        }

        public LicenceServiceClient(string endpointConfigurationName)
                : base(endpointConfigurationName)
        {
        }

        public LicenceServiceClient(string endpointConfigurationName, string remoteAddress)
                : base(endpointConfigurationName, remoteAddress)
        {
        }

        public LicenceServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
                : base(endpointConfigurationName, remoteAddress)
        {
        }

        public LicenceServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
                : base(binding, remoteAddress)
        {
        }
        
        public NorsaVex.CVM.Services.Background.Shared.Interfaces.LicenceStatus CheckLicence(object checkInfo, NorsaVex.CVM.Services.Background.Shared.Interfaces.LicenceCheckType licenceType)
        {
            return base.Channel.CheckLicence(checkInfo, licenceType);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Interfaces.LicenceStatus> CheckLicenceAsync(object checkInfo, NorsaVex.CVM.Services.Background.Shared.Interfaces.LicenceCheckType licenceType)
        {
            return base.Channel.CheckLicenceAsync(checkInfo, licenceType);
        }
        
        public void UpdateLicence()
        {
            base.Channel.UpdateLicence();
        }
        
        public System.Threading.Tasks.Task UpdateLicenceAsync()
        {
            return base.Channel.UpdateLicenceAsync();
        }
        
        public string GetSerialized()
        {
            return base.Channel.GetSerialized();
        }
        
        public System.Threading.Tasks.Task<string> GetSerializedAsync()
        {
            return base.Channel.GetSerializedAsync();
        }
    }
}
