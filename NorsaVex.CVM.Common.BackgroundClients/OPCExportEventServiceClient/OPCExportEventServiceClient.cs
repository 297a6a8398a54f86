namespace NorsaVex.CVM.Common.BackgroundClients.OPCExportEventServiceClient {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class OPCExportEventServiceClient : System.ServiceModel.ClientBase<NorsaVex.CVM.Common.BackgroundClients.OPCExportEventServiceClient.IOPCExportEventService>, NorsaVex.CVM.Common.BackgroundClients.OPCExportEventServiceClient.IOPCExportEventService {
        
        public OPCExportEventServiceClient() {
        }

        public void ImportScalarValues(string plant, System.Collections.Generic.List<NorsaVex.CVM.Common.Domain.ScalarEntity> scalars) {
            base.Channel.ImportScalarValues(plant, scalars);
        }

        public void PingPong() {
            base.Channel.PingPong();
        }

        public System.Threading.Tasks.Task ImportScalarValuesAsync(string plant, System.Collections.Generic.List<NorsaVex.CVM.Common.Domain.ScalarEntity> scalars) {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.ImportScalarValues(plant, scalars); });
        }

        public void ChangedAlarms(string plant, System.Collections.Generic.List<int> alarmIds) {
            base.Channel.ChangedAlarms(plant, alarmIds);
        }

        public System.Threading.Tasks.Task ChangedAlarmsAsync(string plant, System.Collections.Generic.List<int> alarmIds) {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.ChangedAlarms(plant, alarmIds); });
        }

        public void SetupChanged(string plant) {
            base.Channel.SetupChanged(plant);
        }

        public System.Threading.Tasks.Task SetupChangedAsync(string plant) {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.SetupChanged(plant); });
        }
    }
}
