namespace NorsaVex.CVM.Common.BackgroundClients.SuperVisor {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SupervisorServiceClient : System.ServiceModel.ClientBase<ISupervisorService>, ISupervisorService
    {
        public SupervisorServiceClient()
        {
        }
        
        public bool StartCvmServices()
        {
            return base.Channel.StartCvmServices();
        }
        
        public System.Threading.Tasks.Task<bool> StartCvmServicesAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) return base.Channel.StartCvmServices(); });
        }
        
        public bool StopCvmServices()
        {
            return base.Channel.StopCvmServices();
        }
        
        public System.Threading.Tasks.Task<bool> StopCvmServicesAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) return base.Channel.StopCvmServices(); });
        }
        
        public bool CvmServicesStarted()
        {
            return base.Channel.CvmServicesStarted();
        }
        
        public System.Threading.Tasks.Task<bool> CvmServicesStartedAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) return base.Channel.CvmServicesStarted(); });
        }
        
        public void ChangeStartMode(string service, NorsaVex.CVM.Common.Core.Configuration.WinServiceStartMode mode)
        {
            base.Channel.ChangeStartMode(service, mode);
        }
        
        public System.Threading.Tasks.Task ChangeStartModeAsync(string service, NorsaVex.CVM.Common.Core.Configuration.WinServiceStartMode mode)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.ChangeStartMode(service, mode); });
        }
        
        public void ChangeStartOrder(string service, int order)
        {
            base.Channel.ChangeStartOrder(service, order);
        }
        
        public System.Threading.Tasks.Task ChangeStartOrderAsync(string service, int order)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.ChangeStartOrder(service, order); });
        }
        
        public NorsaVex.CVM.Common.Core.Configuration.WinServiceInformation[] GetServiceStates()
        {
            return base.Channel.GetServiceStates();
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Common.Core.Configuration.WinServiceInformation[]> GetServiceStatesAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) return base.Channel.GetServiceStates(); });
        }
        
        public bool ServiceCheckActive()
        {
            return base.Channel.ServiceCheckActive();
        }
        
        public System.Threading.Tasks.Task<bool> ServiceCheckActiveAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) return base.Channel.ServiceCheckActive(); });
        }
        
        public void SetServiceCheck(bool newState)
        {
            base.Channel.SetServiceCheck(newState);
        }
        
        public System.Threading.Tasks.Task SetServiceCheckAsync(bool newState)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.SetServiceCheck(newState); });
        }
    }
}
