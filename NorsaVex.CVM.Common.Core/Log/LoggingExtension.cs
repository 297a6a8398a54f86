namespace NorsaVex.CVM.Common.Core.Log
{
	using log4net;
	using log4net.Core;
	using System.Reflection;

	/// <summary>
	/// Extend the own log with Performance and Report.
	/// </summary>
	public static class LoggingExtension
	{
		#region Static Fields

		/// <summary>
		/// The own logger.
		/// </summary>
		private static readonly ILog ownLogger = LogManager.GetLogger(typeof(LoggingExtension));

		/// <summary>
		/// The performance level.
		/// </summary>
		private static readonly log4net.Core.Level PerformanceLevel = new log4net.Core.Level(31337, "PERFORMANCE");

		/// <summary>
		/// The report level.
		/// </summary>
		private static readonly Level ReportLevel = new Level(32337, "REPORT");
		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Write Performance Message to Log.
		/// </summary>
		/// <param name="log">
		/// The log.
		/// </param>
		/// <param name="message">
		/// The message.
		/// </param>
		public static void Performance(this ILog log, object message)
		{
			// Both custom levels lie between DEBUG (30000) and INFO (40000): 31337 and 32337 are
			// logged at a DEBUG threshold but dropped at INFO.
			if (log.Logger.IsEnabledFor(PerformanceLevel))
			{
				// Passing this class as the stack boundary makes location info point at the
				// caller, not at this extension.
				log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, PerformanceLevel, message, null);
			}
		}

		/// <summary>
		/// Write report message to log.
		/// </summary>
		/// <param name="log">
		/// The log.
		/// </param>
		/// <param name="message">
		/// The message.
		/// </param>
		public static void Report(this ILog log, object message)
		{
			// No enabled check here; filtering is left to Logger.Log.
			log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, ReportLevel, message, null);
		}

		/// <summary>
		/// Write system status message to log.
		/// </summary>
		/// <param name="log">
		/// The log.
		/// </param>
		/// <param name="message">
		/// The message.
		/// </param>
		public static void SystemStatus(this ILog log, object message)
		{
			using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("System Status"))
			{
				// Written through this class's own logger at INFO, not through the passed log, and
				// tagged with a "System Status" method context.
				ownLogger.Info(message);	
			}
		}

		#endregion
	}
}
