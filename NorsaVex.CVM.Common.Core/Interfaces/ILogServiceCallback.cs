/*
 * Declares the callback that the log service uses to push log4net event data to clients; because
 * the call is one-way, the service does not wait for a reply.
 */
#region using Directives

using log4net;
using log4net.Core;

using System.ServiceModel;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    [ServiceKnownType(typeof(Level))]
    [ServiceKnownType(typeof(LoggingEvent))]
    public interface ILogServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void ExportLogData(LoggingEventData[] logData);
    }
}
