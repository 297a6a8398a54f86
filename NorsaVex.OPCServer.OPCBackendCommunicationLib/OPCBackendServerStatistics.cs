/*
 * Connection statistics plus one received-package counter, which starts at zero while the base
 * copies the given snapshot.
 */
using NorsaVex.OPCServer.TCPLib;

namespace NorsaVex.OPCServer.OPCBackendCommunicationLib
{
    public class OPCBackendServerStatistics : TCPConnectionStatistics
    {
        public long NumPackagesRcv { get; set; }

        public OPCBackendServerStatistics(TCPConnectionStatistics statistics) :
            base(statistics)
        {
            this.NumPackagesRcv = 0;
        }
    }
}
