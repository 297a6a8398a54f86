// A stand-in for the CVM alarm notification service (IAlarmNotificationService): it answers PingPong and writes each
// alarm and setup change it is sent.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract(Name = "IAlarmNotificationService", Namespace = "http://tempuri.org/")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AlarmNotificationService
    {
        [OperationContract]
        public void PingPong()
        {
        }

        [OperationContract]
        public void ChangedAlarms(string plant, List<int> alarmIds)
        {
            Program.Write("AlarmNotification: alarms {0} {1}", plant, string.Join(",", alarmIds));
        }

        [OperationContract]
        public void ChangedSetup(string plant)
        {
            Program.Write("AlarmNotification: setup {0}", plant);
        }
    }
}
