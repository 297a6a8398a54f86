/*
 * Starts, stops and checks Windows services described by WinService entries. The list operations
 * go through ChangeServiceStates, which orders services by StartOrder (ascending to start,
 * descending to stop) and calls ChangeServiceState for each registered one. ChangeServiceState
 * issues the command, then polls VerifyServiceState until the target state is reached or a
 * 30-second limit passes. Each check opens its own ServiceController through
 * FindServiceController, which returns null for unknown service names, and disposes it afterwards.
 * Every public method except ShutDown pushes its name onto the log4net method context stack for
 * the duration of the call.
 */
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using log4net.Core;

namespace NorsaVex.CVM.Common.Core.Tools
{
    public class WinServiceManager : IWinServiceManager
    {
        #region interface implementation
        readonly ILog log = LogManager.GetLogger(typeof(WinServiceManager));

        /// <summary>
        /// Starts the services.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns></returns>
        public bool StartServices(IList<WinService> services)
        {
            // The pushed name stays on the log4net context stack until the using block disposes
            // it, so nested calls show the whole method chain in their log entries.
            using (ThreadContext.Stacks[LogConstants.Method].Push("StartServices"))
            {
                // Only services with the Automatic start type are started; services with any other
                // start type are left alone.
                return ChangeServiceStates(services.Where(service => service.ServiceStartType == ServiceStartMode.Automatic).ToList(),
                    ServiceControllerStatus.Running);
            }
        }

        /// <summary>
        /// Stops the services.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns></returns>
        public bool StopServices(IList<WinService> services)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("StopServices"))
            {
                // Stops only Automatic services, in descending StartOrder; ShutDown by contrast
                // stops every listed service.
                return ChangeServiceStates(services.Where(service => service.ServiceStartType == ServiceStartMode.Automatic).ToList(),
                           ServiceControllerStatus.Stopped);
            }
        }

        /// <summary>
        /// Verifies the state of the service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        public bool VerifyServiceState(WinService service, ServiceControllerStatus status)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("VerifyServiceState"))
            {
                // A new controller per call reads the current status, because a ServiceController
                // caches its status until it is refreshed.
                using (var serviceController = FindServiceController(service))
                {
                    if (serviceController == null)
                        return false;
                    return serviceController.Status == status;
                }
            }
        }

        /// <summary>
        /// Verifies the state of the service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <returns></returns>
        public ServiceControllerStatus VerifyServiceState(WinService service)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("VerifyServiceState"))
            {
                using (var serviceController = FindServiceController(service))
                {
                    // An unregistered service reports Stopped, so callers cannot tell it from a
                    // registered stopped service; ServiceIsRegistered makes that distinction.
                    if (serviceController == null)
                        return ServiceControllerStatus.Stopped;
                    return serviceController.Status;
                }
            }
        }

        /// <summary>
        /// Verifies whether service is registered.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <returns></returns>
        public bool ServiceIsRegistered(WinService service)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ServiceIsRegistered"))
            {
                using (var serviceController = FindServiceController(service))
                {
                    if(serviceController != null)
                        return true;
                    // Logs the display name first and the service name in parentheses.
                    log.DebugFormat("Could not find service {1}({0}) ", service.ServiceName, service.DisplayName);
                    return false;
                }
            }
        }

        /// <summary>
        /// Changes the state of the service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="newState">New state.</param>
        /// <returns></returns>
        public bool ChangeServiceState(WinService service, ServiceControllerStatus newState)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ChangeServiceState"))
            {
                if (ServiceIsRegistered(service))
                {
                    using (var serviceController = FindServiceController(service))
                    {
                        try
                        {
                            // Start or Stop is issued only when the service is not already in the
                            // target state. Any target other than Running is treated as a stop
                            // request.
                            if (newState == ServiceControllerStatus.Running)
                            {
                                if (serviceController.Status != ServiceControllerStatus.Running)
                                    serviceController.Start();
                            }
                            else
                            {
                                if (serviceController.Status != ServiceControllerStatus.Stopped)
                                    serviceController.Stop();
                            }

                            // Polls every 100 ms for up to 30 seconds, and each poll opens a fresh
                            // controller through VerifyServiceState. One last check after the
                            // deadline decides the result.
                            DateTime waitUntil = DateTime.UtcNow.AddSeconds(30);
                            while (waitUntil > DateTime.UtcNow)
                            {
                                if (VerifyServiceState(service, newState))
                                {
                                    return true;
                                }
                                System.Threading.Thread.Sleep(100);
                            }
                            return VerifyServiceState(service, newState);
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from Start, Stop or the polling are logged here and end
                            // in the false return below instead of propagating.
                            log.Error(string.Format("Could not change service {0} to state {1}", service.ServiceName, newState), ex);
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Verifies the services are running.
        /// </summary>
        /// <param name="services">The services.</param>
        public void VerifyServicesAreRunning(IList<WinService> services)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("VerifyServicesAreRunning"))
            {
                foreach (var service in services)
                {
                    if (service.ServiceStartType == ServiceStartMode.Automatic)
                    {
                        bool isInRunningState = VerifyServiceState(service, ServiceControllerStatus.Running);
                        // StartPending counts as acceptable, so a service that is still starting
                        // is not restarted. Each state check opens its own controller, so the
                        // status can change between the two reads.
                        bool isInStartpendingState = VerifyServiceState(service, ServiceControllerStatus.StartPending);
                        log.DebugFormat("Check if service {0} is in running state: {1}", service.DisplayName, isInRunningState);

                        if (!isInRunningState && !isInStartpendingState)
                        {
                            log.ErrorFormat("The Service {0} is not running, but it should. Trying to restart.",
                                service.ServiceName);

                            // If the service reached Running in the meantime, ChangeServiceState
                            // skips the Start call but still waits for the state.
                            if (this.ChangeServiceState(service, System.ServiceProcess.ServiceControllerStatus.Running))
                            {
                                var str = string.Format("Successfully (re-)started service {0}", service.ServiceName);
                                this.log.Error(str);
                            }
                            else
                            {
                                var str = string.Format("Could not (re-)start service {0}", service.ServiceName);
                                this.log.Error(str);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shuts down the specified services.
        /// </summary>
        /// <param name="services">The services.</param>
        public void ShutDown(IList<WinService> services)
        {
            // Unlike StopServices, this stops every listed service regardless of start type, in
            // descending StartOrder, and ignores the overall result.
            ChangeServiceStates(services, ServiceControllerStatus.Stopped);
        }

        /// <summary>
        /// Changes the service states.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="newState">The new state.</param>
        /// <returns></returns>
        private bool ChangeServiceStates(IList<WinService> services, ServiceControllerStatus newState)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ChangeServiceStates"))
            {
                // OrderBy and OrderByDescending are both stable, so services with equal StartOrder
                // keep their list order in either direction.
                var orderedServiceList = services.OrderBy(service => service.StartOrder);

                if (newState == ServiceControllerStatus.Stopped)
                {
                    orderedServiceList = services.OrderByDescending(service => service.StartOrder);
                }

                bool returnCode = true;

                foreach (var service in orderedServiceList)
                {
                    // If we have routers that are not registered on this computer, but are registered in the CVM-Service list (CvM XML) anyway, we want to ignore this and not mark 
                    // the entire if as failed. So usually ChangeServiceStates should return true, not false!
                    log.DebugFormat("Changing {0} to state {1}",service.ServiceName, newState);
                    // Example: with three services where one is unregistered, one changes and one
                    // fails, the method returns false because only the failure lowers the combined
                    // result.
                    bool result = true;
                    if (this.ServiceIsRegistered(service))
                    {
                        
                        result = this.ChangeServiceState(service, newState);
                        if (result)
                        {
                            var changedServiceMessage = string.Format("Successfully changed Service {0} to state {1}",
                                service.ServiceName, newState);
                            this.log.Debug(changedServiceMessage);
                            System.Console.WriteLine(changedServiceMessage);
                        }
                        else
                        {
                            var failedServiceMessage = string.Format("Failed to change Service {0} to state {1}",
                                service.ServiceName, newState);
                            this.log.Debug(failedServiceMessage);
                            System.Console.WriteLine(failedServiceMessage);
                        }
                    }
                    returnCode &= result;
                }

                return returnCode;
            }
        }

        /// <summary>
        /// Constructing a ServiceController does not check the name. Reading Status throws
        /// InvalidOperationException for an unknown service, and that is turned into a null return
        /// after the controller is disposed. The caller owns a returned controller, and every
        /// caller here disposes it with using.
        /// </summary>
        private ServiceController FindServiceController(WinService service)
        {
            // the string is the service NAME - not the display name
            var serviceController = new ServiceController(service.ServiceName);
            try
            {
                var status = serviceController.Status;
            }
            catch (InvalidOperationException)
            {
                serviceController.Dispose();
                return null;
            }
            return serviceController;
        }
        #endregion
    }
}
