/*
 * Buffers OPC sample values, alarms, system alarms and machine states for one structure id in a
 * transfer container and ships them to the OPC host through a backend protocol handler. Connect
 * resolves that handler from the shared TCPEndPointManager and starts a one-second timer. Each
 * tick serializes and transmits the container, then trims any list that grew past its cap.
 * SendNamespace clears an address-space flag that OnAdressSpaceAccepted sets again; while it is
 * false, ticks discard buffered data instead of sending it. The Send methods, the timer and the
 * send path share the container under transferContainerLock, and blockTester lets only one
 * transmission run at a time.
 */
namespace NorsaVex.CVM.Services.Background.OPCExport.OPCExportServiceCommunication
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Timers;
    using NorsaVex.CVM.Common.Core.Log;
    using NorsaVex.CVM.Common.Core.Tools;
    using NorsaVex.CVM.Services.Background.OPCExport.DataTransfer;
    using NorsaVex.CVM.Services.Background.OPCExport.Interfaces;
    using NorsaVex.OPCServer.OPCBackendCommunicationLib;
    using NorsaVex.OPCServer.TCPLib;
    using log4net;
    using CommonServiceLocator;
    using Unity;

    public class OpcExportServiceCommunicator : IDisposable, IOpcExportClient
    {
        private readonly log4net.ILog log = LogManager.GetLogger(typeof(OpcExportServiceCommunicator));
        private readonly IUnityContainer unity;
        /// <summary>
        /// Set by Connect and cleared by Close. Sends use the null-conditional operator, so a
        /// missing client never throws here.
        /// </summary>
        private IOPCBackendClientProtocolHandler client;

        /// <summary>
        /// Taken by SendOpcSamples with a 300 ms TryEnter. A send that cannot get it logs and
        /// leaves the data buffered instead of waiting behind the running transmission.
        /// </summary>
        private readonly object blockTester = new object();

        /// <summary>
        /// Guards TransferContainer and its lists; it stays the same when the container is replaced.
        /// </summary>
        private readonly object transferContainerLock = new object();

        /// <summary>
        /// Connect treats a non-null timer as already connected and skips all setup. Close stops,
        /// disposes and nulls it.
        /// </summary>
        private System.Timers.Timer sampleBufferTimer;

        /// <summary>
        /// Replaced by a new instance after each send that clears it, and on every tick while the
        /// address space is unaccepted. Do not keep a reference to it across a release of
        /// transferContainerLock.
        /// </summary>
        private OPCExportDynamicsTransferContainer TransferContainer = new OPCExportDynamicsTransferContainer();

        /// <summary>
        /// Resolved once in Connect. ResetConnection reconnects to it, and most log lines print it.
        /// </summary>
        private IPEndPoint ConnectionEndpoint;

        /// <summary>
        /// The last namespace passed to SendNamespace, kept so ResetConnection can send it again
        /// after reconnecting.
        /// </summary>
        private byte[] LatestNamespace;
        /// <summary>
        /// Running number for data dump file names, increased only when a dump is written.
        /// </summary>
        private long TransferContainerCount;
        /// <summary>
        /// Running number for namespace dump file names, increased only when DataDump is on.
        /// </summary>
        private long NamespaceCount;
        /// <summary>
        /// False from SendNamespace until the host confirms the address space. Connect starts it at
        /// true so the first namespace goes out without waiting.
        /// </summary>
        private bool adressSpaceSubmitSuccess;
        public string ConnectionId { get; set; } = string.Empty;
        public string Plant { get; set; }

        /// <summary>
        /// Cap applied to alarm, system alarm and machine state lists on each tick. Sample values
        /// use their own cap of 1,000,000.
        /// </summary>
        private const int MaxCachedElements = 10000;

        public event EventHandler RequestForAllMeasurementValues;

        public OpcExportServiceCommunicator(IUnityContainer unityContainer)
        {
            this.unity = unityContainer;

            NorsaVex.OPCServer.TCPLib.Logger.SetConfigFile("Logger.log.config");

        }

        /// <summary>
        /// Gets the Unity container from ServiceLocator.Current, which must be set before this
        /// constructor runs.
        /// </summary>
        public OpcExportServiceCommunicator()
            : this(ServiceLocator.Current.GetInstance<IUnityContainer>())
        {
        }

        public bool DataDump { get; set; }

        /// <summary>
        /// Only logs the endpoint and releases nothing. Close or Dispose must still be called to
        /// stop the timer and detach from the handler.
        /// </summary>
        ~OpcExportServiceCommunicator()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Connect"))
            {
                this.log.Debug($@"Finished {this.ConnectionEndpoint?.Address}:{this.ConnectionEndpoint?.Port}");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every second. It sends first, then trims whatever is left.
        /// RemoveRange from index 0 drops the oldest entries and keeps the newest, e.g. 10,250
        /// alarm nodes lose the first 250 and keep 10,000.
        /// </summary>
        private void SampleBufferTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Called outside the container lock; SendOpcSamples takes blockTester first and
            // transferContainerLock second.
            this.SendOpcSamples();

            lock (this.transferContainerLock)
            {
                if (this.TransferContainer.SampleValues.Count > 1000000)
                {
                    this.log.Error($@"Maximum buffer size reached. Dropping ({this.TransferContainer.SampleValues.Count - 1000000}) oldest measurement values.");
                    this.TransferContainer.SampleValues.RemoveRange(0, this.TransferContainer.SampleValues.Count - 1000000);
                }

                if (this.TransferContainer.AlarmNodes.Count > MaxCachedElements)
                {
                    this.log.Error($@"Maximum buffer size reached. Dropping ({this.TransferContainer.AlarmNodes.Count - MaxCachedElements}) oldest alarm notifications.");
                    this.TransferContainer.AlarmNodes.RemoveRange(0, this.TransferContainer.AlarmNodes.Count - MaxCachedElements);
                }

                if (this.TransferContainer.SystemAlarmNodes.Count > MaxCachedElements)
                {
                    this.log.Error($@"Maximum buffer size reached. Dropping ({this.TransferContainer.SystemAlarmNodes.Count - MaxCachedElements}) oldest system alarm notifications.");
                    this.TransferContainer.SystemAlarmNodes.RemoveRange(0, this.TransferContainer.SystemAlarmNodes.Count - MaxCachedElements);
                }

                if (this.TransferContainer.MachineStateValues.Count > MaxCachedElements)
                {
                    this.log.Error($@"Maximum buffer size reached. Dropping ({this.TransferContainer.MachineStateValues.Count - MaxCachedElements}) oldest machinestate values.");
                    this.TransferContainer.MachineStateValues.RemoveRange(0, this.TransferContainer.MachineStateValues.Count - MaxCachedElements);
                }
            }
        }

        /// <summary>
        /// Closes and reconnects to the stored endpoint, then sends LatestNamespace again. Any
        /// exception, such as a null endpoint or no namespace sent yet, is logged and swallowed.
        /// </summary>
        private void ResetConnection()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("ResetConnection"))
            {
                try
                {
                    this.log.Warn("Resetting connection to OPC UA Host");
                    this.Close();
                    this.Connect(this.ConnectionEndpoint.Address.ToString(), this.ConnectionEndpoint.Port);
                    Thread.Sleep(300);
                    // Connect has just set the flag to true, so this does not wait. A null
                    // LatestNamespace throws on its Length and ends in the catch.
                    this.SendNamespace(this.TransferContainer.StructureId, this.LatestNamespace);
                    // Marks the address space as accepted without waiting for the host's
                    // OnAddressSpaceOK. This resumes sending and raises
                    // RequestForAllMeasurementValues.
                    this.OnAdressSpaceAccepted(null, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    this.log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Does nothing while a timer exists, so a second Connect without Close keeps the first
        /// endpoint and handler. Setup errors are logged, not thrown, and leave the communicator
        /// without a client or timer.
        /// </summary>
        public void Connect(string host, int port)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Connect"))
            {

                try
                {
                    if (this.sampleBufferTimer == null)
                    {
                        NorsaVex.OPCServer.TCPLib.Logger.SetConfigFile($@"Logger.log.config");
                        // Uses the first endpoint resolved for the host; an empty result makes
                        // First throw into the catch.
                        this.ConnectionEndpoint = NorsaVex.OPCServer.TCPLib.TCPHelper.getIPEndPoints(host, port).First();

                        // The cast relies on the shared manager creating
                        // OPCBackendClientProtocolHandler instances, as registered by the module.
                        var client = (OPCBackendClientProtocolHandler)this.unity.Resolve<TCPEndPointManager>().createProtocolHandler(this.ConnectionEndpoint);

                        client.OnStateChanged += ConnectionStateChanged;
                        client.OnAddressSpaceOK += OnAdressSpaceAccepted;

                        client.OnError += this.OnCommunicationError;

                        this.log.DebugFormat("Connecting to OPC Host: {0}:{1}", host, port);
                        this.ConnectionId = $@"{host}_{port}";
                        this.client = client;

                        // Starts as accepted so the first SendNamespace does not wait for a host
                        // reply.
                        this.adressSpaceSubmitSuccess = true;
                        // 1000 ms interval: each Elapsed sends the buffer and then trims it.
                        this.sampleBufferTimer = new System.Timers.Timer(1000);
                        this.sampleBufferTimer.Elapsed += this.SampleBufferTimerElapsed;
                        this.sampleBufferTimer.Start();
                    }
                }
                catch (Exception ex)
                {
                    this.log.Error(
                        $@"Error while creating connection to <{host}:{port}>",
                        ex);
                }
            }
        }

        /// <summary>
        /// Blocks the caller while the previous namespace is unaccepted, polling once a second.
        /// retries is checked before it is increased, so the break happens on the 101st pass, after
        /// about 101 seconds, and the log reports 101.
        /// </summary>
        public void SendNamespace(ulong structureId, byte[] namespaceStructure)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("SendNamespace"))
            {
                int retries = 0;
                while (!this.adressSpaceSubmitSuccess)
                {
                    this.log.Error($@"({this.ConnectionEndpoint?.Address}:{this.ConnectionEndpoint?.Port}) Waiting for adress space response");
                    System.Threading.Thread.Sleep(1000);
                    if (retries++ >= 100)
                    {
                        this.log.Error($@"({this.ConnectionEndpoint?.Address}:{this.ConnectionEndpoint?.Port}) After {retries} retries we continue. This might cause further errors.");
                        break;
                    }
                }

                // Cleared before transmitting, so ticks discard buffered data instead of sending
                // it until OnAdressSpaceAccepted sets the flag again.
                this.adressSpaceSubmitSuccess = false;
                
                this.log.DebugFormat(
                    $@"({this.ConnectionEndpoint?.Address}:{this.ConnectionEndpoint?.Port}) Send namespace size: {{0}}bytes to host",
                    namespaceStructure.Length,
                    this.ConnectionEndpoint);

                // Data already in the container now carries the new structure id.
                this.TransferContainer.StructureId = structureId;
                // Without a client nothing is transmitted, but the namespace is still kept for
                // ResetConnection.
                this.client?.transmitAddressSpace(namespaceStructure);
                this.LatestNamespace = namespaceStructure;

                if (this.DataDump)
                {
                    namespaceStructure.ToFile($@"{this.ConnectionId}_Namespace_{this.NamespaceCount++}.name");
                }
            }
        }

        /// <summary>
        /// Serializes the whole container as one buffer and transmits it. The Send methods call
        /// this while already holding transferContainerLock and the timer calls it without it; lock
        /// re-enters in both cases.
        /// </summary>
        private void SendOpcSamples()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("SendOpcSamples"))
            {

                var lockWasTaken = false;

                // Before acceptance, everything buffered is thrown away rather than kept for
                // later.
                if (!this.adressSpaceSubmitSuccess)
                {
                    lock (this.transferContainerLock)
                    {
                        this.TransferContainer = new OPCExportDynamicsTransferContainer();
                    }
                    this.log.Debug("Address space has not been accepted yet. Skipping send data.");
                    return;
                }

                try
                {
                    // Waits at most 300 ms; on timeout the else branch logs and the container
                    // stays untouched.
                    Monitor.TryEnter(this.blockTester, 300, ref lockWasTaken);
                    if (lockWasTaken)
                    {
                        lock (this.transferContainerLock)
                        {
                            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("SendOpcSamples"))
                            {

                                // An empty container is neither serialized nor transmitted.
                                if (this.TransferContainer.ItemCount > 0)
                                {

                                    var buffer = OPCExportDynamicsTransferContainer.Serialize(this.TransferContainer);
                                    this.log.Debug($@"Transfering {buffer.Length} bytes of Sample Data");

                                    // The container is dumped and cleared only when transmitValues
                                    // returns false. A true result, or a null client through ??
                                    // true, keeps the data buffered and logs an error.
                                    if (!(this.client?.transmitValues(buffer) ?? true))
                                    {
                                        if (this.DataDump)
                                        {
                                            try
                                            {
                                                Thread.Sleep(200);
                                                // File names join ConnectionId, Plant and the
                                                // running counter, e.g.
                                                // {ConnectionId}_DataTransfer_{Plant}_0 with .data
                                                // and .xml.
                                                var filename = $@"{this.ConnectionId}_DataTransfer_{this.Plant}_{this.TransferContainerCount++}";
                                                buffer.ToFile($@"{filename}.data");
                                                this.TransferContainer.ToFile($@"{filename}.xml");
                                            }
                                            catch (Exception ex)
                                            {
                                                this.log.Error(ex);
                                            }
                                        }

                                        // Runs whether or not the dump succeeded; a dump exception
                                        // is only logged.
                                        this.TransferContainer = new OPCExportDynamicsTransferContainer();
                                    }
                                    else
                                    {
                                        this.log.Error($@"Failed to send data. Structure Id: {this.TransferContainer.StructureId}. {this.TransferContainer.SampleValues.Count} Values. {this.TransferContainer.AlarmNodes.Count} Alarms. {this.TransferContainer.MachineStateValues.Count} Machine States");
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        this.log.Error(ConnectionId+ ": OPC UA Client-Host communication is blocked. Possibly due to overload.");
                    }
                }
                catch (Exception ex)
                {
                    this.log.Error(ex);
                }
                finally
                {
                    // Releases blockTester only if TryEnter actually took it.
                    if (lockWasTaken)
                    {
                        Monitor.Exit(this.blockTester);
                    }
                }
            }
        }

        /// <summary>
        /// Items are appended only when the ids match or the container has structure id 0. A
        /// different id first sends the current container and then calls this method again; what
        /// that send leaves buffered (failed, skipped or blocked) goes on with the new id, as after
        /// SendNamespace. Items with id 0 are logged as errors but still enqueued.
        /// </summary>
        public void SendData(ulong structureId, params OPCSampleValue[] data)
        {
            lock (this.transferContainerLock)
            {
                using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("SendData"))
                {
                    this.log.Debug($@"Enqueuing {data.Length} Items of Sample Data");

                    if (data.Any(item => item.Id == 0))
                    {
                        this.log.Error("Invalid Id 0 found");
                    }
                    if (structureId == this.TransferContainer.StructureId 
                        || this.TransferContainer.StructureId == 0)
                    {
                        this.TransferContainer.SampleValues.AddRange(data);
                        this.TransferContainer.StructureId = structureId;
                        return;
                    }

                    // Example: the container holds id 5 and the call brings id 7. The id-5 batch
                    // is sent, the id is set to 0, and the recursive call appends under id 7.
                    this.SendOpcSamples();
                    this.TransferContainer.StructureId = 0;
                    this.SendData(structureId, data);
                }
            }
        }

        /// <summary>
        /// Same id matching and flush-then-recurse rule as SendData, but without the id-0 check or
        /// logging.
        /// </summary>
        public void SendAlarm(ulong structureId, params OPCAlarmNode[] data)
        {
            lock (this.transferContainerLock)
            {
                if (structureId == this.TransferContainer.StructureId || this.TransferContainer.StructureId == 0)
                {
                    this.TransferContainer.AlarmNodes.AddRange(data);
                    this.TransferContainer.StructureId = structureId;
                    return;
                }

                this.SendOpcSamples();
                this.TransferContainer.StructureId = 0;
                this.SendAlarm(structureId, data);
            }
        }

        /// <summary>
        /// Follows SendAlarm's rule for system alarm nodes.
        /// </summary>
        public void SendSystemAlarm(ulong structureId, params OPCSystemAlarmNode[] data)
        {
            lock (this.transferContainerLock)
            {
                if (structureId == this.TransferContainer.StructureId || this.TransferContainer.StructureId == 0)
                {
                    this.TransferContainer.SystemAlarmNodes.AddRange(data);
                    this.TransferContainer.StructureId = structureId;
                    return;
                }

                this.SendOpcSamples();
                this.TransferContainer.StructureId = 0;
                this.SendSystemAlarm(structureId, data);
            }
        }

        /// <summary>
        /// Follows SendAlarm's rule for machine state values.
        /// </summary>
        public void SendMachinestate(ulong structureId, params OPCMachineStateValue[] data)
        {
            lock (this.transferContainerLock)
            {
                if (structureId == this.TransferContainer.StructureId || this.TransferContainer.StructureId == 0)
                {
                    this.TransferContainer.MachineStateValues.AddRange(data);
                    this.TransferContainer.StructureId = structureId;
                    return;
                }

                this.SendOpcSamples();
                this.TransferContainer.StructureId = 0;
                this.SendMachinestate(structureId, data);
            }
        }

        /// <summary>
        /// Unhooks the three handler events before stopping, so no callback reaches this object
        /// afterwards, then tears down the timer. A second call finds both client and timer null
        /// and does nothing. Buffered data and the address-space flag are left as they are.
        /// </summary>
        public void Close()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Close"))
            {
                if (this.client is OPCBackendClientProtocolHandler)
                {
                    try
                    {
                        var opcClient = this.client as OPCBackendClientProtocolHandler;
                        opcClient.OnStateChanged -= this.ConnectionStateChanged;
                        opcClient.OnAddressSpaceOK -= this.OnAdressSpaceAccepted;
                        opcClient.OnError -= this.OnCommunicationError;

                        opcClient.stopOperation();
                        // Cleared before the log line, which reads the endpoint from the local
                        // reference.
                        this.client = null;
                        this.log.DebugFormat("Closed connection to Opc Host({0}:{1}).", opcClient.RemoteEndPoint.Address, opcClient.RemoteEndPoint.Port);
                    }
                    catch (Exception ex)
                    {
                        this.log.Error($@"Error while closing connection to opc server <{this.ConnectionEndpoint.Address}:{this.ConnectionEndpoint.Port}>", ex);
                    }
                }

                // Nulling the timer lets a later Connect run its full setup again.
                if (this.sampleBufferTimer != null)
                {
                    this.sampleBufferTimer.Stop();
                    this.sampleBufferTimer.Elapsed -= this.SampleBufferTimerElapsed;
                    this.sampleBufferTimer.Dispose();
                    this.sampleBufferTimer = null;
                }
            }
        }

        /// <summary>
        /// Reads ConnectionEndpoint after Close; it stays null when Connect failed.
        /// </summary>
        void IDisposable.Dispose()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Dispose"))
            {
                this.Close();
                this.log.DebugFormat($@"({this.ConnectionEndpoint?.Address}:{this.ConnectionEndpoint?.Port}) Closed Client");
            }
        }

        /// <summary>
        /// Expects the protocol handler as sender; any other sender makes the cast null and the
        /// Connection access throw.
        /// </summary>
        private void ConnectionStateChanged(object sender, EventArgs e)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("ConnectionStateChanged"))
            {
                string msg = $@"({this.ConnectionEndpoint}) Connection State changed: " +
                    $@"connected : {(sender as OPCBackendClientProtocolHandler).Connection.IsConnected.ToString()}";
                log.Warn(msg);
            }
        }

        /// <summary>
        /// Only logs the reported error; no reconnect happens here.
        /// </summary>
        private void OnCommunicationError(object sender, OPCBackendClientProtocolHandler.OPCBACKEND_COMMUNICATION_ERRORS error)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("C_OnError"))
            {
                this.log.Error($@"({this.ConnectionEndpoint.Address}:{this.ConnectionEndpoint.Port}) OPC Backend Communication reported an error: {error}");
            }
        }

        /// <summary>
        /// Raised by the handler's OnAddressSpaceOK and called directly by ResetConnection. Setting
        /// the flag ends SendNamespace's wait and lets ticks send again. Then
        /// RequestForAllMeasurementValues is raised with this as sender.
        /// </summary>
        private void OnAdressSpaceAccepted(object sender, EventArgs e)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("C_OnAllDynamicDataRequested"))
            {
                this.adressSpaceSubmitSuccess = true;
                this.log.Info($@"({this.ConnectionEndpoint.Address}:{this.ConnectionEndpoint.Port}) Adress space accepted");
                this.log.Info($@"({this.ConnectionEndpoint.Address}:{this.ConnectionEndpoint.Port}) All measurement values requested");
                this.RequestForAllMeasurementValues?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
