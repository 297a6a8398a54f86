using System;

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    /// <summary>
    /// Base interface for a wcf service, which provides starting and stopping of the service.
    /// </summary>
    public interface ICommunicationService
    {
        /// <summary>
        /// Gets the state of the wcf service controller.. (Stopped, RunningWcfListen; RunningMessageProcessing)
        /// </summary>
        WCFServiceState CurrentState { get; }

        /// <summary>
        /// Occurs, when Initialization is finished.
        /// </summary>
        event EventHandler InitFinished;

        /// <summary>
        /// Occurs, when service is started.
        /// </summary>
        event EventHandler StartFinished;

        /// <summary>
        /// Occurs, when service is stopped.
        /// </summary>
        event EventHandler StopFinished;

        /// <summary>
        /// Gets the name of the windows service.
        /// </summary>
        string ServiceId { get; }

        /// <summary>
        /// Inits the service.
        /// </summary>
        void Init();

        /// <summary>
        /// Starts the service.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the service.
        /// </summary>
        void Stop();
    }
}
