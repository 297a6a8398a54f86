/*
 * State object that pairs the connection issuing a receive with the buffer the received bytes go
 * into; both start as null.
 */
using System;
using System.Net.Sockets;

namespace NorsaVex.OPCServer.TCPLib {
    public sealed class TCPRcvCallbackData {

        #region properties

        public TCPConnection Caller {
            get;
            set;
        }

        public TCPExtendedBuffer Buffer {
            get;
            set;
        }
        #endregion

        #region constructors

        public TCPRcvCallbackData() {
            Caller = null;
            Buffer = null;
        }
        #endregion
    }
}
