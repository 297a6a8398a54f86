/*
 * Declares management of Windows services described by WinService configuration entries. It covers
 * starting and stopping lists of services, checking whether a service is registered, checking its
 * status against ServiceControllerStatus, changing a single service's state, and shutting a list
 * of services down.
 */
#region Using Directives

using System.Collections.Generic;
using System.ServiceProcess;

using NorsaVex.CVM.Common.Core.Configuration;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    public interface IWinServiceManager
    {
        bool StartServices(IList<WinService> services);
        bool StopServices(IList<WinService> services);
        bool VerifyServiceState(WinService service,
            ServiceControllerStatus status);
        ServiceControllerStatus VerifyServiceState(WinService service);

        bool ServiceIsRegistered(WinService service);
        bool ChangeServiceState(WinService service,
            ServiceControllerStatus newState);
        void VerifyServicesAreRunning(IList<WinService> services);

        void ShutDown(IList<WinService> services);
    }
}
