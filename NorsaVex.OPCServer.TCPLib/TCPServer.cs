/*
 * A listening endpoint manager. startListening opens a TcpListener on LocalEndPoint and starts a
 * background thread that accepts clients one after another. For each client it applies the buffer
 * and timeout settings and passes the client to startConnectionThread, which creates the protocol
 * handler and its thread. Stopping the listener makes the blocked accept throw, which ends the
 * loop and destroys every handler this manager holds. A socket error also raises
 * OnListenThreadTerminated. The caller's thread and the listen thread share the listener field,
 * which is read and written under listenerLock.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NorsaVex.OPCServer.TCPLib {
    public sealed class TCPServer : TCPEndPointManager {

        #region constants

        /// <summary>
        /// All times here are in milliseconds; the two 3000 values become each accepted client's
        /// send and receive timeouts.
        /// </summary>
        private const int LISTENTHREAD_START_TIME = 5000;
        private const int LISTENTHREAD_STOP_TIME = 5000;
        private const int BACKLOG_DEFAULT = 10;
        private const int SENDBUFFERSIZE_DEFAULT = 0;
        private const int SENDTIMEOUT_DEFAULT = 3000;
        private const int RCVBUFFERSIZE_DEFAULT = 0;
        private const int RCVTIMEOUT_DEFAULT = 3000;

        #endregion

        #region events
        /// <summary>
        /// Raised on the listen thread only when the accept loop ends with a SocketException, which
        /// stopping the listener produces. Other exceptions end the loop without raising it.
        /// </summary>
        public event EventHandler<IPEndPoint> OnListenThreadTerminated = (sender, endpoint) => {
            // do nothing 
        };
        #endregion
        #region fields

        /// <summary>
        /// Set by the listen thread before each accept; startListening waits on it to learn that
        /// the thread is running.
        /// </summary>
        private ManualResetEvent ListenThreadAlive;
        private Thread listenThread;
        private TcpListener _listener;
        private readonly Object listenerLock = new Object();

        #endregion
        #region properties

        public IPEndPoint LocalEndPoint {
            get;
            private set;
        }

        public int Backlog {
            get;
            set;
        }

        public int SendBufferSize {
            get;
            set;
        }

        public int SendTimeout {
            get;
            set;
        }

        public int RcvBufferSize {
            get;
            set;
        }

        public int RcvTimeout {
            get;
            set;
        }

        private TcpListener listener {
            get {
                lock (listenerLock) {
                    return _listener;
                }
            }
            set {
                lock (listenerLock) {
                    _listener = value;
                }
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// create a listener for the given endpoint, protocol handler is created
        /// according to type specification
        /// </summary>
        public TCPServer(IPEndPoint localEndPoint, Type protocolHandlerType) : base(protocolHandlerType, false)  {
            // Passing false turns off createProtocolHandler's single-connection check. Accepted
            // clients go through startConnectionThread, which has no such check.
            if (localEndPoint == null) {
                throw new Exception("no endpoint defined");
            }

            LocalEndPoint = localEndPoint;
            Backlog = BACKLOG_DEFAULT;
            SendBufferSize = SENDBUFFERSIZE_DEFAULT;
            SendTimeout = SENDTIMEOUT_DEFAULT;
            RcvBufferSize = RCVBUFFERSIZE_DEFAULT;
            RcvTimeout = RCVTIMEOUT_DEFAULT;
        }

        #endregion
        #region methods

        public bool startListening() {
            bool status = true;
            try {
                // Does nothing if a listener or a listen thread already exists, and status then
                // stays true.
                if ((listenThread == null) && (listener == null)) {
                    listener = new TcpListener(LocalEndPoint);
                    // Start binds the socket; a port already in use throws here, and the catch
                    // tears everything down.
                    listener.Start(Backlog);
                    listenThread = new Thread(() => listenThreadWorker(listener));
                    listenThread.IsBackground = true;
                    ListenThreadAlive = new ManualResetEvent(false);
                    listenThread.Start();                    
                    if (!ListenThreadAlive.WaitOne(LISTENTHREAD_START_TIME)) {
                        throw new Exception(string.Format("listen thread not alive after {0} seconds", LISTENTHREAD_START_TIME));
                    }
                    Logger.Log.Info(string.Format("TCPServer waiting for connections on {0}, max. backlog {1}", LocalEndPoint, Backlog));
                    // Returns false once the listener is up and the thread has signalled. Any
                    // failure, or a server that is already running, returns true.
                    status = false;
                }
            }
            catch (Exception e) {
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message);
                // stopListening also waits for the listen thread, up to LISTENTHREAD_STOP_TIME,
                // when one was started.
                stopListening();
            }
            return status;
        }

        public void stopListening() {
            try{
                if (listener != null) {
                    // Stopping the listener makes the blocked AcceptTcpClient on the listen thread
                    // throw, which ends listenThreadWorker.
                    listener.Stop();
                    listener = null;
                }
            }
            catch (Exception e) {
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message);
            }
            finally {
                listener = null;
                if (listenThread != null) {
                    // Waits at most LISTENTHREAD_STOP_TIME. The thread reference is dropped even
                    // if the thread has not finished, and as a background thread it does not keep
                    // the process alive.
                    listenThread.Join(LISTENTHREAD_STOP_TIME);
                }
                listenThread = null;
            }
        }

        private void listenThreadWorker(TcpListener listener) {
            try {
                Thread.CurrentThread.Name = string.Format("listen thread: id {0} ({1})", Thread.CurrentThread.ManagedThreadId, AppDomain.GetCurrentThreadId());
                Logger.Log.Info(string.Format("listenThread has started, local endpoint: {0}", LocalEndPoint));
                while (true) {
                    // Set on every pass, though only the first one matters to startListening.
                    ListenThreadAlive.Set();
                    // wait for connection - blocking call
                    TcpClient newClient = listener.AcceptTcpClient();
                    // Accepting is serialized: the next AcceptTcpClient runs only after
                    // startConnectionThread returns, which can take up to
                    // CONNECTIONTHREAD_START_TIME per client.
                    Logger.Log.Info(string.Format("new connection from {0}, local endpoint: {1}", newClient.Client.RemoteEndPoint, LocalEndPoint));

                    // make modifications if required, before connection is made ...
                    newClient.SendBufferSize = SendBufferSize;
                    newClient.SendTimeout = SendTimeout;
                    newClient.ReceiveBufferSize = RcvBufferSize;
                    newClient.ReceiveTimeout = RcvTimeout;

                    // create connection handling thread
                    startConnectionThread(new TCPConnection(newClient));
                }
            }
            catch (SocketException se) {
                // Any SocketException, including the one caused by stopping the listener, is
                // logged at debug level. Then every handler of this manager is destroyed and
                // OnListenThreadTerminated is raised.
                Logger.Log.Debug(new StackFrame().GetMethod().Name + " Exception: " + se.GetType() + " from " + se.Source + ": " + se.Message + ", socket error: " + se.ErrorCode.ToString());
                destroyAllProtocolHandlers();
                OnListenThreadTerminated(this, LocalEndPoint);
            }
            catch (Exception e) {
                // Any other failure also destroys every handler, but does not raise
                // OnListenThreadTerminated.
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message);
                destroyAllProtocolHandlers();
            }
            finally {
                // Here listener is the method parameter, which hides the property of the same
                // name. So this stops the listener the thread was started with and leaves the
                // property unchanged.
                if(listener != null) {
                    listener.Stop();
                    listener = null;
                }
                Logger.Log.Info(string.Format("listenthread has terminated, local endpoint: {0}", LocalEndPoint));
            }
        }

        #endregion
    }
}
