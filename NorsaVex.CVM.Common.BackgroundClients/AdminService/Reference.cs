namespace NorsaVex.CVM.Common.BackgroundClients.AdminService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PlantEntryWithVersionInfo", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Services.Background.Shared")]
    public class PlantEntryWithVersionInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ConnectionStringField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool DataAcquisitionRunningField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double DatabaseVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool LatestDatabaseVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PlantNameField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ConnectionString {
            get {
                return this.ConnectionStringField;
            }
            set {
                if ((object.ReferenceEquals(this.ConnectionStringField, value) != true)) {
                    this.ConnectionStringField = value;
                    this.RaisePropertyChanged("ConnectionString");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DataAcquisitionRunning {
            get {
                return this.DataAcquisitionRunningField;
            }
            set {
                if ((this.DataAcquisitionRunningField.Equals(value) != true)) {
                    this.DataAcquisitionRunningField = value;
                    this.RaisePropertyChanged("DataAcquisitionRunning");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double DatabaseVersion {
            get {
                return this.DatabaseVersionField;
            }
            set {
                if ((this.DatabaseVersionField.Equals(value) != true)) {
                    this.DatabaseVersionField = value;
                    this.RaisePropertyChanged("DatabaseVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool LatestDatabaseVersion {
            get {
                return this.LatestDatabaseVersionField;
            }
            set {
                if ((this.LatestDatabaseVersionField.Equals(value) != true)) {
                    this.LatestDatabaseVersionField = value;
                    this.RaisePropertyChanged("LatestDatabaseVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PlantName {
            get {
                return this.PlantNameField;
            }
            set {
                if ((object.ReferenceEquals(this.PlantNameField, value) != true)) {
                    this.PlantNameField = value;
                    this.RaisePropertyChanged("PlantName");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods the wrappers call run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AdminServerClient : System.ServiceModel.DuplexClientBase<IAdminServer>, IAdminServer
    {
        public AdminServerClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance)
        {
        }
        
        public AdminServerClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName)
        {
        }
        
        public AdminServerClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public AdminServerClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public AdminServerClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress)
        {
        }
        
        public string GetConnectionString(string databaseName)
        {
            return base.Channel.GetConnectionString(databaseName);
        }
        
        public System.Threading.Tasks.Task<string> GetConnectionStringAsync(string databaseName)
        {
            return base.Channel.GetConnectionStringAsync(databaseName);
        }
        
        public string GetConnectionStringRegardingVersion(string databaseName)
        {
            return base.Channel.GetConnectionStringRegardingVersion(databaseName);
        }
        
        public System.Threading.Tasks.Task<string> GetConnectionStringRegardingVersionAsync(string databaseName)
        {
            return base.Channel.GetConnectionStringRegardingVersionAsync(databaseName);
        }
        
        public string CreateEntry(string databaseName)
        {
            return base.Channel.CreateEntry(databaseName);
        }
        
        public System.Threading.Tasks.Task<string> CreateEntryAsync(string databaseName)
        {
            return base.Channel.CreateEntryAsync(databaseName);
        }
        
        public string CreateEntryWithSpecificVersion(string databaseName, double databaseVersion)
        {
            return base.Channel.CreateEntryWithSpecificVersion(databaseName, databaseVersion);
        }
        
        public System.Threading.Tasks.Task<string> CreateEntryWithSpecificVersionAsync(string databaseName, double databaseVersion)
        {
            return base.Channel.CreateEntryWithSpecificVersionAsync(databaseName, databaseVersion);
        }
        
        public double GetDatabaseVersion(string databaseName)
        {
            return base.Channel.GetDatabaseVersion(databaseName);
        }
        
        public System.Threading.Tasks.Task<double> GetDatabaseVersionAsync(string databaseName)
        {
            return base.Channel.GetDatabaseVersionAsync(databaseName);
        }
        
        public bool ContainsPlant(string databaseName)
        {
            return base.Channel.ContainsPlant(databaseName);
        }
        
        public System.Threading.Tasks.Task<bool> ContainsPlantAsync(string databaseName)
        {
            return base.Channel.ContainsPlantAsync(databaseName);
        }
        
        public void RemoveEntry(string databaseName)
        {
            base.Channel.RemoveEntry(databaseName);
        }
        
        public System.Threading.Tasks.Task RemoveEntryAsync(string databaseName)
        {
            return base.Channel.RemoveEntryAsync(databaseName);
        }
        
        public string[] GetAllPlantNames()
        {
            return base.Channel.GetAllPlantNames();
        }
        
        public System.Threading.Tasks.Task<string[]> GetAllPlantNamesAsync()
        {
            return base.Channel.GetAllPlantNamesAsync();
        }
        
        public NorsaVex.CVM.Services.Background.Shared.PlantEntryWithVersionInfo[] GetAllPlantNamesWithVersionInfo()
        {
            return base.Channel.GetAllPlantNamesWithVersionInfo();
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.PlantEntryWithVersionInfo[]> GetAllPlantNamesWithVersionInfoAsync()
        {
            return base.Channel.GetAllPlantNamesWithVersionInfoAsync();
        }
        
        public void StartDataAcquisition(string databaseName)
        {
            base.Channel.StartDataAcquisition(databaseName);
        }
        
        public System.Threading.Tasks.Task StartDataAcquisitionAsync(string databaseName)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.StartDataAcquisition(databaseName); });
        }
        
        public void StopDataAcquisition(string databaseName)
        {
            base.Channel.StopDataAcquisition(databaseName);
        }
        
        public System.Threading.Tasks.Task StopDataAcquisitionAsync(string databaseName)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.StopDataAcquisition(databaseName); });
        }
        
        public bool VerifyIfDataAcquisitionIsRunning(string databaseName)
        {
            return base.Channel.VerifyIfDataAcquisitionIsRunning(databaseName);
        }
        
        public System.Threading.Tasks.Task<bool> VerifyIfDataAcquisitionIsRunningAsync(string databaseName)
        {
            return base.Channel.VerifyIfDataAcquisitionIsRunningAsync(databaseName);
        }
        
        public void UpdateDatabaseVersionToLatest(string databaseName)
        {
            base.Channel.UpdateDatabaseVersionToLatest(databaseName);
        }
        
        public System.Threading.Tasks.Task UpdateDatabaseVersionToLatestAsync(string databaseName)
        {
            return base.Channel.UpdateDatabaseVersionToLatestAsync(databaseName);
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
