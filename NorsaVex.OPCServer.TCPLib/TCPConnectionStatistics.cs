/*
 * Snapshot of one connection's key, thread, endpoints, byte counts and state. The copy constructor
 * copies field by field, so a caller can keep the values while the source goes on changing.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace NorsaVex.OPCServer.TCPLib {
    public class TCPConnectionStatistics {

        #region constants

        public enum CONNECTIONSTATE {
            UNKNOWN,
            CONNECTED,
            DISCONNECTED,
            TRANSMITTING
        }
        #endregion

        #region properties

        public Guid ConnectionKey {
            get;
            set;
        }

        public int ThreadId {
            get;
            set;
        }

        public IPEndPoint RemoteEndPoint {
            get;
            set;
        }

        public IPEndPoint LocalEndPoint {
            get;
            set;
        }

        public long NumBytesSent {
            get;
            set;
        }

        public long NumBytesRcv {
            get;
            set;
        }

        public CONNECTIONSTATE ConnectionState {
            get;
            set;
        }
        #endregion

        #region constructors

        public TCPConnectionStatistics() {
            // The fixed placeholder key and ThreadId -1 mark statistics that are not yet tied to a
            // connection or a thread.
            ConnectionKey = new Guid("FFFFFFFF-EEEE-DDDD-CCCC-BBBBBBBBBBB1");
            ThreadId = -1;
            LocalEndPoint = null;
            RemoteEndPoint = null;
            NumBytesSent = 0;
            NumBytesRcv = 0;
            ConnectionState = CONNECTIONSTATE.UNKNOWN;

        }

        /// <summary>
        /// Value fields are copied, but the two IPEndPoint properties are copied as references, so
        /// both objects share the same endpoint instances.
        /// </summary>
        public TCPConnectionStatistics(TCPConnectionStatistics statistics) {
            ConnectionKey = statistics.ConnectionKey;
            ThreadId = statistics.ThreadId;
            LocalEndPoint = statistics.LocalEndPoint;
            RemoteEndPoint = statistics.RemoteEndPoint;
            NumBytesSent = statistics.NumBytesSent;
            NumBytesRcv = statistics.NumBytesRcv;
            ConnectionState = statistics.ConnectionState;
        }
        #endregion
    }
}
