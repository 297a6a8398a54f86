namespace NorsaVex.CVM.Common.BackgroundClients.StatusService {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods run the synchronous operation on a task.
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
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetConnectedClients());
        }
    }
}
