/*
 * Watches one folder for size or last-write changes to files sharing the watched file's extension,
 * and merges bursts of change events into a single OnFileChanged event. Initialize stores the
 * path, creates the folder if needed and starts a FileSystemWatcher. Each change event, and each
 * watcher error, records the latest sender and arguments and starts or restarts a 500 ms one-shot
 * timer. Only when 500 ms pass with no new event does the timer fire and raise the stored event.
 * One lock guards the timer and stored event between the watcher and timer threads, and Dispose
 * unsubscribes and releases both.
 */
namespace NorsaVex.CVM.Common.Core.Tools
{
	#region Usings
	using System;
	using System.IO;
	using System.Timers;

	using NorsaVex.CVM.Common.Core.Interfaces;
	using NorsaVex.CVM.Common.Core.Log;

	using log4net;
	#endregion
	
	/// <summary>
	/// The file watcher.
	/// </summary>
	public class FileWatcher : IFileWatcher
	{
		#region Fields
		private readonly ILog log = LogManager.GetLogger(typeof(FileWatcher));
		private string folder;
		/// <summary>
		/// One-shot: with AutoReset off, each Start yields at most one Elapsed, 500 ms after the
		/// last restart.
		/// </summary>
		private readonly System.Timers.Timer timer = new Timer(500) { AutoReset = false, Enabled = false };
		private DateTime startTime = DateTime.MinValue;
		private object timerLock = new object();
		private FileSystemWatcher fileSystemWatcher;
		private int callCount;
		/// <summary>
		/// Only the newest event of a burst is passed on; earlier ones are overwritten.
		/// </summary>
		private object latestSender;
		private FileSystemEventArgs latestFileSystemEventArgs;
		#endregion

		#region Public Properties
		/// <inheritdoc />
		public string FolderToWatch
		{
			get
			{
				if (string.IsNullOrEmpty(this.folder))
				{
					// Derived lazily from FullPath and cached once it is non-empty; a bare file name
					// is in the current directory.
					this.folder = Path.GetDirectoryName(Path.GetFullPath(this.FullPath));
				}

				return this.folder;
			}
		}

		/// <inheritdoc />
		public string FullPath { get; private set; }
		#endregion

		#region Methods

		/// <summary>
		/// Handle event.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event.
		/// </param>
		private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs e)
		{
			lock (this.timerLock)
			{
				this.latestSender = sender;
				this.latestFileSystemEventArgs = e;
				this.log.Debug("FileSystem Event: " + e.ChangeType);

				// Enabled means a burst is in progress, and Stop then Start makes the 500 ms count
				// from now. For example, events at 0, 200 and 400 ms fire once near 900 ms with
				// callCount 2.
				if (this.timer.Enabled)
				{
					// Stop timer
					this.timer.Stop();

					// Restart -> increase elapsed time
					this.timer.Start();

					this.callCount++;
				}
				else
				{
					// Removing before adding keeps exactly one TimerElapsed subscription however
					// many bursts occur.
					this.timer.Elapsed -= this.TimerElapsed;
					this.timer.Elapsed += this.TimerElapsed;

					this.startTime = DateTime.UtcNow;
					this.callCount = 0;
					this.timer.Start();
				}
			}
		}

		private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			lock (this.timerLock)
			{
				this.log.Debug("Firing integrated FileSystem Event: " + this.latestFileSystemEventArgs.ChangeType);
				// Raised on a thread-pool task so subscribers run outside the lock and off the
				// timer thread.
				System.Threading.Tasks.Task.Factory.StartNew(() => this.OnFileChanged?.Invoke(this.latestSender, this.latestFileSystemEventArgs));
				this.log.Debug("Fired integrated FileSystem Event: " + this.latestFileSystemEventArgs.ChangeType);

				var diff = DateTime.UtcNow - this.startTime;
				this.log.Debug($"FileSystemWatcher: Diff {diff.TotalMilliseconds} Callcount {this.callCount}");
				// Leaves the timer disabled so the next change starts a new burst, resetting start
				// time and count.
				this.timer.Stop();
			}
		}

		/// <inheritdoc />
		public void Initialize(string path)
		{
			try
			{
				// Configure and start file watcher
				if (!string.IsNullOrEmpty(path))
				{
					this.FullPath = path;
				}
				else
				{
					throw new ArgumentException("path");
				}

				if (!Directory.Exists(this.FolderToWatch))
				{
					try
					{
						// A FileSystemWatcher cannot be created on a missing directory, so the
						// folder is created first.
						Directory.CreateDirectory(this.FolderToWatch);
					}
					catch (Exception e)
					{
						this.log.Error(e);
						throw;
					}
				}

				// Watches every file in the folder with FullPath's extension, not only FullPath, so
				// sibling files also fire the event.
				this.fileSystemWatcher = new FileSystemWatcher(this.FolderToWatch)
					                         {
						                         EnableRaisingEvents = true,
						                         IncludeSubdirectories = false,
						                         Filter = "*" + Path.GetExtension(this.FullPath),
						                         NotifyFilter = NotifyFilters.Size | NotifyFilters.LastWrite
					                         };

				this.fileSystemWatcher.Changed += this.FileSystemWatcherOnChanged;
				this.fileSystemWatcher.Error += this.FileSystemWatcher_Error;

				this.log.Info("File monitoring for configuration file enabled.");
			}
			catch (Exception e)
			{
				this.log.Error(string.Format("Failed to start monitoring for configuration file. Error: {0}", e));
				throw;
			}
		}

		private void FileSystemWatcher_Error(object sender, ErrorEventArgs e)
		{
			this.log.Error("A filewatcher internal error occured. Firing file changed event, in hope we dont miss something. Watched file/folder: " + this.FullPath);

			// A watcher error goes through the same debounce path as a change of type All to the
			// watched file.
			this.FileSystemWatcherOnChanged(sender, new FileSystemEventArgs(WatcherChangeTypes.All, Path.GetDirectoryName(this.FullPath), Path.GetFileName(this.FullPath)));
		}

		#endregion

		/// <inheritdoc />
		public event FileSystemEventHandler OnFileChanged;

		/// <inheritdoc />
		public void Dispose()
		{
			using (log4net.ThreadContext.Stacks[LogConstants.Method].Push("Dispose"))
			{
				if (this.fileSystemWatcher != null)
				{
					this.fileSystemWatcher.Changed -= this.FileSystemWatcherOnChanged;
					this.fileSystemWatcher.Error -= this.FileSystemWatcher_Error;
					this.fileSystemWatcher.Dispose();
				}

				// The timer is disposed even when Initialize never ran and no watcher exists.
				this.timer.Dispose();

				this.log.Info("File monitoring for configuration file disabled.");
			}           
		}
	}
}
