namespace NorsaVex.CVM.Common.BackgroundClients.StatusService {
    using System;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="StatusService.IStatusService")]
    public interface IStatusService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatusService/GetConnectedClients", ReplyAction="http://tempuri.org/IStatusService/GetConnectedClientsResponse")]
        NorsaVex.CVM.Services.Background.Shared.Token[] GetConnectedClients();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatusService/GetConnectedClients", ReplyAction="http://tempuri.org/IStatusService/GetConnectedClientsResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Token[]> GetConnectedClientsAsync();
    }
}
