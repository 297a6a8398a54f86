// A stand-in for the CVM log service (ILogService, duplex): it writes each log event a source sends it.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System.ServiceModel;
    using log4net.Core;
    using ILogServiceCallback = NorsaVex.CVM.Common.BackgroundClients.LogServiceAppenderClient.ILogServiceCallback;

    [ServiceContract(Name = "ILogService", Namespace = "http://tempuri.org/", SessionMode = SessionMode.Required,
        CallbackContract = typeof(ILogServiceCallback))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LogService
    {
        [OperationContract]
        public void ImportLogEntries(LoggingEventData[] logData)
        {
            foreach (var logEvent in logData)
            {
                Program.Write("Log: {0} {1} {2}", logEvent.Level, logEvent.LoggerName, logEvent.Message);
            }
        }

        [OperationContract]
        public void RegisterSource()
        {
            Program.Write("Log: source registered");
        }

        [OperationContract]
        public void DeRegisterSource()
        {
            Program.Write("Log: source deregistered");
        }
    }
}
