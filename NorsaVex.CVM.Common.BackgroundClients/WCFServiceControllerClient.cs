/*
 * Connects to the start/stop controller service over a duplex WCF channel, registers local client
 * ids with it, pushes state changes, and relays commands that the service calls back on this
 * object to OnCommand subscribers. Ids are kept in registeredClients. Whenever ClientBase opens a
 * new session, OnNewEstablishedConnection registers them again and starts a heartbeat timer that
 * pings each id every second with the current ServiceState. A fault drops the proxy and restarts
 * the heartbeat, whose next ping opens a new proxy and so triggers re-registration.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using log4net;
using System;
using System.Diagnostics;
using System.Threading;
using WCFStartStopServiceClient = NorsaVex.CVM.Common.BackgroundClients.WCFServiceController.WCFStartStopServiceClient;
using IWCFStartStopServiceCallback = NorsaVex.CVM.Common.BackgroundClients.WCFServiceController.IWCFStartStopServiceCallback;

namespace NorsaVex.CVM.Common.BackgroundClients
{
    public class WCFServiceControllerClient : ClientBase<WCFStartStopServiceClient>, IWCFStartStopService, IWCFStartStopServiceCallback
    {

        public event StateChangeCommand OnCommand;
        /// <summary>
        /// Last state passed to SetState; every heartbeat ping sends it.
        /// </summary>
        public WCFServiceState ServiceState { get; set; }

        /// <summary>
        /// Ids are kept locally so they can be registered again after a reconnect; changed under the
        /// client's lock, and the heartbeat walks a copy taken under it.
        /// </summary>
        private IList<string> registeredClients = new List<string>();

        public WCFServiceControllerClient(string name)
            : base(name)
        {
            log = LogManager.GetLogger(typeof(WCFServiceControllerClient));
        }

        protected override WCFStartStopServiceClient CreateClient()
        {
            // The InstanceContext wraps this object, so calls the service makes over the duplex
            // channel arrive on this instance.
            return new WCFStartStopServiceClient(new InstanceContext(this));
        }

        public void SetState(string id, WCFServiceState serviceState)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("SetState"))
            {
                // Stored before the call so heartbeats carry the new state even if the service
                // cannot be reached.
                this.ServiceState = serviceState;
                var watch = Stopwatch.StartNew();
                ExecuteActionOnClient(connection => connection.SetState(id, serviceState));
                var message = string.Format("<{0}> Setting state to {2} via WCF took: {1}ms", id, watch.ElapsedMilliseconds, serviceState);
                log.Debug(message);
            }
        }

        public void RegisterClient(string id)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("RegisterClient"))
            {
                lock (threadSynchronizer)
                {
                    // The Contains check prevents duplicates and matters during re-registration:
                    // OnNewEstablishedConnection calls this while enumerating the same list, and
                    // adding to it then would make the enumeration throw.
                    if (!registeredClients.Contains(id))
                    {
                        registeredClients.Add(id);
                    }
                }
                // Sent to the service even when the id was already known, so repeated calls
                // register it again.
                ExecuteActionOnClient(connection =>
                {
                    connection.RegisterClient(id);
                });
            }
        }

        public void UnRegisterClient(string id)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("UnRegisterClient"))
            {
                lock (threadSynchronizer)
                {
                    if (registeredClients.Contains(id))
                    {
                        registeredClients.Remove(id);
                    }
                }
                // The local removal happens first, so the id is not re-registered after a
                // reconnect even if this call fails.
                ExecuteActionOnClient(connection =>
                {
                    connection.UnRegisterClient(id);
                });
            }
        }

        public void Ping(string id, WCFServiceState serviceState)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Ping"))
            {
                // Starts the asynchronous ping and returns without waiting for its outcome.
                ExecuteActionOnClient(connection => connection.PingAsync(id, serviceState));
            }
        }

        public WCFServiceState GetServiceState(string id)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("GetServiceState"))
            {
                // Returns the default WCFServiceState when the call fails after all retries.
                return ExecuteFunctionOnClient(connection => connection.GetServiceState(id));
            }
        }

        /// <summary>
        /// Due time and period in milliseconds: the first heartbeat fires one second after the
        /// timer starts, then every second.
        /// </summary>
        private const int HeartBeatTime = 1000;
        private Timer heartBeatTimer;

        public void Init()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Init"))
            {
                var watch = Stopwatch.StartNew();
                log.DebugFormat("Received new command: <{0}>", WCFStateCommand.Initiate);
                // Raised synchronously on the thread that delivers the callback; with no
                // subscribers nothing happens, and the logged time covers all handlers.
                OnCommand?.Invoke(this, WCFStateCommand.Initiate);
                log.DebugFormat("Executing event OnCommand <{0}> took {1} ms", WCFStateCommand.Initiate, watch.ElapsedMilliseconds);
            }
        }

        public void Start()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Start"))
            {
                var watch = Stopwatch.StartNew();
                log.DebugFormat("Received new command: <{0}>", WCFStateCommand.Start);
                OnCommand?.Invoke(this, WCFStateCommand.Start);
                log.DebugFormat("Executing event OnCommand <{0}> took {1} ms", WCFStateCommand.Start, watch.ElapsedMilliseconds);
            }
        }

        public void Stop()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Stop"))
            {
                var watch = Stopwatch.StartNew();
                log.DebugFormat("Received new command: <{0}>", WCFStateCommand.Stop);
                OnCommand?.Invoke(this, WCFStateCommand.Stop);
                log.DebugFormat("Executing event OnCommand <{0}> took {1} ms", WCFStateCommand.Stop, watch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Called by ClientBase while it still holds threadSynchronizer and the proxy is already
        /// open, so each RegisterClient call below re-enters the lock and goes straight to the call
        /// without reopening.
        /// </summary>
        protected override void OnNewEstablishedConnection()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("OnNewEstablishedConnection"))
            {
                log.ErrorFormat("Restored Connection. Affected Clients: " + registeredClients.Aggregate("", (result, next) => result = result + next + ", "));
                foreach (string client in this.registeredClients)
                {
                    RegisterClient(client);
                }
                StartHeartBeatTimer();
            }
        }

        protected override void DisposeCommunication()
        {
            // Every route that drops the proxy also stops the heartbeat; OnFaulted and
            // OnNewEstablishedConnection start it again.
            DisposeHeartBeat();
            base.DisposeCommunication();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Unregistering is attempted only while a session is open; ToList copies the ids
                // because UnRegisterClient removes them from the list being walked.
                if (CommunicationOpen)
                {
                    foreach (var client in registeredClients.ToList())
                    {
                        this.UnRegisterClient(client);
                    }
                }
                DisposeHeartBeat();
            }
            catch (Exception ex)
            {
                log.Warn("Could not unregister to changes from the Supervisor server.", ex);
            }
            // Runs after the try, so the proxy is released even when unregistering fails.
            base.Dispose(disposing);
        }

        protected override void OnFaulted(object sender, EventArgs e)
        {
            Console.WriteLine("Connection faulted.");
            log.ErrorFormat(" Connection faulted. Affected Clients: " + registeredClients.Aggregate("", (result, next) => result = result + next + ", "));
            // The base call ends in the overridden DisposeCommunication and stops the timer, so it
            // is started again afterwards. Its next ping creates and opens a new proxy, which
            // re-registers the ids. With no ids registered, nothing is pinged and no reconnect
            // follows.
            base.OnFaulted(sender, e);
            StartHeartBeatTimer();
        }

        private void StartHeartBeatTimer()
        {
            // Disposing the old timer first, under the lock, ensures only one heartbeat timer runs
            // at a time.
            lock (threadSynchronizer)
            {
                DisposeHeartBeat();
                // The lock is reentrant, so this also works when reached from
                // OnNewEstablishedConnection inside a call.
                heartBeatTimer = new Timer(state => SendHeartBeat(), null, HeartBeatTime, HeartBeatTime);
            }
        }

        private void DisposeHeartBeat()
        {
            lock (threadSynchronizer)
            {
                if (heartBeatTimer != null)
                {
                    heartBeatTimer.Dispose();
                    heartBeatTimer = null;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each timer tick.
        /// </summary>
        private void SendHeartBeat()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("SendHeartBeat"))
            {
                try
                {
                    List<string> clientNames;
                    lock (threadSynchronizer)
                    {
                        clientNames = registeredClients.ToList();
                    }
                    foreach (var clientName in clientNames)
                    {
                        var watch = Stopwatch.StartNew();
                        Ping(clientName, this.ServiceState);
                        log.DebugFormat("Ping: <{0}> with state <{1}> ({2} ms)", clientName, this.ServiceState, watch.ElapsedMilliseconds);
                    }
                }
                catch (EndpointNotFoundException ex)
                {
                    log.Warn("Supervisor server is not available.", ex);
                    DisposeCommunication();
                }
                catch (Exception ex)
                {
                    log.Error("Could not send Heart beat to Supervisor server.", ex);
                    DisposeCommunication();
                }
            }
        }
    }
}
