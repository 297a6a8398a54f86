/*
 * Callback object for the log service duplex channel that implements both callback interfaces, but
 * rejects every export with NotSupportedException.
 */
namespace NorsaVex.CVM.Common.BackgroundClients
{
    using System;

    public class LogServiceAppenderCallBack :
        Core.Interfaces.ILogServiceCallback, LogServiceAppenderClient.ILogServiceCallback
    {
        #region Public Functions

        public void ExportLogData(log4net.Core.LoggingEventData[] logData)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
