namespace NorsaVex.CVM.Common.BackgroundClients.LogServiceAppenderClient {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="LogServiceAppenderClient.ILogService", CallbackContract=typeof(NorsaVex.CVM.Common.BackgroundClients.LogServiceAppenderClient.ILogServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface ILogService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/ImportLogEntries", ReplyAction="http://tempuri.org/ILogService/ImportLogEntriesResponse")]
        void ImportLogEntries(log4net.Core.LoggingEventData[] logData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/ImportLogEntries", ReplyAction="http://tempuri.org/ILogService/ImportLogEntriesResponse")]
        System.Threading.Tasks.Task ImportLogEntriesAsync(log4net.Core.LoggingEventData[] logData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/ExportLogEntries", ReplyAction="http://tempuri.org/ILogService/ExportLogEntriesResponse")]
        log4net.Core.LoggingEvent[] ExportLogEntries(System.DateTime Start, System.DateTime Stop);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/ExportLogEntries", ReplyAction="http://tempuri.org/ILogService/ExportLogEntriesResponse")]
        System.Threading.Tasks.Task<log4net.Core.LoggingEvent[]> ExportLogEntriesAsync(System.DateTime Start, System.DateTime Stop);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/RegisterSource", ReplyAction="http://tempuri.org/ILogService/RegisterSourceResponse")]
        void RegisterSource();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/RegisterSource", ReplyAction="http://tempuri.org/ILogService/RegisterSourceResponse")]
        System.Threading.Tasks.Task RegisterSourceAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/DeRegisterSource", ReplyAction="http://tempuri.org/ILogService/DeRegisterSourceResponse")]
        void DeRegisterSource();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/DeRegisterSource", ReplyAction="http://tempuri.org/ILogService/DeRegisterSourceResponse")]
        System.Threading.Tasks.Task DeRegisterSourceAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/RegisterSink", ReplyAction="http://tempuri.org/ILogService/RegisterSinkResponse")]
        void RegisterSink();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/RegisterSink", ReplyAction="http://tempuri.org/ILogService/RegisterSinkResponse")]
        System.Threading.Tasks.Task RegisterSinkAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/DeRegisterSink", ReplyAction="http://tempuri.org/ILogService/DeRegisterSinkResponse")]
        void DeRegisterSink();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogService/DeRegisterSink", ReplyAction="http://tempuri.org/ILogService/DeRegisterSinkResponse")]
        System.Threading.Tasks.Task DeRegisterSinkAsync();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ILogServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILogService/ExportLogData")]
        void ExportLogData(log4net.Core.LoggingEventData[] logData);
    }
}
