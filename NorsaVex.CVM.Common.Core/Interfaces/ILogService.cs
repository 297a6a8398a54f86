/*
 * Declares a session-based WCF log service whose clients register and deregister as sources or
 * sinks. Clients can import log4net event data and can export the events logged between two times.
 * The service pushes data back to clients through the ILogServiceCallback contract.
 */
#region using Directives

using System;
using System.ServiceModel;

using log4net.Core;
using log4net;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    /// <summary>
    /// Level and LoggingEvent are listed as known types so that WCF can serialize them inside
    /// messages.
    /// </summary>
    [ServiceKnownType(typeof(Level))]
    [ServiceKnownType(typeof(LoggingEvent))]
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ILogServiceCallback))]
    public interface ILogService
    {
        [OperationContract]
        void ImportLogEntries(LoggingEventData[] logData);

        [OperationContract]
        LoggingEvent[] ExportLogEntries(DateTime Start, DateTime Stop);

        [OperationContract]
        void RegisterSource();

        [OperationContract]
        void DeRegisterSource();

        [OperationContract]
        void RegisterSink();

        [OperationContract]
        void DeRegisterSink();

    }


}
