/*
 * Registers the OPC export transport in the Unity container. It holds one TCPEndPointManager
 * instance for OPCBackendClientProtocolHandler, and maps IOpcExportClient to
 * OpcExportServiceCommunicator.
 */
namespace NorsaVex.CVM.Services.Background.OPCExport.OPCExportServiceCommunication
{
    using NorsaVex.CVM.Common.Core.Interfaces;
    using NorsaVex.CVM.Services.Background.OPCExport.Interfaces;
    using NorsaVex.OPCServer.OPCBackendCommunicationLib;
    using NorsaVex.OPCServer.TCPLib;
    using Unity;

    public class OpcExportServiceCommunication : IModule
    {
        public void Initialize(IUnityContainer container)
        {
            // The manager is a single registered instance, so every communicator resolves this
            // same one in Connect to create its protocol handler.
            container.RegisterInstance(new TCPEndPointManager(typeof(OPCBackendClientProtocolHandler), false));
            container.RegisterType<IOpcExportClient, OpcExportServiceCommunicator>();
        }
    }
}
