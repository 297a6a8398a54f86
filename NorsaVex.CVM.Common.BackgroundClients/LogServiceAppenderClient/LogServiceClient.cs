namespace NorsaVex.CVM.Common.BackgroundClients.LogServiceAppenderClient {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods the wrappers call run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LogServiceClient : System.ServiceModel.DuplexClientBase<ILogService>, ILogService
    {
        public LogServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance)
        {
        }
        
        public void ImportLogEntries(log4net.Core.LoggingEventData[] logData)
        {
            base.Channel.ImportLogEntries(logData);
        }
        
        public System.Threading.Tasks.Task ImportLogEntriesAsync(log4net.Core.LoggingEventData[] logData)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.ImportLogEntries(logData); });
        }
        
        public log4net.Core.LoggingEvent[] ExportLogEntries(System.DateTime Start, System.DateTime Stop)
        {
            return base.Channel.ExportLogEntries(Start, Stop);
        }
        
        public System.Threading.Tasks.Task<log4net.Core.LoggingEvent[]> ExportLogEntriesAsync(System.DateTime Start, System.DateTime Stop)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) return base.Channel.ExportLogEntries(Start, Stop); });
        }
        
        public void RegisterSource()
        {
            base.Channel.RegisterSource();
        }
        
        public System.Threading.Tasks.Task RegisterSourceAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.RegisterSource(); });
        }
        
        public void DeRegisterSource()
        {
            base.Channel.DeRegisterSource();
        }
        
        public System.Threading.Tasks.Task DeRegisterSourceAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.DeRegisterSource(); });
        }
        
        public void RegisterSink()
        {
            base.Channel.RegisterSink();
        }
        
        public System.Threading.Tasks.Task RegisterSinkAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.RegisterSink(); });
        }
        
        public void DeRegisterSink()
        {
            base.Channel.DeRegisterSink();
        }
        
        public System.Threading.Tasks.Task DeRegisterSinkAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.DeRegisterSink(); });
        }
    }
}
