namespace NorsaVex.CVM.Common.Core.Log
{
	/// <summary>
	/// Static class for all used constants for log.
	/// </summary>
	public static class LogConstants
	{
		#region Static Fields

		/// <summary>
		/// The method.
		/// </summary>
		public static string Method = "Method";

		/// <summary>
		/// The time performance text.
		/// </summary>
		public static string TimePerformanceText = "Finished Method in [ms] \t{0}";

		/// <summary>
		/// The get data performance text.
		/// </summary>
		public static string GetDataPerformanceText = "Getting Data from Database took [ms] \t{0}";

		/// <summary>
		/// The calculate performance text.
		/// </summary>
		public static string CalculatePerformanceText = "Calculation took [ms] \t{0}";

		/// <summary>
		/// The memory performance text.
		/// </summary>
		public static string MemoryPerformanceText = "Used Memory [kb] \t{0}";

		#endregion
	}
}
