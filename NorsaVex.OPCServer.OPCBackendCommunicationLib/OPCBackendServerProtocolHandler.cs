/*
 * Runs the server side of a framed TCP exchange with a backend peer. The handler opens by
 * requesting the peer's version and replies with acknowledgement frames. It also echoes heartbeat
 * requests and raises events for address-space and dynamic-data payloads. OPCCodec builds outgoing
 * frames and reassembles incoming ones from receive buffers that may split or join frames, keeping
 * partial-frame state between calls, so one codec instance must serve only one byte stream. A
 * Watchdog closes the connection when no bytes arrive within the supervision time, and DeltaTime
 * and OPCLockChecker are diagnostic helpers that log timing overruns and dump handler and codec
 * state.
 */
using NorsaVex.OPCServer.OPCUtils;
using NorsaVex.OPCServer.TCPLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace NorsaVex.OPCServer.OPCBackendCommunicationLib
{
    /// <summary>
    /// Call order: the constructor wires the receive and watchdog handlers, start() sends the
    /// version request and arms the watchdog, and OnReceiving then drives everything from incoming
    /// frames until the connection is closed.
    /// </summary>
    public class OPCBackendServerProtocolHandler : TCPBaseProtocolHandler
    {
        /// <summary>
        /// Encodes every outgoing frame and holds the reassembly state of this connection's
        /// incoming stream between receive calls.
        /// </summary>
        private OPCCodec codec = new OPCCodec();
        /// <summary>
        /// Timeout handed to the connection Watchdog; each received buffer restarts it through
        /// trigger().
        /// </summary>
        private const int CONNECTION_SUPERVISION_TIME = 2000;
        /// <summary>
        /// Members index the counters array; the array is sized from the member count, so adding a
        /// member grows it.
        /// </summary>
        private enum COUNTER_ID
        {
            NUM_PACKAGES_RCV = 0
        }

        /// <summary>
        /// Id the next dynamic-data frame should carry and the id sent in acknowledgements. It is
        /// -1 until a version response sets it to 1, then grows by one per address-space or
        /// dynamic-data frame: version response 1, address space 2, first data frame with id 2
        /// leaves 3.
        /// </summary>
        private long expectedMessageId = -1;

        private Watchdog connectionWatcher = new Watchdog("ConnectionWatcher", CONNECTION_SUPERVISION_TIME);

        /// <summary>
        /// One counter per COUNTER_ID member, currently one.
        /// </summary>
        private TCPCounters counters = new TCPCounters((uint)(Enum.GetNames(typeof(COUNTER_ID)).Length));




        public delegate void dlgOnAddressSpaceReceived(object sender, byte[] addressSpace);

        /// <summary>
        /// The empty default handler lets the event be raised without a null check.
        /// </summary>
        public event dlgOnAddressSpaceReceived OnAddressSpaceReceived = (s, b) => { };

        /// <summary>
        /// Receives a new copy of each dynamic-data payload, so subscribers may keep the array.
        /// </summary>
        public event EventHandler<byte[]> OnDynamicDataReceived = (s, b) => { };

        /// <summary>
        /// Subscribes to the connection's received bytes and the watchdog timeout here, but the
        /// watchdog only runs after start().
        /// </summary>
        public OPCBackendServerProtocolHandler(TCPEndPointManager creator, TCPConnection connection) : base(creator, connection)
        {
            Logger.Log.Info($"OPCBackendServerProtocolHandler starting: remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")}, instance id: {InstanceId}");
            counters.clearAll();
            connectionWatcher.OnBowWow += OnNoDataReceived;
            connection.OnReceiving += OnReceiving;
        }

        /// <summary>
        /// Receiving is switched on before the request is sent, so the peer's version response has
        /// a reader when it comes in.
        /// </summary>
        public void start()
        {
            Connection.startReceiving();
            // The version request is a bare 17-byte header with message id 0 and no payload.
            Connection.sendSync(codec.encodeMessage(OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_VERSION, 0));
            Logger.Log.Debug($"OPCBackendServerProtocolHandler: SENT client version request: remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")}, instance id: {InstanceId}");
            connectionWatcher.start();
        }

        /// <summary>
        /// Sends REQUEST_ANY_DATA with the one-byte flag and the current expectedMessageId, which
        /// is 1 right after a version response.
        /// </summary>
        public void ackVersionRequest(OPCCodec.ACKFLAG ackFlag)
        {
            Connection.sendSync(codec.encodeAck(OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_ANY_DATA, ackFlag, expectedMessageId));
            Logger.Log.Debug($"OPCBackendServerProtocolHandler: SENT version request acknowledgement for remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")}, ackFlag: {ackFlag}, next message id: {expectedMessageId}, instance id: {InstanceId}");
        }

        /// <summary>
        /// Same one-byte acknowledgement as ackVersionRequest but with command
        /// REQUEST_ALL_DYNAMIC_DATA; it carries expectedMessageId as it stands after the
        /// address-space frame.
        /// </summary>
        public void ackAdressSpaceReceived(OPCCodec.ACKFLAG ackFlag)
        {
            Connection.sendSync(codec.encodeAck(OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_ALL_DYNAMIC_DATA, ackFlag, expectedMessageId));
            Logger.Log.Debug($"OPCBackendServerProtocolHandler: SENT address space response acknowledgement for remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")}, ackFlag: {ackFlag}, next message id: {expectedMessageId}, instance id: {InstanceId}");
        }

        /// <summary>
        /// Echoes the id of the heartbeat request so the peer can match the reply.
        /// </summary>
        private void ackHeartBeat(long messageId)
        {
            Connection.sendSync(codec.encodeMessage(OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_HEARTBEAT, messageId));
            Logger.Log.Debug($"OPCBackendServerProtocolHandler: SENT heartbeat acknowlegement for remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")}, pulse id: {messageId}, instance id: {InstanceId}");
        }

        /// <summary>
        /// Identical on the wire to ackVersionRequest; only the log text differs.
        /// </summary>
        public void ackData(OPCCodec.ACKFLAG ackFlag)
        {
            Connection.sendSync(codec.encodeAck(OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_ANY_DATA, ackFlag, expectedMessageId));
            Logger.Log.Debug($"OPCBackendServerProtocolHandler: SENT data response acknowlegement for remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")}, ackFlag: {ackFlag}, next message id: {expectedMessageId}, instance id: {InstanceId}");
        }

        /// <summary>
        /// Combines the connection's own statistics with the number of dynamic-data frames counted
        /// in OnReceiving.
        /// </summary>
        public OPCBackendServerStatistics getStatistics()
        {
            long[] all = counters.getAll();
            return new OPCBackendServerStatistics(Connection.getStatistics())
            {
                NumPackagesRcv = all[(int)COUNTER_ID.NUM_PACKAGES_RCV]
            };
        }

        public void clearStatistics()
        {
            Connection.clearStatistics();
            counters.clearAll();
        }

        /// <summary>
        /// Detaches from the connection and watchdog before closing, so a late timeout or receive
        /// no longer calls into this handler.
        /// </summary>
        public override void OnConnectionTerminating(object sender, Guid connectionKey)
        {
            (sender as TCPConnection).OnReceiving -= OnReceiving;
            (sender as TCPConnection).OnTerminating -= OnConnectionTerminating;
            connectionWatcher.OnBowWow -= OnNoDataReceived;
            closeConnection();
        }

        /// <summary>
        /// Accepts the peer when the first two dot-separated parts match the server's
        /// PROTOCOL_VERSION; the rest is ignored, so "2.3.7" against "2.3.1" passes and "2.4.0"
        /// fails.
        /// </summary>
        private bool checkVersion(string version)
        {
            string[] clientVersion = version.Split('.');
            string[] serverVersion = OPCBackendCommunicationDefinitions.PROTOCOL_VERSION.Split('.');
            if ((clientVersion[0] == serverVersion[0]) && (clientVersion[1] == serverVersion[1]))
            {
                Logger.Log.Debug($"client version accepted: remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")},  client version: {version}, server version: {OPCBackendCommunicationDefinitions.PROTOCOL_VERSION}, instance id: {InstanceId}");
                return true;
            }
            else
            {
                Logger.Log.Error($"version mismatch: remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")},  client version: {version}, server version: {OPCBackendCommunicationDefinitions.PROTOCOL_VERSION}, instance id: {InstanceId}");
                return false;
            }
        }

        /// <summary>
        /// Runs for each receive buffer: feeds it to the codec, then dispatches each complete frame
        /// by command in arrival order.
        /// </summary>
        void OnReceiving(object sender, TCPExtendedBuffer rcvBuffer)
        {
            try
            {
                // Any bytes count as a sign of life, even a partial frame.
                connectionWatcher.trigger();

                OPCBackendCommunicationDefinitions.MESSAGE_CMD cmd;
                byte[] value;
                long messageId;

                List<OPCMessage> receivedMessages;
                if (!codec.decodeHeader(rcvBuffer, out receivedMessages))
                {
                    // a frame that cannot be read leaves the stream out of step
                    closeConnection();
                }

                // Null both after a decode failure and when the buffer held only part of a frame,
                // so nothing is dispatched then.
                if (receivedMessages != null)
                {
                    if (receivedMessages.Count > 1)
                    {
                        Logger.Log.Warn($"multiple messages received: remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")}, instance id: {InstanceId}, number of messages: {receivedMessages.Count}");
                    }
                    foreach (var receivedMessage in receivedMessages)
                    {
                        cmd = receivedMessage.Command;
                        value = receivedMessage.Payload;
                        messageId = receivedMessage.MessageId;

                        Logger.Log.Debug($"RCV message: command: {cmd}, remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")}, message id: {messageId}, instance id: {InstanceId}");
                        switch (cmd)
                        {
                            case OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_VERSION:
                                // Numbering restarts at 1 on every version response, whatever id
                                // the frame carried.
                                expectedMessageId = 1;
                                ackVersionRequest(checkVersion(codec.decodeResponseVersion(value)) ? OPCCodec.ACKFLAG.ACKFLAG_OK : OPCCodec.ACKFLAG.ACKFLAG_ERR_VERSION);
                                break;
                            case OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_ADDRESSSPACE:  // OPC central has provided its addrespace
                                byte[] addressSpaceBytes = codec.decodeResponseAddressSpace(value);
                                // The address-space frame's own id is not compared; the expected
                                // id only advances.
                                expectedMessageId++;
                                OnAddressSpaceReceived(this, addressSpaceBytes);
                                break;

                            case OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_DYNAMICDATA:  // OPC central replies with all data
                                byte[] dynDataBytes = codec.decodeResponseDynamicData(value);
                                counters.increment((uint)COUNTER_ID.NUM_PACKAGES_RCV);
                                // check if the message id matches the expected one
                                if (messageId != expectedMessageId)
                                {
                                    Logger.Log.Info($"synchronize message id: remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")},  request: {cmd}, message id: {messageId} expected message id: {expectedMessageId}, instance id: {InstanceId}");
                                    expectedMessageId = messageId;
                                }
                                // switch to next id
                                expectedMessageId++;

                                // call the callbacks of attached clients 
                                OnDynamicDataReceived(this, dynDataBytes);
                                break;

                            case OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_HEARTBEAT:    // an attached client has sent a heartbeat request;
                                ackHeartBeat(messageId);
                                break;
                            // The command byte is cast to the enum unchecked, so any unlisted byte
                            // value lands here.
                            default:
                                Logger.Log.Error($"OPCBackendServerProtocolHandler: unknown request received: remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")},  instance id: {InstanceId}");
                                break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions from decoding or from event subscribers are logged and swallowed;
                // frames after the failing one in the same batch are not dispatched.
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + ex.GetType() + " from " + ex.Source + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Raised by the watchdog when no buffer arrived within CONNECTION_SUPERVISION_TIME.
        /// </summary>
        private void OnNoDataReceived(object sender, EventArgs args)
        {
            Logger.Log.Warn($"missing heartbeat request: remote endpoint {RemoteEndPoint}, local endpoint: {(LocalEndPoint != null ? LocalEndPoint.ToString() : "not available")}, instance id: {InstanceId}");
            closeConnection();
        }
    }


    /// <summary>
    /// Frame layout: 1 command byte, 8-byte payload length, 8-byte message id, then the payload.
    /// Both longs use BitConverter's machine byte order.
    /// </summary>
    public class OPCCodec
    {
        /// <summary>
        /// Travels on the wire as a single byte.
        /// </summary>
        public enum ACKFLAG : int
        {
            ACKFLAG_OK = 0,
            ACKFLAG_ERR_ADDRESSSPACE,
            ACKFLAG_ERR_VERSION
        }

        private const int SIZE_CMD = 1;
        private const int SIZE_LENGTH = 8;
        private const int SIZE_MESSAGE_ID = 8;

        private const int OFFSET_LENGTH = SIZE_CMD;
        private const int OFFSET_MESSAGE_ID = SIZE_CMD + SIZE_LENGTH;
        /// <summary>
        /// Header size: 1 + 8 + 8 = 17 bytes, so the length sits at offset 1, the id at offset 9
        /// and the payload at offset 17.
        /// </summary>
        private const int OFFSET_PAYLOAD = SIZE_CMD + SIZE_LENGTH + SIZE_MESSAGE_ID;

        /// <summary>
        /// Reassembly state kept between decodeHeader calls, so a frame may span any number of
        /// receive buffers.
        /// </summary>
        bool waitingForHeader = true;
        OPCBackendCommunicationDefinitions.MESSAGE_CMD _cmd;
        long _messageId = -1;
        /// <summary>
        /// -1 means no payload is pending and 0 means the current frame is complete.
        /// </summary>
        int remainingNoOfBytes = -1;
        int messageBufPosition;

        int bufferPosition;
        int bytesToCopy;
        byte[] message;
        /// <summary>
        /// Collects a header that arrives split across buffers.
        /// </summary>
        byte[] headerBuf = new byte[OFFSET_PAYLOAD];
        int headerBufPosition;
        List<OPCMessage> currentMessages;
        int sizeOfPayload;

        /// <summary>
        /// Builds header-only frames with payload length 0; any other command yields null.
        /// </summary>
        public byte[] encodeMessage(OPCBackendCommunicationDefinitions.MESSAGE_CMD cmd, long messageId)
        {
            switch (cmd)
            {
                case OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_VERSION:  // client is asking for backend version
                    return (encodeHeader(OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_VERSION, 0, messageId));

                case OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_ANY_DATA:  // client is acknowledging received address space or dynamic data
                    return (encodeHeader(OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_ANY_DATA, 0, messageId));

                case OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_HEARTBEAT:  // client needs a heartbeat response
                    return (encodeHeader(OPCBackendCommunicationDefinitions.MESSAGE_CMD.REQUEST_HEARTBEAT, 0, messageId));

                case OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_HEARTBEAT:  // answering a heartbeat request
                    return (encodeHeader(OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_HEARTBEAT, 0, messageId));


                default:  // we should never come here
                    return null;
            }
        }

        /// <summary>
        /// The payload is the flag as one byte, so the header announces length 1.
        /// </summary>
        public byte[] encodeAck(OPCBackendCommunicationDefinitions.MESSAGE_CMD cmd, ACKFLAG ackFlag, long messageId)
        {
            byte[] ackFlagBytes = new byte[] { (byte)ackFlag };
            return (combine(
                encodeHeader(cmd, ackFlagBytes.Length, messageId),
                ackFlagBytes
                ));
        }

        /// <summary>
        /// The version string travels as ASCII bytes without a terminator.
        /// </summary>
        public byte[] encodeResponseVersion(string version, long messageId)
        {
            byte[] byteVersion = System.Text.Encoding.ASCII.GetBytes(version);
            return (combine(
                encodeHeader(OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_VERSION, byteVersion.Length, messageId),
                byteVersion
                ));
        }

        public byte[] encodeResponseAddressSpace(byte[] addressSpace, long messageId)
        {
            return (combine(
                encodeHeader(OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_ADDRESSSPACE, addressSpace.Length, messageId),
                addressSpace
                ));
        }

        public byte[] encodeResponseDynamicData(byte[] values, long messageId)
        {
            return (combine(
                encodeHeader(OPCBackendCommunicationDefinitions.MESSAGE_CMD.RESPONSE_DYNAMICDATA, values.Length, messageId),
                values
                ));
        }

        public string decodeResponseVersion(byte[] payload)
        {
            return System.Text.Encoding.ASCII.GetString(payload);
        }

        /// <summary>
        /// Returns a new array with the same bytes, independent of the frame's buffer.
        /// </summary>
        public byte[] decodeResponseAddressSpace(byte[] payload)
        {
            byte[] dst = new byte[payload.Length];
            Buffer.BlockCopy(payload, 0, dst, 0, payload.Length);
            return dst;
        }

        public byte[] decodeResponseDynamicData(byte[] payload)
        {
            byte[] dst = new byte[payload.Length];
            Buffer.BlockCopy(payload, 0, dst, 0, payload.Length);
            return dst;
        }

        /// <summary>
        /// Reads only the first byte; an empty payload throws IndexOutOfRangeException.
        /// </summary>
        public ACKFLAG decodeAck(byte[] payload)
        {
            return (ACKFLAG)payload[0];
        }

        /// <summary>
        /// Returns false when a frame cannot be read; the caller then has to drop the connection.
        /// </summary>
        public bool decodeHeader(TCPExtendedBuffer buffer, out List<OPCMessage> messages)
        {
            // Null remains the result when no frame completes in this buffer.
            messages = null;
            try
            {
                // Offset into this call's buffer; buffer.NoOfBytes is decremented as bytes are
                // consumed, so the caller's buffer ends empty.
                bufferPosition = 0;

                while (buffer.NoOfBytes > 0)
                {
                    if (waitingForHeader)  //receiving a new frame => header expected
                    {
                        // Copies at most the bytes still missing from the header: with 10 header
                        // bytes already held, only 7 are taken.
                        int diff = OFFSET_PAYLOAD - headerBufPosition;
                        bytesToCopy = (buffer.NoOfBytes <= diff) ? buffer.NoOfBytes : diff;
                        Buffer.BlockCopy(buffer.Contents, bufferPosition, headerBuf, headerBufPosition, bytesToCopy);
                        headerBufPosition += bytesToCopy;

                        if (headerBufPosition == OFFSET_PAYLOAD)
                        {
                            // The byte is cast without validation; unknown commands are left to
                            // the caller.
                            _cmd = (OPCBackendCommunicationDefinitions.MESSAGE_CMD)headerBuf[0];
                            long payloadLength = BitConverter.ToInt64(headerBuf, OFFSET_LENGTH);
                            if (payloadLength < 0)
                            {
                                // The catch below starts over at a header and reports the failure.
                                throw new Exception("negative size of payload");
                            }
                            if (payloadLength > int.MaxValue)
                            {
                                throw new Exception("size of payload out of range");
                            }
                            sizeOfPayload = (int)payloadLength;
                            _messageId = BitConverter.ToInt64(headerBuf, OFFSET_MESSAGE_ID);
                            remainingNoOfBytes = sizeOfPayload;
                            messageBufPosition = 0;
                            // the buffer grows with the bytes actually received, up to the announced size
                            message = new byte[Math.Min(sizeOfPayload, buffer.NoOfBytes - bytesToCopy)];
                            waitingForHeader = false;
                            headerBufPosition = 0;
                        }
                        else if (headerBufPosition > OFFSET_PAYLOAD)
                        {
                            throw new Exception("pointer beyond - should never happen");
                        }
                    }
                    else
                    {
                        // Takes only the bytes of the current payload; anything beyond belongs to
                        // the next header.
                        bytesToCopy = ((buffer.NoOfBytes <= remainingNoOfBytes) ? buffer.NoOfBytes : remainingNoOfBytes);
                        int requiredLength = messageBufPosition + bytesToCopy;
                        if (requiredLength > message.Length)
                        {
                            // Grows to at least the needed size, doubling when that is larger,
                            // capped at the announced size. Example: size 1000, 50 bytes full, 30
                            // more arriving gives min(1000, max(80, 100)) = 100. A zero-length
                            // start array grows to exactly the needed size.
                            Array.Resize(ref message, (int)Math.Min((long)sizeOfPayload, Math.Max((long)requiredLength, (long)message.Length * 2)));
                        }
                        Buffer.BlockCopy(buffer.Contents, bufferPosition, message, messageBufPosition, bytesToCopy);
                        messageBufPosition += bytesToCopy;
                        remainingNoOfBytes -= bytesToCopy;
                    }
                    buffer.NoOfBytes -= bytesToCopy;
                    bufferPosition += bytesToCopy;

                    // Also true straight after a header announcing length 0, which yields a
                    // message with an empty payload.
                    if (remainingNoOfBytes == 0)
                    {
                        // we removed frame [and probably more frames]
                        if (currentMessages == null)
                        {
                            currentMessages = new List<OPCMessage>();
                        }
                        currentMessages.Add(new OPCMessage() { Command = _cmd, MessageId = _messageId, Payload = message });

                        // Clears per-frame state; the completed array now belongs to the
                        // OPCMessage.
                        _cmd = OPCBackendCommunicationDefinitions.MESSAGE_CMD.ILLEGAL_COMMAND;
                        message = null;
                        waitingForHeader = true;  // continue with next header
                        remainingNoOfBytes = -1;
                    }
                }
                // Completed frames are handed over and the list is reset, so each frame is
                // returned exactly once.
                messages = currentMessages;
                currentMessages = null;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + ex.GetType() + " from " + ex.Source + ": " + ex.Message);
                int messageSize = message != null ? message.Length : -1;
                Logger.Log.Error($"waitingForHeader: {waitingForHeader}, command: {_cmd}, messageId: {_messageId}, NoOfBytes: {buffer.NoOfBytes}, sizeOfPayload: {sizeOfPayload}, bufferPosition: {bufferPosition}, messageBufferSize: {messageSize}, remainingNoOfBytes: {remainingNoOfBytes}, bytesToCopy: {bytesToCopy}");
                // the next connection starts at a header
                waitingForHeader = true;
                // Discards any partial header or payload so the next decode starts at a frame
                // boundary.
                headerBufPosition = 0;
                remainingNoOfBytes = -1;
                message = null;
                currentMessages = null;
                return false;
            }
        }

        /// <summary>
        /// Returns a dump of the partly assembled payload, when non-empty, followed by one state
        /// line; messageLength -99 marks that no payload array exists.
        /// </summary>
        public List<string> DumpInternalParams(string position)
        {
            List<string> result = new List<string>();
            int messageLength;
            if (message != null)
            {
                messageLength = message.Length;
                if (messageLength > 0)
                {
                    result.Add(DumpConverter.Convert(message, 16, false, false, true));
                }
            }
            else
            {
                messageLength = -99;
            }
            result.Add($"{position}: time: {DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff")} waitingForHeader: {waitingForHeader}, cmd: {_cmd}, messageId: {_messageId}, offset: {bufferPosition}, bytesToCopy: {bytesToCopy}, remainingNoOfBytes. {remainingNoOfBytes}, messageLength: {messageLength}");
            return result;
        }


        /// <summary>
        /// Always produces 17 bytes: the command cast to a byte and two 8-byte longs.
        /// </summary>
        private byte[] encodeHeader(OPCBackendCommunicationDefinitions.MESSAGE_CMD command, long sizeOfPayload, long messageId)
        {
            byte[] cmdBytes = new byte[] { (byte)command };
            return (combine(
                cmdBytes,
                BitConverter.GetBytes(sizeOfPayload),
                BitConverter.GetBytes(messageId)
                ));
        }

        private byte[] combine(params byte[][] arraysToCombine)
        {
            // Concatenates the arrays in argument order into one exactly sized array.
            byte[] rtnArray = new byte[arraysToCombine.Sum(x => x.Length)];

            int offset = 0;
            foreach (byte[] array in arraysToCombine)
            {
                Buffer.BlockCopy(array, 0, rtnArray, offset, array.Length);
                offset += array.Length;
            }
            return rtnArray;
        }
    }

    // messages may be delayed if our sync methods are blocked too long
    // this class will take care to calculate the delay
    // set threshold to the desired value
    // call setStartTime() before critical code entry
    // call checkDeltaTime() after critical code
    public class DeltaTime
    {
        public string DebugText { get; set; } = String.Empty;
        public DateTime StartTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Milliseconds, compared with TotalMilliseconds; the constructor always overwrites the
        /// default.
        /// </summary>
        double threshold = 1.00; // in ms

        public DeltaTime(double threshold)
        {
            this.threshold = threshold;
        }

        public void setStartTime()
        {
            StartTime = DateTime.Now;
        }

        public void checkDeltaTime(string point)  // logs a warning if the time elapsed since StartTime exceeds the threshold
        {
            // Without setStartTime the interval runs from construction, because StartTime is
            // initialised then.
            TimeSpan delta = DateTime.Now.Subtract(StartTime);
            if (delta.TotalMilliseconds > threshold)
            {
                Logger.Log.Warn($"{DebugText} delta: {delta.TotalMilliseconds}, threshold: {threshold}, startTime: {StartTime}");
            }
        }
    }

    /// <summary>
    /// Name is the key for Trigger and Stop; WakeUpTime is handed to that name's Watchdog as its
    /// timeout.
    /// </summary>
    public class OPCLockCheckerConfig
    {
        public string Name { get; set; }
        public double WakeUpTime { get; set; }
    }

    /// <summary>
    /// Holds one named Watchdog per config and, when one fires, logs the client handler's and
    /// codec's internal state to help locate blocked code.
    /// </summary>
    public class OPCLockChecker
    {
        OPCBackendClientProtocolHandler caller;
        OPCCodec codec;
        /// <summary>
        /// Keyed by config name; a duplicate name makes Hashtable.Add throw in the constructor.
        /// </summary>
        Hashtable watchdogs = new Hashtable();
        /// <summary>
        /// Serialises dumps so lines from a timeout and a manual Dump do not interleave in the log.
        /// </summary>
        readonly object debugOutLock = new object();

        public OPCLockChecker(List<OPCLockCheckerConfig> configs, OPCBackendClientProtocolHandler caller, OPCCodec codec)
        {
            this.caller = caller;
            this.codec = codec;
            foreach (var config in configs)
            {
                Watchdog wd = new Watchdog(config.Name, config.WakeUpTime);
                wd.OnBowWow += OnBowWow;
                watchdogs.Add(config.Name, wd);
            }
        }

        /// <summary>
        /// An unknown name yields null from the Hashtable and throws at the next line.
        /// </summary>
        public void Trigger(string name, string debugText)
        {
            Watchdog wd = (Watchdog)watchdogs[name];
            wd.DebugText = debugText;
            // A watchdog already running is not restarted; its state is dumped instead.
            if (!wd.IsRunning())
            {
                wd.start();
            } else
            {
                Dump("CANNOT START");
            }
        }

        public void Stop(string name)
        {
            ((Watchdog)watchdogs[name]).stop();
        }

        public void StopAll()
        {
            foreach (DictionaryEntry de in watchdogs)
            {
                (de.Value as Watchdog).stop();
            }
        }

        public void Dump(string position)
        {
            lock (debugOutLock)
            {
                DumpText(GetDebugText(position, null));
            }
        }

        /// <summary>
        /// Logs the state together with the text given to the last Trigger for this watchdog, then
        /// stops it inside the same lock.
        /// </summary>
        void OnBowWow(object sender, EventArgs args)
        {
            Watchdog wd = sender as Watchdog;
            lock (debugOutLock)
            {
                DumpText(GetDebugText(wd.Name + " is LOCKED", wd.DebugText));
                wd.stop();
            }
        }

        /// <summary>
        /// The client handler's lines come first, then the codec's; if a call throws, the lines
        /// gathered so far are returned.
        /// </summary>
        List<string> GetDebugText(string position, string additionalText)
        {
            List<string> result = new List<string>();
            try
            {
                result = caller.DumpInternalParams(position);
                result.AddRange(codec.DumpInternalParams(position));
                if (additionalText != null)
                {
                    result.Add($"{position} {additionalText}");
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(new StackFrame().GetMethod().Name + " Exception: " + ex.GetType() + " from " + ex.Source + ": " + ex.Message);
            }
            return result;
        }
        void DumpText(List<string> text)
        {
            foreach (string line in text)
            {
                Logger.Log.Warn(line);
            }
        }
    }
}
