/*
 * Keeps a concurrent map from a Guid key to a list entry for each live protocol handler, and gives
 * every handler its own background thread. That thread raises OnEndPointAdded, signals that it has
 * started and then blocks on its own cancel event. Outgoing connections from createProtocolHandler
 * and incoming ones from derived classes such as TCPServer both go through startConnectionThread.
 * That method builds the handler by reflection, registers it and waits for its thread to come up.
 * To destroy a handler, the code removes its entry under terminationLock and sets its cancel
 * event. The thread then disposes that event and raises OnEndPointRemoved.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NorsaVex.OPCServer.TCPLib {

    /// <summary>
    /// manages the lifetime of generic endpoints
    /// * maintains a connection list with currently active endpoints
    /// * has the logic to create and destroy endpoints
    /// * in case of a disconnect event
    /// * when connectionKey (uuid) is requested
    /// * when a new connection is requested
    /// * other managers can register themselves for notifications on create and destroy
    /// </summary>
    public class TCPEndPointManager {

        #region events
        /// <summary>
        /// Raised on the new connection thread before startConnectionThread stops waiting. A slow
        /// subscriber delays that wait, and a subscriber that throws makes the start fail after the
        /// full timeout.
        /// </summary>
        public event EventHandler<TCPBaseProtocolHandler> OnEndPointAdded = (sender, connection) => {
            // do nothing for now
        };

        /// <summary>
        /// Raised on the connection thread as it exits, whether it ended by cancellation or by an
        /// error, including after a failed OnEndPointAdded.
        /// </summary>
        public event EventHandler<TCPBaseProtocolHandler> OnEndPointRemoved = (sender, connection) => {
            // do nothing for now
        };

        #endregion
        #region constants

        /// <summary>
        /// Milliseconds that startConnectionThread waits for the new thread to signal that it is
        /// alive.
        /// </summary>
        private const int CONNECTIONTHREAD_START_TIME = 5000;

        #endregion

        #region fields

        private ConcurrentDictionary<Guid, TCPConnectionListEntry> connectionList = new ConcurrentDictionary<Guid, TCPConnectionListEntry>();

        /// <summary>
        /// Makes removal and signalling one step, so at most one caller sets each entry's cancel
        /// event.
        /// </summary>
        private readonly Object terminationLock = new Object();

        /// <summary>
        /// Type created for every connection; it must derive from TCPBaseProtocolHandler and take
        /// (TCPEndPointManager, TCPConnection).
        /// </summary>
        Type protocolHandlerType;

        /// <summary>
        /// When true, createProtocolHandler refuses a second handler for an endpoint that already
        /// has one; TCPServer passes false.
        /// </summary>
        bool limitToSingleConnection;

        #endregion
        #region constructors

        public TCPEndPointManager(Type protocolHandlerType, bool limitToSingleConnection) {
            if (protocolHandlerType == null) {
                throw new Exception("no protocol hander defined");
            }
            this.protocolHandlerType = protocolHandlerType;
            this.limitToSingleConnection = limitToSingleConnection;
        }

        #endregion

        #region methods

        public TCPBaseProtocolHandler createProtocolHandler(IPEndPoint remoteEndPoint) {

            TCPBaseProtocolHandler protocolHandler = null;
            if (remoteEndPoint != null) {

                if (remoteEndPoint.AddressFamily == AddressFamily.InterNetwork) {

                    // ignore if already connected
                    if (limitToSingleConnection && (getCurrentProtocolHandlers(remoteEndPoint).Count != 0)) {
                        Logger.Log.Warn(string.Format("duplicate protocol handlers for {0} not allowed", remoteEndPoint));
                        return null;
                    }

                    // create protocol handler depending on connection
                    protocolHandler = startConnectionThread(new TCPConnection(remoteEndPoint));
                }
            }
            else {
                Logger.Log.Error(string.Format("cannot create protocol handler: no endpoint defined"));
            }

            // Null means no endpoint, a non-IPv4 endpoint, a refused duplicate or a failed start.
            return protocolHandler;
        }

        public void destroyProtocolHandler(Guid connectionKey) {
            lock (terminationLock) {
                // Unknown or already removed keys are ignored. So the handler's terminating event,
                // closeConnection and the worker's error path may all call this for the same key.
                if (connectionList.ContainsKey(connectionKey)) {
                    TCPConnectionListEntry entry;
                    connectionList.TryRemove(connectionKey, out entry);

                    TCPBaseProtocolHandler protocolHandler = entry.ManagedEntry as TCPBaseProtocolHandler;

                    Logger.Log.Debug(string.Format("connection to {0} removed from connection list, id: {1} local endpoint: {2}, instance id: {3}", protocolHandler.RemoteEndPoint, connectionKey,
                         (protocolHandler.LocalEndPoint != null) ? protocolHandler.LocalEndPoint.ToString() : "not available", protocolHandler.InstanceId));

                    // Only signals the thread. The worker disposes the event and raises
                    // OnEndPointRemoved in its own time, so the handler may still be running when
                    // this returns.
                    entry.CancelEvent.Set();

                    Logger.Log.Debug(string.Format("termination to thread signaled, instance id: {0}", connectionKey));
                }
            }
        }

        public void destroyAllProtocolHandlers(IPEndPoint remoteEndPoint) {
            if (remoteEndPoint == null) {
                return;
            }

            foreach (KeyValuePair<Guid, TCPConnectionListEntry> instance in connectionList) {
                // Matches by the string form of address and port. Enumerating a
                // ConcurrentDictionary while destroyProtocolHandler removes from it does not
                // throw.
                if (((TCPBaseProtocolHandler)instance.Value.ManagedEntry).RemoteEndPoint.ToString() == remoteEndPoint.ToString()) {
                    destroyProtocolHandler(instance.Key);
                }
            }
        }

        /// <summary>
        /// Removes and signals every worker in the list. Each still raises OnEndPointRemoved as
        /// it exits.
        /// </summary>
        public void destroyAllProtocolHandlers() {
            lock (terminationLock) {
                Logger.Log.Debug(string.Format("clear connection list"));
                // Keys returns a snapshot, so removing entries inside the loop is allowed; entries
                // added after the snapshot stay in the list.
                foreach (Guid key in connectionList.Keys) {
                    TCPConnectionListEntry entry;
                    connectionList.TryRemove(key, out entry);
                    entry.CancelEvent.Set();
                    Logger.Log.Debug(string.Format("termination to thread signaled, instance id: {0}", key));
                }
            }
        }

        public List<TCPBaseProtocolHandler> getCurrentProtocolHandlers() {
            List<TCPBaseProtocolHandler> result = new List<TCPBaseProtocolHandler>();
            // Returns a list as of this moment; any handler in it can be destroyed as soon as this
            // returns.
            foreach (TCPConnectionListEntry entry in connectionList.Values) {
                result.Add(entry.ManagedEntry as TCPBaseProtocolHandler);
            }
            return result;
        }

        public List<TCPBaseProtocolHandler> getCurrentProtocolHandlers(IPEndPoint remoteEndPoint) {
            List<TCPBaseProtocolHandler> result = new List<TCPBaseProtocolHandler>();
            if (remoteEndPoint != null) {
                TCPBaseProtocolHandler protocolHandler;
                foreach (TCPConnectionListEntry entry in connectionList.Values) {
                    protocolHandler = entry.ManagedEntry as TCPBaseProtocolHandler;
                    if (protocolHandler.RemoteEndPoint.ToString() == remoteEndPoint.ToString()) {
                        result.Add(protocolHandler);
                    }
                }
            }
            return result;
        }

        public TCPBaseProtocolHandler getCurrentProtocolHandler(Guid connectionKey) {
            TCPBaseProtocolHandler protocolHandler = null;
            try {
                // An unknown key makes the indexer throw KeyNotFoundException, which is logged and
                // turned into a null result.
                protocolHandler = connectionList[connectionKey].ManagedEntry as TCPBaseProtocolHandler;
            }
            catch (Exception e) {
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message + " instance id" + connectionKey.ToString());
            }
            return protocolHandler;
        }

        protected TCPBaseProtocolHandler startConnectionThread(TCPConnection connection) {

            ManualResetEvent connectionThreadTerminator;
            // Each start has its own event, so overlapping starts never wait on each other's.
            ManualResetEvent connectionThreadAlive = new ManualResetEvent(false);
            TCPBaseProtocolHandler protocolHandler = null;
            Thread connectionThread = null;
            Guid connectionKey = new Guid("FFFFFFFF-EEEE-DDDD-CCCC-BBBBAAAAAAAA"); // the terminal key

            try {
                // create the appropriate protocol handler
                protocolHandler = (TCPBaseProtocolHandler)Activator.CreateInstance(protocolHandlerType, this, connection);
                connectionKey = protocolHandler.InstanceId;

                // create a thread for connection handling
                connectionThreadTerminator = new ManualResetEvent(false);
                connectionThread = new Thread(() => connectionThreadWorker(protocolHandler, connectionThreadTerminator, connectionThreadAlive));
                connectionThread.IsBackground = true;

                // create a connection entry and start the connection thread
                connection.ConnectionKey = connectionKey;
                // ManagedThreadId is available before Start, so the connection gets its key and
                // thread id before the worker or the handler can read them.
                connection.ThreadId = connectionThread.ManagedThreadId;
                // The entry is added before Start, so destroyProtocolHandler can find and signal
                // it, whether the worker calls it on error or this method calls it on timeout.
                connectionList.TryAdd(connectionKey, new TCPConnectionListEntry { CancelEvent = connectionThreadTerminator, ManagedThread = connectionThread, ManagedEntry = protocolHandler });
                connectionThread.Start();

                Logger.Log.Debug(string.Format("connection to {0} added to connection list, id: {1} local endpoint: {2}", protocolHandler.RemoteEndPoint, connectionKey,
                    (protocolHandler.LocalEndPoint != null) ? protocolHandler.LocalEndPoint.ToString() : "not available"));

                // and wait until it has really started
                if (!connectionThreadAlive.WaitOne(CONNECTIONTHREAD_START_TIME)) {
                    // Reached when the worker has not set connectionThreadAlive within
                    // CONNECTIONTHREAD_START_TIME, for example because an OnEndPointAdded
                    // subscriber threw or blocked.
                    throw new Exception(string.Format("connection thread could not be started after {0} seconds, instance id: {1}", CONNECTIONTHREAD_START_TIME, protocolHandler.InstanceId));
                }
            }
            catch (Exception e) {
                destroyProtocolHandler(connectionKey); // destroys the whole thread and the handler
                protocolHandler = null;
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message + " instance id: " + connectionKey.ToString());
            }
            finally {
                connectionThreadAlive.Dispose();
            }
            return protocolHandler;
        }

        /// <summary>
        /// Body of each connection thread. It does no I/O itself: it raises OnEndPointAdded,
        /// reports that it is alive and blocks until destroyProtocolHandler or
        /// destroyAllProtocolHandlers sets its cancel event.
        /// </summary>
        private void connectionThreadWorker(TCPBaseProtocolHandler protocolHandler, ManualResetEvent connectionThreadTerminator, ManualResetEvent connectionThreadAlive) {
            Guid connectionKey = protocolHandler.InstanceId;
            // The thread name carries both the managed id and the native id, so log lines from
            // different connection threads can be told apart.
            Thread.CurrentThread.Name = string.Format("connection thread: id {0} ({1})", Thread.CurrentThread.ManagedThreadId, AppDomain.GetCurrentThreadId());

            try {
                // inform the adapter
                OnEndPointAdded(this, protocolHandler);

                // Set only after OnEndPointAdded returns, so startConnectionThread stops waiting
                // once subscribers have seen the new handler.
                connectionThreadAlive.Set();
                Logger.Log.Info(string.Format("connection thread has started, id: {0}, remote endpoint {1}, local endpoint: {2}, instance id: {3}",
                    connectionKey, protocolHandler.RemoteEndPoint, (protocolHandler.LocalEndPoint != null) ? protocolHandler.LocalEndPoint.ToString() : "not available", connectionKey));

                // ... and wait for the termination signal
                connectionThreadTerminator.WaitOne();
            }
            catch (Exception e) {
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message + " instance id: " + connectionKey.ToString());
                // Removes the entry if it is still listed, so the list does not keep an entry
                // whose thread is ending.
                destroyProtocolHandler(connectionKey); // tidy up in case of error
            }
            finally {
                // the entry is out of the list by now, so no one sets the cancel event any more
                connectionThreadTerminator.Dispose();

                // inform the adapter
                OnEndPointRemoved(this, protocolHandler);

                Logger.Log.Info(string.Format("connection thread has terminated, instance id: {0} remote endpoint {1}, local endpoint: {2}",
                    connectionKey, protocolHandler.RemoteEndPoint, (protocolHandler.LocalEndPoint != null) ? protocolHandler.LocalEndPoint.ToString() : "not available"));
            }
        }
        #endregion
    }
}
