/*
 * State object that pairs the connection issuing a send with its network stream and the number of
 * bytes to send; all three start as null or zero.
 */
using System.Net.Sockets;

namespace NorsaVex.OPCServer.TCPLib {
    public sealed class TCPSendCallbackData {
        public TCPConnection Caller {
            get;
            set;
        }

        public NetworkStream Stream {
            get;
            set;
        }

        public int NoOfBytesToSend {
            get;
            set;
        }

        public TCPSendCallbackData () {
            Caller = null;
            Stream = null;
            NoOfBytesToSend = 0;
        }
    }
}
