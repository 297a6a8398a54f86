namespace NorsaVex.CVM.Common.BackgroundClients.Compression {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods the wrappers call run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CompressionServiceClient : System.ServiceModel.DuplexClientBase<ICompressionService>, ICompressionService
    {
        public CompressionServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance)
        {
        }
        
        public CompressionServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName)
        {
        }
        
        public CompressionServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public CompressionServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public CompressionServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress)
        {
        }
        
        public void AddMeasurements(string dbName, NorsaVex.CVM.Common.Domain.Compression.MeasurementId[] scalars)
        {
            base.Channel.AddMeasurements(dbName, scalars);
        }
        
        public System.Threading.Tasks.Task AddMeasurementsAsync(string dbName, NorsaVex.CVM.Common.Domain.Compression.MeasurementId[] scalars)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.AddMeasurements(dbName, scalars); });
        }
        
        public void Initialize()
        {
            base.Channel.Initialize();
        }
        
        public System.Threading.Tasks.Task InitializeAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.Initialize(); });
        }
        
        public void Start(string dbName)
        {
            base.Channel.Start(dbName);
        }
        
        public System.Threading.Tasks.Task StartAsync(string dbName)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.Start(dbName); });
        }
        
        public void Stop(string dbName)
        {
            base.Channel.Stop(dbName);
        }
        
        public System.Threading.Tasks.Task StopAsync(string dbName)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.Stop(dbName); });
        }
        
        public void StopAll()
        {
            base.Channel.StopAll();
        }
        
        public System.Threading.Tasks.Task StopAllAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.StopAll(); });
        }
        
        public NorsaVex.CVM.Common.Domain.Compression.MeasurementId[] GetLastMeasurementValue(string dbName, int[] dbNodeIDs)
        {
            return base.Channel.GetLastMeasurementValue(dbName, dbNodeIDs);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Common.Domain.Compression.MeasurementId[]> GetLastMeasurementValueAsync(string dbName, int[] dbNodeIDs)
        {
            return base.Channel.GetLastMeasurementValueAsync(dbName, dbNodeIDs);
        }
        
        public void DeleteMeasurements(string dbName, int[] dbNodeKeys)
        {
            base.Channel.DeleteMeasurements(dbName, dbNodeKeys);
        }
        
        public System.Threading.Tasks.Task DeleteMeasurementsAsync(string dbName, int[] dbNodeKeys)
        {
            return base.Channel.DeleteMeasurementsAsync(dbName, dbNodeKeys);
        }
        
        public NorsaVex.CVM.Services.Background.Shared.Interfaces.CompressionStatusChangedArgs[] GetCompressionStatusOfPlants()
        {
            return base.Channel.GetCompressionStatusOfPlants();
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Interfaces.CompressionStatusChangedArgs[]> GetCompressionStatusOfPlantsAsync()
        {
            return base.Channel.GetCompressionStatusOfPlantsAsync();
        }
        
        public NorsaVex.CVM.Services.Background.Shared.Interfaces.CompressionStatus GetCompressionStatusOfPlant(string plantName)
        {
            return base.Channel.GetCompressionStatusOfPlant(plantName);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Interfaces.CompressionStatus> GetCompressionStatusOfPlantAsync(string plantName)
        {
            return base.Channel.GetCompressionStatusOfPlantAsync(plantName);
        }
        
        public void HeartBeat(string id)
        {
            base.Channel.HeartBeat(id);
        }
        
        public System.Threading.Tasks.Task HeartBeatAsync(string id)
        {
            return base.Channel.HeartBeatAsync(id);
        }
        
        public void RegisterToChanges(string id)
        {
            base.Channel.RegisterToChanges(id);
        }
        
        public System.Threading.Tasks.Task RegisterToChangesAsync(string id)
        {
            return base.Channel.RegisterToChangesAsync(id);
        }
        
        public void UnregisterToChanges(string id)
        {
            base.Channel.UnregisterToChanges(id);
        }
        
        public System.Threading.Tasks.Task UnregisterToChangesAsync(string id)
        {
            return base.Channel.UnregisterToChangesAsync(id);
        }
    }
}
