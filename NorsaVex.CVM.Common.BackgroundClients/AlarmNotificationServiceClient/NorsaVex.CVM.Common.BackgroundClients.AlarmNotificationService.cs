using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace NorsaVex.CVM.Common.BackgroundClients.AlarmNotificationServiceClient {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName = "AlarmNotificationServiceClient.IAlarmNotificationService")]
    public interface IAlarmNotificationService
    {

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAlarmNotificationService/PingPong", ReplyAction = "http://tempuri.org/IAlarmNotificationService/PingPongResponse")]
        void PingPong();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAlarmNotificationService/ChangedAlarms", ReplyAction = "http://tempuri.org/IAlarmNotificationService/ChangedAlarmsResponse")]
        void ChangedAlarms(string plant, System.Collections.Generic.List<int> alarmIds);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAlarmNotificationService/ChangedSetup", ReplyAction = "http://tempuri.org/IAlarmNotificationService/ChangedSetupResponse")]
        void ChangedSetup(string plant);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAlarmNotificationService/ChangedAlarms", ReplyAction = "http://tempuri.org/IAlarmNotificationService/ChangedAlarmsResponse")]
        System.Threading.Tasks.Task ChangedAlarmsAsync(string plant, System.Collections.Generic.List<int> alarmIds);
    }
}
