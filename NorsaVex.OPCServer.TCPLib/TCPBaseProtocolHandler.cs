/*
 * Base class for per-connection protocol handlers. TCPEndPointManager creates one by reflection,
 * passing the manager and the connection to the constructor, so subclasses must keep that
 * constructor signature. The handler subscribes to the connection's OnTerminating event. When that
 * event fires, or closeConnection is called, it asks the manager to remove its entry, which ends
 * the connection's worker thread.
 */
using System;
using System.Net;

namespace NorsaVex.OPCServer.TCPLib {
    public class TCPBaseProtocolHandler {

        #region properties

        public TCPConnection Connection {
            get;
            set;
        }

        public IPEndPoint RemoteEndPoint {
            get {
                return Connection.RemoteEndPoint;
            }
        }

        public IPEndPoint LocalEndPoint {
            get {
                return Connection.LocalEndPoint;
            }
        }

        public Guid InstanceId {
            get;
            private set;
        }
        
        #endregion

        #region constructors

        public TCPBaseProtocolHandler(TCPEndPointManager creator, TCPConnection connection) {
            // A fresh Guid for each handler; startConnectionThread uses it as the connection-list
            // key and copies it into Connection.ConnectionKey.
            InstanceId = Guid.NewGuid();
            Connection = connection;
            this.creator = creator;
            Connection.OnTerminating += OnConnectionTerminating;
        }
        #endregion

        #region methods

        public bool connect() {
            return Connection.connect();
        }
        
        public void disconnect() {
            Connection.disconnect();
        }

        public void closeConnection(){
            creator.destroyProtocolHandler(Connection.ConnectionKey);
        }

        public virtual void OnConnectionTerminating(object sender, Guid connectionKey) {
            TCPConnection connection = sender as TCPConnection;
            Logger.Log.Debug(string.Format("termination event received in {0}, remote endpoint: {1}, local endpoint: {2}, sender: {3}, instance id: {4}",
                GetType().Name,
                connection.RemoteEndPoint, 
                (connection.LocalEndPoint != null) ? connection.LocalEndPoint.ToString() : "not available", 
                sender.GetType(),
                Connection.ConnectionKey));
            // Unsubscribing first stops later termination events from this connection reaching the
            // handler; destroyProtocolHandler ignores keys that are already removed in any case.
            connection.OnTerminating -= OnConnectionTerminating;
            creator.destroyProtocolHandler(connectionKey);
        }
        #endregion

#region need access to the endpointmanager in order to request endpoint destruction
        TCPEndPointManager creator;
#endregion
    }
}
