using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace NorsaVex.CVM.Common.Core.BaseClasses
{
    /// <summary>
    /// Base installer class for installing the LORVOTRO services, which are bases at <see cref="BaseWindowsService"/>
    /// </summary>

    [RunInstaller(true)]
    public abstract class BaseWindowsServiceInstaller : Installer
    {
        /// <summary>
        /// Returns the default configuration for the service process installer.
        /// </summary>
        /// <returns>The service process installer to use.</returns>
        protected virtual ServiceProcessInstaller GetServiceProcessInstaller()
        {
            // Defaults to the LocalService account, which needs no credentials; overrides may
            // choose another account.
            return new ServiceProcessInstaller
                       {
                           Account = ServiceAccount.LocalService,
                           Username = null,
                           Password = null,
                       };
        }

        /// <summary>
        /// Returns the default configuration for the service installer.
        /// </summary>
        /// <returns>The service installer to use.</returns>
        protected virtual ServiceInstaller GetServiceInstaller()
        {
            // The placeholder names must be replaced by derived installers, because two services
            // with the same ServiceName cannot be installed side by side.
            return new ServiceInstaller
                       {
                           DisplayName = "LORVOTRO Default Display Name",
                           StartType = ServiceStartMode.Manual,
                           Description = "LORVOTRO Default Service Description",
                           ServiceName = "LORVOTRO Default Service Name"
                       };
        }

        /// <summary>
        /// Sets the installers which need to be run.
        /// </summary>
        /// <param name="installers">The installers.</param>
        protected virtual void SetInstallers(params Installer[] installers)
        {
            // Installers passed here run in the order given.
            Installers.AddRange(installers);
        }
    }
}
