namespace NorsaVex.CVM.Common.Core.Timeout
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	using NorsaVex.CVM.Common.Core.Interfaces;

	using log4net;

	/// <summary>
	/// The timeout provider.
	/// </summary>
	public class TimeoutProvider : ITimeoutProvider
	{
		#region Static Fields

		/// <summary>
		/// The log.
		/// </summary>
		private static ILog log = LogManager.GetLogger(typeof(TimeoutProvider));

		/// <summary>
		/// The synchronizer.
		/// </summary>
		private static object synchronizer = new object();

		#endregion

		#region Fields

		/// <summary>
		/// The timeouts that are currently active.
		/// </summary>
		private IDictionary<Guid, TimeoutItem> timeouts = new Dictionary<Guid, TimeoutItem>();

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Start a timout with the specified milliseconds.
		/// </summary>
		/// <param name="millisceonds">
		/// The milliseconds.
		/// </param>
		/// <param name="timeOutOccrred">
		/// The time out occrred.
		/// </param>
		/// <returns>
		/// Id of the timeout.
		/// </returns>
		/// <exception cref="ArgumentNullException">The time out action is not allowed to be null.</exception>
		public Guid StartTimeout(int millisceonds, Action timeOutOccrred)
		{
			if (timeOutOccrred == null)
			{
				throw new ArgumentNullException("timeOutOccrred");
			}

			log.DebugFormat("StartTimeout: Start a timeout with <{0}> milliseconds", millisceonds);

			var id = Guid.NewGuid();

			var callback = this.CreateTimerCallback(timeOutOccrred, id);

			// The lock is static, so all provider instances serialize on it.
			lock (synchronizer)
			{
				// Period 0 fires once; -1 never fires and other negative values throw. The timer
				// is created inside the lock, so even a 0 ms timer's StopTimeout blocks until the
				// item is stored and then finds it.
				var timer = new Timer(callback, null, millisceonds, 0);

				var timeoutItem = new TimeoutItem { Id = id, Milliseconds = millisceonds, TimeoutAction = timeOutOccrred, Timer = timer };

				// Guids are fresh, so this always adds a new entry.
				this.timeouts[id] = timeoutItem;
			}

			return id;
		}

		/// <summary>
		/// Restart the timeout again.
		/// </summary>
		/// <param name="id">
		/// The id.
		/// </param>
		public void RestartTimeout(Guid id)
		{
			log.DebugFormat("RestartTimeout: Restart the timeout for <{0}>.", id);
			lock (synchronizer)
			{
				// Unknown, stopped or already fired ids are ignored.
				if (!this.timeouts.ContainsKey(id))
				{
					return;
				}

				var currentItem = this.timeouts[id];

				if (currentItem.Timer != null)
				{
					currentItem.Timer.Dispose();
				}

				// Restarts with the original duration counted from now; disposing the old timer
				// does not wait for a callback that is already running.
				currentItem.Timer = new Timer(this.CreateTimerCallback(currentItem.TimeoutAction, currentItem.Id), null, currentItem.Milliseconds, 0);
			}
		}

		/// <summary>
		/// Stop a timeout.
		/// </summary>
		/// <param name="id">
		/// The id of the timeout.
		/// </param>
		public void StopTimeout(Guid id)
		{
			log.DebugFormat("StopTimeout: Stop the timeout for <{0}>.", id);
			lock (synchronizer)
			{
				if (!this.timeouts.ContainsKey(id))
				{
					return;
				}

				var currentItem = this.timeouts[id];

				if (currentItem.Timer != null)
				{
					currentItem.Timer.Dispose();
				}

				// Clearing the action drops the reference to the caller's delegate once the entry
				// is gone.
				currentItem.TimeoutAction = null;
				this.timeouts.Remove(id);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Create the timer callback.
		/// </summary>
		/// <param name="timeOutOccrred">
		/// The time out occrred.
		/// </param>
		/// <param name="id">
		/// The id.
		/// </param>
		/// <returns>
		/// The timer callback.
		/// </returns>
		private TimerCallback CreateTimerCallback(Action timeOutOccrred, Guid id)
		{
			log.DebugFormat("CreateTimerCallback: Create the timer callback for the timeout <{0}>.", id);

			return state =>
				{
					try
					{
						// The action runs while the id is still registered, and the StopTimeout
						// that follows removes it, so a restart from inside the action does not
						// survive.
						timeOutOccrred();
						this.StopTimeout(id);
					}
					catch (Exception e)
					{
						// If the action throws, the entry is removed here instead.
						log.Error("CreateTimerCallback: Could not dispose connection to database after occurred timeout.", e);
						this.StopTimeout(id);
					}
				};
		}

		#endregion
	}
}
