using System;
using System.ServiceModel;

namespace NorsaVex.CVM.Common.BackgroundClients.AdminService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AdminService.IAdminServer", CallbackContract=typeof(NorsaVex.CVM.Common.BackgroundClients.AdminService.IAdminServerCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IAdminServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetConnectionString", ReplyAction="http://tempuri.org/IAdminServer/GetConnectionStringResponse")]
        string GetConnectionString(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetConnectionString", ReplyAction="http://tempuri.org/IAdminServer/GetConnectionStringResponse")]
        System.Threading.Tasks.Task<string> GetConnectionStringAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetConnectionStringRegardingVersion", ReplyAction="http://tempuri.org/IAdminServer/GetConnectionStringRegardingVersionResponse")]
        string GetConnectionStringRegardingVersion(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetConnectionStringRegardingVersion", ReplyAction="http://tempuri.org/IAdminServer/GetConnectionStringRegardingVersionResponse")]
        System.Threading.Tasks.Task<string> GetConnectionStringRegardingVersionAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/CreateEntry", ReplyAction="http://tempuri.org/IAdminServer/CreateEntryResponse")]
        string CreateEntry(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/CreateEntry", ReplyAction="http://tempuri.org/IAdminServer/CreateEntryResponse")]
        System.Threading.Tasks.Task<string> CreateEntryAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/CreateEntryWithSpecificVersion", ReplyAction="http://tempuri.org/IAdminServer/CreateEntryWithSpecificVersionResponse")]
        string CreateEntryWithSpecificVersion(string databaseName, double databaseVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/CreateEntryWithSpecificVersion", ReplyAction="http://tempuri.org/IAdminServer/CreateEntryWithSpecificVersionResponse")]
        System.Threading.Tasks.Task<string> CreateEntryWithSpecificVersionAsync(string databaseName, double databaseVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetDatabaseVersion", ReplyAction="http://tempuri.org/IAdminServer/GetDatabaseVersionResponse")]
        double GetDatabaseVersion(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetDatabaseVersion", ReplyAction="http://tempuri.org/IAdminServer/GetDatabaseVersionResponse")]
        System.Threading.Tasks.Task<double> GetDatabaseVersionAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/ContainsPlant", ReplyAction="http://tempuri.org/IAdminServer/ContainsPlantResponse")]
        bool ContainsPlant(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/ContainsPlant", ReplyAction="http://tempuri.org/IAdminServer/ContainsPlantResponse")]
        System.Threading.Tasks.Task<bool> ContainsPlantAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/RemoveEntry", ReplyAction="http://tempuri.org/IAdminServer/RemoveEntryResponse")]
        void RemoveEntry(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/RemoveEntry", ReplyAction="http://tempuri.org/IAdminServer/RemoveEntryResponse")]
        System.Threading.Tasks.Task RemoveEntryAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetAllPlantNames", ReplyAction="http://tempuri.org/IAdminServer/GetAllPlantNamesResponse")]
        string[] GetAllPlantNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetAllPlantNames", ReplyAction="http://tempuri.org/IAdminServer/GetAllPlantNamesResponse")]
        System.Threading.Tasks.Task<string[]> GetAllPlantNamesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetAllPlantNamesWithVersionInfo", ReplyAction="http://tempuri.org/IAdminServer/GetAllPlantNamesWithVersionInfoResponse")]
        NorsaVex.CVM.Services.Background.Shared.PlantEntryWithVersionInfo[] GetAllPlantNamesWithVersionInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/GetAllPlantNamesWithVersionInfo", ReplyAction="http://tempuri.org/IAdminServer/GetAllPlantNamesWithVersionInfoResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.PlantEntryWithVersionInfo[]> GetAllPlantNamesWithVersionInfoAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/StartDataAcquisition", ReplyAction="http://tempuri.org/IAdminServer/StartDataAcquisitionResponse")]
        void StartDataAcquisition(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/StartDataAcquisition", ReplyAction="http://tempuri.org/IAdminServer/StartDataAcquisitionResponse")]
        System.Threading.Tasks.Task StartDataAcquisitionAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/StopDataAcquisition", ReplyAction="http://tempuri.org/IAdminServer/StopDataAcquisitionResponse")]
        void StopDataAcquisition(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/StopDataAcquisition", ReplyAction="http://tempuri.org/IAdminServer/StopDataAcquisitionResponse")]
        System.Threading.Tasks.Task StopDataAcquisitionAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/VerifyIfDataAcquisitionIsRunning", ReplyAction="http://tempuri.org/IAdminServer/VerifyIfDataAcquisitionIsRunningResponse")]
        bool VerifyIfDataAcquisitionIsRunning(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/VerifyIfDataAcquisitionIsRunning", ReplyAction="http://tempuri.org/IAdminServer/VerifyIfDataAcquisitionIsRunningResponse")]
        System.Threading.Tasks.Task<bool> VerifyIfDataAcquisitionIsRunningAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/UpdateDatabaseVersionToLatest", ReplyAction="http://tempuri.org/IAdminServer/UpdateDatabaseVersionToLatestResponse")]
        void UpdateDatabaseVersionToLatest(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/UpdateDatabaseVersionToLatest", ReplyAction="http://tempuri.org/IAdminServer/UpdateDatabaseVersionToLatestResponse")]
        System.Threading.Tasks.Task UpdateDatabaseVersionToLatestAsync(string databaseName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/HeartBeat", ReplyAction="http://tempuri.org/IAdminServer/HeartBeatResponse")]
        void HeartBeat(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/HeartBeat", ReplyAction="http://tempuri.org/IAdminServer/HeartBeatResponse")]
        System.Threading.Tasks.Task HeartBeatAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/RegisterToChanges", ReplyAction="http://tempuri.org/IAdminServer/RegisterToChangesResponse")]
        void RegisterToChanges(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/RegisterToChanges", ReplyAction="http://tempuri.org/IAdminServer/RegisterToChangesResponse")]
        System.Threading.Tasks.Task RegisterToChangesAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/UnregisterToChanges", ReplyAction="http://tempuri.org/IAdminServer/UnregisterToChangesResponse")]
        void UnregisterToChanges(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdminServer/UnregisterToChanges", ReplyAction="http://tempuri.org/IAdminServer/UnregisterToChangesResponse")]
        System.Threading.Tasks.Task UnregisterToChangesAsync(string id);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IAdminServerCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAdminServer/DatabaseListChanged")]
        void DatabaseListChanged();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAdminServer/DataAcquisitionChanged")]
        void DataAcquisitionChanged(string plantName, bool dataAcquisitionRunning);
    }

}
