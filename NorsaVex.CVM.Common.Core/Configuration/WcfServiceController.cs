/*
 * Drives a set of communication services through initiate, start and stop on commands from a
 * start/stop client, and reports their combined state back under this controller's Id. The
 * constructor subscribes to the client's commands, Run registers the Id and reports Stopped, and
 * AddServices attaches each service's completion events. Each command is handed to a pool thread,
 * which sets a target state, reports the transitional state and calls every service. The
 * completion handlers record each service's state in the services dictionary and report the target
 * once all services have reached it. LockObject serializes commands, handlers and AddServices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using log4net;
using log4net.Config;
using Unity;

namespace NorsaVex.CVM.Common.Core.Configuration {
    public class WcfServiceController : IDisposable {
        /// <summary>
        /// The lock is static, so every controller in the process shares it, not just this
        /// instance's services. Monitor locks are reentrant, which lets CommandChanged call
        /// InitializeServices and the completion handlers while it already holds the lock.
        /// </summary>
        private static readonly object LockObject = new object();
        private readonly IWCFStartStopService client;
        private readonly string Id;
        private readonly ILog log = LogManager.GetLogger(typeof (WcfServiceController));
        /// <summary>
        /// Holds the last state seen for each tracked service. The completion handlers compare
        /// these stored values, not each service's live CurrentState, when deciding whether all
        /// services are done.
        /// </summary>
        private readonly Dictionary<ICommunicationService, WCFServiceState> services;
        /// <summary>
        /// CurrentState is what was last set or reported to the client. TargetState is what the
        /// last accepted command asked for, and CommandChanged compares against it to spot a
        /// repeated command.
        /// </summary>
        private WCFServiceState CurrentState;
        private WCFServiceState TargetState;

        public WcfServiceController(IUnityContainer container, String id) {
            Id = id;
            services = new Dictionary<ICommunicationService, WCFServiceState>();
            // The client comes from the Unity container and is subscribed here, so commands can
            // arrive as soon as the controller exists, before Run registers the Id.
            var startStopClient = container.Resolve<IWCFStartStopService>();
            startStopClient.OnCommand += OnCommand;
            client = startStopClient;
        }

        public override string ToString() {
            return "WCFServiceController";
        }

        public void Run() {

            using (ThreadContext.Stacks[LogConstants.Method].Push("Run")) {

                log.DebugFormat("Registering with Id <{0}>", Id);
                try {
                    var perfTime = Stopwatch.StartNew();
                    // Set before registering, so a command that arrives right after RegisterClient
                    // already sees Stopped.
                    CurrentState = WCFServiceState.Stopped;
                    client.RegisterClient(Id);
                    log.DebugFormat("Register Client needed {0}ms", perfTime.ElapsedMilliseconds);
                    perfTime.Restart();
                    client.SetState(Id, CurrentState);
                    log.DebugFormat("Set state took {0}ms", perfTime.ElapsedMilliseconds);
                } catch (Exception ex) {
                    log.Error("Error while Registering client or setting state.", ex);
                }
            }
        }

        public void OnCommand(object sender, WCFStateCommand command) {
            using (ThreadContext.Stacks[LogConstants.Method].Push("OnCommand")) {
                try {
                    log.InfoFormat("<{1}> received new command {0}", command, Id);
                    // Reads CurrentState without taking LockObject. A command that arrives during
                    // a transition is dropped, not queued, so it has to be sent again once the
                    // transition ends.
                    if (CurrentState == WCFServiceState.Initiating || CurrentState == WCFServiceState.Starting || CurrentState == WCFServiceState.Stopping) {
                        log.InfoFormat("Ignoring new command {0} because the service(s) are currently transitioning <{1}> to <{2}>", command, CurrentState, TargetState);
                        return;
                    }
                    log.InfoFormat("Running new command <{0}>. Current State <{1}> to <{2}>", command, CurrentState, TargetState);
                    // Runs the command on a pool thread so the client's event call returns at
                    // once. CommandChanged catches its own exceptions, so the task does not fault.
                    Task.Factory.StartNew(() => {
                        CommandChanged(command);
                    });
                } catch (Exception exc) {
                    log.Error(exc);
                }
            }
        }

        public void AddServices(params ICommunicationService[] services) {
            lock (LockObject) {
                foreach (var s in services) {
                    // A service that is already tracked makes Dictionary.Add throw
                    // ArgumentException. Services earlier in the same call stay registered.
                    if (s.ServiceId == "BaseCommunicationService" || string.IsNullOrEmpty(s.ServiceId))
                        continue;

                    s.InitFinished += ServiceFinishedInit;
                    s.StartFinished += ServiceFinishedStart;
                    s.StopFinished += ServiceFinishedStop;
                    // The params array shadows the field, hence this.services. Each service's own
                    // current state is its starting entry, so a service that is already started
                    // counts as Started.
                    this.services.Add(s, s.CurrentState);
                }
            }
        }

        private void CommandChanged(WCFStateCommand command) {
            try {
                var perfTime = Stopwatch.StartNew();
                log.DebugFormat("<{0}> New Command {1}", Id, command);
                // Under the services' lock, so a command waits until the last transition has
                // reported, and no late completion handler overwrites the state it sets.
                lock (LockObject)
                switch (command) {
                    case WCFStateCommand.Initiate:
                        // A repeated Initiate, while TargetState is already ReadyToStart, does no
                        // work and only re-reports CurrentState. Start and Stop below follow the
                        // same pattern.
                        if (TargetState != WCFServiceState.ReadyToStart) {
                            TargetState = WCFServiceState.ReadyToStart;
                            CurrentState = WCFServiceState.Initiating;
                            client.SetState(Id, CurrentState);
                            InitializeServices();
                        }else {
                            client.SetState(Id, CurrentState);
                        }
                        break;

                    case WCFStateCommand.Start:
                        if (TargetState != WCFServiceState.Started) {
                            TargetState = WCFServiceState.Started;
                            // Unlike Initiate and Stop, no Starting state is sent to the client
                            // here. The first report for this command comes from
                            // ServiceFinishedStart or ServiceFinishedStop.
                            CurrentState = WCFServiceState.Starting;
                            StartServices();
                        } else {
                            client.SetState(Id, CurrentState);
                        }
                        break;

                    case WCFStateCommand.Stop:
                        if (TargetState != WCFServiceState.Stopped) {
                            TargetState = WCFServiceState.Stopped;
                            CurrentState = WCFServiceState.Stopping;
                            client.SetState(Id, CurrentState);
                            // When services exist, only their StopFinished events lead to a
                            // Stopped report. StopServices itself reports nothing for them.
                            StopServices();
                        } else {
                            client.SetState(Id, CurrentState);
                        }
                        break;
                }
                log.DebugFormat("CommandChanged needed {0}ms", perfTime.ElapsedMilliseconds);
                perfTime.Stop();
            } catch (Exception ex) {
                log.Error("Received unexpected error during execution of command.", ex);
            }
        }

        /// <summary>
        /// Runs on each service's StopFinished; reports Stopped only once every tracked service is
        /// Stopped, so with no services the first call reports Stopped. A service that stops, or
        /// throws, while the services initiate or start has failed that command: it ends with
        /// Stopped, and the next Initiate runs it again.
        /// </summary>
        private void ServiceFinishedStop(object sender, EventArgs e) {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ServiceFinishedStop")) {
                lock (LockObject) {
                    log.DebugFormat("ServiceFinishedStop");
                    try {
                        // A sender that is not a service, such as this controller when no services
                        // are tracked, updates nothing and falls through to the check below.
                        if (sender is ICommunicationService) {
                            var service = (ICommunicationService) sender;
                            services[service] = service.CurrentState;
                            log.Info("Service " + service.ServiceId + " finished stop with state <" + service.CurrentState + ">");
                        }

                        if (services.Values.All(serviceState => serviceState == WCFServiceState.Stopped)) {
                            // TargetState is reset as well, so a later Start or Initiate is not
                            // taken for a repeat.
                            CurrentState = TargetState = WCFServiceState.Stopped;
                            client.SetState(Id, CurrentState);
                            log.Info("All registered services finished stop with state <" + WCFServiceState.Stopped + ">");                            
                        } else if (CurrentState == WCFServiceState.Initiating || CurrentState == WCFServiceState.Starting) {
                            CurrentState = TargetState = WCFServiceState.Stopped;
                            client.SetState(Id, CurrentState);
                            log.Info("Service " + sender + " failed to initiate or start; reporting <" + WCFServiceState.Stopped + ">");
                        } else {
                            log.Info("Not all services have stopped yet.");
                            // Lists the ids of services not yet Stopped. With A and B pending, the
                            // aggregate gives "A, B, " and TrimEnd leaves "A, B".
                            log.Info("Not completed services: " + services.Where(s => s.Value != WCFServiceState.Stopped).Aggregate("", (result, pair) => result += pair.Key.ServiceId + ", ").TrimEnd(' ', ','));
                        }                        
                    } catch (Exception exc) {
                        log.Error("An error occured while processing the stopped command.", exc);
                    }
                }
            }
        }

        private void ServiceFinishedStart(object sender, EventArgs e) {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ServiceFinishedStart")) {
                lock (LockObject) {
                    log.DebugFormat("ServiceFinishedStart");
                    try {
                        if (sender is ICommunicationService) {
                            var service = (ICommunicationService) sender;
                            services[service] = service.CurrentState;
                            log.Info("Service " + service.ServiceId + " finished start with state <" + service.CurrentState + ">");
                        }

                        // An empty services dictionary also gives true here, which is how
                        // StartServices reports Started when nothing is tracked. TargetState is
                        // left unchanged, since the Start command already set it.
                        if (services.Values.All(serviceState => serviceState == WCFServiceState.Started)) {
                            CurrentState = WCFServiceState.Started;
                            client.SetState(Id, CurrentState);
                            log.Info("All registered services finished start with state <" + WCFServiceState.Started + ">");
                        } else {
                            log.Info("Not all services have started yet.");
                            log.Info("Not completed services: " + services.Where(s => s.Value != WCFServiceState.Started).Aggregate("", (result, pair) => result += pair.Key.ServiceId + ", ").TrimEnd(' ', ','));
                        }
                    } catch (Exception exc) {
                        log.Error("An error occured while processing the start command.", exc);
                    }
                }
            }
        }

        private void ServiceFinishedInit(object sender, EventArgs e) {
            using (ThreadContext.Stacks[LogConstants.Method].Push("ServiceFinishedInit")) {
                lock (LockObject) {
                    try {
                        if (sender is ICommunicationService) {
                            var service = (ICommunicationService) sender;
                            services[service] = service.CurrentState;
                        }

                        // A Started service also counts as ready, so initiating while some
                        // services already run can still reach ReadyToStart.
                        if (services.Values.All(serviceState => serviceState == WCFServiceState.ReadyToStart || serviceState == WCFServiceState.Started)) {
                            var msg = "Services are ready to start.";
                            log.Info(msg);
                            // If the controller already reports Started, a late init completion
                            // keeps Started and just reports it again.
                            if (CurrentState != WCFServiceState.Started) {
                                CurrentState = WCFServiceState.ReadyToStart;
                            }
                            client.SetState(Id, CurrentState);
                        } else {
                            var msg = "Not all services are ready to start.";
                            foreach (var service in services.Where(serviceState => serviceState.Value != WCFServiceState.ReadyToStart)) {
                                // Logs the service's live CurrentState, which can differ from the
                                // value stored in services.
                                var stateMsg = string.Format(service.Key.ServiceId + " --> " + service.Key.CurrentState);
                                log.Info(stateMsg);
                            }
                            log.Info(msg);
                        }
                    } catch (Exception exc) {
                        log.Error("An error occured while processing the initialization command.", exc);
                    }
                }
            }
        }

        private void InitializeServices() {
            using (ThreadContext.Stacks[LogConstants.Method].Push("InitializeServices")) {
                lock (LockObject) {
                    try {
                        log.DebugFormat("Initializing " + Id);
                        // Iterates a copy of the keys, because the handlers called during the loop
                        // write into services.
                        foreach (var service in services.Keys.ToList()) {
                            try {
                                // Init is skipped for a service that is already ReadyToStart. If
                                // Init finishes synchronously, the handler is called below;
                                // otherwise the service's InitFinished event calls it later. A
                                // second call for the same service only recomputes and reports
                                // again.
                                if (service.CurrentState != WCFServiceState.ReadyToStart) {
                                    service.Init();
                                }
                                if (service.CurrentState == WCFServiceState.ReadyToStart) {
                                    ServiceFinishedInit(service, EventArgs.Empty);
                                }
                            } catch (Exception exc) {
                                log.Error(string.Format("Failed initializing service <{0}> ({1})", service.ServiceId, Process.GetCurrentProcess().ProcessName), exc);
                                // A throwing Init is handled as a stop of that service, which
                                // reports Stopped while Initiating. The loop then still initiates
                                // the remaining services.
                                ServiceFinishedStop(service, EventArgs.Empty);
                            }
                        }
                        // With no services, no event will ever fire, so the handler is called once
                        // with the controller as sender, and it reports ReadyToStart.
                        if (services.Count == 0) {
                            ServiceFinishedInit(this, EventArgs.Empty);
                        }
                    } catch (Exception ex) {
                        log.Error("InitializeServices", ex);
                    }
                }
            }
        }

        private void StartServices() {
            using (ThreadContext.Stacks[LogConstants.Method].Push("StartServices")) {
                lock (LockObject) {
                    try {
                        log.Info("Starting " + Id);
                        foreach (var service in services.Keys.ToList()) {
                            try {
                                if (service.CurrentState != WCFServiceState.Started) {
                                    service.Start();
                                }

                                if (service.CurrentState == WCFServiceState.Started) {
                                    ServiceFinishedStart(service, EventArgs.Empty);
                                }
                            } catch (Exception exc) {
                                log.Error(string.Format("Failed starting service <{0}> ({1})", service.ServiceId, Process.GetCurrentProcess().ProcessName), exc);
                                // As with Init, a throwing Start is reported through
                                // ServiceFinishedStop, and the loop continues with the remaining
                                // services.
                                ServiceFinishedStop(service, EventArgs.Empty);
                            }
                        }
                        // With no services, this reports Started straight away.
                        if (services.Count == 0) {
                            ServiceFinishedStart(this, EventArgs.Empty);
                        }
                    } catch (Exception ex) {
                        log.Error("StartServices", ex);
                    }
                }
            }
        }

        private void StopServices() {
            using (ThreadContext.Stacks[LogConstants.Method].Push("StopServices")) {
                lock (LockObject) {
                    try {
                        log.Info("Stopping " + Id);                        
                        // Stop has no try per service, so an exception from one service ends the
                        // loop and the rest are not asked to stop. The outer catch only logs it.
                        foreach (var service in services.Keys.ToList()) {                            
                            service.Stop();
                        }
                        // With no services, the Stopped report is made directly, since no
                        // StopFinished event will come.
                        if (services.Count == 0) {
                            ServiceFinishedStop(this, EventArgs.Empty);
                        }
                    } catch (Exception ex) {
                        log.Error("StopServices", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the command handler first, so it is gone even if unregistering throws.
        /// </summary>
        public void Dispose() {
            // Services are not stopped here; only the command subscription and the registration
            // end.
            try {
                client.OnCommand -= OnCommand;
                client.UnRegisterClient(Id);
            } catch (Exception ex) {
                log.Error("Failed to unregister client on dispose", ex);
            }
        }

    }
}
