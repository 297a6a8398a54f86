namespace NorsaVex.CVM.Common.BackgroundClients.LicenceService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LicenceService.ILicenceService", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface ILicenceService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceService/CheckLicence", ReplyAction="http://tempuri.org/ILicenceService/CheckLicenceResponse")]
        NorsaVex.CVM.Services.Background.Shared.Interfaces.LicenceStatus CheckLicence(object checkInfo, NorsaVex.CVM.Services.Background.Shared.Interfaces.LicenceCheckType licenceType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceService/CheckLicence", ReplyAction="http://tempuri.org/ILicenceService/CheckLicenceResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Interfaces.LicenceStatus> CheckLicenceAsync(object checkInfo, NorsaVex.CVM.Services.Background.Shared.Interfaces.LicenceCheckType licenceType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceService/UpdateLicence", ReplyAction="http://tempuri.org/ILicenceService/UpdateLicenceResponse")]
        void UpdateLicence();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceService/UpdateLicence", ReplyAction="http://tempuri.org/ILicenceService/UpdateLicenceResponse")]
        System.Threading.Tasks.Task UpdateLicenceAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceService/GetSerialized", ReplyAction="http://tempuri.org/ILicenceService/GetSerializedResponse")]
        string GetSerialized();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceService/GetSerialized", ReplyAction="http://tempuri.org/ILicenceService/GetSerializedResponse")]
        System.Threading.Tasks.Task<string> GetSerializedAsync();
    }
}
