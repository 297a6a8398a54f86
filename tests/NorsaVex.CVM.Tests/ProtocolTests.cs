/*
 * Tests for the OPC backend client and server protocol handlers over real loopback TCP on port
 * 8620. Each test's constructor makes the shared TCPServersManager singleton create a server
 * protocol handler for each accepted connection. OnClientConnected hooks that handler so received
 * address spaces and data go into a blocking queue and are acked, then starts it. Tests drive
 * either a client handler made by TCPEndPointManager or a raw TcpClient that reads frames one byte
 * at a time through OPCCodec. Dispose unhooks the event and stops listening so the next test can
 * listen on the same port.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorsaVex.OPCServer.OPCBackendCommunicationLib;
using NorsaVex.OPCServer.TCPLib;
using Xunit;
using CMD = NorsaVex.OPCServer.OPCBackendCommunicationLib.OPCBackendCommunicationDefinitions.MESSAGE_CMD;

namespace NorsaVex.CVM.Tests
{
    /// <summary>P1/P2: 007's client and server handlers on 008's connections, wired as the programs do.</summary>
    public class ProtocolTests : IDisposable
    {
        /// <summary>
        /// Every test uses this one endpoint, so the tests depend on Dispose freeing it between
        /// runs.
        /// </summary>
        static readonly IPEndPoint EndPoint = new IPEndPoint(IPAddress.Loopback, 8620);
        /// <summary>
        /// The server handlers' events fill this queue, and NextReceived takes from it.
        /// </summary>
        readonly BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
        OPCBackendServerProtocolHandler lastServer;

        public ProtocolTests()
        {
            TCPServersManager.Instance.ProtocolHandlerType = typeof(OPCBackendServerProtocolHandler);
            TCPServersManager.Instance.OnClientConnected += OnClientConnected;
            // The test expects false from startListening here. The connects in the tests need the
            // listener to be up.
            Assert.False(TCPServersManager.Instance.startListening(new List<IPEndPoint> { EndPoint }));
        }

        public void Dispose()
        {
            // Without unhooking, handlers would pile up on the singleton across test instances and
            // feed earlier instances' queues.
            TCPServersManager.Instance.OnClientConnected -= OnClientConnected;
            TCPServersManager.Instance.stopListening();
        }

        // what a server program does with each new connection: ack what arrives, then start
        void OnClientConnected(object sender, TCPBaseProtocolHandler handler)
        {
            // The latest handler is kept so a test can drop exactly that connection by InstanceId.
            var server = lastServer = (OPCBackendServerProtocolHandler)handler;
            // The payload is queued before the ack is sent, so the test already has it by the time
            // the client may send again.
            server.OnAddressSpaceReceived += (s, bytes) => { received.Add(bytes); server.ackAdressSpaceReceived(OPCCodec.ACKFLAG.ACKFLAG_OK); };
            server.OnDynamicDataReceived += (s, bytes) => { received.Add(bytes); server.ackData(OPCCodec.ACKFLAG.ACKFLAG_OK); };
            // The events are hooked before start, so the first frame already raises them.
            server.start();
        }

        static byte[] RandomBytes(int count, int seed)
        {
            var bytes = new byte[count];
            // A fixed seed gives the same bytes on every run.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        byte[] NextReceived()
        {
            byte[] bytes;
            // If nothing arrives within 5 s, the test fails instead of hanging.
            Assert.True(received.TryTake(out bytes, 5000));
            return bytes;
        }

        [Fact]
        public void ClientSendsAddressSpaceAndDataThatTheServerAcknowledges()
        {
            var manager = new TCPEndPointManager(typeof(OPCBackendClientProtocolHandler), false);
            var client = (OPCBackendClientProtocolHandler)manager.createProtocolHandler(EndPoint);
            var accepted = new ManualResetEventSlim();
            client.OnAddressSpaceOK += (s, e) => accepted.Set();
            try
            {
                var addressSpace = RandomBytes(300000, 1);
                client.transmitAddressSpace(addressSpace);
                Assert.True(accepted.Wait(5000));
                Assert.Equal(addressSpace, NextReceived());

                var values = RandomBytes(200000, 2);
                // Here false means the frame went out. True is what comes back while an earlier
                // frame still waits for its ack, so the SpinUntil below retries until it gets
                // false.
                Assert.False(client.transmitValues(values));
                Assert.Equal(values, NextReceived());
                // one frame in flight: the next goes out once the server's ack came
                values = RandomBytes(1000, 3);
                Assert.True(SpinWait.SpinUntil(() => !client.transmitValues(values), 5000));
                Assert.Equal(values, NextReceived());

                // the server drops the link: the client reconnects at once and sends its address space again
                accepted.Reset();
                // Dropping the connection from the server side checks that the client reconnects.
                TCPServersManager.Instance.stopConnection(lastServer.InstanceId);
                Assert.True(accepted.Wait(5000));
                Assert.Equal(addressSpace, NextReceived());

                // heartbeats keep the link past the server's 2 s watch
                Thread.Sleep(2500);
                Assert.False(client.transmitValues(values));
                Assert.Equal(values, NextReceived());
                // Three value frames went out: 200000 bytes, then 1000 bytes twice. The two
                // address space transfers are not counted.
                Assert.Equal(3, client.getStatistics().NumPackagesSent);
            }
            finally
            {
                client.stopOperation();
            }
        }

        [Fact]
        public void ServerRejectsAWrongVersionAndClosesASilentConnection()
        {
            using (var raw = new TcpClient())
            {
                var stream = Connect(raw);
                var codec = new OPCCodec();
                var version = codec.encodeResponseVersion("1.0.0", 0);
                stream.Write(version, 0, version.Length);
                var ack = Read(stream, codec);
                // The version ack comes back under REQUEST_ANY_DATA, with the error flag in its
                // payload.
                Assert.Equal(CMD.REQUEST_ANY_DATA, ack.Command);
                Assert.Equal(OPCCodec.ACKFLAG.ACKFLAG_ERR_VERSION, codec.decodeAck(ack.Payload));

                var silence = Stopwatch.StartNew();
                // A read of 0 bytes means the server closed the connection. The 1.5 to 5 s window
                // brackets the 2 s watch; a read past the 5 s ReceiveTimeout would throw instead.
                Assert.Equal(0, stream.Read(new byte[1], 0, 1));
                Assert.InRange(silence.ElapsedMilliseconds, 1500, 5000);
            }
        }

        [Fact]
        public void ServerClosesAConnectionWhoseFrameCannotBeRead()
        {
            using (var raw = new TcpClient())
            {
                var stream = Connect(raw);
                // a header announcing a negative payload length: the link is dropped at once, not after 2 s of silence
                var frame = new OPCCodec().encodeMessage(CMD.REQUEST_HEARTBEAT, 1);
                // Bytes 1 to 8 of the frame are overwritten with -1 as a 64-bit value, which the
                // test treats as the payload length.
                BitConverter.GetBytes(-1L).CopyTo(frame, 1);
                stream.Write(frame, 0, frame.Length);
                var closing = Stopwatch.StartNew();
                Assert.Equal(0, stream.Read(new byte[1], 0, 1));
                // The close must come within 1 s, well before the 2 s silence watch could be the
                // cause.
                Assert.InRange(closing.ElapsedMilliseconds, 0, 1000);
            }
        }

        [Fact]
        public void HandlersCreatedTogetherEachWaitForTheirOwnConnectionThread()
        {
            var manager = new TCPEndPointManager(typeof(OPCBackendClientProtocolHandler), false);
            var firstAdding = new ManualResetEventSlim();
            var releaseFirst = new ManualResetEventSlim();
            int added = 0;
            bool firstAdded = false;
            // Only the first added handler blocks here, until the test releases it. firstAdded
            // shows that its event finished.
            manager.OnEndPointAdded += (s, handler) =>
            {
                if (Interlocked.Increment(ref added) == 1)
                {
                    firstAdding.Set();
                    releaseFirst.Wait();
                    firstAdded = true;
                }
            };
            try
            {
                // the first creator returns with its handler once its own connection thread is up, not before or never
                var first = System.Threading.Tasks.Task.Run(() => manager.createProtocolHandler(EndPoint) != null && firstAdded);
                Assert.True(firstAdding.Wait(5000));
                // A second handler must be created while the first one's event is still blocked.
                Assert.NotNull(manager.createProtocolHandler(EndPoint));
                releaseFirst.Set();
                // True means the first creator returned only after its own event had finished.
                Assert.True(first.Result);
            }
            finally
            {
                // Setting the event again in finally keeps a failed test from leaving the blocked
                // event handler waiting for ever.
                releaseFirst.Set();
                manager.destroyAllProtocolHandlers();
            }
        }

        // a raw connection that has got the server's version request
        static NetworkStream Connect(TcpClient raw)
        {
            // The timeout makes a missing frame throw instead of hanging the test.
            raw.ReceiveTimeout = 5000;
            raw.Connect(EndPoint);
            var stream = raw.GetStream();
            // On connect, the server first sends REQUEST_VERSION.
            Assert.Equal(CMD.REQUEST_VERSION, Read(stream, new OPCCodec()).Command);
            return stream;
        }

        // one byte at a time through the codec, so frames also arrive split
        static OPCMessage Read(NetworkStream stream, OPCCodec codec)
        {
            // The buffer holds only one byte, so the codec gets each frame in pieces. messages
            // stays null until a whole frame has been decoded.
            var buffer = new TCPExtendedBuffer(1);
            List<OPCMessage> messages = null;
            while (messages == null)
            {
                buffer.NoOfBytes = stream.Read(buffer.Contents, 0, 1);
                // A read of 0 means the peer closed before a full frame arrived, and that fails
                // here.
                Assert.Equal(1, buffer.NoOfBytes);
                codec.decodeHeader(buffer, out messages);
            }
            return messages[0];
        }
    }
}
