/*
 * Holds one decoded frame (command, message id, payload) as produced by OPCCodec, and declares the
 * operations a backend client protocol handler exposes.
 */
using System;

namespace NorsaVex.OPCServer.OPCBackendCommunicationLib
{
    public class OPCMessage
    {
        public OPCBackendCommunicationDefinitions.MESSAGE_CMD Command { get; set; }
        public long MessageId { get; set; }
        public byte[] Payload { get; set; }
    }

    public interface IOPCBackendClientProtocolHandler
    {                     
        event EventHandler OnAddressSpaceOK;
        void transmitAddressSpace(byte[] addressSpace);
        bool transmitValues(byte[] values);
        void stopOperation();
    }

    
}
