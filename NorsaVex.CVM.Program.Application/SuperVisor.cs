using System;
using System.ComponentModel;
using System.Diagnostics;

namespace NorsaVex.CVM.Program.Application
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceProcess;
    using System.Threading.Tasks;
    using System.Timers;

    using global::NorsaVex.CVM.Common.Core.Configuration;
    using global::NorsaVex.CVM.Common.Core.Log;
    using global::NorsaVex.CVM.Common.Core.Tools;
    using global::NorsaVex.CVM.Services.Background.Shared.Interfaces;
    using global::NorsaVex.Common.Core.Interfaces;
    using global::NorsaVex.Common.Core.Tools;
    using log4net;
    using File = global::NorsaVex.Common.Core.Tools.File;

    /// <summary>
    /// The supervisor service that takes care about initializing and controlling all cvm services
    /// </summary>
    /// <seealso cref="global::NorsaVex.CVM.Services.Background.Shared.Interfaces.ISupervisorService"  hasSeen="true"/>
    /// <remarks>To my satisfaction of seen </remarks>
    public class SuperVisor : ISupervisorService
    {
        /// <summary>
        /// The Supervisor windows service manager used to manage all known win services
        /// </summary>
        private static readonly WinServiceManager winServiceManager = new WinServiceManager();

        /// <summary>
        /// The logger is per instance, but the timer, the manager and the controller host are
        /// static and shared by every instance.
        /// </summary>
        private readonly log4net.ILog log = LogManager.GetLogger(typeof(SuperVisor));

        /// <summary>
        /// The Name of the configuration file for the vibroService (Xml serialisied)
        /// </summary>
        private const string ServicesConfigFilename = "WinServices.xml";

        /// <summary>
        /// The Name of the configuration file for the CVM-Core (Xml serialisied)
        /// </summary>
        private const string CvmConfigFilename = "cvm.xml";

        /// <summary>
        /// A bare file name is resolved against the current working directory, which is not the
        /// program data folder that cvm.xml uses.
        /// </summary>
        private static readonly string ServicesConfigFilepath = ServicesConfigFilename;
        private static readonly string CvmConfigFilepath = Path.Combine(GlobalConstants.ProgramDataCVM, CvmConfigFilename);
        private static readonly IFile ServicesConfigFile = new File();
        private static readonly IFile CvmConfigFile = new File();

        /// <summary>
        /// Timer that checks if services are really running
        /// </summary>
        private static Timer serviceCheckTimer = null;

        /// <summary>
        /// Flag indicating if a service check is running right now
        /// </summary>
        private static bool serviceCheckIsRunning = false;

        /// <summary>
        /// Determines if the application is running as a console application
        /// </summary>
        private bool m_RunningInConsoleMode;

        /// <summary>
        /// An object used to synchronize threads.
        /// </summary>
        private static readonly object threadingSynchronization = new object();

        /// <summary>
        /// Flag indicating if the user shut-down the system
        /// </summary>
        private bool cvmTargetStateIsStarted = false;

        private static ServiceHost wcfControllerHorst = null;
        private static WcfServiceControllerHost wcfControllerService = null;
        
        #region Constructors

        /// <inheritdoc />
        public void Initialize(bool consoleMode)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("SuperVisor"))
            {
                log.Debug("Initialize a new instance of the SuperVisor.");
                m_RunningInConsoleMode = consoleMode;

                #region Get and Initialize the utilities

                // Load cvm.xml
                CvmConfig cvmConfig = this.ReadCvmConfig();
                // A missing or unreadable cvm.xml gives a default CvmConfig. When its flag
                // defaults to false, nothing is started and no controller or timer is created.
                cvmTargetStateIsStarted = cvmConfig.CvmTargetStateIsStarted;
                if (!cvmTargetStateIsStarted)
                {
                    Console.WriteLine("CVM Target State is: Stopped. Stopping now. Please check cvm.xml.");
                    return;
                }

                // The controller host has to exist before the services start, because
                // wcfControllerService.Start is called on it further down.
                InitializeServiceControllerWhenNeeded();

                if (this.m_RunningInConsoleMode)
                {
                    // Start the 'cvm main' application as a single process
                    StartConfiguredBackgroundServices();
                }
                else
                {
                    // Start the Services as configured
                    winServiceManager.StartServices(this.ReadServiceConfig());
                }
                wcfControllerService.Start();

                // Start the Timer to check if the Services are running
                InitializeServiceCheckTimer();
            }
            #endregion
        }

        #endregion

        #region Public Interface

        /// <inheritdoc />
        public bool StartCvmServices()
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("StartCvmServices"))
            {
                #endregion ThreadingContext
                log.Debug("Starting all CVM Services");
                
                // Save CVM state
                StoreCvmTargetStateToCvmConfig(isRunning: true);

                // Заставка запуска
                log.SystemStatus("------Start CVM v10 System-----");
                
                // This only creates the controller when none exists yet; after the first call the
                // same static host is reused.
                InitializeServiceControllerWhenNeeded();
                bool result = false;

                if (this.m_RunningInConsoleMode)
                {
                    // Start the 'cvm main' application as a single process
                    StartConfiguredBackgroundServices();
                    result = true;
                }
                else
                {
                    // Start the Services as configured
                    result = winServiceManager.StartServices(this.ReadServiceConfig());
                }

                // Start the Timer to check if the Services are running
                InitializeServiceCheckTimer();

                wcfControllerService.Start();

                return result;
            }
        }

        /// <summary>
        /// Each service is matched by its process name, so an already running process with the same
        /// name counts as started. When one Process.Start fails, the exception is rethrown and the
        /// services after it are not tried.
        /// </summary>
        private void StartConfiguredBackgroundServices()
        {
            ServicesConfig services = GetServiceConfigSection();
            // When the P64Services section is missing, or has another type, this does nothing.
            if (services == null)
            {
                return;
            }
                    
            foreach (ServiceEntry service in services.Services)
            {
                //Check if Service is already started
                if (Process.GetProcessesByName(service.Name).Any())
                {
                    log.DebugFormat("StartConfiguredBackgroundServices: Service {0} is already running.", service.Name);
                    Console.WriteLine($"Service {service.Name} is already running.");
                }
                else
                {
                    log.DebugFormat("StartConfiguredBackgroundServices: Start Service {0} at location {1}.", service.Name, service.Path);
                    Console.WriteLine($"Start Service {service.Name}.");
                    try
                    {
                        Process.Start(service.Path);
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("StartConfiguredBackgroundServices: Service {0} cannot be started.", service.Name);
                        log.ErrorFormat("StartConfiguredBackgroundServices: Exception message: {0}", e.Message);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Every process whose name matches is killed, whoever started it. When one kill fails it
        /// is logged and the others are still tried.
        /// </summary>
        private void StopConfiguredBackgroundServices()
        {
            ServicesConfig services = GetServiceConfigSection();
            if (services == null)
            {
                return;
            }

            foreach (ServiceEntry service in services.Services)
            {
                //Check if Service is already started
                Process[] serviceProzesses = Process.GetProcessesByName(service.Name);

                if (serviceProzesses.Any())
                {
                    foreach (Process process in serviceProzesses)
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception e)
                        {
                            log.Error("Error while killing processes", e);
                        }
                    }
                }
            }
        }

        private void StoreCvmTargetStateToCvmConfig(bool isRunning)
        {
            // Save CVM state
            cvmTargetStateIsStarted = isRunning;

            // A fresh CvmConfig is written, so any other settings in cvm.xml are replaced with
            // their defaults.
            CvmConfig cvmConfig = new CvmConfig
            {
                CvmTargetStateIsStarted = isRunning
            };
            WriteCvmConfig(cvmConfig);
        }


        /// <inheritdoc />
        public bool StopCvmServices()
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("StopCvmServices"))
            {
                #endregion ThreadingContext
                // In console mode true is stored here, not false, so a console stop leaves the
                // target state as started. Only in service mode is stopped recorded.
                StoreCvmTargetStateToCvmConfig(m_RunningInConsoleMode);
                
                return this.StopCvmServicesVolatile();

            }
        }

        /// <inheritdoc />
        public bool StopCvmServicesVolatile()
        {
            #region ThreadingContext
            // The target state is never written here, so Stop in service mode leaves the persisted
            // intent unchanged.
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("StopCvmServicesStateless"))
            {
                #endregion ThreadingContext

                //Заставка
                log.SystemStatus("------ Stop CVM v10 System -----");

                if (wcfControllerService != null)
                {
                    wcfControllerService.Stop();
                    // This waits with no timeout, one second per check; if a controlled service
                    // never reports stopped, the shutdown blocks here for good.
                    while (!wcfControllerService.AllServiecesStopped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                log.Debug("Stopping all CVM Services and writing state change to config file");

                // Remove the service check timer
                this.RemoveServiceCheckTimer();
                
                // Stop the Services as configured
                if (this.m_RunningInConsoleMode)
                {
                    StopConfiguredBackgroundServices();
                    return true;
                }

                // In service mode the list is read again from WinServices.xml, so any change to
                // the file since the start is used here.
                return winServiceManager.StopServices(this.ReadServiceConfig());
            }
        }

        /// <inheritdoc />
        bool ISupervisorService.CvmServicesStarted()
        {
            return this.cvmTargetStateIsStarted;
        }

        /// <inheritdoc />
        public void ChangeStartMode(string Service, WinServiceStartMode mode)
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("ChangeStartMode"))
            {
                #endregion ThreadingContext
                log.DebugFormat("Changing Startmode for {0} to {1}", Service, mode);
                IList<WinService> serviceList = this.ReadServiceConfig();
                // An unknown name, or a file that could not be read (an empty list), writes
                // nothing back.
                WinService service = serviceList.FirstOrDefault(item => item.ServiceName == Service);

                if (service != null)
                {
                    // Only WinServices.xml changes; the mode takes effect when this list is next
                    // passed to the manager.
                    service.ServiceStartType = this.ConvertToServiceStartMode(mode);
                    this.WriteServiceConfig(serviceList);
                }
            }
        }

        /// <inheritdoc />
        public void ChangeStartOrder(string serviceName, int order)
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("ChangeStartOrder"))
            {
                #endregion ThreadingContext
                log.DebugFormat("Changing StartOrder for {0} to {1}", serviceName, order);
                IList<WinService> serviceList = ReadServiceConfig();
                WinService service = serviceList.FirstOrDefault(item => item.ServiceName == serviceName);

                if (service != null)
                {
                    service.StartOrder = order;
                    WriteServiceConfig(serviceList);
                }
            }
        }

        /// <inheritdoc />
        public List<WinServiceInformation> GetServiceStates()
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("ChangeStartOrder"))
            {
                #endregion ThreadingContext
                log.Debug("Getting Service States.");
                IList<WinService> configuredEntries = this.ReadServiceConfig();
                ConcurrentBag<WinServiceInformation> retList = new ConcurrentBag<WinServiceInformation>();

                // The states are checked in parallel and collected in a ConcurrentBag, so the
                // order of the result is not the order in the configuration.
                Parallel.ForEach(configuredEntries, winService =>
                {
                    ServiceControllerStatus status = winServiceManager.VerifyServiceState(winService);

                    WinServiceInformation information = new WinServiceInformation();
                    information.ServiceName = winService.ServiceName;
                    information.DisplayName = winService.DisplayName;
                    // Every state other than Running, including StartPending and Paused, is
                    // reported as Stopped.
                    information.State = this.ConvertToWinServiceState(status);
                    information.StartMode = this.ConvertToWinServiceStartMode(winService.ServiceStartType);
                    information.StartOrder = winService.StartOrder;

                    retList.Add(information);
                });
                return retList.ToList();
            }
        }

        /// <inheritdoc />
        public bool ServiceCheckActive()
        {
            // Always false in console mode, because no timer is created there.
            return serviceCheckTimer != null && serviceCheckTimer.Enabled;
        }

        /// <inheritdoc />
        public void SetServiceCheck(bool newState)
        {
            if (newState)
            {
                InitializeServiceCheckTimer();
            }
            else
            {
                this.RemoveServiceCheckTimer();
            }
        }

        #endregion

        private void InitializeServiceControllerWhenNeeded()
        {
            // The check tests the host field, and only the code shown here assigns both fields, so
            // they are set together.
            if (wcfControllerHorst == null)
            {
                wcfControllerService = new WcfServiceControllerHost();
                wcfControllerService.AddControlledServices(this.ReadServiceConfig());

                // Create a ServiceHost for the controller service instance.
                wcfControllerHorst = new ServiceHost(wcfControllerService);

                // Single mode is needed because the host was given an existing instance.
                wcfControllerHorst.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
                // This static flag is set before the host opens, so the controller sees the mode
                // from its first call on.
                WcfServiceControllerHost.RunningInConsolMode = this.m_RunningInConsoleMode;
                wcfControllerHorst.Open();

                wcfControllerService.Run();
            }
        }

        #region Timer Event Handling

        /// <summary>
        /// Handles the Elapsed event of the serviceCheckTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs" /> instance containing the event data.</param>
        private void ServiceCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("ServiceCheckTimer_Elapsed"))
            {
                #endregion ThreadingContext
                // Do not allow another thread to run to avoid overwhelming the system resources.
                if (!serviceCheckIsRunning)
                {
                    try
                    {
                        serviceCheckIsRunning = true;
                        winServiceManager.VerifyServicesAreRunning(this.ReadServiceConfig());
                    }
                    catch (Exception exception)
                    {
                        log.Error("An unexpected error occured while making sure that all services are running.", exception);
                    }
                    finally
                    {
                        serviceCheckIsRunning = false;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the service check timer.
        /// </summary>
        private void InitializeServiceCheckTimer()
        {
            lock (threadingSynchronization)
            {
                // Remove the service check timer
                this.RemoveServiceCheckTimer();

                /*In case of a CmdLine Service supervisor it does not nessesary*/
                if (this.m_RunningInConsoleMode)
                {
                    // In console mode the timer has already been removed above and no new one is
                    // made.
                    return;
                }

                //The serivceCheckTimer is used to start servives especially pre and post services automaticly
                if (serviceCheckTimer == null)
                {
                    serviceCheckTimer = new Timer
                    {
                        Interval = double.Parse(ConfigurationManager.AppSettings["ServiceCheckInterval"])
                    };
                    serviceCheckTimer.Elapsed += this.ServiceCheckTimer_Elapsed;
                    serviceCheckTimer.Start();
                }
            }
        }
        #endregion

        #region Конфигурационная информация

        private static ServicesConfig GetServiceConfigSection()
        {
            return ConfigurationManager.GetSection("P64Services") as ServicesConfig;
        }

        /// <summary>
        /// Reads the service configuration file
        /// </summary>
        /// <returns>The loaded microservice configuration</returns>
        private IList<WinService> ReadServiceConfig()
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("ReadServiceConfig"))
            {
                #endregion ThreadingContext
                try
                {
                    IList<WinService> serviceList =
                        ServicesConfigFile.ReadAllBytes(ServicesConfigFilepath).ToObj<List<WinService>>();
                    // An empty list is logged and still returned, so callers go on with no
                    // services.
                    if (!serviceList.Any())
                    {
                        log.Error("The loaded WinServices.xml file does not contain any service definitions.");
                        log.Error("Please verify whether the correct file exists under the path <" +
                                  ServicesConfigFilepath + ">");
                    }

                    return serviceList;
                }
                catch (Exception exception)
                {
                    log.Error("Error while reading WinServices.xml ", exception);
                    log.Error("Please verify whether the correct file exists under the path <" +
                              ServicesConfigFilepath + ">");
                    // A read failure gives an empty list; ChangeStartOrder and ChangeStartMode
                    // find no service in it and write nothing back.
                    return new List<WinService>();
                }

            }
        }

        /// <summary>
        /// Reads the vibro service configuration file
        /// </summary>
        /// <returns>The loaded vibro service configuration</returns>
        private CvmConfig ReadCvmConfig()
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("ReadCvmConfig"))
            {
                #endregion ThreadingContext
                try
                {
                    return CvmConfigFile.ReadAllBytes(CvmConfigFilepath).ToObj<CvmConfig>();
                }
                catch (Exception exception)
                {
                    log.Error("Error while reading cvm.xml ", exception);
                    log.Error("Please verify whether the correct file exists under the path <" + CvmConfigFilepath + ">");
                    return new CvmConfig();
                }

            }
        }
        #endregion

        /// <summary>
        /// Removes the service check timer, if the timer exists
        /// </summary>
        private void RemoveServiceCheckTimer()
        {
            lock (threadingSynchronization)
            {
                if (serviceCheckTimer != null)
                {
                    serviceCheckTimer.Stop();
                    // The handler is unhooked before the timer is disposed, so a stopped timer
                    // keeps no reference to this instance.
                    serviceCheckTimer.Elapsed -= this.ServiceCheckTimer_Elapsed;
                    serviceCheckTimer.Dispose();
                    serviceCheckTimer = null;
                }
            }
        }

        /// <summary>
        /// Converts the service controller status to win service state .
        /// </summary>
        /// <param name="controllerStatus">The service controller status to convert.</param>
        /// <returns>Win service state equivalent to <paramref name="controllerStatus" />; otherwise; <see cref="WinServiceState.Stopped" />.</returns>
        private WinServiceState ConvertToWinServiceState(ServiceControllerStatus controllerStatus)
        {
            switch (controllerStatus)
            {
                case ServiceControllerStatus.Stopped:
                    return WinServiceState.Stopped;

                case ServiceControllerStatus.Running:
                    return WinServiceState.Running;

                default:
                    log.Debug("Unkown ControllerStatus: " + controllerStatus);
                    return WinServiceState.Stopped;
            }
        }

        /// <summary>
        /// Converts a value from the wcf <see cref="WinServiceStartMode" /> to a <see cref="ServiceStartMode" />.
        /// </summary>
        /// <param name="state">The state to convert.</param>
        /// <returns>The converted status.</returns>
        /// <remarks>to my satisfaction seen</remarks>
        private ServiceStartMode ConvertToServiceStartMode(WinServiceStartMode state)
        {
            switch (state)
            {
                case WinServiceStartMode.Automatic:
                    return ServiceStartMode.Automatic;

                case WinServiceStartMode.Disabled:
                    return ServiceStartMode.Disabled;

                case WinServiceStartMode.Manual:
                    return ServiceStartMode.Manual;

                default:
                    log.Debug("Unkown ServiceStartMode: " + state);
                    // Unknown values map to Disabled, so a bad value from a client turns the
                    // service off and does not leave it as it was.
                    return ServiceStartMode.Disabled;
            }
        }

        /// <summary>
        /// Converts a <see cref="ServiceStartMode" /> to a <see cref="WinServiceStartMode" />.
        /// </summary>
        /// <param name="startMode">The controller start mode to convert</param>
        /// <returns><see cref="WinServiceStartMode" /> according to the passed Controller mode</returns>
        /// <remarks>to my satisfaction seen</remarks>
        private WinServiceStartMode ConvertToWinServiceStartMode(ServiceStartMode startMode)
        {
            switch (startMode)
            {
                case ServiceStartMode.Automatic:
                    return WinServiceStartMode.Automatic;

                case ServiceStartMode.Disabled:
                    return WinServiceStartMode.Disabled;

                case ServiceStartMode.Manual:
                    return WinServiceStartMode.Manual;

                default:
                    log.Debug("Unkown ServiceStartMode: " + startMode);
                    return WinServiceStartMode.Disabled;
            }
        }

        /// <summary>
        /// Writes the service configuration to the file system
        /// </summary>
        /// <param name="dataToWrite">The data to write to the file.</param>
        private void WriteServiceConfig(IList<WinService> dataToWrite)
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("WriteServiceConfig"))
            {
                #endregion ThreadingContext
                try
                {
                    ServicesConfigFile.WriteAllBytes(ServicesConfigFilepath, dataToWrite.ToBytes());
                }
                catch (Exception exception)
                {
                    // Write errors are logged and then dropped; the caller cannot tell that the
                    // change was not saved.
                    log.Error("Could not save Services Config", exception);
                }

            }
        }

        /// <summary>
        /// Writes the configuration to the file system
        /// </summary>
        /// <param name="dataToWrite">The data to write.</param>
        private void WriteCvmConfig(CvmConfig dataToWrite)
        {
            #region ThreadingContext
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("WriteCvmConfig"))
            {
                #endregion ThreadingContext
                try
                {
                    // Write errors are dropped here too, so the in-memory flag can differ from
                    // what is on disk.
                    CvmConfigFile.WriteAllBytes(CvmConfigFilepath, dataToWrite.ToBytes());
                }
                catch (Exception exception)
                {
                    log.Error("Could not save Cvm Config", exception);
                }

            }
        }

    }
}
