/*
 * Registers one shared instance for each background-service interface in the Unity container when
 * the module is initialized: first the server-side wrappers, then the client proxies, and last two
 * clients that are added only when their configuration exists. RegisterInstance returns the same
 * object on every resolve, so all consumers of an interface share one wrapper. For the
 * ClientBase-derived ones, that also means one proxy and one lock.
 */
using NorsaVex.CVM.Common.BackgroundClients.Extensions;
using NorsaVex.CVM.Common.Core.BaseClasses;
using NorsaVex.CVM.Common.Core.Configuration;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using Unity;
using log4net;

namespace NorsaVex.CVM.Common.BackgroundClients
{
    public class BackgroundClientModule : BaseUnityContainerModule
    {
        private ILog log = LogManager.GetLogger(typeof(BackgroundClientModule));

        public override void Initialize(IUnityContainer container)
        {
            //Server
            log.DebugFormat("Initialize: Register IAdminServer in unity.");
            container.RegisterInstance<IAdminServer>(new AdminServer());

            container.RegisterInstance<IAdminServerConfig>(new AdminServerConfiguration());

            log.DebugFormat("Initialize: Register ILicenceService in unity.");
            // Uses the constructor that takes the container, rather than the parameterless one,
            // which fetches the container from the service locator.
            container.RegisterInstance<ILicenceService>(new LicenceServer(container));

            log.DebugFormat("Initialize: Register IMoDServer in unity.");
            container.RegisterInstance<IMoDServer>(new MoDServer());

            log.DebugFormat("Initialize: Register ITrafficLightsService in unity.");
            container.RegisterInstance<ITrafficLightsService>(new TrafficServiceClient(container));

            log.DebugFormat("Initialize: Register ICompressionService in unity.");
            container.RegisterInstance<ICompressionService>(new CompressionServiceClient(container));

            log.DebugFormat("Initialize: Register IAlarmServer in unity.");
            container.RegisterInstance<IAlarmServer>(new AlarmServer());

            //Client
            log.DebugFormat("Initialize: Register Client for IStatusService in unity.");
            // Client proxies are only constructed here; the ClientBase-derived ones open their
            // channel lazily on the first call.
            container.RegisterInstance<IStatusService>(new StatusServerClient());

            log.DebugFormat("Initialize: Register ISupervisorService in unity.");
            container.RegisterInstance<ISupervisorService>(new SuperVisorClient());

            log.DebugFormat("Initialize: Register ILogService in unity.");
            container.RegisterInstance<ILogService>(new LogAppenderServiceClient());

            log.DebugFormat("Initialize: Register WcfServiceControllerClient in unity.");
            // The string is the service name that ClientBase writes into its log messages for this
            // proxy.
            container.RegisterInstance<IWCFStartStopService>(new WCFServiceControllerClient("WCFServiceControllerClient"));

            // When the named configuration is missing, IOPCExportEventService stays unregistered,
            // so code resolving it must expect it to be absent.
            if (ConfigurationExists("OPCExportServiceClient"))
            {
                log.DebugFormat("Initialize: Register OpcExportEventclient in unity.");
                container.RegisterInstance<IOPCExportEventService>(new OpcExportEventClient());
            }
            if (ConfigurationExists("AlarmNotificationServiceClient"))
            {
                // Same guard as above, for IAlarmNotificationService; here the log line follows
                // the registration.
                container.RegisterInstance<IAlarmNotificationService>(new AlarmNotificationClient());
                log.DebugFormat("Initialize: Register AlarmNotificationClient in unity.");
            }
        }

    }
}
