/*
 * Plain data record for one IPv4 address on one network adapter, filled in by
 * TCPHelper.GetAdapterProperties; the overload without an id gives each address its own Id by
 * appending an index.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace NorsaVex.OPCServer.TCPLib {
    public class TCPAdapterProperties {

        #region properties

        public string Id {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        public string Description {
            get;
            set;
        }

        public OperationalStatus Status {
            get;
            set;
        }
        public IPAddress IPAddress {
            get;
            set;
        }
        #endregion

        #region constructors

        public TCPAdapterProperties() {}

        #endregion
    }
}
