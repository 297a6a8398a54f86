namespace NorsaVex.CVM.Common.Core.Timeout
{
	using System;
	using System.Threading;

	/// <summary>
	/// Item to store the timeout for the timeout provider.
	/// </summary>
	internal class TimeoutItem
	{
		#region Properties

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the timeout action.
		/// </summary>
		public Action TimeoutAction { get; set; }

		/// <summary>
		/// Gets or sets the milliseconds.
		/// </summary>
		public int Milliseconds { get; set; }

		/// <summary>
		/// Gets or sets the timer.
		/// </summary>
		public Timer Timer { get; set; }

		#endregion
	}
}
