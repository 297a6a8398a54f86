/*
 * Subscribes to alarm, setup and new-scalar events, forwards each one to the OPC export service,
 * and keeps two flags that gate the forwarding: a licence flag that ValidateLicense refreshes
 * before each event and a connection flag that PingPong sets every 10 seconds. The event handlers
 * read both flags, so a change is sent only when the latest licence check and the latest ping both
 * succeeded. Dispose takes the timer out of use before it removes the subscriptions and releases
 * the base client.
 */
namespace NorsaVex.CVM.Common.BackgroundClients
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NorsaVex.CVM.Common.Core.Interfaces;
    using NorsaVex.CVM.Common.Core.Tools;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.Arguments;
    using NorsaVex.CVM.Common.Domain.Extensions;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;
    using CommonServiceLocator;
    using Unity;

    /// <summary>
    /// Forwards alarm, setup and new scalar measurement changes to the OPC export service while it
    /// is licensed and answering pings.
    /// </summary>
    public class OpcExportEventClient : ClientBase<OPCExportEventServiceClient.OPCExportEventServiceClient>,
                                        IOPCExportEventService
    {
        /// <summary>
        /// The event aggregator and licence service are resolved from this container on every
        /// access, so a replaced registration takes effect at once.
        /// </summary>
        private readonly IUnityContainer container;

        private const string validLicenseFound =
            "Found valid licence information for Opc Export.";

        /// <summary>
        /// Once a licence is found, it is checked again only after more than this has passed: a
        /// licence found 23 hours ago is reused, and one found 25 hours ago is checked again.
        /// </summary>
        private readonly TimeSpan checkInterval = new TimeSpan(1, 0, 0, 0);

        private DateTime lastLicenseCheck = DateTime.UtcNow;

        private readonly System.Timers.Timer connectionCheckTimer;

        /// <summary>
        /// While this is false, every event asks the licence service again, so an unlicensed
        /// installation pays for one licence call per event.
        /// </summary>
        private bool hasOpcExportLicence;

        /// <summary>
        /// Only PingPong sets this, so it stays false until the first ping in the constructor
        /// succeeds.
        /// </summary>
        private bool isConnected;

        private IEventAggregator EventAggregator => container.Resolve<IEventAggregator>();

        private ILicenceService LicenceClient => container.Resolve<ILicenceService>();

        /// <summary>
        /// Takes the container from the global service locator, which must be set up before this
        /// client is built.
        /// </summary>
        public OpcExportEventClient()
            : this(ServiceLocator.Current.GetInstance<IUnityContainer>()) 
        { }

        /// <summary>
        /// If the licence service throws, the error is logged and both the flag and the last check
        /// time keep their values, so the next event tries again.
        /// </summary>
        private void ValidateLicense()
        {
            try
            {
                if (!hasOpcExportLicence)
                {
                    hasOpcExportLicence =
                        LicenceClient.CheckLicence(
                                GlobalConstants.OPCExportServiceName,
                                LicenceCheckType.Yes) == 
                        LicenceStatus.FoundValidLicence;
                    lastLicenseCheck = DateTime.UtcNow;

                    if (hasOpcExportLicence)
                    {
                        log.Error(validLicenseFound);
                    }
                }
                else if ((DateTime.UtcNow - lastLicenseCheck) > checkInterval)
                {
                    // A recheck can set the flag back to false, which stops forwarding until a
                    // later check finds the licence again.
                    hasOpcExportLicence = 
                        LicenceClient.CheckLicence(
                            GlobalConstants.OPCExportServiceName, 
                            LicenceCheckType.Yes) == 
                        LicenceStatus.FoundValidLicence;
                    lastLicenseCheck = DateTime.UtcNow;
                }
            }
            catch (Exception e)
            {
                log.Error("Error while getting licence information", e);
            }
        }

        /// <summary>
        /// Events can arrive before the first ping finishes, and they are dropped because
        /// isConnected is still false.
        /// </summary>
        public OpcExportEventClient(IUnityContainer container)
            : base("NorsaVex.CVM.Services.Background.OPCExport.OPCExportComService.")
        {
            this.container = container;

            EventAggregator.Subscribe<AlarmChangedArg>(this, OnAlarmChanged);
            EventAggregator.Subscribe<SetupChangedArg>(this, OnSetupChanged);
            EventAggregator.Subscribe<AddedScalarEntitiesArg>(this, OnScalarsAdded);

            connectionCheckTimer = new System.Timers.Timer();
            connectionCheckTimer.Elapsed += ConnectionCheckElapsed;
            connectionCheckTimer.Interval = 10000; // 10 seconds
            connectionCheckTimer.Start();
            // The first ping runs at once; the timer repeats it every 10 seconds.
            PingPong();
        }

        /// <summary>
        /// The timer raises this on a thread-pool thread, so a ping can run at the same time as an
        /// event handler that reads isConnected.
        /// </summary>
        private void ConnectionCheckElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            PingPong();
        }

        private void OnScalarsAdded(
            AddedScalarEntitiesArg eventArg)
        {
            log.Debug($"{DateTime.UtcNow.ToLocalTime()} : {eventArg.DatabaseName} -> New Scalars");
            ValidateLicense();
            if (hasOpcExportLicence && isConnected)
            {
                // Measurement ids are converted into scalar entities before they are sent.
                ImportScalarValues(
                    eventArg.DatabaseName,
                    eventArg.Entities.ConvertMeasurementIdToScalarEntities().ToList());
            }
        }

        private void OnSetupChanged(
            SetupChangedArg eventArg)
        {
            log.Debug($"{DateTime.UtcNow.ToLocalTime()} : {eventArg.DatabaseName} -> Setup changed");
            ValidateLicense();
            if (hasOpcExportLicence && isConnected)
            {
                SetupChanged(eventArg.DatabaseName);
            }
        }

        private void OnAlarmChanged(
            AlarmChangedArg eventArg)
        {
            log.Debug($"{DateTime.UtcNow.ToLocalTime()} : {eventArg.DatabaseName} -> New Alarms");
            ValidateLicense();
            // While disconnected or unlicensed the change is skipped and is not sent later.
            if (hasOpcExportLicence && isConnected)
            {
                ChangedAlarms(eventArg.DatabaseName, eventArg.AlarmIdList);
            }
        }

        protected override OPCExportEventServiceClient.OPCExportEventServiceClient CreateClient()
        {
            return new OPCExportEventServiceClient.OPCExportEventServiceClient();
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached and the timer stopped before unsubscribing, so no ping runs
            // against a disposed client.
            connectionCheckTimer.Elapsed -= ConnectionCheckElapsed;
            connectionCheckTimer.Stop();

            EventAggregator.UnSubscribe<AlarmChangedArg>(this);
            EventAggregator.UnSubscribe<SetupChangedArg>(this);
            EventAggregator.UnSubscribe<AddedScalarEntitiesArg>(this);
            base.Dispose(disposing);
        }

        #region IOPCExportEventService Implementation

        /// <summary>
        /// The public forwarding methods do not check the licence or connection themselves; only
        /// the event handlers do.
        /// </summary>
        public void ChangedAlarms(string plant, List<int> alarmIds)
        {
            ExecuteActionOnClient(c => c.ChangedAlarms(plant, alarmIds));
        }

        /// <summary>
        /// Every exception is swallowed here, so a failed ping does not reach the timer or the
        /// constructor; it only clears isConnected.
        /// </summary>
        public void PingPong()
        {
            try
            {
                ExecuteActionOnClient(c => c.PingPong());
                isConnected = true;
            }
            catch (Exception)
            {
                isConnected = false;
            }

            log.Debug($"OpcExport client is connected to OPC Export Service: <{isConnected}> CommunicationOpen: {CommunicationOpen}");
        }

        public void ImportScalarValues(string plant, List<ScalarEntity> scalars)
        {
            ExecuteActionOnClient(c => c.ImportScalarValues(plant, scalars));
        }

        public void SetupChanged(string plant)
        {
            ExecuteActionOnClient(c => c.SetupChanged(plant));
        }

        #endregion
    }
}
