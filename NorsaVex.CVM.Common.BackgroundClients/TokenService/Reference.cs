namespace NorsaVex.CVM.Common.BackgroundClients.TokenService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Token", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Services.Background.Shared")]
    public class Token : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private NorsaVex.CVM.Common.BackgroundClients.TokenService.NodeKey[] AlarmKeysField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime LastContactField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TimeoutField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private NorsaVex.CVM.Common.BackgroundClients.TokenService.TokenType TokenTypeField;
        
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
        public NorsaVex.CVM.Common.BackgroundClients.TokenService.NodeKey[] AlarmKeys {
            get {
                return this.AlarmKeysField;
            }
            set {
                if ((object.ReferenceEquals(this.AlarmKeysField, value) != true)) {
                    this.AlarmKeysField = value;
                    this.RaisePropertyChanged("AlarmKeys");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                if ((object.ReferenceEquals(this.IdField, value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime LastContact {
            get {
                return this.LastContactField;
            }
            set {
                if ((this.LastContactField.Equals(value) != true)) {
                    this.LastContactField = value;
                    this.RaisePropertyChanged("LastContact");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Timeout {
            get {
                return this.TimeoutField;
            }
            set {
                if ((this.TimeoutField.Equals(value) != true)) {
                    this.TimeoutField = value;
                    this.RaisePropertyChanged("Timeout");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NorsaVex.CVM.Common.BackgroundClients.TokenService.TokenType TokenType {
            get {
                return this.TokenTypeField;
            }
            set {
                if ((this.TokenTypeField.Equals(value) != true)) {
                    this.TokenTypeField = value;
                    this.RaisePropertyChanged("TokenType");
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NodeKey", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CVM.Common.Domain")]
    public class NodeKey : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DatabaseField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MachineStateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int NodeIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServerField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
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

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TokenServerClient : System.ServiceModel.ClientBase<ITokenServer>, ITokenServer
    {
        public TokenServerClient()
        {
        }

        public TokenServerClient(string endpointConfigurationName)
                : base(endpointConfigurationName)
        {
        }

        public TokenServerClient(string endpointConfigurationName, string remoteAddress)
                : base(endpointConfigurationName, remoteAddress)
        {
        }

        public TokenServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
                : base(endpointConfigurationName, remoteAddress)
        {
        }

        public TokenServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
                : base(binding, remoteAddress)
        {
        }
        
        public NorsaVex.CVM.Services.Background.Shared.TokenErrorCode RegisterToken(NorsaVex.CVM.Services.Background.Shared.Token token)
        {
            return base.Channel.RegisterToken(token);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.TokenErrorCode> RegisterTokenAsync(NorsaVex.CVM.Services.Background.Shared.Token token)
        {
            return base.Channel.RegisterTokenAsync(token);
        }
        
        public NorsaVex.CVM.Services.Background.Shared.TokenErrorCode UnregisterToken(string tokenId)
        {
            return base.Channel.UnregisterToken(tokenId);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.TokenErrorCode> UnregisterTokenAsync(string tokenId)
        {
            return base.Channel.UnregisterTokenAsync(tokenId);
        }
        
        public void KeepAlive(string id)
        {
            base.Channel.KeepAlive(id);
        }
        
        public System.Threading.Tasks.Task KeepAliveAsync(string id)
        {
            return base.Channel.KeepAliveAsync(id);
        }
        
        public NorsaVex.CVM.Services.Background.Shared.Token GetToken(string tokenId)
        {
            return base.Channel.GetToken(tokenId);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Token> GetTokenAsync(string tokenId)
        {
            return base.Channel.GetTokenAsync(tokenId);
        }
        
        public bool ContainsToken(string tokenId)
        {
            return base.Channel.ContainsToken(tokenId);
        }
        
        public System.Threading.Tasks.Task<bool> ContainsTokenAsync(string tokenId)
        {
            return base.Channel.ContainsTokenAsync(tokenId);
        }
        
        public NorsaVex.CVM.Services.Background.Shared.Token[] GetTokens(NorsaVex.CVM.Services.Background.Shared.TokenType tokenType)
        {
            return base.Channel.GetTokens(tokenType);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Token[]> GetTokensAsync(NorsaVex.CVM.Services.Background.Shared.TokenType tokenType)
        {
            return base.Channel.GetTokensAsync(tokenType);
        }
    }
}
