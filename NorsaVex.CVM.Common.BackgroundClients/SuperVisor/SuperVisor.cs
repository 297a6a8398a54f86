namespace NorsaVex.CVM.Common.BackgroundClients.SuperVisor {
    using System;
    using System.Configuration;
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="SuperVisor.ISupervisorService")]
    public interface ISupervisorService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/StartCvmServices", ReplyAction="http://tempuri.org/ISupervisorService/StartCvmServicesResponse")]
        bool StartCvmServices();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/StartCvmServices", ReplyAction="http://tempuri.org/ISupervisorService/StartCvmServicesResponse")]
        System.Threading.Tasks.Task<bool> StartCvmServicesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/StopCvmServices", ReplyAction="http://tempuri.org/ISupervisorService/StopCvmServicesResponse")]
        bool StopCvmServices();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/StopCvmServices", ReplyAction="http://tempuri.org/ISupervisorService/StopCvmServicesResponse")]
        System.Threading.Tasks.Task<bool> StopCvmServicesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/CvmServicesStarted", ReplyAction="http://tempuri.org/ISupervisorService/CvmServicesStartedResponse")]
        bool CvmServicesStarted();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/CvmServicesStarted", ReplyAction="http://tempuri.org/ISupervisorService/CvmServicesStartedResponse")]
        System.Threading.Tasks.Task<bool> CvmServicesStartedAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/ChangeStartMode", ReplyAction="http://tempuri.org/ISupervisorService/ChangeStartModeResponse")]
        void ChangeStartMode(string service, NorsaVex.CVM.Common.Core.Configuration.WinServiceStartMode mode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/ChangeStartMode", ReplyAction="http://tempuri.org/ISupervisorService/ChangeStartModeResponse")]
        System.Threading.Tasks.Task ChangeStartModeAsync(string service, NorsaVex.CVM.Common.Core.Configuration.WinServiceStartMode mode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/ChangeStartOrder", ReplyAction="http://tempuri.org/ISupervisorService/ChangeStartOrderResponse")]
        void ChangeStartOrder(string service, int order);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/ChangeStartOrder", ReplyAction="http://tempuri.org/ISupervisorService/ChangeStartOrderResponse")]
        System.Threading.Tasks.Task ChangeStartOrderAsync(string service, int order);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/GetServiceStates", ReplyAction="http://tempuri.org/ISupervisorService/GetServiceStatesResponse")]
        NorsaVex.CVM.Common.Core.Configuration.WinServiceInformation[] GetServiceStates();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/GetServiceStates", ReplyAction="http://tempuri.org/ISupervisorService/GetServiceStatesResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Common.Core.Configuration.WinServiceInformation[]> GetServiceStatesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/ServiceCheckActive", ReplyAction="http://tempuri.org/ISupervisorService/ServiceCheckActiveResponse")]
        bool ServiceCheckActive();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/ServiceCheckActive", ReplyAction="http://tempuri.org/ISupervisorService/ServiceCheckActiveResponse")]
        System.Threading.Tasks.Task<bool> ServiceCheckActiveAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/SetServiceCheck", ReplyAction="http://tempuri.org/ISupervisorService/SetServiceCheckResponse")]
        void SetServiceCheck(bool newState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISupervisorService/SetServiceCheck", ReplyAction="http://tempuri.org/ISupervisorService/SetServiceCheckResponse")]
        System.Threading.Tasks.Task SetServiceCheckAsync(bool newState);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WinServiceState", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Common.Core.Configuration")]
    public enum WinServiceState : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Stopped = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StartUp = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Running = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Stopping = 3,
    }
}
