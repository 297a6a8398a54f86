namespace NorsaVex.CVM.Common.BackgroundClients.MoDService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="MoDService.IMoDServer")]
    public interface IMoDServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMoDServer/Push", ReplyAction="http://tempuri.org/IMoDServer/PushResponse")]
        void Push(string cmmIdentifier, string[] nodekeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMoDServer/Push", ReplyAction="http://tempuri.org/IMoDServer/PushResponse")]
        System.Threading.Tasks.Task PushAsync(string cmmIdentifier, string[] nodekeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMoDServer/Pull", ReplyAction="http://tempuri.org/IMoDServer/PullResponse")]
        NorsaVex.CVM.Services.Background.Shared.MoDRequest[] Pull(string cmmIdentifier);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMoDServer/Pull", ReplyAction="http://tempuri.org/IMoDServer/PullResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.MoDRequest[]> PullAsync(string cmmIdentifier);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMoDServer/Clear", ReplyAction="http://tempuri.org/IMoDServer/ClearResponse")]
        void Clear(string cmmIdentifier);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMoDServer/Clear", ReplyAction="http://tempuri.org/IMoDServer/ClearResponse")]
        System.Threading.Tasks.Task ClearAsync(string cmmIdentifier);
    }
}
