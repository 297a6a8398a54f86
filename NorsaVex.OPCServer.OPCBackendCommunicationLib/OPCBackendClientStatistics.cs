/*
 * Extends the connection statistics with the client protocol handler's counters. The first
 * constructor copies a connection snapshot and zeros the counters, which the handler's
 * getStatistics then fills through an object initializer. The second constructor copies another
 * instance field by field, including its base values.
 */
using NorsaVex.OPCServer.TCPLib;

namespace NorsaVex.OPCServer.OPCBackendCommunicationLib
{
    public class OPCBackendClientStatistics : TCPConnectionStatistics
    {
        public long NumPackagesSent { get; set; }
        public long NumQueuedPackagesSent { get; set; }

        public long NumPackagesDelayedEvents { get; set; }

        public long NumDataQueuedEvents { get; set; }
        public long NumReconnectTrials { get; set; }
        public long NumHeartBeatsMissing { get; set; }
        public long NumProcessingTimeExceeded { get; set; }

        /// <summary>
        /// Used by the handler's getStatistics; the zeros set here are overwritten there.
        /// </summary>
        public OPCBackendClientStatistics(TCPConnectionStatistics statistics)
            : base(statistics)
        {
            NumPackagesSent = 0;
            NumQueuedPackagesSent = 0;

            NumDataQueuedEvents = 0;
            NumPackagesDelayedEvents = 0;

            NumReconnectTrials = 0;
            NumHeartBeatsMissing = 0;
            NumProcessingTimeExceeded = 0;
        }

        /// <summary>
        /// Copy constructor: the base receives the same object, so the connection values and these
        /// counters all come from the source.
        /// </summary>
        public OPCBackendClientStatistics(OPCBackendClientStatistics statistics) : base(statistics)
        {
            NumPackagesSent = statistics.NumPackagesSent;
            NumQueuedPackagesSent = statistics.NumQueuedPackagesSent;

            NumDataQueuedEvents = statistics.NumDataQueuedEvents;
            NumPackagesDelayedEvents = statistics.NumPackagesDelayedEvents;

            NumReconnectTrials = statistics.NumReconnectTrials;
            NumHeartBeatsMissing = statistics.NumHeartBeatsMissing;
            NumProcessingTimeExceeded = statistics.NumProcessingTimeExceeded;
        }
    }
}
