namespace NorsaVex.CVM.Common.BackgroundClients.WCFServiceController {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WCFServiceController.IWCFStartStopService", CallbackContract=typeof(IWCFStartStopServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IWCFStartStopService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/SetState", ReplyAction="http://tempuri.org/IWCFStartStopService/SetStateResponse")]
        void SetState(string id, NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState serviceState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/SetState", ReplyAction="http://tempuri.org/IWCFStartStopService/SetStateResponse")]
        System.Threading.Tasks.Task SetStateAsync(string id, NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState serviceState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/RegisterClient", ReplyAction="http://tempuri.org/IWCFStartStopService/RegisterClientResponse")]
        void RegisterClient(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/RegisterClient", ReplyAction="http://tempuri.org/IWCFStartStopService/RegisterClientResponse")]
        System.Threading.Tasks.Task RegisterClientAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/UnRegisterClient", ReplyAction="http://tempuri.org/IWCFStartStopService/UnRegisterClientResponse")]
        void UnRegisterClient(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/UnRegisterClient", ReplyAction="http://tempuri.org/IWCFStartStopService/UnRegisterClientResponse")]
        System.Threading.Tasks.Task UnRegisterClientAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/Ping", ReplyAction="http://tempuri.org/IWCFStartStopService/PingResponse")]
        void Ping(string id, NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState serviceState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/Ping", ReplyAction="http://tempuri.org/IWCFStartStopService/PingResponse")]
        System.Threading.Tasks.Task PingAsync(string id, NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState serviceState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/GetServiceState", ReplyAction="http://tempuri.org/IWCFStartStopService/GetServiceStateResponse")]
        NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState GetServiceState(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWCFStartStopService/GetServiceState", ReplyAction="http://tempuri.org/IWCFStartStopService/GetServiceStateResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState> GetServiceStateAsync(string id);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IWCFStartStopServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IWCFStartStopService/Init")]
        void Init();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IWCFStartStopService/Start")]
        void Start();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IWCFStartStopService/Stop")]
        void Stop();
    }
}
