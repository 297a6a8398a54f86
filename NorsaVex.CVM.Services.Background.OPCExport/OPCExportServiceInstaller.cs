/*
 * Configures the Windows service installation for the OPC export service: the constructor hands
 * both installers to the base class, and the overrides start from the base defaults and then set
 * the service names, the description and the run account.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using NorsaVex.CVM.Common.Core.BaseClasses;
using NorsaVex.CVM.Common.Core.Tools;

namespace NorsaVex.CVM.Services.Background.OPCExport
{
    public class OPCExportServiceInstaller: BaseWindowsServiceInstaller
    {
        public OPCExportServiceInstaller()
        {
            this.SetInstallers(new Installer[]
            {
                GetServiceInstaller(),
                GetServiceProcessInstaller()
            });
        }

        protected override ServiceInstaller GetServiceInstaller()
        {
            var serviceInstaller = base.GetServiceInstaller();

            serviceInstaller.DisplayName = GlobalConstants.OPCExportServiceDisplayName;
            serviceInstaller.Description = "Exports setup and measurement data to an OPC server.";
            serviceInstaller.ServiceName = GlobalConstants.OPCExportServiceName;

            return serviceInstaller;
        }

        protected override ServiceProcessInstaller GetServiceProcessInstaller()
        {
            var serviceProcessInstaller = base.GetServiceProcessInstaller();

            // LocalService runs with limited local rights and presents anonymous credentials on
            // the network.
            serviceProcessInstaller.Account = ServiceAccount.LocalService;

            return serviceProcessInstaller;
        }
    }
}
