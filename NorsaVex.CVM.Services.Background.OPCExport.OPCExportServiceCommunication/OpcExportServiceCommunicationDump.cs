/*
 * Implements IOpcExportClient by writing each call to the log instead of connecting or
 * transmitting. Connect and Close log one info line. Each Send method logs a header and then one
 * debug line per item, formatted through the item's ToString. Nothing is buffered, and only
 * SendNamespace logs the structure id.
 */
using System;
using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer;
using NorsaVex.CVM.Services.Background.OPCExport.Interfaces;
using log4net;

namespace NorsaVex.CVM.Services.Background.OPCExport.OPCExportServiceCommunication
{
    public class OpcExportServiceCommunicationDump : IOpcExportClient
    {
        private ILog log = LogManager.GetLogger(typeof(OpcExportServiceCommunicationDump));

        /// <summary>
        /// Has no setter and no initializer, so it always stays null.
        /// </summary>
        public string ConnectionId { get; }
        public bool DataDump { get; set; }
        public string Plant { get; set; }

        public event EventHandler RequestForAllMeasurementValues;

        public void Close()
        {
            log.Info("Call for closing connection");
        }

        /// <summary>
        /// This is the only member of the class that raises RequestForAllMeasurementValues, and it
        /// passes null for both sender and args.
        /// </summary>
        protected void Dummy()
        {
            RequestForAllMeasurementValues?.Invoke(null, null);
        }

        public void Connect(string host, int port)
        {
            log.Info($@"Open connection to {host}:{port}");
        }

        public void SendAlarm(ulong structureId, params OPCAlarmNode[] data)
        {
            log.Debug("Updating alarms");
            // data is a params array, so a call with no items logs only the header line.
            foreach (var item in data)
            {
                log.Debug($"Alarm: {item}");
            }
        }

        public void SendData(ulong structureId, params OPCSampleValue[] data)
        {
            log.Debug("Updating data");
            foreach (var item in data)
            {
                log.Debug($"Value: {item}");
            }
        }

        public void SendMachinestate(ulong structureId, params OPCMachineStateValue[] data)
        {
            log.Debug($"Updating Machinestate");
            foreach (var item in data)
            {
                log.Debug($"Machinestate: {item}");
            }
        }

        /// <summary>
        /// Only the id is logged; the byte array is neither read nor kept.
        /// </summary>
        public void SendNamespace(ulong structureId, byte[] namespaceStructure)
        {
            log.Debug($"Updating Namespace <{structureId}>");
        }

        public void SendSystemAlarm(ulong structureId, params OPCSystemAlarmNode[] data)
        {
            log.Debug($"Updating Systemalarms");
            foreach (var item in data)
            {
                log.Debug($"Systemalarms: {item}");
            }
        }
    }
}
