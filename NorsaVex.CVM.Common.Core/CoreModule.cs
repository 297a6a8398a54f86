/*
 * Registers the core assembly's shared services in a Unity container when a module loader calls
 * Initialize. Services registered with RegisterInstance are built here once, so every resolve
 * returns that same object; those registered with RegisterType are built by Unity on each resolve.
 * Two configuration providers, for OPC export and alarm notification, each get the container and a
 * fixed config file path and are registered under their generic interface. The performance
 * counters start initializing on a background task.
 */
namespace NorsaVex.CVM.Common.Core
{
	using System.Diagnostics;
	using System.Threading.Tasks;

	using NorsaVex.Common.Core.Interfaces;
	using NorsaVex.Common.Core.Tools;
	using NorsaVex.CVM.Common.Core.AlarmNotification;
	using NorsaVex.CVM.Common.Core.Configuration;
	using NorsaVex.CVM.Common.Core.Interfaces;
	using NorsaVex.CVM.Common.Core.Timeout;
	using NorsaVex.CVM.Common.Core.Tools;

	using log4net;

	using Unity;

	/// <summary>
	/// Module that contains all registration of the common components of the core assembly.
	/// </summary>
	public class CoreModule : IModule
	{
		#region Static Fields

		/// <summary>
		/// The log.
		/// </summary>
		private static ILog log = LogManager.GetLogger(typeof(CoreModule));

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Initialize the interfaces, implementation and events for the Unity container
		/// </summary>
		/// <param name="container">
		/// The Unity container.
		/// </param>
		public void Initialize(IUnityContainer container)
		{
			log.Debug("Initialize: Initialize the modules from the core component.");
			container.RegisterInstance<ITimeoutProvider>(new TimeoutProvider());

			PerformanceCounters performanceCounters = new PerformanceCounters();
			// Initialization runs on a background task while the object is registered at once, so
			// it may be resolved before its counters are ready.
			Task.Factory.StartNew(performanceCounters.InitializeAllPerformanceCounters);
			container.RegisterInstance<IPerformanceCounter>(performanceCounters);

			container.RegisterInstance<IFile>(new File());

			container.RegisterInstance<IRegistryReader>(new RegistryReader());

			container.RegisterType<IMachineStateNamesReader, MachineStateNamesReader>();

			container.RegisterType<ITaskFactory, Tools.TaskFactory>();

			// OPC Export
			var opcExportConfigurationProvider =
				new ConfigurationProvider<OpcExportConfiguration>(
					container, 
					GlobalConstants.PathToOpcExportServiceConfigFile);
			container.RegisterInstance<IConfigurationProvider<OpcExportConfiguration>>(opcExportConfigurationProvider);

			// Alarm Notification
			var alarmNotificationConfigurationProvider =
				new ConfigurationProvider<AlarmNotificationConfigurationContainer>(
					container, 
					GlobalConstants.PathToAlarmNotificationConfigFile);
			container.RegisterInstance<IConfigurationProvider<AlarmNotificationConfigurationContainer>>(
				alarmNotificationConfigurationProvider);

			// Registered as a type, so each ConfigurationFileWatcher that resolves it gets its own
			// watcher instance.
			container.RegisterType<IFileWatcher, FileWatcher>();
		}

		#endregion
	}
}
