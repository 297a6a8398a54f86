namespace NorsaVex.CVM.Common.Core.Tools
{
    #region Usings

    using System;

    using NorsaVex.CVM.Common.Core.Interfaces;
    using NorsaVex.CVM.Common.Core.Log;

    using log4net;

    using Unity;

    #endregion

    /// <summary>
    /// The configuration file watcher.
    /// </summary>
    /// <typeparam name="T">
    /// The configuration container  of type T.
    /// </typeparam>
    public class ConfigurationFileWatcher<T> : IConfigurationFileWatcher<T>
    {
        #region Static Fields

        private static ILog log = LogManager.GetLogger(typeof(ConfigurationFileWatcher<T>));

        #endregion

        #region Fields

        private readonly string _cfgFilePath;

        private string _folderToWatch;
        private IUnityContainer container;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFileWatcher{T}"/> class.
        /// </summary>
        /// <param name="container">
        /// The Unity container.
        /// </param>
        public ConfigurationFileWatcher(IUnityContainer container)
            : this(container, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFileWatcher{T}"/> class.
        /// </summary>
        /// <param name="container">
        /// The Unity container.
        /// </param>
        /// <param name="absoluteCfgPath">
        /// Absolut path to config file.
        /// </param>
        public ConfigurationFileWatcher(IUnityContainer container, string absoluteCfgPath)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("c'tor"))
            {
                this.container = container;
                // With the registered FileWatcher, an empty path makes Initialize throw, and that
                // exception is rethrown from this constructor.
                if (!string.IsNullOrEmpty(absoluteCfgPath))
                {
                    this._cfgFilePath = absoluteCfgPath;
                }

                // Configure and start file watcher
                try
                {
                    // Each resolve gives this instance its own watcher, which it owns and disposes
                    // in Dispose.
                    this.FileWatcher = container.Resolve<IFileWatcher>();
                    this.FileWatcher.Initialize(absoluteCfgPath);
                    this.FileWatcher.OnFileChanged += this.FileSystemWatcherOnChanged;
                    ConfigurationFileWatcher<T>.log.Info("File monitoring for configuration file enabled.");
                }
                catch (Exception e)
                {
                    ConfigurationFileWatcher<T>.log.Error(
                        string.Format("Failed to start monitoring for configuration file. Error: {0}", e));
                    throw;
                }
            }
        }

        #endregion

        #region Public Properties

        /// <inheritdoc />
        public string FolderToWatch
        {
            get
            {
                if (string.IsNullOrEmpty(this._folderToWatch))
                {
                    // Derived from this class's own path, independently of the watcher's
                    // FolderToWatch.
                    this._folderToWatch = System.IO.Path.GetDirectoryName(this._cfgFilePath);
                }

                return this._folderToWatch;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the configuration provider.
        /// </summary>
        private IConfigurationProvider<T> ConfigurationProvider
        {
            get
            {
                // Resolved on every access, so an IConfigurationProvider<T> must be registered for
                // T, as CoreModule does for its two configuration types.
                return this.container.Resolve<IConfigurationProvider<T>>();
            }
        }

        /// <summary>
        /// Gets or sets the file watcher.
        /// </summary>
        private IFileWatcher FileWatcher { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Folder content has changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="fileSystemEventArgs">
        /// The file system event args.
        /// </param>
        private void FileSystemWatcherOnChanged(
            object sender, 
            System.IO.FileSystemEventArgs fileSystemEventArgs)
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("FileSystemWatcherOnChanged"))
            {
                // The sender must be a FileSystemWatcher; FileWatcher passes the one from its
                // Changed or Error events, and any other sender throws InvalidCastException.
                var watcher = (System.IO.FileSystemWatcher)sender;
                try
                {
                    // Events are suspended while the configuration reloads; changes during that
                    // window raise no event.
                    watcher.EnableRaisingEvents = false;
                    ConfigurationFileWatcher<T>.log.Debug(
                        string.Format("{0}: Notify modification on configuration file.", DateTime.UtcNow));

                    var configurationContainer = this.ConfigurationProvider.LoadConfiguration();

                    // Subscribers run synchronously on the watcher's task thread while events are
                    // still suspended.
                    this.ConfigurationFileChanged?.Invoke(configurationContainer);
                }
                finally
                {
                    // Restored even if loading or a subscriber throws, so watching continues
                    // afterwards.
                    watcher.EnableRaisingEvents = true;
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Dispose"))
            {
                if (this.FileWatcher != null)
                {
                    this.FileWatcher.OnFileChanged -= this.FileSystemWatcherOnChanged;
                    // Disposes the watcher this instance resolved in its constructor.
                    this.FileWatcher.Dispose();
                }

                ConfigurationFileWatcher<T>.log.Info("File monitoring for configuration file disabled.");
            }       
        }

        #endregion

        /// <inheritdoc />
        public event ConfigurationFileChanged<T> ConfigurationFileChanged;
    }
}
