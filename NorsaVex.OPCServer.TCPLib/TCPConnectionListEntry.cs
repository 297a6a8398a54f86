/*
 * One value in TCPEndPointManager's connection list. It holds the event that ends the worker
 * thread when set, the protocol handler the thread serves (read back by casting to
 * TCPBaseProtocolHandler) and the thread itself.
 */
using System.Threading;

namespace NorsaVex.OPCServer.TCPLib {

    public class TCPConnectionListEntry {

        #region properties

        public ManualResetEvent CancelEvent {
            get;
            set;
        }

        public System.Object ManagedEntry {
            get;
            set;
        }

        public Thread ManagedThread {
            get;
            set;
        }

        #endregion

        #region constructor

        public TCPConnectionListEntry() {
            CancelEvent = null;
            ManagedEntry = null;
            ManagedThread = null;
        }

        #endregion
    }
}
