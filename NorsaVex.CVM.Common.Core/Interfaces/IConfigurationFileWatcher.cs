namespace NorsaVex.CVM.Common.Core.Interfaces
{
    /// <summary>
    /// Delegate for a <see cref="IConfigurationFileWatcher{T}"/>
    /// </summary>
    /// <typeparam name="T">Type of file which has to be watcht</typeparam>
    /// <param name="configuration">Configuration item which has been changed</param>
    public delegate void ConfigurationFileChanged<T>(T configuration);

    /// <summary>
    /// Interface to implement if you want to detect modified files (configurations) by a user or an application as an event.
    /// </summary>
    /// <typeparam name="T">Type of the file to watch.</typeparam>
    public interface IConfigurationFileWatcher<T>
    {
        /// <summary>
        /// Occurs, when configuration file has been changed.
        /// </summary>
        event ConfigurationFileChanged<T> ConfigurationFileChanged;
    }
}
