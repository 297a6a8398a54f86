namespace NorsaVex.CVM.Common.BackgroundClients.AlarmNotificationServiceClient {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AlarmNotificationServiceClient : System.ServiceModel.ClientBase<NorsaVex.CVM.Common.BackgroundClients.AlarmNotificationServiceClient.IAlarmNotificationService>, NorsaVex.CVM.Common.BackgroundClients.AlarmNotificationServiceClient.IAlarmNotificationService {
        
        public AlarmNotificationServiceClient() {
        }

        public AlarmNotificationServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName) {
        }

        public AlarmNotificationServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress) {
        }

        public AlarmNotificationServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) {
        }

        public AlarmNotificationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress) {
        }

        public void PingPong() {
            base.Channel.PingPong();
        }

        public void ChangedAlarms(string plant, System.Collections.Generic.List<int> alarmIds) {
            base.Channel.ChangedAlarms(plant, alarmIds);
        }

        public void ChangedSetup(string plant) {
            base.Channel.ChangedSetup(plant);
        }

        public System.Threading.Tasks.Task ChangedAlarmsAsync(string plant, System.Collections.Generic.List<int> alarmIds) {
            return base.Channel.ChangedAlarmsAsync(plant, alarmIds);
        }
    }
}
