namespace NorsaVex.CVM.Common.Core.Interfaces
{
    /// <summary>
    /// Interface to implement, if you want to save configurations to files, or load configurations from files.
    /// </summary>
    /// <typeparam name="T">Type of the configuration file.</typeparam>
    public interface IConfigurationProvider<T>
    {
        /// <summary>
        /// Loads a configuration.
        /// </summary>
        /// <returns>The configuration file or a new instance!</returns>
        T LoadConfiguration();

        /// <summary>
        /// Saves a configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        void SaveConfiguration(T configuration);

        /// <summary>
        /// Saves a configuration to a custum location.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="filePath">Path of the file to save it to.</param>
        void SaveConfigurationToCustomLocation(T configuration, string filePath);
    }
}
