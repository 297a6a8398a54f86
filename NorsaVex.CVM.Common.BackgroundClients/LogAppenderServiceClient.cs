/*
 * Client side of a duplex log service that sends log4net event data to the service and registers
 * or deregisters this process as a log source. Callbacks arrive on a LogServiceAppenderCallBack
 * wrapped in the InstanceContext that CreateClient builds. The export and sink operations throw
 * NotSupportedException, so this client only pushes entries.
 */
namespace NorsaVex.CVM.Common.BackgroundClients
{
    using System;
    using System.Threading.Tasks;
    using LogServiceClient = NorsaVex.CVM.Common.BackgroundClients.LogServiceAppenderClient.LogServiceClient;
    using NorsaVex.CVM.Common.Core.Interfaces;

    public class LogAppenderServiceClient :
        ClientBase<LogServiceClient> , ILogService
    {
        #region Public Functions

        public LogAppenderServiceClient()
            : base("NorsaVex.CVM.Services.Background.LogService.LogAppenderServiceClient")
        {
            // Sets the base's DoNotLog flag for this client.
            DoNotLog = true;
        }

        protected override LogServiceClient CreateClient()
        {
            // Each created client gets its own callback object as its duplex instance context.
            return new LogServiceClient(new System.ServiceModel.InstanceContext(
                new LogServiceAppenderCallBack()));
        }

        public void ImportLogEntries(log4net.Core.LoggingEventData[] logData)
        {
            // Starts the asynchronous import and returns without waiting for the task, so this
            // method does not report failures of the send.
            ImportLogEntriesAsync(logData);
        }

        public Task ImportLogEntriesAsync(log4net.Core.LoggingEventData[] logData)
        {
            return ExecuteFunctionOnClient(
                con => con.ImportLogEntriesAsync(logData));
        }

        public log4net.Core.LoggingEvent[] ExportLogEntries(DateTime Start, DateTime Stop)
        {
            // Exporting is not offered through this client; only import and source registration
            // are forwarded.
            throw new NotSupportedException();
        }

        public Task<log4net.Core.LoggingEvent[]> ExportLogEntriesAsync(DateTime Start, DateTime Stop)
        {
            throw new NotSupportedException();
        }

        public void RegisterSource()
        {
            ExecuteActionOnClient(con => con.RegisterSource());
        }

        public Task RegisterSourceAsync()
        {
            return ExecuteFunctionOnClient(con => con.RegisterSourceAsync());
        }

        public void DeRegisterSource()
        {
            ExecuteActionOnClient(con => con.DeRegisterSource());
        }

        public Task DeRegisterSourceAsync()
        {
            return ExecuteFunctionOnClient(con => con.DeRegisterSourceAsync());
        }

        public void RegisterSink()
        {
            // Sink registration is not offered through this client.
            throw new NotSupportedException();
        }

        public Task RegisterSinkAsync()
        {
            throw new NotSupportedException();
        }

        public void DeRegisterSink()
        {
            throw new NotSupportedException();
        }

        public Task DeRegisterSinkAsync()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
