/*
 * A byte array paired with the count of bytes in it that hold data; the constructor allocates size
 * bytes and sets the count to zero.
 */
using System.Net.Sockets;

namespace NorsaVex.OPCServer.TCPLib {
    public sealed class TCPExtendedBuffer {
        public byte[] Contents {
            get;
            set;
        }

        public int NoOfBytes {
            get;
            set;
        }

        public TCPExtendedBuffer (int size) {
            Contents = new byte[size];
            NoOfBytes = 0;
        }
    }
}
