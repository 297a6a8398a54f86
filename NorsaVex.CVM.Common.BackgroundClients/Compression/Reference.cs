namespace NorsaVex.CVM.Common.BackgroundClients.Compression {
    using System;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Compression.ICompressionService", CallbackContract=typeof(NorsaVex.CVM.Common.BackgroundClients.Compression.ICompressionServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface ICompressionService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/AddMeasurements", ReplyAction="http://tempuri.org/ICompressionService/AddMeasurementsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Spectrum10P3))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Spectrum10P6))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Cmm.SpectrumEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.ScalarEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.BinaryEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.BinaryEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P1))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P2))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P3))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P4))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P5))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.MachineStateEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.BinaryEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Cmm.DutEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.SegEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Seg10P3))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Seg10P6))]
        void AddMeasurements(string dbName, NorsaVex.CVM.Common.Domain.Compression.MeasurementId[] scalars);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/AddMeasurements", ReplyAction="http://tempuri.org/ICompressionService/AddMeasurementsResponse")]
        System.Threading.Tasks.Task AddMeasurementsAsync(string dbName, NorsaVex.CVM.Common.Domain.Compression.MeasurementId[] scalars);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/Initialize", ReplyAction="http://tempuri.org/ICompressionService/InitializeResponse")]
        void Initialize();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/Initialize", ReplyAction="http://tempuri.org/ICompressionService/InitializeResponse")]
        System.Threading.Tasks.Task InitializeAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/Start", ReplyAction="http://tempuri.org/ICompressionService/StartResponse")]
        void Start(string dbName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/Start", ReplyAction="http://tempuri.org/ICompressionService/StartResponse")]
        System.Threading.Tasks.Task StartAsync(string dbName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/Stop", ReplyAction="http://tempuri.org/ICompressionService/StopResponse")]
        void Stop(string dbName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/Stop", ReplyAction="http://tempuri.org/ICompressionService/StopResponse")]
        System.Threading.Tasks.Task StopAsync(string dbName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/StopAll", ReplyAction="http://tempuri.org/ICompressionService/StopAllResponse")]
        void StopAll();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/StopAll", ReplyAction="http://tempuri.org/ICompressionService/StopAllResponse")]
        System.Threading.Tasks.Task StopAllAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/GetLastMeasurementValue", ReplyAction="http://tempuri.org/ICompressionService/GetLastMeasurementValueResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Spectrum10P3))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Spectrum10P6))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Cmm.SpectrumEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.ScalarEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.BinaryEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.BinaryEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P1))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P2))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P3))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P4))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Scalar10P5))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.MachineStateEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.BinaryEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Cmm.DutEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.SegEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Seg10P3))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NorsaVex.CVM.Common.Domain.Compression.Seg10P6))]
        NorsaVex.CVM.Common.Domain.Compression.MeasurementId[] GetLastMeasurementValue(string dbName, int[] dbNodeIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/GetLastMeasurementValue", ReplyAction="http://tempuri.org/ICompressionService/GetLastMeasurementValueResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Common.Domain.Compression.MeasurementId[]> GetLastMeasurementValueAsync(string dbName, int[] dbNodeIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/DeleteMeasurements", ReplyAction="http://tempuri.org/ICompressionService/DeleteMeasurementsResponse")]
        void DeleteMeasurements(string dbName, int[] dbNodeKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/DeleteMeasurements", ReplyAction="http://tempuri.org/ICompressionService/DeleteMeasurementsResponse")]
        System.Threading.Tasks.Task DeleteMeasurementsAsync(string dbName, int[] dbNodeKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/GetCompressionStatusOfPlants", ReplyAction="http://tempuri.org/ICompressionService/GetCompressionStatusOfPlantsResponse")]
        NorsaVex.CVM.Services.Background.Shared.Interfaces.CompressionStatusChangedArgs[] GetCompressionStatusOfPlants();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/GetCompressionStatusOfPlants", ReplyAction="http://tempuri.org/ICompressionService/GetCompressionStatusOfPlantsResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Interfaces.CompressionStatusChangedArgs[]> GetCompressionStatusOfPlantsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/GetCompressionStatusOfPlant", ReplyAction="http://tempuri.org/ICompressionService/GetCompressionStatusOfPlantResponse")]
        NorsaVex.CVM.Services.Background.Shared.Interfaces.CompressionStatus GetCompressionStatusOfPlant(string plantName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/GetCompressionStatusOfPlant", ReplyAction="http://tempuri.org/ICompressionService/GetCompressionStatusOfPlantResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Interfaces.CompressionStatus> GetCompressionStatusOfPlantAsync(string plantName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/HeartBeat", ReplyAction="http://tempuri.org/ICompressionService/HeartBeatResponse")]
        void HeartBeat(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/HeartBeat", ReplyAction="http://tempuri.org/ICompressionService/HeartBeatResponse")]
        System.Threading.Tasks.Task HeartBeatAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/RegisterToChanges", ReplyAction="http://tempuri.org/ICompressionService/RegisterToChangesResponse")]
        void RegisterToChanges(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/RegisterToChanges", ReplyAction="http://tempuri.org/ICompressionService/RegisterToChangesResponse")]
        System.Threading.Tasks.Task RegisterToChangesAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/UnregisterToChanges", ReplyAction="http://tempuri.org/ICompressionService/UnregisterToChangesResponse")]
        void UnregisterToChanges(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/UnregisterToChanges", ReplyAction="http://tempuri.org/ICompressionService/UnregisterToChangesResponse")]
        System.Threading.Tasks.Task UnregisterToChangesAsync(string id);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ICompressionServiceCallback {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICompressionService/CompressionOfPlantChanged", ReplyAction="http://tempuri.org/ICompressionService/CompressionOfPlantChangedResponse")]
        void CompressionOfPlantChanged(string plantName, NorsaVex.CVM.Services.Background.Shared.Interfaces.CompressionStatus status);
    }
}
