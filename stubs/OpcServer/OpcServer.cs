// Stand-in for the OPC server (a program of another product) that the OPC export service feeds.
// Built on 007/008's own server side (TCPServersManager + OPCBackendServerProtocolHandler): it
// listens on localhost, acknowledges each address space and each dynamic data message, and writes
// what it receives, one file per message, into its output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using NorsaVex.OPCServer.OPCBackendCommunicationLib;
using NorsaVex.OPCServer.TCPLib;

namespace OpcServerStandIn
{
    public class OpcServer
    {
        private int count;

        public OpcServer(string outputFolder)
        {
            OutputFolder = outputFolder;
            Directory.CreateDirectory(outputFolder);
        }

        public string OutputFolder { get; }

        /// <summary>
        /// Listens on 127.0.0.1:port; false when the port could not be bound.
        /// </summary>
        public bool Start(int port)
        {
            TCPServersManager.Instance.ProtocolHandlerType = typeof(OPCBackendServerProtocolHandler);
            TCPServersManager.Instance.OnClientConnected += OnClientConnected;
            return !TCPServersManager.Instance.startListening(new List<IPEndPoint> { new IPEndPoint(IPAddress.Loopback, port) });
        }

        /// <summary>
        /// Stops listening and closes every connection.
        /// </summary>
        public void Stop()
        {
            TCPServersManager.Instance.OnClientConnected -= OnClientConnected;
            TCPServersManager.Instance.stopListening();
        }

        private void OnClientConnected(object sender, TCPBaseProtocolHandler protocolHandler)
        {
            var handler = (OPCBackendServerProtocolHandler)protocolHandler;
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} client {handler.RemoteEndPoint} connected");
            handler.OnAddressSpaceReceived += (s, bytes) =>
            {
                Write("namespace", bytes);
                handler.ackAdressSpaceReceived(OPCCodec.ACKFLAG.ACKFLAG_OK);
            };
            handler.OnDynamicDataReceived += (s, bytes) =>
            {
                Write("data", bytes);
                handler.ackData(OPCCodec.ACKFLAG.ACKFLAG_OK);
            };
            handler.start();
        }

        private void Write(string kind, byte[] bytes)
        {
            var file = Path.Combine(OutputFolder, $"{Interlocked.Increment(ref count):D5}_{kind}.xml");
            File.WriteAllBytes(file, bytes);
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {kind}: {bytes.Length} bytes -> {file}");
        }

        /// <summary>
        /// Arguments: [port (8620)] [output folder (./received)]. Runs until killed.
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8620;
            var server = new OpcServer(args.Length > 1 ? args[1] : "received");
            if (!server.Start(port))
            {
                Console.WriteLine($"Cannot listen on 127.0.0.1:{port}");
                Environment.Exit(1);
            }
            Console.WriteLine($"OPC server stand-in listening on 127.0.0.1:{port}, writing to {Path.GetFullPath(server.OutputFolder)}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
