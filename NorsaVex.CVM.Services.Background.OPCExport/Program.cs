/*
 * Hosts the OPC export service, either as a Windows service or, in console mode, directly in the
 * process. Run registers the export types in the Unity container, starts a WCF controller for the
 * named communication service, and wires that service's InitFinished and StartFinished events so
 * the plant manager is initialized first and attaches to events afterward. Stop disposes the admin
 * server and compression service instances held by the container.
 */
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Core.Tools;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using NorsaVex.CVM.Common.Core.BaseClasses;
using log4net;
using Unity;
using System;
using System.ServiceProcess;
using CommonServiceLocator;

namespace NorsaVex.CVM.Services.Background.OPCExport
{
    public class Program : BaseProgramInitializiation
    {
        private static readonly string eventLogSource = "Condition Monitor OPC Export Service";
        private IOPCExportPlantManager PlantManager;

        /// <summary>
        /// Each get resolves the named registration from the container again; Run uses it once to
        /// add the service to the controller and once more to hook its events.
        /// </summary>
        private ICommunicationService OPCExportCommunicationService
        {
            get
            {
                return container.Resolve<ICommunicationService>(GlobalConstants.OPCExportServiceName);
            }
        }

        public Program()
        {
            log = LogManager.GetLogger(GetType());
            log.Debug(eventLogSource + " Constructor");
        }

        /// <summary>
        /// In console mode Stop runs in the finally block, so cleanup happens even when Run throws;
        /// Run rethrows its own exceptions, and here they are only logged.
        /// </summary>
        private static void Main()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("OPCExportService_Main"))
            {
                if (!IsRunningAsConsole)
                {
                    using (var service = new BaseWindowsService(new Program(), eventLogSource))
                    {
                        log.Debug(eventLogSource + " Main");
                        ServiceBase.Run(service);
                    }
                }
                else
                {
                    var host = new Program();
                    try
                    {
                        host.Run();
                    }
                    catch (Exception ex)
                    {
                        log.Error("Main: An unexpected error occurred in the OPCExport server.", ex);
                    }
                    finally
                    {
                        host.Stop();
                    }
                }
            }
        }


        /// <summary>
        /// The order matters: types must be registered before the controller and plant manager are
        /// resolved, and both event handlers are attached before Controller.Run, so they are in
        /// place when the controller starts.
        /// </summary>
        public override void Run(params string[] args)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("Run"))
            {
                log.Debug("Starting OPCExportService");
                try
                {
                    log.Debug("Initializing");

                    RegisterToUnity();

                    Controller = new WcfServiceController(container, GlobalConstants.OPCExportServiceName);
                    Controller.AddServices(OPCExportCommunicationService);

                    PlantManager = container.Resolve<IOPCExportPlantManager>();

                    var OPCExportComService = container.Resolve<ICommunicationService>(GlobalConstants.OPCExportServiceName);
                    // Once the communication service reports that initialization is finished, the
                    // plant manager initializes every plant with a restart failure limit of 5.
                    OPCExportComService.InitFinished += (a, b) => PlantManager.Intialize(5);
                    OPCExportComService.StartFinished += (a, b) => PlantManager.AttachToEvents();

                    Controller.Run();

                    log.Debug("WCF Controller ready to process messages");

                    // In console mode Run blocks here until Enter is pressed, which keeps the
                    // process alive; otherwise Run returns right after the controller has started.
                    if (IsRunningAsConsole)
                    {
                        Console.WriteLine("OPCExport Service started.");

                        Console.WriteLine("Press enter to close");
                        Console.ReadLine();
                    }

                    log.Debug("OPCExport Service started.");

                }
                catch (Exception ex)
                {
                    const string exceptionMessage = "An unexpected error occurred in the OPCExport Host.";
                    log.Error(exceptionMessage, ex);

                    if (IsRunningAsConsole)
                    {
                        Console.WriteLine(exceptionMessage);
                        Console.WriteLine(ex);
                        Console.ReadLine();
                    }
                    // The exception is rethrown after logging, so the caller sees the failure.
                    throw;
                }
            }
        }

        public override void Stop()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("Stop"))
            {
                log.Debug("Stopping service");

                // Print goodbye message
                const string farewellMessage = "OPCExport Service Closed";
                log.Debug(farewellMessage);
                DisposeUnityInstance<IAdminServer>();
                DisposeUnityInstance<ICompressionService>();

                if (IsRunningAsConsole)
                    Console.WriteLine(farewellMessage);
            }
        }

        /// <summary>
        /// The config file watcher is created here and registered as a single instance, while the
        /// other interfaces are mapped to implementation types that the container resolves on
        /// request.
        /// </summary>
        private void RegisterToUnity()
        {
            //Program Abhängigkeiten registrieren
            container.RegisterType<IOPCAlarmReader, OPCAlarmReader>();

            var configFileWatcher = new ConfigurationFileWatcher<OpcExportConfiguration>(container, GlobalConstants.PathToOpcExportServiceConfigFile);
            container.RegisterInstance<IConfigurationFileWatcher<OpcExportConfiguration>>(configFileWatcher);

            container.RegisterType<IOPCPlantModel, OPCPlantModel>();
            container.RegisterType<Services.Background.OPCExport.Interfaces.IOPCExportTreeReader, OPCExportTreeReader>();
            container.RegisterType<IOPCExportPlantManager, OPCExportPlantManager>();
        }
    }
}
