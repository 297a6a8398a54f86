/*
 * Client for the backend alarm service that saves and reads alarms of a named database and runs
 * CVM commands. Each method logs a debug line and then hands one lambda to the base's
 * ExecuteFunctionOnClient, which runs it against the AlarmServerClient that CreateClient builds.
 */
namespace NorsaVex.CVM.Common.BackgroundClients
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using AlarmServerClient = NorsaVex.CVM.Common.BackgroundClients.AlarmService.AlarmServerClient;
    using NorsaVex.CVM.Common.Core;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.Common;
    using NorsaVex.CVM.Services.Background.Shared.Command;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;

    public class AlarmServer :
        ClientBase<AlarmServerClient>, IAlarmServer
    {
        public AlarmServer()
            : base("NorsaVex.CVM.Services.Backend.Alarm.AlarmService")
        {
            // Turns off the base's RestartProcess flag for this client.
            RestartProcess = false;
        }

        public IEnumerable<ReturnInfo> SaveAlarms(string databaseName, List<Alarm> alarms)
        {
            log.DebugFormat("SaveAlarms to database {0}", databaseName);

            // The list is copied to an array inside the lambda, so alarms must not be null.
            return ExecuteFunctionOnClient(connection
                => connection.SaveAlarms(databaseName, alarms.ToArray()));
        }

        public Task<ReturnInfo[]> SaveAlarmsAsync(string databaseName, List<Alarm> alarms)
        {
            log.DebugFormat("SaveAlarms Async to database {0}", databaseName);

            // Returns the client's task without awaiting it, so the save may still be running when
            // this method returns.
            return ExecuteFunctionOnClient(connection
                => connection.SaveAlarmsAsync(databaseName, alarms.ToArray()));
        }

        public IEnumerable<Alarm> GetAlarms(string databaseName, NodeKey nodeKey)
        {
            // nodeKey is formatted with its ToString in the debug message.
            log.DebugFormat("GetAlarms of node {0} in {1}", nodeKey, databaseName);

            return ExecuteFunctionOnClient(connection => connection.GetAlarms(databaseName, nodeKey));
        }

        #region Services

        public bool ExecuteCVMCommand(CVMCommandNames commandName, CVMCommandArgs args)
        {
            log.DebugFormat("Execute CVM command {0}.", commandName);

            // Returns whatever result the service gives for the command.
            return ExecuteFunctionOnClient(connection =>
                connection.ExecuteCVMCommand(commandName, args));
        }

        #endregion

        protected override AlarmServerClient CreateClient()
        {
            return new AlarmServerClient();
        }
    }
}
