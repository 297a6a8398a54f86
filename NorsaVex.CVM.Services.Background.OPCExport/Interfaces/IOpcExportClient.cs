using System;

using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer;

namespace NorsaVex.CVM.Services.Background.OPCExport.Interfaces
{
    /// <summary>
    /// Interface for OPCExport clients, such as the ServiceBrowser 
    /// and the PresentationClient for the dashboards.
    /// </summary>
    public interface IOpcExportClient
    {
        /// <summary>
        /// Connection method to connect to a specific host.
        /// </summary>
        void Connect(string host, int port);

        /// <summary>
        /// Sends the Namespace structure to the remote peer.
        /// </summary>
        void SendNamespace(UInt64 structureId, byte[] namespaceStructure);

        /// <summary>
        /// Sends the data OPCSampleValue[] to the remote peer.
        /// </summary>
        void SendData(UInt64 structureId, params OPCSampleValue[] data);

        /// <summary>
        /// Sends an Alarm within an OPCAlarmNode to remote peer
        /// </summary>
        void SendAlarm(UInt64 structureId, params OPCAlarmNode[] data);

        /// <summary>
        /// Sends a system alarm
        /// </summary>
        void SendSystemAlarm(UInt64 structureId, params OPCSystemAlarmNode[] data);

        /// <summary>
        /// Sends a machinestate to a remote peer
        /// </summary>
        void SendMachinestate(UInt64 structureId, params OPCMachineStateValue[] data);

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void Close();

        /// <summary>
        /// Occours when the remote client/server sends a request for all 
        /// measured values. 
        /// </summary>
        event EventHandler RequestForAllMeasurementValues;

        // alle DataItems gleichzeitig oder mit einem zeitlichen Versatz
        bool DataDump { get; set; }

        /// <summary>
        /// Gets or sets the plant.
        /// </summary>
        /// <value>The plant.</value>
        string Plant { get; set; }

        /// <summary>
        /// Gets the connection id.
        /// </summary>
        /// <value>The connection id.</value>
        string ConnectionId { get; }
    }
}
