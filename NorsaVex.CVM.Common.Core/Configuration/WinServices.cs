namespace NorsaVex.CVM.Common.Core.Configuration
{
    /// <summary>
    /// This enumeration defines the different start 
    /// operational modes of a service.
    /// </summary>
    public enum WinServiceStartMode : int
    {
        /// <summary>
        /// This specifies that a service will start 
        /// automatically at windows startup.
        /// </summary>
        Automatic = 0,

        /// <summary>
        /// This specifies that a service will not start 
        /// automatcially but can be started manually.
        /// </summary>
        Manual,

        /// <summary>
        /// This specifies that a service will not start.
        /// </summary>
        Disabled,
    }

    /// <summary>
    /// This enumeration defines the different states of a service.
    /// </summary>
    public enum WinServiceState : int
    {
        /// <summary>
        /// This specifies that the service is stopped.
        /// </summary>
        Stopped = 0,

        /// <summary>
        /// This specifies that the service is starting.
        /// </summary>
        StartUp,

        /// <summary>
        /// This specifies that the service is running.
        /// </summary>
        Running,

        /// <summary>
        /// This specifies that the service is stopping.
        /// </summary>
        Stopping,
    }
}
