/*
 * Runs the client side of a framed TCP protocol that pushes an encoded address space and then
 * value messages to a backend server, sending a new data message only after the previous one is
 * acknowledged. The transmissionState flags, guarded by transmissionStateLock, tie the parts
 * together. transmitAddressSpace and transmitValues send only while ALLOWTRANSMISSION is set, and
 * OnReceiving sets it again when the server's requests acknowledge the last message. Three
 * watchdogs drive timing: the heartbeater (500 ms) drops the link when the previous pulse went
 * unanswered, the transmission supervisor (10 s) drops it when no acknowledgement stopped it, and
 * the reconnector (3 s) retries a failed connect. A terminated connection resets the state and
 * reconnects unless stopOperation has set CLEANUP.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using NorsaVex.OPCServer.OPCUtils;
using NorsaVex.OPCServer.TCPLib;

namespace NorsaVex.OPCServer.OPCBackendCommunicationLib
{
    public sealed class OPCBackendClientProtocolHandler : TCPBaseProtocolHandler, IOPCBackendClientProtocolHandler
    {
        /// <summary>
        /// Bit flags combined into one state word. The named combinations carry no extra meaning in
        /// the code, but because the enum is [Flags], a logged value equal to one of them prints as
        /// that single name; for example 0x13 prints as
        /// ACKWAIT_AND_CONNECTED_AND_ALLOWTRANSMISSION.
        /// </summary>
        [Flags]
        private enum TransmissionState
        {
            /// <summary>
            /// Start state, and the state written after a connection terminates; it clears every
            /// flag, including a pending SENDADDRESSSPACE.
            /// </summary>
            IDLE = 0x00,
            /// <summary>
            /// Set only by initTransmission when connect succeeds; that assignment replaces the
            /// whole word, so any flag set before it is dropped.
            /// </summary>
            CONNECTED = 0x01,
            /// <summary>
            /// Gate checked by sendOnAllowance. It is cleared when a message goes out and set again
            /// by REQUEST_ALL_DYNAMIC_DATA, or by an acknowledged REQUEST_ANY_DATA with no address
            /// space pending, so a new data message waits for an acknowledgement of the previous
            /// one.
            /// </summary>
            ALLOWTRANSMISSION = 0x02,
            CONNECTED_AND_ALLOWTRANSMISSION = CONNECTED | ALLOWTRANSMISSION,
            /// <summary>
            /// Marks the cached address space as still to be sent; the next positively acknowledged
            /// REQUEST_ANY_DATA sends it and clears the flag.
            /// </summary>
            SENDADDRESSSPACE = 0x04,
            SENDADDRESSSPACE_AND_CONNECTED = SENDADDRESSSPACE | CONNECTED,
            SENDADDRESSSPACE_AND_ALLOWTRANSMISSION_AND_CONNECTED = SENDADDRESSSPACE | ALLOWTRANSMISSION | CONNECTED,
            /// <summary>
            /// Set when a heartbeat is sent and cleared by any handled server request or heartbeat
            /// response; if it is still set at the next heartbeat tick, that counts as a missed
            /// heartbeat.
            /// </summary>
            ACKWAIT = 0x10,
            ACKWAIT_AND_CONNECTED = ACKWAIT | CONNECTED,
            ACKWAIT_AND_CONNECTED_AND_ALLOWTRANSMISSION = ACKWAIT | CONNECTED | ALLOWTRANSMISSION,
            ACKWAIT_AND_CONNECTED_AND_SENDADDRESSSPACE = ACKWAIT | CONNECTED | SENDADDRESSSPACE,
            /// <summary>
            /// Written by informOnError after a negative acknowledgement; it replaces the word, so
            /// CONNECTED and ALLOWTRANSMISSION are cleared too.
            /// </summary>
            ERROR = 0x20,
            ERROR_AND_ACKWAIT = ERROR | ACKWAIT,
            /// <summary>
            /// Set by stopOperation; when OnConnectionTerminating finds it, it does not reconnect.
            /// </summary>
            CLEANUP = 0x80,
            CLEANUP_AND_ACKWAIT = CLEANUP | ACKWAIT,
        };

        /// <summary>
        /// Codes passed to OnError. informOnError maps the codec's acknowledgement flag to them,
        /// and any flag other than the address-space or version errors becomes ERR_UNKNOWN.
        /// </summary>
        public enum OPCBACKEND_COMMUNICATION_ERRORS
        {
            ERR_UNKNOWN = 0x00000001,
            ERR_VERSION = 0x00000002,
            ERR_ADDRESSSPACE = 0x00000003
        };

        /// <summary>
        /// Indexes into the counters array. The number of members sizes that array, so adding a
        /// counter needs a new member here and a matching line in getStatistics.
        /// </summary>
        private enum COUNTER_ID
        {
            NUM_PACKAGES_SENT = 0x00,
            NUM_QUEUED_PACKAGES_SENT,
            NUM_DATAQUEUED_EVENTS,
            NUM_PACKAGES_DELAYED_EVENTS,
            NUM_RECONNECT_TRIALS,
            NUM_HEARTBEATS_MISSING,
            NUM_PROCESSING_TIME_EXCEEDED
        }

        // Events
        public event EventHandler OnStateChanged = delegate {};
        /// <summary>
        /// OnStateChanged is raised when transmitAddressSpace establishes the connection and on
        /// every connection termination. OnAddressSpaceOK is raised after a positive
        /// REQUEST_ALL_DYNAMIC_DATA acknowledgement. All three events start with an empty delegate,
        /// so they can be raised without a null check.
        /// </summary>
        public event EventHandler OnAddressSpaceOK = delegate {};

        // errors reported back to users and logged to log files
        public delegate void delegateForOnError(object sender, OPCBACKEND_COMMUNICATION_ERRORS error);

        /// <summary>
        /// Raised by informOnError before the state is set to ERROR and the link is dropped.
        /// </summary>
        public event delegateForOnError OnError = delegate {};

        // Constants
        private const int HEARTBEAT_INTERVAL = 500;       // 500ms heartbeat interval
        /// <summary>
        /// Used as the transmission supervisor's interval and in OnMissingAck's log message.
        /// </summary>
        public const int TRANSMISSION_SUPERVISION_INTERVAL = 10000;   // 10s time span for transmission (requesting/response)
        private const int RECONNECT_INTERVAL = 3000;      // 3s timeout


        // Privates: Members / Objects
        private readonly object addressSpaceLock = new object();
        private readonly object transmissionStateLock = new object();

        /// <summary>
        /// Cached encoded address space. It is written by transmitAddressSpace and read again when
        /// a queued copy is sent from OnReceiving, so every access goes through the locked property
        /// below.
        /// </summary>
        private byte[] _addressSpace = null;
        private byte[] addressSpace
        {
            set
            {
                lock (addressSpaceLock)
                {
                    _addressSpace = value;
                }
            }
            get
            {
                lock (addressSpaceLock)
                {
                    return _addressSpace;
                }
            }
        }

        /// <summary>
        /// Starts as IDLE (0); changes to it are made under transmissionStateLock.
        /// </summary>
        private TransmissionState transmissionState;
        /// <summary>
        /// Id put into each values message. REQUEST_VERSION resets it to 1, and each actual send of
        /// the address space or of values increments it.
        /// </summary>
        private long currentMessageId = -1;         // starting one step down to trigger the synchronization mechanism afterwards
        /// <summary>
        /// Sequence number of the next heartbeat. It is incremented after each send, so the
        /// server's reply is expected to carry pulseId - 1.
        /// </summary>
        private long pulseId = 1;

        // Privates: Services
        private OPCCodec codec = new OPCCodec();

        // Privates: Actors
        private Watchdog reconnector = new Watchdog("Reconnector", RECONNECT_INTERVAL);
        /// <summary>
        /// The watchdogs' OnBowWow events are wired to their handlers in the constructor; cleanUp
        /// unwires and stops all three.
        /// </summary>
        private Watchdog heartBeater = new Watchdog("Heartbeater", HEARTBEAT_INTERVAL);
        private Watchdog transmissionSupervisor = new Watchdog("TransmitSupervisor", TRANSMISSION_SUPERVISION_INTERVAL);
        /// <summary>
        /// Sized from the number of COUNTER_ID names (seven here), so every enum value is a valid
        /// index.
        /// </summary>
        private TCPCounters counters = new TCPCounters((uint) Enum.GetNames(typeof(COUNTER_ID)).Length);

        /// <summary>
        /// Only wires events and clears statistics; no connect is attempted here, because
        /// initTransmission does that.
        /// </summary>
        public OPCBackendClientProtocolHandler(
            TCPEndPointManager creator,
            TCPConnection connection) :
            base(creator, connection)
        {
            Logger.Log.Info(String.Format("OPCBackendClientProtocolHandler: starting: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

            // Incoming frames go to OnReceiving. The removal in cleanUp builds a new delegate for
            // the same method, and that still removes this one because delegates compare by target
            // and method.
            this.Connection.OnReceiving += new EventHandler<TCPExtendedBuffer>(this.OnReceiving);
            heartBeater.OnBowWow += this.OnSendHeartBeat;
            reconnector.OnBowWow += this.OnReconnect;
            transmissionSupervisor.OnBowWow += this.OnMissingAck;

            // Resets both the connection's counters and this handler's counters, so statistics
            // start from zero for this instance.
            clearStatistics();
        }

        /// <summary>
        /// Encodes and caches the address space, connects if needed, and then either sends it now
        /// or flags it for the next acknowledged REQUEST_ANY_DATA. Exceptions are logged and not
        /// passed on.
        /// </summary>
        public void transmitAddressSpace(byte[] addressSpace)
        {
            Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: transmit address space started: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, instance id {3}", this.RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

            try
            {

                bool performStateChangeNotification = false;

                // Encoded with message id 1, the value REQUEST_VERSION resets currentMessageId to;
                // cached so the queued path in OnReceiving can send the same bytes later.
                this.addressSpace = codec.encodeResponseAddressSpace(addressSpace, 1);

                lock (transmissionStateLock)
                {
                    // Must run before SENDADDRESSSPACE is set below: on a fresh connect,
                    // initTransmission overwrites the state with CONNECTED and would erase the
                    // flag.
                    performStateChangeNotification = initTransmission();

                    // A false result means the bytes were sent now. A true result means
                    // transmission is not allowed yet, so the bytes wait in addressSpace.
                    if (!sendOnAllowance(this.addressSpace))
                    {
                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: SENT address space: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, message id: 1, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));
                    }
                    else
                    {
                        transmissionState |= TransmissionState.SENDADDRESSSPACE;
                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: address space queued: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));
                    }
                }

                // Raised after the lock is released, and only when this call established the
                // connection.
                if (performStateChangeNotification)
                {
                    OnStateChanged(this, null);
                }

                Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: transmit address space finished: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));
            }
            catch (Exception e)
            {
                Logger.Log.Error(new System.Diagnostics.StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message);
            }
        }

        /// <summary>
        /// Returns false when the values were sent. Returns true when they were not, either because
        /// transmission is not currently allowed or because an exception was logged. Nothing is
        /// kept for a later send.
        /// </summary>
        public bool transmitValues(byte[] values)
        {
            bool ret = true;
            Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: transmit values started: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

            try
            {
                lock (transmissionStateLock)
                {
                    // The id is read before the increment below, so each sent message carries the
                    // id that was current at send time.
                    if (!sendOnAllowance(codec.encodeResponseDynamicData(values, currentMessageId)))
                    {
                        counters.increment((uint)COUNTER_ID.NUM_PACKAGES_SENT);
                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: SENT values: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, message id: {3}, instance id: {4}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, currentMessageId, InstanceId));

                        // Advanced only on an actual send; the REQUEST_ANY_DATA handler compares
                        // it with the id the server sends back.
                        currentMessageId++;
                        ret = false;
                    }
                }

                Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: transmit values finished: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, instance id: {3}, ret: {4}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId, ret));
            }
            catch (Exception e)
            {
                Logger.Log.Error(new System.Diagnostics.StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Sets CLEANUP before disconnecting, so that OnConnectionTerminating, if raised during the
        /// disconnect, stops instead of reconnecting. It then closes the connection and unwires all
        /// handlers and watchdogs.
        /// </summary>
        public void stopOperation()
        {
            lock (transmissionStateLock)
            {
                // Assignment, not OR, so every other flag is cleared.
                this.transmissionState = TransmissionState.CLEANUP;
                Logger.Log.Info(String.Format("OPCBackendClientProtocolHandler: stopping: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));
            }

            this.disconnect();
            this.closeConnection();
            cleanUp();
        }

        /// <summary>
        /// Combines a snapshot of the connection statistics with this handler's counters. The
        /// constructor zeros the extra fields, and the initializer then fills each one from its
        /// COUNTER_ID index.
        /// </summary>
        public OPCBackendClientStatistics getStatistics()
        {
            long[] cs = this.counters.getAll();

            return new OPCBackendClientStatistics(this.Connection.getStatistics())
            {
                NumPackagesSent = cs[(int) COUNTER_ID.NUM_PACKAGES_SENT],
                NumQueuedPackagesSent = cs[(int)COUNTER_ID.NUM_QUEUED_PACKAGES_SENT],
                NumDataQueuedEvents = cs[(int)COUNTER_ID.NUM_DATAQUEUED_EVENTS],
                NumPackagesDelayedEvents = cs[(int)COUNTER_ID.NUM_PACKAGES_DELAYED_EVENTS],
                NumReconnectTrials = cs[(int)COUNTER_ID.NUM_RECONNECT_TRIALS],
                NumHeartBeatsMissing = cs[(int)COUNTER_ID.NUM_HEARTBEATS_MISSING],

                NumProcessingTimeExceeded = cs[(int)COUNTER_ID.NUM_PROCESSING_TIME_EXCEEDED]
            };
        }

        public void clearStatistics()
        {
            this.Connection.clearStatistics();

            this.counters.clearAll();
        }

        /// <summary>
        /// Returns two timestamped lines prefixed with position: one with the endpoints and state,
        /// one with currentMessageId and pulseId.
        /// </summary>
        public List<String> DumpInternalParams(String position)
        {
            List<String> ret = new List<string>();
            String localEndPointInfo = (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available";

            ret.Add(position + ": " +
                String.Format("time: {0} remote endpoint {1}, local endpoint: {2}, current transmission state: {3}, instance id {4}",
                DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff"),
                RemoteEndPoint, localEndPointInfo, transmissionState, InstanceId));

            ret.Add(position + ": " +
                String.Format("time: {0} currentMessageId: {1}, pulseId: {2}",
                DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff"),
                currentMessageId, pulseId));

            return ret;
        }

        /// <summary>
        /// Handles loss of the connection. It stops heartbeat and supervision and raises
        /// OnStateChanged. Unless stopOperation set CLEANUP, it then resets the state to IDLE and
        /// tries to connect again.
        /// </summary>
        public override void OnConnectionTerminating(object sender, Guid connectionKey)
        {
            TCPConnection connection = sender as TCPConnection;

            Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: connection termination event received: remote endpoint: {0}, local endpoint: {1}, sender: {2}, instance id: {3}", connection.RemoteEndPoint, (connection.LocalEndPoint != null) ? connection.LocalEndPoint.ToString() : "not available", sender.GetType(), InstanceId));

            // state of heartbeater, etc. is not cleared - needed later on for further investigations
            heartBeater.stop();
            // The reconnector is not touched here; initTransmission below restarts it when
            // connecting fails.
            transmissionSupervisor.stop();

            // inform owning updater of current operational state
            OnStateChanged(this, null);

            // OnStateChanged is raised before this check, so the owner hears of the termination
            // even during stopOperation.
            lock (transmissionStateLock)
            {
                // no more actions, if operation has been stopped
                if ((transmissionState & TransmissionState.CLEANUP) == TransmissionState.CLEANUP)
                {
                    Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: has terminated forever: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));
                    return;
                }

                // clear state
                transmissionState = TransmissionState.IDLE;
                // Clearing to IDLE drops CONNECTED, so initTransmission attempts a new connect. It
                // also drops SENDADDRESSSPACE and ALLOWTRANSMISSION, which only received requests
                // set again.
                Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: reset on communication errors: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

                // Its return value is ignored; OnStateChanged was already raised above.
                initTransmission();
            }
        }

        /// <summary>
        /// Connects only when CONNECTED is clear. On success it replaces the state with CONNECTED
        /// alone and starts the heartbeat; on failure it arms the reconnector, whose handler calls
        /// back here. Every caller holds transmissionStateLock.
        /// </summary>
        private bool initTransmission() // returns true if connection status changed
        {
            bool performStateChangeNotification = false;

            Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: check connection state: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

            if ((transmissionState & TransmissionState.CONNECTED) != TransmissionState.CONNECTED)
            {
                // try to connect, hopefully this time ...
                if (this.connect() == false)
                {
                    // A connect() result of false is treated as success here.
                    performStateChangeNotification = true;
                    transmissionState = TransmissionState.CONNECTED;
                    Logger.Log.Info(String.Format("OPCBackendClientProtocolHandler: connected: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

                    // we've got the connection - start heartbeat
                    heartBeater.start();
                }
                else
                {
                    Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: could NOT get connected: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

                    // rearm reconnection
                    this.reconnector.start();
                }
            }

            return performStateChangeNotification;
        }

        /// <summary>
        /// Sends only when ALLOWTRANSMISSION is set, clearing that flag and starting the
        /// supervisor. It returns false when the data was sent and true when nothing was sent. The
        /// caller holds transmissionStateLock.
        /// </summary>
        private bool sendOnAllowance(byte[] sendData) // true, the value has been queued, no send otherwise
        {
            if ((transmissionState & TransmissionState.ALLOWTRANSMISSION) == TransmissionState.ALLOWTRANSMISSION)
            {
                // Cleared before sending, so a second call before the next acknowledgement returns
                // true.
                transmissionState &= ~TransmissionState.ALLOWTRANSMISSION;         // disallow until transmission is acknowledged by server

                this.Connection.sendSync(sendData);
                // Stopped by the REQUEST_ALL_DYNAMIC_DATA and REQUEST_ANY_DATA handlers; if it
                // fires first, OnMissingAck drops the connection.
                this.transmissionSupervisor.start();

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Detaches every handler this class wired and stops all three watchdogs, so none of their
        /// events reaches this instance afterwards.
        /// </summary>
        private void cleanUp()
        {
            this.Connection.OnReceiving -= new EventHandler<TCPExtendedBuffer>(this.OnReceiving);
            this.Connection.OnTerminating -= new EventHandler<Guid>(this.OnConnectionTerminating);
            this.heartBeater.OnBowWow -= this.OnSendHeartBeat;
            this.reconnector.OnBowWow -= this.OnReconnect;
            this.transmissionSupervisor.OnBowWow -= this.OnMissingAck;

            this.heartBeater.stop();
            this.reconnector.stop();
            this.transmissionSupervisor.stop();

            Logger.Log.Debug("OPCBackendClientProtocolHandler: ready for disposal: remote endpoint " + RemoteEndPoint + ", local endpoint: " + ((this.LocalEndPoint != null) ? this.LocalEndPoint.ToString() : "not available") + ", transmission state: " + transmissionState + ", instance id: " + InstanceId);
        }

        /// <summary>
        /// Maps the acknowledgement flag to an error code and raises OnError outside the lock. It
        /// then sets ERROR, which clears CONNECTED, and disconnects.
        /// </summary>
        private void informOnError(OPCCodec.ACKFLAG ackFlag)
        {
            OPCBACKEND_COMMUNICATION_ERRORS error;

            switch (ackFlag)
            {
                case OPCCodec.ACKFLAG.ACKFLAG_ERR_ADDRESSSPACE:
                    error = OPCBACKEND_COMMUNICATION_ERRORS.ERR_ADDRESSSPACE;
                    break;
                case OPCCodec.ACKFLAG.ACKFLAG_ERR_VERSION:
                    error = OPCBACKEND_COMMUNICATION_ERRORS.ERR_VERSION;
                    break;
                // Also reached for any flag without its own case.
                default:
                    error = OPCBACKEND_COMMUNICATION_ERRORS.ERR_UNKNOWN;
                    break;
            }

            Logger.Log.Info(String.Format("OPCBackendClientProtocolHandler: {0}: remote endpoint {1}, local endpoint: {2},  transmission state: {3}, instance id: {4}", error, RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));
            this.OnError(this, error);

            lock (transmissionStateLock)
            {
                this.transmissionState = TransmissionState.ERROR;
            }

            this.disconnect();
        }

        /// <summary>
        /// Decodes the frames in the buffer and handles each message under the state lock. Events
        /// and informOnError run after the lock is released for that message. An exception ends
        /// processing of the remaining messages and is only logged.
        /// </summary>
        private void OnReceiving(object sender, TCPExtendedBuffer rcvBuffer)
        {
            try
            {
                long messageId;
                OPCBackendCommunicationDefinitions.MESSAGE_CMD request;
                byte[] payload;

                List<OPCMessage> messages;

                // On a decode failure the link is dropped, yet whatever messages holds is still
                // processed below.
                if (!this.codec.decodeHeader(rcvBuffer, out messages))
                {
                    // a frame that cannot be read leaves the stream out of step: reconnect
                    this.disconnect();
                }

                if (messages != null)
                {
                    if (messages.Count > 1)
                    {
                        Logger.Log.Warn(String.Format("multiple messages received: remote endpoint {0}, local endpoint: {1}, instance id: {2}, number of messages: {3}", this.RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", InstanceId, messages.Count));
                    }

                    // Only read when informError is set, which happens right after decodeAck
                    // assigns it for the same message; the initial value is never passed on.
                    OPCCodec.ACKFLAG ackFlag = OPCCodec.ACKFLAG.ACKFLAG_ERR_ADDRESSSPACE;    // the lowest priority ...
                    foreach (OPCMessage message in messages)
                    {
                        request = message.Command;
                        payload = message.Payload;
                        messageId = message.MessageId;

                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: RCV message: command: {0}, remote endpoint {1}, local endpoint: {2}, transmission state: {3}, message id: {4}, instance id: {5}", request, RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, messageId, InstanceId));

                        // handling information and state transitions ...
                        bool informOnAddressSpaceOK = false;
                        // Set inside the lock and acted on after it, so event handlers and
                        // informOnError do not run while transmissionStateLock is held.
                        bool informError = false;

                        lock (transmissionStateLock)
                        {
                            switch (request)
                            {
                                // Like every handled request, this clears the pending heartbeat
                                // wait and triggers the heartbeater. The version reply goes out
                                // unconditionally with id 0, currentMessageId restarts at 1, and
                                // the address space is flagged for the next acknowledgement.
                                case OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_VERSION:
                                    // reset pending acknowledgement wait
                                    transmissionState &= ~TransmissionState.ACKWAIT;
                                    heartBeater.trigger();

                                    // send client version to server
                                    this.Connection.sendSync(codec.encodeResponseVersion(OPCBackendCommunicationDefinitions.PROTOCOL_VERSION, 0));

                                    // initiate message id synchronization
                                    currentMessageId = 1;

                                    // send address space for flagged as to be sent and clear flag; synchronize message id (1 after hello)
                                    this.transmissionState |= TransmissionState.SENDADDRESSSPACE;

                                    Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: SENT client version: version: {0}, remote endpoint {1}, local endpoint: {2},  transmission state: {3}, message id: {4}, instance id: {5}", OPCBackendCommunicationDefinitions.PROTOCOL_VERSION, RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, currentMessageId, InstanceId));

                                    break;
                                // Stops the supervisor and reopens transmission even if the
                                // acknowledgement is negative. A positive one raises
                                // OnAddressSpaceOK; a negative one leads to informOnError, which
                                // then replaces the state with ERROR.
                                case OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_ALL_DYNAMIC_DATA:
                                    // reset pending acknowledgement wait
                                    transmissionState &= ~TransmissionState.ACKWAIT;
                                    heartBeater.trigger();

                                    transmissionState |= TransmissionState.ALLOWTRANSMISSION;
                                    transmissionSupervisor.stop();

                                    ackFlag = codec.decodeAck(payload);

                                    if (ackFlag == OPCCodec.ACKFLAG.ACKFLAG_OK)
                                    {
                                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: address space OK: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

                                        // informing position monitor for first update of values
                                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: request complete set of data: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

                                        informOnAddressSpaceOK = true;

                                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: requesting complete set of data finished: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));
                                    }
                                    else
                                    {
                                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: address space NOT OK: ackFlag: {0}, remote endpoint {1}, local endpoint: {2}, transmission state: {3}, instance id: {4}", ackFlag, RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

                                        informError = true;
                                    }
                                    break;
                                // Acknowledges the last data message. On OK, a pending address
                                // space is sent first and transmission stays closed; otherwise
                                // transmission is reopened.
                                case OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_ANY_DATA:
                                    // address space already present in the server - no process of being established

                                    // reset pending acknowledgement wait
                                    transmissionState &= ~TransmissionState.ACKWAIT;
                                    heartBeater.trigger();

                                    transmissionSupervisor.stop();

                                    ackFlag = codec.decodeAck(payload);

                                    if (ackFlag == OPCCodec.ACKFLAG.ACKFLAG_OK)
                                    {
                                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: last sent data acknowledged: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, next message id: {3}, instance id: {4}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, messageId, InstanceId));

                                        // A differing id is only logged; currentMessageId is not
                                        // overwritten with the server's value.
                                        if (messageId != this.currentMessageId)
                                        {
                                            Logger.Log.Warn(String.Format("synchronize message id: remote endpoint {0}, local endpoint: {1},  request: {2}, local message id: {3} remote message id: {4}, instance id: {5}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", request, currentMessageId, messageId, InstanceId));
                                        }

                                        if ((transmissionState & TransmissionState.SENDADDRESSSPACE) == TransmissionState.SENDADDRESSSPACE)
                                        {
                                            // Sent directly, bypassing sendOnAllowance.
                                            // ALLOWTRANSMISSION stays clear, so transmitValues
                                            // keeps returning true until a later request sets it.
                                            this.Connection.sendSync(this.addressSpace);
                                            // Example: REQUEST_VERSION set the id to 1 and the
                                            // cached bytes already carry id 1, so this makes it 2
                                            // for the first values message.
                                            currentMessageId++;
                                            this.transmissionSupervisor.start();

                                            transmissionState &= ~TransmissionState.SENDADDRESSSPACE;
                                            Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: SENT queued address space: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, message id: 1, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));
                                        }
                                        else
                                        {
                                            transmissionState |= TransmissionState.ALLOWTRANSMISSION;
                                        }
                                    }
                                    else
                                    {
                                        Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: last data NOT acknowledged: ackFlag: {0}, remote endpoint {1}, local endpoint: {2}, transmission state: {3}, instance id: {4}", ackFlag, RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

                                        informError = true;
                                    }

                                    break;
                                case OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_HEARTBEAT:
                                    // reset pending acknowledgement wait
                                    transmissionState &= ~TransmissionState.ACKWAIT;

                                    Logger.Log.Debug(String.Format("OPCBackendClientProtocolHandler: heartbeat acknowledged: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, pulseId: {3}, instance id: {4}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, messageId, InstanceId));

                                    // Example: a heartbeat sent with pulseId 7 leaves pulseId at
                                    // 8, so a matching reply carries 7. A mismatch is only logged,
                                    // and ACKWAIT is cleared either way.
                                    if (messageId != this.pulseId - 1)
                                    {
                                        Logger.Log.Error(String.Format("OPCBackendClientProtocolHandler: mismatch in heartbeat sequence: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, instance id: {3}, expected pulseId: {4}, current pulseId: {5}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId, this.pulseId - 1, messageId));
                                    }
                                    break;
                                // Any command not listed above is logged and ignored, with the
                                // state unchanged.
                                default:
                                    Logger.Log.Error(String.Format("OPCBackendClientProtocolHandler: unknown request received: remote endpoint {0}, local endpoint: {1},  transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));
                                    break;
                            }
                        }

                        if (informOnAddressSpaceOK)
                        {
                            OnAddressSpaceOK(this, null);
                        }

                        if (informError)
                        {
                            informOnError(ackFlag);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(new System.Diagnostics.StackFrame().GetMethod().Name + " Exception: " + e.GetType() + " from " + e.Source + ": " + e.Message);
            }
        }

        /// <summary>
        /// Fired by the reconnector after a failed connect. It counts the attempt and retries under
        /// the lock; initTransmission re-arms the reconnector if the retry fails. The return value
        /// is ignored, so a successful reconnect raises no OnStateChanged here.
        /// </summary>
        private void OnReconnect(object sender, EventArgs args)
        {
            lock (transmissionStateLock)
            {
                Logger.Log.Warn(String.Format("OPCBackendClientProtocolHandler: trying to reconnect: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, instance id: {3}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

                counters.increment((uint) COUNTER_ID.NUM_RECONNECT_TRIALS);
                this.initTransmission();
            }
        }

        /// <summary>
        /// On each heartbeat tick, if the previous pulse is still unanswered (ACKWAIT set), it
        /// counts a missing heartbeat and disconnects after releasing the lock. Otherwise it sets
        /// ACKWAIT, triggers the watchdog and sends the next pulse.
        /// </summary>
        private void OnSendHeartBeat(object sender, EventArgs args)
        {
            Watchdog sending = sender as Watchdog;

            bool disconnect = false;
            // Both sender and args must be non-null; otherwise the tick is only logged.
            if ((sender != null) && (args != null))
            {
                lock (transmissionStateLock)
                {
                    // check for last heartbeat acknowledged by the server
                    if ((transmissionState & TransmissionState.ACKWAIT) == TransmissionState.ACKWAIT)
                    {
                        Logger.Log.Warn(String.Format("OPCBackendClientProtocolHandler: heartbeat acknowledgment from server missing: remote endpoint {0}, local endpoint: {1}, transmission state: {2}, pulseId: {3}, instance id: {4}", RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, this.pulseId, InstanceId));

                        counters.increment((uint) COUNTER_ID.NUM_HEARTBEATS_MISSING);
                        disconnect = true;
                    }
                    else
                    {
                        transmissionState |= TransmissionState.ACKWAIT;
                        sending.trigger();
                        // pulseId is sent before the increment; the RESPONSE_HEARTBEAT handler
                        // expects pulseId - 1.
                        this.Connection.sendSync(codec.encodeMessage(OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_HEARTBEAT, pulseId));
                        pulseId++;
                    }
                }
            }
            else
            {
                Logger.Log.Debug("sender: " + (sender != null) + ", args: " + (args != null) + ", instance id. " + InstanceId);
                Logger.Log.Warn("Exception in timer IRQ");
            }

            if (disconnect)
            {
                this.disconnect();
            }
        }

        /// <summary>
        /// Fired when no acknowledging request stopped the transmission supervisor within
        /// TRANSMISSION_SUPERVISION_INTERVAL; it counts the event and drops the connection.
        /// </summary>
        private void OnMissingAck(object sender, EventArgs args)
        {
            Logger.Log.Warn(String.Format("OPCBackendClientProtocolHandler: data acknowledgement from server missing for {0} ms: remote endpoint {1}, local endpoint: {2}, transmission state: {3}, instance id: {4}", TRANSMISSION_SUPERVISION_INTERVAL, RemoteEndPoint, (LocalEndPoint != null) ? LocalEndPoint.ToString() : "not available", transmissionState, InstanceId));

            counters.increment((uint)COUNTER_ID.NUM_PROCESSING_TIME_EXCEEDED);

            this.disconnect();
        }

    }
}
