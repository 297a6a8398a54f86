using System.ServiceProcess;

namespace NorsaVex.CVM.Program.Application
{
    using System.Configuration.Install;
    using global::NorsaVex.CVM.Common.Core.BaseClasses;
    using global::NorsaVex.CVM.Common.Core.Tools;

    /// <summary>
    ///     Provides the service installer necessary for the CVM program host.
    /// </summary>
    /// <seealso cref="System.Configuration.Install.Installer" />
    /// <remarks>To my satisfaction of seen.</remarks>
    public class CVMServiceInstaller : BaseWindowsServiceInstaller
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="CVMServiceInstaller" /> class.
        /// </summary>
        public CVMServiceInstaller()
        {
            // Both installers are built here, so this constructor fixes the service name, the
            // description and the account it runs under.
            this.SetInstallers(new Installer[] { this.GetServiceInstaller(), this.GetServiceProcessInstaller()});
        }

        /// <inheritdoc />
        protected override ServiceInstaller GetServiceInstaller()
        {
            ServiceInstaller serviceInstaller = base.GetServiceInstaller();

            serviceInstaller.DisplayName = GlobalConstants.SuperVisorServiceDisplayName;
            serviceInstaller.Description = "Service Supervisor";
            // This name has to match the name that is used when the service is looked up or
            // controlled.
            serviceInstaller.ServiceName = GlobalConstants.SuperVisorServiceName;

            return serviceInstaller;
        }

        /// <inheritdoc />
        protected override ServiceProcessInstaller GetServiceProcessInstaller()
        {
            ServiceProcessInstaller serviceProcessInstaller = base.GetServiceProcessInstaller();
            // The supervisor runs as NetworkService, so it needs rights to start and stop the
            // other services and to write its files under the program data folder.
            serviceProcessInstaller.Account = ServiceAccount.NetworkService;

            return serviceProcessInstaller;
        }
    }
}
