using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Runtime;

namespace NorsaVex.OPCServer.TCPLib
{
    /// <summary>
    /// This class offers resources for TCP servers manager
    /// that is being able to manage different
    /// TCP servers at the same time e.g. listen to
    /// multiple TCP listeners to the same or different IP endpoints
    /// Each TCP server listen to one associated with an IP end point
    /// The IP end point is the pair of IP address and port no
    /// e.g. Ethernet card's IP address and port no = 80
    /// and the server maintain list of client sockets
    ///         (potentially more than one client socket)
    /// </summary>
    public sealed class TCPServersManager
    {
        /// <summary>
        /// Explicitly define default constructor as private in order
        /// to enforce no instantiation is possible because this is
        /// a singleton class
        /// </summary>
        private TCPServersManager() { }

        /// <summary>
        /// The current listener is considered
        /// as a singleton, i.e. if the listener is already existed
        /// it can not be instantiated anymore
        /// </summary>
        private static TCPServersManager instance = null;

        private static readonly object instanceLock               = new object();
        private static readonly object listenThreadTerminateLock  = new object();
        private static readonly object addConnectionLock          = new object();
        private static readonly object removeConnectionLock       = new object();

        public System.Type ProtocolHandlerType { get; set; }

        /// <summary>
        /// Dispatch the instance of this manager
        /// If it has already been created, return it !
        /// </summary>
        public static TCPServersManager Instance
        {
            get
            {
                // Lazy creation under a lock, so concurrent first calls share one manager
                // instance.
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new TCPServersManager();
                    }
                    return instance;
                }
            }
        }
                
        /// <summary>
        /// declare an event for server manager
        /// to inform whether a new client is connected
        /// </summary>
        public event EventHandler<TCPBaseProtocolHandler> OnClientConnected = delegate{};
        
        /// <summary>
        /// declare an event for server manager to inform whether
        /// any existing client is disconnected
        /// </summary>
        public event EventHandler<TCPBaseProtocolHandler> OnClientDisconnected = delegate{};
  
        /// <summary>
        /// maintain a list of servers in dictionary
        /// so that dispatcher knows all of servers
        /// for each key = server bind socket ~ IP end point
        /// and value = is the TCP server
        /// </summary>
        private ConcurrentDictionary<IPEndPoint, TCPServer> serverList = new ConcurrentDictionary<IPEndPoint, TCPServer>();

        /// <summary>
        /// Start a listener to listen
        /// on all given socket interfaces
        /// </summary>
        /// <param name="localEndPoints">An array of socket interfaces (IP addresses + port no)</param>
        /// <returns></returns>
        public bool startListening( List<IPEndPoint> localEndPoints )
        {
            // Inverted result as in TCPConnection.connect(): it becomes false once any single
            // endpoint starts listening, so true means no server started.
            bool exceptionRaised = true;

            try
            {
                foreach (IPEndPoint localEndPoint in localEndPoints)
                {
                    // Only IPv4 endpoints are served; other address families are skipped without a
                    // log entry.
                    if (localEndPoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        TCPServer tcpServer = new TCPServer(localEndPoint, ProtocolHandlerType);
                        // Every listening server gets fixed buffer sizes of about 20 MB for
                        // receive and 3000 bytes for send, whatever the caller wants.
                        tcpServer.RcvBufferSize = 20000000;
                        tcpServer.SendBufferSize = 3000;

                        // register/subscribe the events of the server when the server signals the message with the following names
                        // (before it listens, so a client that connects at once is not missed)
                        tcpServer.OnEndPointAdded += new EventHandler<TCPBaseProtocolHandler>(OnEndPointAdded);
                        tcpServer.OnEndPointRemoved += new EventHandler<TCPBaseProtocolHandler>(OnEndPointRemoved);
                        tcpServer.OnListenThreadTerminated += new EventHandler<IPEndPoint>(OnListenThreadTerminated);

                        // TCPServer.startListening() follows the same inverted convention, so
                        // false means it is listening.
                        if (!tcpServer.startListening())
                        {
                            // since the packet information is shared in both dispatcher and each listener thread
                            // the TryAdd() is used for thread-safe mode
                            serverList.TryAdd(localEndPoint, tcpServer);
                            Logger.Log.Debug(String.Format("server for {0} added to server list", localEndPoint));

                            exceptionRaised = false;
                        }
                    }
                }
            }
            catch (Exception generalException)
            {
                Logger.Log.Error(new System.Diagnostics.StackFrame().GetMethod().Name + " Exception: " + generalException.GetType() + " from " + generalException.Source + ": " + generalException.Message  );
            }

            return exceptionRaised;
        }

        /// <summary>
        /// Stop all servers, i.e. stop the listener which
        /// accepts a client connection
        /// and close all existing client connections if
        /// any of them is connected
        /// </summary>
        public void stopListening()
        {
			// The values are a snapshot, so a server that OnListenThreadTerminated removes meanwhile
			// is still stopped and unsubscribed.
			foreach (TCPServer tcpServer in serverList.Values)
            {				
                tcpServer.stopListening();
				// Removing a new delegate works because delegate equality compares target and
				// method, so this unsubscribes the handlers added in startListening.
				tcpServer.OnEndPointAdded -= new EventHandler<TCPBaseProtocolHandler>(OnEndPointAdded);
                // OnEndPointRemoved stays subscribed: the connection threads that the listen thread has signalled raise it
                // as they end, which can be after this point, and only this handler closes their connections.
                tcpServer.OnListenThreadTerminated -= new EventHandler<IPEndPoint>(OnListenThreadTerminated);
				
				Logger.Log.Debug(String.Format("server for {0} removed from server list", tcpServer.LocalEndPoint));
			}

            // Clears whatever is left, including servers whose listen threads never reported
            // termination.
            serverList.Clear();
        }
        
        /// <summary>
        /// Stop the connection on the server 
        /// (the connection is displayed on the server)
        /// 
        /// This means that the key deflines to which
        /// server the connection key is assigned
        /// and stop the connection as server side
        /// </summary>
        /// <param name="connectionKey"></param>
        public void stopConnection(Guid connectionKey)
        {
            foreach (TCPServer tcpServer in serverList.Values)
            {
                foreach (TCPBaseProtocolHandler protocol in tcpServer.getCurrentProtocolHandlers())
                {
                    // Stops at the first handler with this key, so only one server is ever asked
                    // to destroy it.
                    if (protocol.InstanceId == connectionKey)
                    {
                        tcpServer.destroyProtocolHandler(connectionKey);
                        return;
                    }
                }                
            }
        }

        /// <summary>
        /// Gets the list of the current servers
        /// that are able to listen for client connections
        /// </summary>
        /// <returns>The list of current servers</returns>
        public List<TCPServer> getCurrentListeners()
        {
            // A snapshot list; servers removed or added later are not reflected in it.
            List<TCPServer> serverList = new List<TCPServer>();

            foreach(TCPServer tcpServer in this.serverList.Values)
            {
                serverList.Add(tcpServer);
            }

            return serverList;
        }

        public List<IPEndPoint> getListenerEndPoints()
        {
            return serverList.Keys.ToList();
        }

        /// <summary>
        /// Gets whether the listener is listening for
        /// client connection on the given end point
        /// </summary>
        /// <param name="ipEndPoint">The end point (IP address + port no.) to be checked</param>
        /// <returns>True if the listener is ready to listen for client connections on the given end point and False otherwise</returns>
        public bool IsListening(System.Net.IPEndPoint ipEndPoint)
        {
            // Matches on IPEndPoint value equality, so any equal address and port pair counts, not
            // only the same instance.
            return serverList.ContainsKey(ipEndPoint);
        }


        /// <summary>
        /// catch up terminate signmal of the server
        /// </summary>
        /// <param name="sender"></param>
        private void OnListenThreadTerminated(object sender, IPEndPoint localEndPoint)
        {
            lock (listenThreadTerminateLock)
            {
                TCPServer tcpServer;

                // A server whose listen thread ends stops being reported by IsListening and is
                // skipped by stopListening().
                serverList.TryRemove(localEndPoint, out tcpServer);
				
                Logger.Log.Debug(String.Format("server for {0} removed from server list", localEndPoint));
            }
        }


        /// <summary>
        /// catch up add connection signal of the server 
        /// and raise such signal up to the subscribers
        /// </summary>
        /// <param name="sender"></param>
        private void OnEndPointAdded(object sender, TCPBaseProtocolHandler protocolHandler)
        {
            lock (addConnectionLock)
            {
                Logger.Log.Debug(String.Format("endpoint added event received in {0}, remote endpoint: {1}, local endpoint: {2}, sender: {3}, instance id: {4}", GetType().Name, protocolHandler.RemoteEndPoint, protocolHandler.LocalEndPoint != null? protocolHandler.LocalEndPoint.ToString() : "not available", sender.GetType(), protocolHandler.InstanceId ));

                OnClientConnected(this, protocolHandler);
            }
        }

        /// <summary>
        /// catch up remove connection signal from the server 
        /// and raise such signal up to the subscribers
        /// </summary>
        /// <param name="sender"></param>
        private void OnEndPointRemoved(object sender, TCPBaseProtocolHandler protocolHandler)
        {
            lock (removeConnectionLock)
            {
                Logger.Log.Debug(String.Format("endpoint removed event received in {0}, remote endpoint: {1}, local endpoint: {2}, sender: {3}, instance id: {4}", GetType().Name, protocolHandler.RemoteEndPoint, protocolHandler.LocalEndPoint != null ? protocolHandler.LocalEndPoint.ToString() : "not available", sender.GetType(), protocolHandler.InstanceId ));
               
                // The connection is closed before subscribers are told, so OnClientDisconnected
                // handlers see a handler that is already disconnected.
                protocolHandler.disconnect();
                
                OnClientDisconnected(this, protocolHandler);
            }
        }
    }
}
