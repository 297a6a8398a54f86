using System.ServiceModel;
using NorsaVex.CVM.Common.Core.BaseClasses;
using NorsaVex.CVM.Common.Core.Tools;

namespace NorsaVex.CVM.Services.Background.OPCExport.OPCExportComService
{
    /// <summary>
    /// Hosts the OPC export event service (endpoints from the app.config service element) under the
    /// name GlobalConstants.OPCExportServiceName; registered as module, started and stopped by the
    /// WcfServiceController.
    /// </summary>
    public class OPCExportComService : BaseCommunicationService
    {
        public OPCExportComService() : base(GlobalConstants.OPCExportServiceName)
        {
        }

        public IExportEvents Service { get; } = new OPCExportEventService();

        protected override void CreateHost()
        {
            Host = new ServiceHost(Service);
        }
    }
}
