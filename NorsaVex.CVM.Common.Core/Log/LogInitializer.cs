namespace NorsaVex.CVM.Common.Core.Log
{
    #region Using

    using System;
    using System.Configuration;
    using System.IO;

    using NorsaVex.CVM.Common.Core.Tools;

    using log4net.Config;

    #endregion
    
    /// <summary>
    /// The log initializer.
    /// </summary>
    public class LogInitializer
    {
        #region Public Methods and Operators

        /// <summary>
        /// Sets up the log4net watcher.
        /// </summary>
        public static void Init()
        {
            // Without this app setting, log4net is not configured by this method.
            string log4netConfigfFile = ConfigurationManager.AppSettings["log.configfile"];
            if (log4netConfigfFile != null)
            {
                // A relative setting resolves under ProgramDataCVM, while Path.Combine keeps an
                // absolute one unchanged; the file is reloaded whenever it changes.
                try
                {
                    // Configure log4net from the configuration file and watch it for changes.
                    XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(GlobalConstants.ProgramDataCVM, log4netConfigfFile)));
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
