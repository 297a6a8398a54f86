namespace NorsaVex.CVM.Common.BackgroundClients.WCFServiceController {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WCFStartStopServiceClient : System.ServiceModel.DuplexClientBase<IWCFStartStopService>, IWCFStartStopService
    {
        public WCFStartStopServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance)
        {
        }
        
        public void SetState(string id, NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState serviceState)
        {
            base.Channel.SetState(id, serviceState);
        }
        
        public System.Threading.Tasks.Task SetStateAsync(string id, NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState serviceState)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.SetState(id, serviceState); });
        }
        
        public void RegisterClient(string id)
        {
            base.Channel.RegisterClient(id);
        }
        
        public System.Threading.Tasks.Task RegisterClientAsync(string id)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.RegisterClient(id); });
        }
        
        public void UnRegisterClient(string id)
        {
            base.Channel.UnRegisterClient(id);
        }
        
        public System.Threading.Tasks.Task UnRegisterClientAsync(string id)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.UnRegisterClient(id); });
        }
        
        public void Ping(string id, NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState serviceState)
        {
            base.Channel.Ping(id, serviceState);
        }
        
        public System.Threading.Tasks.Task PingAsync(string id, NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState serviceState)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.Ping(id, serviceState); });
        }
        
        public NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState GetServiceState(string id)
        {
            return base.Channel.GetServiceState(id);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Common.Core.Interfaces.WCFServiceState> GetServiceStateAsync(string id)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) return base.Channel.GetServiceState(id); });
        }
    }
}
