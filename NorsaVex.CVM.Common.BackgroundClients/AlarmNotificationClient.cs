/*
 * Forwards alarm and setup change events to the alarm notification service, but only while three
 * conditions hold: a licence check passes, a periodic ping has succeeded, and the watched
 * configuration file marks the email service active. The constructor subscribes to both events,
 * starts a ten-second ping timer and begins loading the configuration file on a background task.
 * Every later change to that file sets IsActive and subscribes or unsubscribes the handlers.
 * IsActive, isConnected and hasLicence are plain fields, written from the timer, the watcher task
 * and event handlers without locking.
 */
namespace NorsaVex.CVM.Common.BackgroundClients
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using NorsaVex.CVM.Common.Core.AlarmNotification;
    using NorsaVex.CVM.Common.Core.Interfaces;
    using NorsaVex.CVM.Common.Core.Tools;
    using NorsaVex.CVM.Common.Domain.Arguments;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;
    using CommonServiceLocator;
    using Unity;

    public class AlarmNotificationClient :
                        ClientBase<AlarmNotificationServiceClient.AlarmNotificationServiceClient>,
                        IAlarmNotificationService
    {
        /// <summary>
        /// Each service below is resolved from this container on every access rather than being
        /// stored.
        /// </summary>
        private readonly IUnityContainer container;

        /// <summary>
        /// One day; a licence that is already valid is rechecked only after this long.
        /// </summary>
        private readonly TimeSpan checkInterval = new TimeSpan(1, 0, 0, 0);

        /// <summary>
        /// Starts at construction time, so even a valid licence waits a full interval before its
        /// first recheck.
        /// </summary>
        private DateTime lastLicenseCheck = DateTime.UtcNow;

        private IEventAggregator EventAggregator => container.Resolve<IEventAggregator>();

        private ILicenceService LicenceClient => container.Resolve<ILicenceService>();

        /// <summary>
        /// False until a check returns FoundValidLicence. While it stays false, every alarm or
        /// setup event triggers a new check.
        /// </summary>
        private bool hasLicence;

        private const string validLicenseFound =
            "Found valid licence information for A&E Notification Service.";

        /// <summary>
        /// Set by the timer's PingPong handler: true when the ping call does not throw, false when
        /// it does.
        /// </summary>
        private bool isConnected;

        private readonly System.Timers.Timer connectionCheckTimer;

        private IConfigurationProvider<AlarmNotificationConfigurationContainer> NotificationConfigurationProvider =>
            container.Resolve<IConfigurationProvider<AlarmNotificationConfigurationContainer>>();

        private IConfigurationFileWatcher<AlarmNotificationConfigurationContainer> FileWatcher { get; set; }

        /// <summary>
        /// False until the configuration is first loaded, so pings and forwarding calls do nothing
        /// until then.
        /// </summary>
        private bool IsActive { get; set; }

        /// <summary>
        /// Without a licence, each call asks the licence service. With one, it asks again only when
        /// more than checkInterval has passed. Example: a check succeeds at 08:00, so events until
        /// 08:00 the next day skip the service call.
        /// </summary>
        private void ValidateLicense()
        {
            try
            {
                if (!hasLicence)
                {
                    hasLicence =
                        LicenceClient.CheckLicence(GlobalConstants.AlarmNotificationServiceName,
                            LicenceCheckType.Yes) == LicenceStatus.FoundValidLicence;

                    lastLicenseCheck = DateTime.UtcNow;

                    if (hasLicence)
                    {
                        log.Error(validLicenseFound);
                    }
                }
                else if ((DateTime.UtcNow - lastLicenseCheck) > checkInterval)
                {
                    // If this throws, hasLicence keeps its old value and lastLicenseCheck is not
                    // advanced, so the next event tries again.
                    hasLicence = LicenceClient.CheckLicence(GlobalConstants.AlarmNotificationServiceName, LicenceCheckType.Yes) == LicenceStatus.FoundValidLicence;
                    lastLicenseCheck = DateTime.UtcNow;
                }
            }
            catch (Exception e)
            {
                log.Error("Error while getting licence information", e);
            }
        }

        public AlarmNotificationClient()
            : this(ServiceLocator.Current.GetInstance<IUnityContainer>())
        {
        }

        public AlarmNotificationClient(IUnityContainer container)
            : base(GlobalConstants.AlarmNotificationServiceName)
        {
            this.container = container;
            isConnected = false;

            // The handlers are attached before any configuration is read; the first file load then
            // subscribes or unsubscribes them again according to ServiceIsActive.
            EventAggregator.Subscribe<AlarmChangedArg>(this, OnAlarmChanged);
            EventAggregator.Subscribe<SetupChangedArg>(this, OnSetupChanged);

            connectionCheckTimer = new System.Timers.Timer();
            connectionCheckTimer.Elapsed += PingPong;
            connectionCheckTimer.Interval = 10000; // 10 seconds
            connectionCheckTimer.Start();
            // Runs one ping at once instead of waiting for the first tick. IsActive is still false
            // here, so no client call is made and isConnected becomes true.
            PingPong(null, null);
            CheckForFile();
        }

        private void CheckForFile()
        {
            // Runs off the constructor's thread so that a missing or unreadable file does not
            // block construction.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(500);
                    // The watcher is created only once, so retries reuse it.
                    if (FileWatcher == null)
                    {
                        FileWatcher = new ConfigurationFileWatcher<AlarmNotificationConfigurationContainer>(container, GlobalConstants.PathToAlarmNotificationConfigFile);
                    }
                    // On a retry the watcher already exists and has the handler: it is detached
                    // first, so it is attached once.
                    FileWatcher.ConfigurationFileChanged -= FileWatcherOnConfigurationFileChanged;
                    FileWatcher.ConfigurationFileChanged += FileWatcherOnConfigurationFileChanged;
                    // Applies the current file contents immediately, without waiting for the first
                    // change notification.
                    FileWatcherOnConfigurationFileChanged(NotificationConfigurationProvider.LoadConfiguration());
                }
                catch (Exception e)
                {
                    log.Error("Failed to register file changes. Retrying...", e);
                    // Starts a new task, so a failure is retried about every half second until the
                    // watcher registers and the file loads.
                    CheckForFile();
                }
            });
        }

        private void FileWatcherOnConfigurationFileChanged(AlarmNotificationConfigurationContainer configuration)
        {
            // IsActive is set before the handlers change, so forwarding and pings follow the file
            // even if subscribing fails.
            IsActive = configuration.EmailConfiguration.ServiceIsActive;
            if (IsActive)
            {
                EventAggregator.Subscribe<AlarmChangedArg>(this, OnAlarmChanged);
                EventAggregator.Subscribe<SetupChangedArg>(this, OnSetupChanged);
            }
            else
            {
                EventAggregator.UnSubscribe<AlarmChangedArg>(this);
                EventAggregator.UnSubscribe<SetupChangedArg>(this);
            }
        }

        /// <summary>
        /// The subscriptions are removed and the connection check timer is stopped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            EventAggregator.UnSubscribe<AlarmChangedArg>(this);
            EventAggregator.UnSubscribe<SetupChangedArg>(this);
            connectionCheckTimer.Dispose();
            base.Dispose(disposing);
        }

        private void OnAlarmChanged(
            AlarmChangedArg eventArg)
        {

            ValidateLicense();
            // Both flags must hold, and ChangedAlarms checks IsActive as well, so an event is
            // forwarded only when all three conditions are met.
            if (hasLicence && isConnected)
            {
                ChangedAlarms(eventArg.DatabaseName, eventArg.AlarmIdList);
            }
        }

        private void OnSetupChanged(
            SetupChangedArg eventArg)
        {
            ValidateLicense();
            if (hasLicence && isConnected)
            {
                ChangedSetup(eventArg.DatabaseName);
            }
        }

        protected override AlarmNotificationServiceClient.AlarmNotificationServiceClient CreateClient()
        {
            return new AlarmNotificationServiceClient.AlarmNotificationServiceClient();
        }

        /// <summary>
        /// Timer handler: turns the outcome of the ping into the isConnected flag that gates event
        /// forwarding.
        /// </summary>
        public void PingPong(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                PingPong();
                isConnected = true;
            }
            catch (Exception ex)
            {
                log.Warn("Pinging Alarm Notification Host failed.", ex);
                // The failure is logged as a warning, and forwarding stays blocked until a later
                // tick succeeds.
                isConnected = false;
            }
        }

        public void PingPong()
        {
            if (IsActive)
            {
                ExecuteActionOnClient(c => c.PingPong());
            }
        }

        #region MEthods

        public void ChangedAlarms(
            string plant, List<int> alarmIds)
        {
            if (IsActive)
            {
                ExecuteActionOnClient(c => c.ChangedAlarms(plant, alarmIds));
            }
        }

        public void ChangedSetup(
            string plant)
        {
            if (IsActive)
            {
                ExecuteActionOnClient(c => c.ChangedSetup(plant));
            }
        }

        public Task ChangedAlarmsAsync(string plant, List<int> alarmIds)
        {
            // Only the synchronous ChangedAlarms path is available through this client.
            throw new NotSupportedException();
        }

        #endregion
    }
}
