/*
 * Base for modules that register into a Unity container: derived classes implement Initialize, and
 * can first call ConfigurationExists to learn whether the running program's configuration file
 * declares a WCF client endpoint with a given name.
 */
using System;
using NorsaVex.CVM.Common.Core.Interfaces;
using log4net;
using Unity;
using System.Configuration;
using System.ServiceModel.Configuration;

namespace NorsaVex.CVM.Common.Core.BaseClasses
{
    /// <summary>
    /// This class is the base class for every unity container module.
    /// </summary>
    public abstract class BaseUnityContainerModule : IModule
    {
        private ILog log = LogManager.GetLogger(typeof (BaseUnityContainerModule));

        /// <summary>
        /// Checks, if a configuration for a wcf client endpoint is available.
        /// </summary>
        protected bool ConfigurationExists(string configName)
        {
            try
            {
                // Opens the configuration file of the running executable, not a per-user file.
                var clientSectionGroup = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None)
                    .GetSectionGroup("system.serviceModel");
                if (clientSectionGroup != null)
                {
                    var client = clientSectionGroup.Sections["client"];
                    if (client != null && client is ClientSection)
                    {
                        var clientSection = clientSectionGroup.Sections["client"] as ClientSection;

                        foreach (var endpoint in clientSection.Endpoints)
                        {
                            var element = endpoint as ChannelEndpointElement;
                            if (element != null)
                            {
                                log.DebugFormat("Checking: {0}", element.Name);
                                // The comparison is exact and case-sensitive; the first matching
                                // endpoint returns true.
                                if (element.Name == configName)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                // Reached when there is no serviceModel group, no client section, or no endpoint
                // with that name.
                log.InfoFormat("WCF Client Endpoint configuration does not exist: {0}", configName);
            }
            catch (Exception e)
            {
                // Read errors are logged and reported as a missing endpoint, so the method returns
                // false instead of throwing.
                log.Error("Error while reading application configuration file.", e);
            }

            return false;
        }

        /// <summary>
        /// Initializes the specified Unity container.
        /// </summary>
        /// <param name="container">The Unity container.</param>
        public abstract void Initialize(IUnityContainer container);
    }
}
