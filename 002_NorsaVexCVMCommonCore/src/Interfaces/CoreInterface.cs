#region

using System;
using System.Collections.Generic;
using System.ServiceModel;
using NorsaVex.CVM.Common.Core.Enumerations;

#endregion

namespace NorsaVex.CVM.Common.Core.Interfaces
{
    #region "Configuration provider"

    /// <summary>
    ///     Provides basic functionality for configuration (and configuration related) services
    /// </summary>
    public interface IConfigurationProvider<T>
    {
        /// <summary>
        ///     Loads configuration if it exists (or returns defaulted object otherwise)
        /// </summary>
        /// <returns></returns>
        T LoadConfiguration();
        
        /// <summary>
        ///     Saves configuration to the file.
        /// </summary>
        /// <param name="configuration"></param>
        void SaveConfiguration(T configuration);
        
        /// <summary>
        /// Saves configuration to custom location.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="filePath">The file path.</param>
        void SaveConfigurationToCustomLocation(T configuration, String filePath);
    }

    #endregion
    
    #region "Machine state == aka alarm levels names"

    /// <summary>
    /// Returns pairs of state number and long name. An empty result means no names are configured.
    /// </summary>
    public interface IMachineStateNamesReader
    {
        IEnumerable<KeyValuePair<int, string>> ReadConfiguredMachineStateNames();
    }

    #endregion
}
