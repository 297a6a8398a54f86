namespace NorsaVex.CVM.Common.Core.Log
{
	#region Using

	using System.Linq;
	using System.ServiceModel;
	using System.Threading;
	using System.Threading.Tasks;

	using NorsaVex.CVM.Common.Core.Interfaces;

	using log4net;
	using log4net.Appender;
	using log4net.Core;

	using CommonServiceLocator;
	using Unity;

	using Queue = System.Collections.Generic.Queue<log4net.Core.LoggingEventData>;

	#endregion

	/// <summary>
	/// This appender sends log messages to a central Log Manager, which optionally stores them in a log database.
	/// </summary>
	public class LogServiceAppender : AppenderSkeleton
	{
		#region Static Fields

		/// <summary>
		/// The log.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(LogServiceAppender));

		/// <summary>
		/// The thread synchronizer.
		/// </summary>
		private static readonly object ThreadSynchronizer = new object();

		#endregion

		#region Fields

		/// <summary>
		/// The client.
		/// </summary>
		private ILogService logClient;

		/// <summary>
		/// The message queue stores the input the worker thread hands over to the WCF service. If the WCF service is not available, the messages are simply stored in this FIFO.
		/// The appender tries empty it as it finds the log manager available again.
		/// </summary>
		private readonly Queue logQueue;

		/// <summary>
		/// The worker thread, processing the message queue and sending the messages to the log manager
		/// </summary>
		private Task workerThread;
		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LogServiceAppender" /> class.
		/// </summary>
		public LogServiceAppender()
		{
			using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("LogServiceAppender"))
			{
				this.logQueue = new Queue();
				this.Name = "LogServiceAppender";
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Try to get interface for the log service.
		/// </summary>
		private void TryGetLogClient()
		{
			/* Try to create logClient */

			try
			{
				var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
				this.logClient = container.Resolve<ILogService>();
			}
			catch (System.Exception e)
			{
				var message = e.Message;
			}
		}

		/// <summary>
		/// The append.
		/// </summary>
		/// <param name="loggingEvent">
		/// The logging event.
		/// </param>
		protected override void Append(LoggingEvent loggingEvent)
		{
			// The lock is static, so it guards the queue and worker field across every appender
			// instance.
			lock (ThreadSynchronizer)
			{
				/* The logging event must not contain objects that are subclasses of MarshalByRefObject. If they are the data cannot be transported via TCP. */

				var formatedLoggingEventData = loggingEvent.GetLoggingEventData();

				/* Add message to buffer */
				this.logQueue.Enqueue(formatedLoggingEventData);

				/* Create and start worker thread, if it is not running. (Do this, even if the WCF proxy is not set up, since the worker thread should try to send the messages as soon as the service is found online the next time.) */
				if (this.workerThread == null || this.workerThread.IsCompleted)
				{
					// At most one worker runs at a time, and a finished worker is replaced by a
					// new one on the next append.
					this.workerThread = Task.Factory.StartNew(this.WorkerLoop);
				}
			}
		}

		/// <summary>
		/// This loop is running in its own thread.
		/// Empty the received Log messages, as soon as we have a WCF channel.
		/// </summary>
		/// <remarks>
		/// Remark:
		/// The ILoggingService is actually instatiated only once in one process space and the WCF service is also launched only once. The worker thread terminates when the hosting process exits. This should happen together with a clean call of log4net.LogManager.Shutdown().
		/// </remarks>
		private void WorkerLoop()
		{
			var loop = true;

			while (loop)
			{
				/* If no WCF channel is available: try to create */
				if (this.logClient == null)
				{
					// The client is resolved lazily through the service locator and retried every
					// 100 ms; meanwhile messages keep accumulating in the queue.
					this.TryGetLogClient();
				}

				/* Did we get a WCF channel? */
				if (this.logClient == null)
				{
					Thread.Sleep(100);
				}
				else
				{
					/* peek the first message in the queue, and send it to the Log Manager via WCF */
					LoggingEventData message;
					
					lock (ThreadSynchronizer)
					{
						if (!this.logQueue.Any())
						{
							// the WCF channel is available, and the Logging message queue is empty. The worker thread may now gracefully terminate.
							loop = false;
							// The worker decides to exit only while holding the lock with an empty
							// queue, and clears its field, so the next append starts a new worker.
							this.workerThread = null;
							continue;
						}

						// Peek rather than Dequeue, so a failed send leaves the message at the
						// head and order is kept.
						message = this.logQueue.Peek();
					}

					// The send happens outside the lock, so Append callers are not blocked by the
					// WCF call.
					try
					{
						this.logClient.ImportLogEntries(new[] { message });

						// message sent succesfully: remove it from the queue
						lock (ThreadSynchronizer)
						{
							// Only this worker removes items, so the head is still the message
							// that was just sent.
							this.logQueue.Dequeue();
						}
					}
					catch (EndpointNotFoundException)
					{
						// Ignore this exception
						// (We are in a loop here anyway. Next time, the error might be away and the connection estabilished successfully.)
					}
					catch (System.Exception exc)
					{
						// The message stays queued and is retried on the next pass, after a pause and
						// with the client resolved again; one message goes out per call. The error
						// goes to the appender's error handler, not back into the log.
						this.ErrorHandler.Error("Received unexpected error when sending the received log messages.", exc);
						this.logClient = null;
						Thread.Sleep(100);
					}
				}
			}
		}

		#endregion
	}
}
