namespace NorsaVex.CVM.Common.BackgroundClients.AlarmService {
    [System.Runtime.Serialization.DataContractAttribute(Name="NodeKey", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Common.Domain")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public partial class NodeKey : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        [System.Runtime.Serialization.OptionalField()]
        private string DatabaseField;
        [System.Runtime.Serialization.OptionalField()]
        private int IdField;
        [System.Runtime.Serialization.OptionalField()]
        private int MachineStateField;
        [System.Runtime.Serialization.OptionalField()]
        private int NodeIdField;
        [System.Runtime.Serialization.OptionalField()]
        private string ServerField;
        [System.Runtime.Serialization.OptionalField()]
        private int SetupNoField;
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
        public string Database {
            get {
                return this.DatabaseField;
            }
            set {
                if ((object.ReferenceEquals(this.DatabaseField, value) != true)) {
                    this.DatabaseField = value;
                    this.RaisePropertyChanged("Database");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MachineState {
            get {
                return this.MachineStateField;
            }
            set {
                if ((this.MachineStateField.Equals(value) != true)) {
                    this.MachineStateField = value;
                    this.RaisePropertyChanged("MachineState");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int NodeId {
            get {
                return this.NodeIdField;
            }
            set {
                if ((this.NodeIdField.Equals(value) != true)) {
                    this.NodeIdField = value;
                    this.RaisePropertyChanged("NodeId");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Server {
            get {
                return this.ServerField;
            }
            set {
                if ((object.ReferenceEquals(this.ServerField, value) != true)) {
                    this.ServerField = value;
                    this.RaisePropertyChanged("Server");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SetupNo {
            get {
                return this.SetupNoField;
            }
            set {
                if ((this.SetupNoField.Equals(value) != true)) {
                    this.SetupNoField = value;
                    this.RaisePropertyChanged("SetupNo");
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
}

namespace NorsaVex.CVM.Common.BackgroundClients.AlarmService {
    [System.Runtime.Serialization.DataContractAttribute(Name="ReturnInfo", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Common.Core")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public partial class ReturnInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        [System.Runtime.Serialization.OptionalField()]
        private int ErrorCodeField;
        [System.Runtime.Serialization.OptionalField()]
        private NorsaVex.CVM.Common.BackgroundClients.AlarmService.ErrorCodeType ErrorCodeTypeField;
        [System.Runtime.Serialization.OptionalField()]
        private string ErrorTextField;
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
        public int ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                if ((this.ErrorCodeField.Equals(value) != true)) {
                    this.ErrorCodeField = value;
                    this.RaisePropertyChanged("ErrorCode");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NorsaVex.CVM.Common.BackgroundClients.AlarmService.ErrorCodeType ErrorCodeType {
            get {
                return this.ErrorCodeTypeField;
            }
            set {
                if ((this.ErrorCodeTypeField.Equals(value) != true)) {
                    this.ErrorCodeTypeField = value;
                    this.RaisePropertyChanged("ErrorCodeType");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorText {
            get {
                return this.ErrorTextField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorTextField, value) != true)) {
                    this.ErrorTextField = value;
                    this.RaisePropertyChanged("ErrorText");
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
}

namespace NorsaVex.CVM.Common.BackgroundClients.AlarmService {
    [System.Runtime.Serialization.DataContractAttribute(Name="CVMCommandArgs", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Services.Background.Shared.Com" +
        "mand")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public partial class CVMCommandArgs : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
}

namespace NorsaVex.CVM.Common.BackgroundClients.AlarmService {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods the wrappers call run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AlarmServerClient : System.ServiceModel.ClientBase<NorsaVex.CVM.Common.BackgroundClients.AlarmService.IAlarmServer>, NorsaVex.CVM.Common.BackgroundClients.AlarmService.IAlarmServer {
        
        public AlarmServerClient() {
        }

        public AlarmServerClient(string endpointConfigurationName)
            : base(endpointConfigurationName) {
        }

        public AlarmServerClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress) {
        }

        public AlarmServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) {
        }

        public AlarmServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress) {
        }

        public NorsaVex.CVM.Common.Core.ReturnInfo[] SaveAlarms(string databaseName, NorsaVex.CVM.Common.Domain.Common.Alarm[] alarms) {
            return base.Channel.SaveAlarms(databaseName, alarms);
        }

        public System.Threading.Tasks.Task<NorsaVex.CVM.Common.Core.ReturnInfo[]> SaveAlarmsAsync(string databaseName, NorsaVex.CVM.Common.Domain.Common.Alarm[] alarms) {
            return System.Threading.Tasks.Task.Run(() => { lock (this) return base.Channel.SaveAlarms(databaseName, alarms); });
        }

        public NorsaVex.CVM.Common.Domain.Common.Alarm[] GetAlarms(string databaseName, NorsaVex.CVM.Common.Domain.NodeKey nodeKey) {
            return base.Channel.GetAlarms(databaseName, nodeKey);
        }

        public System.Threading.Tasks.Task<NorsaVex.CVM.Common.Domain.Common.Alarm[]> GetAlarmsAsync(string databaseName, NorsaVex.CVM.Common.Domain.NodeKey nodeKey) {
            return base.Channel.GetAlarmsAsync(databaseName, nodeKey);
        }

        public bool ExecuteCVMCommand(NorsaVex.CVM.Services.Background.Shared.Command.CVMCommandNames commandName, NorsaVex.CVM.Services.Background.Shared.Command.CVMCommandArgs args) {
            return base.Channel.ExecuteCVMCommand(commandName, args);
        }

        public System.Threading.Tasks.Task<bool> ExecuteCVMCommandAsync(NorsaVex.CVM.Services.Background.Shared.Command.CVMCommandNames commandName, NorsaVex.CVM.Services.Background.Shared.Command.CVMCommandArgs args) {
            return base.Channel.ExecuteCVMCommandAsync(commandName, args);
        }
    }
}
