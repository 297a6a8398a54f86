// A stand-in for the CVM alarm service (IAlarmServer): it keeps the alarms SaveAlarms is sent, per database, answering
// a ReturnInfo for each; GetAlarms answers the kept alarms of a node key; ExecuteCVMCommand writes the command.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using NorsaVex.CVM.Common.Core;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.Common;
    using NorsaVex.CVM.Services.Background.Shared.Command;

    [ServiceContract(Name = "IAlarmServer", Namespace = "http://tempuri.org/", SessionMode = SessionMode.Required)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AlarmService
    {
        private readonly Dictionary<string, List<Alarm>> kept = new Dictionary<string, List<Alarm>>();

        [OperationContract]
        public ReturnInfo[] SaveAlarms(string databaseName, Alarm[] alarms)
        {
            if (!kept.ContainsKey(databaseName))
            {
                kept[databaseName] = new List<Alarm>();
            }
            kept[databaseName].AddRange(alarms);
            return alarms.Select((alarm, index) => new ReturnInfo { Index = index }).ToArray();
        }

        [OperationContract]
        public Alarm[] GetAlarms(string databaseName, NodeKey nodeKey)
        {
            return kept.TryGetValue(databaseName, out var alarms) ? alarms.Where(alarm => nodeKey.Equals(alarm.NodeKey)).ToArray() : new Alarm[0];
        }

        [OperationContract]
        public bool ExecuteCVMCommand(CVMCommandNames commandName, CVMCommandArgs args)
        {
            Program.Write("Alarm: command {0} ({1})", commandName, args.GetType().Name);
            return true;
        }
    }
}
