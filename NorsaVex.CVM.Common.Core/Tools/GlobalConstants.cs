/*
 * Holds shared literals for the services: log and value limits, registry key paths and value
 * names, service and display names, data folder paths and interface version numbers. The const
 * members are fixed at compile time. The static fields are set once when the type initializes and
 * can be reassigned afterwards.
 */
#region

using System.IO;

#endregion

namespace NorsaVex.CVM.Common.Core.Tools
{
    /// <summary>
    ///     Contains Global Constants.
    ///     Attention: Some of the Values are overridden after Program Start
    /// </summary>
    public static class GlobalConstants
    {
        /// <summary>
        /// The "-" is a literal, but ":" is a custom-format time separator replaced by the
        /// formatting culture's separator. HH gives a 24-hour clock, so 2 PM prints as 14.
        /// </summary>
        public const string AlarmNotificationMailSubjectDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public const int LogQueueLimit = 500;
        /// <summary>
        /// The double and float forms share a magnitude but aren't bit-equal once the float is
        /// widened to double, so compare each against its own type.
        /// </summary>
        public const double InvalidValue = -1e+37;
        public const float MWSInvalidValue = -1e+37f;
        /// <summary>
        /// int.MinValue, which is -2147483648.
        /// </summary>
        public const int InvalidDigitalValue = int.MinValue;
        /// <summary>
        /// The limits are a factor of ten above the matching invalid values (-1e36 against -1e37),
        /// so each invalid value is below its limit.
        /// </summary>
        public const float MWSInvalidValueLimit = -1e+36f;
        public const int EventBuffMinResolution = 10;
        public const double InvalidValueLimit = -1e+36;
        /// <summary>
        /// A full key name that starts with the hive, unlike the relative service paths further
        /// down. The Cvm...Property constants below are value names under this key.
        /// </summary>
        public const string CvmRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Fabrikam Monitoring\CVM";
        public const string CvmRegistryPropertyInstallPath = "CVMInstallPath";
        public const string CvmRegistryPropertyCompassCommanderInstallPath = "CompassCommander";
        public const string CvmRegistryPropertySQLServerName = "SQL_ServerName";
        public const string CvmRegistryPropertySQLInstanceName = "SQL_InstanceName";
        public const string CvmRegistryPropertyServerAddressName = "ServerAddressName";
        public const string CvmRegistryPropertyCVMVersion = "CVMVersion";
        public const string CvmLanguageProperty = "CVMLanguage";
        public const string NorsaVexDisplayName = "Fabrikam Monitoring";
        /// <summary>
        /// Pairs with the display-name constant above: one is the short identifier and the other
        /// the readable label.
        /// </summary>
        public const string NorsaVexServiceName = "NorsaVex";
       
        /// <summary>
        /// Mutable, so run-time code may replace the value.
        /// </summary>
        public static string CompassDbVersion = "54 ";

        /// <summary>
        /// CommonApplicationData is the machine-wide data folder shared by all users, usually
        /// ProgramData on Windows. The static initializers run in text order, and each path below
        /// is built from the ones above it. Moving a base path below its users would pass null to
        /// Path.Combine, which throws during type initialization.
        /// </summary>
        public static string ProgramDataNorsaVex = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Fabrikam Monitoring");
        public static string ProgramDataCVM = Path.Combine(ProgramDataNorsaVex, "CVM");
        public static string ProgramDataCompassCommander = Path.Combine(ProgramDataCVM, "Management");
        public static string AlarmNotificationFolderName = "AlarmNotification";
        /// <summary>
        /// Path.Combine joins three segments here, giving a file inside a subfolder of the CVM data
        /// folder.
        /// </summary>
        public static string PathToAlarmNotificationConfigFile = Path.Combine(ProgramDataCVM, AlarmNotificationFolderName, "Notifications.xml");
        public static string PathToCVMLicenseFolder = Path.Combine(ProgramDataCVM, "LicenceService");
        public static string PathToDeletionServiceReport = Path.Combine(ProgramDataCVM, "Deletion", "Report.xml");
        public static string PathToDeletionServiceFolder = Path.Combine(ProgramDataCVM, "Deletion");
        public static string PathToMachineStateNamesConfiguration = Path.Combine(ProgramDataCVM, "MachineStateNames.txt");
        public static string PathToTrendingServiceReport = Path.Combine(ProgramDataCVM, "TrendingService", "Report.xml");
        public static string PathToDeletionServiceDefaultConfig = Path.Combine(ProgramDataCVM, "Deletion", "ServerTemplate.xml");
        public static string PathToOpcExportServiceDirectory = Path.Combine(ProgramDataCVM, "OpcExport");
        public static string PathToOpcExportServiceConfigFile = Path.Combine(ProgramDataCVM, "OpcExport", "ServerConfig.xml");
        public static string PathCompressionDirectory = Path.Combine(ProgramDataCVM, "Compression");
        /// <summary>
        /// Unlike the paths above, these two are readonly and can't be reassigned after
        /// initialization.
        /// </summary>
        public static readonly string PathToUserPreferences = Path.Combine(ProgramDataCVM, "UserPreferences");
        /// <summary>
        /// The second segment holds its own backslash, so the result is two folder levels below the
        /// CVM folder.
        /// </summary>
        public static readonly string PathToCmmConfigurationFiles = Path.Combine(ProgramDataCVM, @"Config\CMM");

        /// <summary>
        /// Mutable, so run-time code may replace the value.
        /// </summary>
        public static string CmmTokenName = "Token";
        
        #region Registry path constants
        /// <summary>
        /// These paths name no hive, so they must be opened under a base key.
        /// Extensions.GetRegistryValues fits this form: it opens a hive, then OpenSubKey with the
        /// relative path.
        /// </summary>
        public const string SuperVisorServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\Suppervisor";
        public const string BackEndServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\BackEnd";
        public const string AdminServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\Admin";
        public const string AlarmLimitsCalculationServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\AlarmLimitsCalculation";
        public const string AlarmNotificationPath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\AlarmNotification";
        public const string CompressionServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\Compression";
        public const string OPCExportServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\OPCExport";
        public const string DeletionServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\Deletion";
        public const string LicenceServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\Licence";
        public const string LoggingServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\Logging";
        public const string MoDServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\MoD";
        public const string TokenServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\Token";
        public const string TrafficLightsServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\TrafficLights";
        public const string TrendingServicePath = @"SOFTWARE\Fabrikam Monitoring\CVM\Services\Trending";

        #endregion
        
        #region Display Name and Service Name constants
        /// <summary>
        /// Interpolated strings with no placeholders are plain literals. These are static fields
        /// rather than const, so they can be reassigned at run time.
        /// </summary>
        public static string SuperVisorServiceDisplayName = $"Fabrikam Monitoring Central Vibration Monitor Main Service";
        public static string SuperVisorServiceName = $"NorsaVex.Application";
        public static string BackEndServiceDisplayName = $"Fabrikam Monitoring BackEnd Service";
        public static string BackEndServiceName = $"NorsaVex.BackEnd";
        public static string AdminServiceDisplayName = $"Fabrikam Monitoring Admin Service";
        public static string AdminServiceName = $"NorsaVex.Admin";
        public static string AlarmLimitsCalculationServiceDisplayName = $"Fabrikam Monitoring Alarm Limits Calculcation Service";
        public static string AlarmLimitsCalculationServiceName = $"NorsaVex.AlarmLimits";
        public static string AlarmNotificationDisplayName = $"Fabrikam Monitoring A&E Notification Service";
        public static string AlarmNotificationServiceName = $"NorsaVex.AlarmNotification";
        public static string CompressionServiceDisplayName = $"Fabrikam Monitoring Compression Service";
        public static string CompressionServiceName = $"NorsaVex.Compression";
        public static string OPCExportServiceDisplayName = $"Fabrikam Monitoring OPC Export Service";
        public static string OPCExportServiceName = $"NorsaVex.OPCExport";
        public static string DeletionServiceDisplayName = $"Fabrikam Monitoring Deletion Service";
        public static string DeletionServiceName = $"NorsaVex.Deletion";
        public static string LicenceServiceDisplayName = $"Fabrikam Monitoring Licence Service";
        public static string LicenceServiceName = $"NorsaVex.Licence";
        public static string LoggingServiceDisplayName = $"Fabrikam Monitoring Logging Service";
        public static string LoggingServiceName = $"NorsaVex.Logging";
        public static string MoDServiceDisplayName = $"Fabrikam Monitoring MoD Service";
        public static string MoDServiceName = $"NorsaVex.MoD";
        public static string TokenServiceDisplayName = $"Fabrikam Monitoring Token Service";
        public static string TokenServiceName = $"NorsaVex.Token";
        public static string TrafficLightsServiceDisplayName = $"Fabrikam Monitoring TrafficLights Service";
        public static string TrafficLightsServiceName = $"NorsaVex.TrafficLights";
        public static string TrendingServiceDisplayName = $"Fabrikam Monitoring Trend Alarm Service";
        public static string TrendingServiceName = $"NorsaVex.Trending";

        #endregion
        /// <summary>
        /// Ordinary static ints rather than constants, so they can be changed while the program
        /// runs.
        /// </summary>
        public static int SetupInterfaceVersion = 33;
        public static int CmmInterfaceVersion = 17;

        /// <summary>
        /// Starts at -1 and, being mutable, can be set at run time.
        /// </summary>
        public static int BackendBaseVersion = -1;

        /// <summary>
        /// A composite format with four placeholders: string.Format(CMMTokenFormat, "a", "b", "c",
        /// "d") gives "a/b/c - d".
        /// </summary>
        public const string CMMTokenFormat = "{0}/{1}/{2} - {3}";
        /// <summary>
        /// Both start at -1 and can be set at run time, like BackendBaseVersion.
        /// </summary>
        public static int BackendInterfaceVersion = -1;
        public static int BackendMWSInterfaceVersion = -1;
    }
}
