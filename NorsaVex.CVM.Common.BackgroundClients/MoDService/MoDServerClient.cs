namespace NorsaVex.CVM.Common.BackgroundClients.MoDService {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods the wrappers call run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class MoDServerClient : System.ServiceModel.ClientBase<IMoDServer>, IMoDServer
    {
        public MoDServerClient()
        {
        }

        public MoDServerClient(string endpointConfigurationName)
                : base(endpointConfigurationName)
        {
        }

        public MoDServerClient(string endpointConfigurationName, string remoteAddress)
                : base(endpointConfigurationName, remoteAddress)
        {
        }

        public MoDServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
                : base(endpointConfigurationName, remoteAddress)
        {
        }

        public MoDServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
                : base(binding, remoteAddress)
        {
        }
        
        public void Push(string cmmIdentifier, string[] nodekeys)
        {
            base.Channel.Push(cmmIdentifier, nodekeys);
        }
        
        public System.Threading.Tasks.Task PushAsync(string cmmIdentifier, string[] nodekeys)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.Push(cmmIdentifier, nodekeys); });
        }
        
        public NorsaVex.CVM.Services.Background.Shared.MoDRequest[] Pull(string cmmIdentifier)
        {
            return base.Channel.Pull(cmmIdentifier);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Services.Background.Shared.MoDRequest[]> PullAsync(string cmmIdentifier)
        {
            return base.Channel.PullAsync(cmmIdentifier);
        }
        
        public void Clear(string cmmIdentifier)
        {
            base.Channel.Clear(cmmIdentifier);
        }
        
        public System.Threading.Tasks.Task ClearAsync(string cmmIdentifier)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.Clear(cmmIdentifier); });
        }
    }
}
