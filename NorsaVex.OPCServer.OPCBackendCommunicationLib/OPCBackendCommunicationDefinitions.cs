/*
 * Shared command codes and the protocol version string. The client handler handles
 * REQUEST_VERSION, REQUEST_ALL_DYNAMIC_DATA, REQUEST_ANY_DATA and RESPONSE_HEARTBEAT as incoming
 * commands, sends REQUEST_HEARTBEAT as its pulse, and puts PROTOCOL_VERSION into its version
 * reply.
 */
namespace NorsaVex.OPCServer.OPCBackendCommunicationLib
{
    public class OPCBackendCommunicationDefinitions
    {
        public enum MESSAGE_CMD
        {
            ILLEGAL_COMMAND = 0x00,
            REQUEST_VERSION = 0x01,
            REQUEST_ALL_DYNAMIC_DATA = 0x02,
            REQUEST_ANY_DATA = 0x03,
            RESPONSE_VERSION = 0x0A,
            RESPONSE_ADDRESSSPACE = 0x0B,
            RESPONSE_DYNAMICDATA = 0x0C,
            REQUEST_HEARTBEAT = 0x14,     // heartbeat request from client
            RESPONSE_HEARTBEAT = 0x15,    // heartbeat response from server
        };

        public const string PROTOCOL_VERSION = "0.0.1";
    };

}
