/*
 * Keeps one settings object of type T in an XML file at a fixed path and reads and writes it
 * through an IFile taken from the Unity container. Loading falls back to a new T, logging the
 * error. Saving uses the same XML serialization and can target another path.
 */
#region

using System;
using NorsaVex.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Interfaces;
using log4net;
using Unity;

#endregion

namespace NorsaVex.CVM.Common.Core.Tools
{
    /// <summary>
    ///     Loads and saves configuration objects serialized to a file
    /// </summary>
    public class ConfigurationProvider<T> : IConfigurationProvider<T> where T : new()
    {
        private readonly string _absolutePathToConfig;
        private IUnityContainer container;

        private IFile FileProvider
        {
            // Resolved on every access, so each call can get a different IFile instance.
            get { return container.Resolve<IFile>(); }
        }

        private ILog log = LogManager.GetLogger(typeof(ConfigurationProvider<T>));

        public ConfigurationProvider(IUnityContainer container, string absolutePathToConfig)
        {
            this.container = container;
            _absolutePathToConfig = absolutePathToConfig;
        }

        public T LoadConfiguration()
        {
            try
            {
                if (FileProvider.Exists(_absolutePathToConfig)) return FileProvider.ReadAllBytes(_absolutePathToConfig).ToObj<T>();
                return new T();
            }
            catch (Exception ex)
            {
                // Missing, unreadable and malformed files all give a default T, so callers can't
                // tell them apart.
                log.Error("Failed to load configuration file. Returning default.", ex);
                return new T();
            }
        }

        public void SaveConfiguration(T configuration)
        {
            SaveConfigurationToCustomLocation(configuration, _absolutePathToConfig);
        }

        public void SaveConfigurationToCustomLocation(T configuration, String filePath)
        {
            // A null configuration is written as a default T, so the file always holds a document.
            if (configuration == null) configuration = new T();
            FileProvider.WriteAllBytes(filePath, configuration.ToBytes());
        }
    }
}
