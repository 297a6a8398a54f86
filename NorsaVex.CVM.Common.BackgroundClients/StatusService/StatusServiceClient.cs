namespace NorsaVex.CVM.Common.BackgroundClients.StatusService {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class StatusServiceClient : System.ServiceModel.ClientBase<IStatusService>, IStatusService
    {
        public StatusServiceClient()
        {
        }
        
        public NorsaVex.CVM.Services.Background.Shared.Token[] GetConnectedClients()
        {
            return base.Channel.GetConnectedClients();
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.Token[]> GetConnectedClientsAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) return base.Channel.GetConnectedClients(); });
        }
    }
}
