/*
 * Wraps one log4net logger for the whole library behind the static Log property. The static
 * instance is built when the class is first used. Building it reads logger.log.config from the
 * application's base directory and keeps watching that file for changes. SetConfigFile points
 * log4net at another file, and setLevel changes the named logger's threshold at run time.
 * LogSystemInfo writes a block of CLR, machine, hardware and OS details through the same logger.
 * Exceptions raised while configuring, setting the level or querying WMI are caught and dropped.
 */
using log4net;
using System;
using System.Collections;
using System.IO;
using System.Management;
using System.Reflection;

namespace NorsaVex.OPCServer.TCPLib {

    public sealed class Logger {

        #region fields

        /// <summary>
        /// Every caller shares this logger through Log, and setLevel changes the level of the
        /// logger with this name.
        /// </summary>
        private const string LOGGERNAME = "NorsaVex.OPCServer.TCPLib";
        private const string DEFAULT_CONFIGFILE = "logger.log.config";

        /// <summary>
        /// Built by the static initializer, so the config file has been read before the first Log
        /// access returns.
        /// </summary>
        private static Logger instance = new Logger(LOGGERNAME, DEFAULT_CONFIGFILE);
        private static readonly object instanceLock = new object();

        private ILog log;

        #endregion

        #region properties

        public static ILog Log {
            get { return instance.log; }
        }

        public string AppName {
            get { return AppDomain.CurrentDomain.FriendlyName; }
        }

        public string ReleaseAppName {
            // Strips up to two extensions: "Server.vshost.exe" becomes "Server.vshost" and then
            // "Server", while "Server.exe" becomes "Server" and stays that way.
            get { return Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(AppName)); }
        }

        public string CurrentDirectory {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public Assembly Assembly {
            get {
                // Returns the first loaded assembly whose simple name equals ReleaseAppName, or
                // null when none matches.
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                    if (a.GetName().Name == ReleaseAppName) {
                        return a;
                    }
                }
                return null;
            }
        }

        #endregion

        #region constructors, destructors

        private Logger(string loggerName, string configFile) {
            log = LogManager.GetLogger(loggerName);
            try {
                // BaseDirectory ends with a path separator on .NET but not on Mono, so the two are
                // combined as paths.
                configFile = Path.Combine(CurrentDirectory, configFile);
                // ConfigureAndWatch also reloads the file when it changes on disk; any exception
                // here is dropped, so building the logger does not fail.
                log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(configFile));
            }
            catch (Exception) {
            }
        }

        #endregion

        #region access

        /// <summary>
        /// Takes the same steps as the constructor, but with a file name the caller chooses,
        /// resolved against the base directory.
        /// </summary>
        public static void SetConfigFile(string configFile) {
            try {
                configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFile);
                log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(configFile));
            }
            catch (Exception) {
            }
        }

        public static void setLevel(string level) {
            try {
                // Both casts assume log4net's hierarchy repository; if either cast throws, the
                // catch leaves the level as it was. Level names are looked up in the repository's
                // level map, e.g. "DEBUG" or "WARN".
                log4net.Repository.Hierarchy.Hierarchy hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();
                log4net.Repository.Hierarchy.Logger logger = (log4net.Repository.Hierarchy.Logger)hierarchy.GetLogger(LOGGERNAME);
                logger.Level = hierarchy.LevelMap[level];
            }
            catch (System.Exception) {
                // can be ignored
                // unless problem in logger.log.config ...
            }
        }

        #endregion

        #region methods

        public static void LogSystemInfo() {
            try {
                Log.Info("------ System Info ------");
                Log.Info(".NET CLR Version: " + Environment.Version.ToString());
                Log.Info("Machine Name: " + Environment.MachineName);
                // Integer division truncates: a working set of 157,286,400 bytes logs as 150 Mb.
                Log.Info("Allocated Memory to Process Context: " + (Environment.WorkingSet / 1024 / 1024).ToString() + " Mb");

                // Lists of WMI property names to print for each class; every other property the
                // class returns is skipped.
                ArrayList CPUProperties = new ArrayList();
                CPUProperties.Add("Name");
                CPUProperties.Add("CurrentClockSpeed");
                CPUProperties.Add("Status");

                ArrayList MemProperties = new ArrayList();
                MemProperties.Add("BankLabel");
                MemProperties.Add("Capacity");

                ArrayList OSProperties = new ArrayList();
                OSProperties.Add("Caption");
                OSProperties.Add("Version");
                OSProperties.Add("ServicePackMajorVersion");
                OSProperties.Add("SerialNumber");
                OSProperties.Add("InstallDate");
                OSProperties.Add("WindowsDirectory");
                OSProperties.Add("Status");
                OSProperties.Add("OSLanguage");
                OSProperties.Add("CodeSet");
                OSProperties.Add("CountryCode");
                OSProperties.Add("CurrentTimeZone");
                OSProperties.Add("Locale");
                OSProperties.Add("FreePhysicalMemory");
                OSProperties.Add("FreeSpaceInPagingFiles");
                OSProperties.Add("FreeVirtualMemory");

                // If a WMI query throws, the outer catch ends the report there, keeping the lines
                // already logged.
                string[] ManagementClasses = { "Win32_Processor", "Win32_PhysicalMemory", "Win32_OperatingSystem" };

                foreach (string mClass in ManagementClasses) {
                    if (mClass == "Win32_Processor") {
                        Log.Info("------ CPU ------");
                    }
                    else if (mClass == "Win32_OperatingSystem") {
                        Log.Info("------ Operating System ------");
                    }
                    else if (mClass == "Win32_PhysicalMemory") {
                        Log.Info("------ Physical Memory ------");
                    }
                    ManagementClass mClassObject = new ManagementClass(mClass);
                    ManagementObjectCollection oCollection = mClassObject.GetInstances();
                    // Each instance is reported separately, so a machine with four memory modules
                    // logs four BankLabel/Capacity pairs.
                    foreach (ManagementObject o in oCollection) {
                        foreach (PropertyData property in o.Properties) {
                            try {
                                if (((mClass == "Win32_Processor") && CPUProperties.Contains(property.Name)) ||
                                    ((mClass == "Win32_PhysicalMemory") && MemProperties.Contains(property.Name)) ||
                                    ((mClass == "Win32_OperatingSystem") && OSProperties.Contains(property.Name))) {
                                    // A property with no value makes ToString throw
                                    // NullReferenceException. It is caught below for that property
                                    // alone, so the rest of the instance still logs.
                                    Log.Info(property.Name + ": " + o[property.Name].ToString());
                                }
                            }
                            catch (NullReferenceException) {
                                // property exists but not initialized for the entity
                            }
                        }
                    }
                }
            }
            catch (Exception) {
                // should be ignored - only for logging purpose
            }
        }

        #endregion
    }
}
