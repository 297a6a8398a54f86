/*
 * Wraps a duplex connection to the compression server. Outgoing calls go through the base class's
 * ExecuteActionOnClient and ExecuteFunctionOnClient, while the server pushes per-plant status
 * changes back into CompressionOfPlantChanged. Measurement additions and setup changes published
 * on the event aggregator are forwarded to the server. A per-plant status cache, guarded by
 * cachSynchronizer and the cachedItemsOutdated flag, answers status queries locally while it is
 * current: starting or stopping compression, a dropped connection or a failed heartbeat mark it
 * outdated, and a new connection or a pushed change makes it current again. Each new connection
 * registers under a per-instance ID, reloads the cache and starts a one-second heartbeat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ICompressionServiceCallback = NorsaVex.CVM.Common.BackgroundClients.Compression.ICompressionServiceCallback;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Domain.Arguments;
using NorsaVex.CVM.Common.Domain.Compression;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using log4net;
using log4net.Repository.Hierarchy;
using Unity;
using CommonServiceLocator;

namespace NorsaVex.CVM.Common.BackgroundClients
{
    /// <summary>
    /// Acts as its own callback target: CreateClient passes this object in the InstanceContext, so
    /// server pushes arrive in CompressionOfPlantChanged.
    /// </summary>
    public class CompressionServiceClient : ClientBase<Compression.CompressionServiceClient>, ICompressionService,
        ICompressionServiceCallback
    {
        /// <summary>
        /// Heartbeat delay and period in milliseconds: the first tick comes one second after the
        /// timer starts, then one every second.
        /// </summary>
        private const int HeartBeatTime = 1000;

        /// <summary>
        /// Per-instance ID used for RegisterToChanges, UnregisterToChanges and every heartbeat, so
        /// the server can tell this client apart from others.
        /// </summary>
        private string uniqueId;

        /// <summary>
        /// Static, so all instances share one lock around the cache even though each has its own
        /// dictionary.
        /// </summary>
        private static object cachSynchronizer = new object();
        /// <summary>
        /// Last known status per plant name, filled by RefreshCompressionStatus, by single-plant
        /// queries and by server pushes.
        /// </summary>
        private IDictionary<string, CompressionStatus> cachedStatus = new Dictionary<string, CompressionStatus>();

        private readonly IUnityContainer container;
        
        /// <summary>
        /// Null whenever no heartbeat is running; it is only replaced or cleared under
        /// threadSynchronizer.
        /// </summary>
        private Timer heartBeatTimer;

        /// <summary>
        /// When true, status reads skip the cache and go to the server; it starts true so nothing
        /// is served from the cache before the first refresh.
        /// </summary>
        private bool cachedItemsOutdated;

        private ITaskFactory TaskFactory
        {
            // Resolved from the container on each access rather than held in a field.
            get { return container.Resolve<ITaskFactory>(); }
        }

        public CompressionServiceClient()
            : this(ServiceLocator.Current.GetInstance<IUnityContainer>())
        {
        }

        public CompressionServiceClient(IUnityContainer container)
            : base("NorsaVex.CVM.Services.Background.Compression.CompressionServer")
        {
            this.container = container;

            var eventAggregator = container.Resolve<IEventAggregator>();
            // Every setup change restarts compression for its database, and every batch of added
            // entities is forwarded to the server through AddMeasurements.
            eventAggregator.Subscribe<SetupChangedArg>(this, OnSetupChanged);
            eventAggregator.Subscribe<AddedScalarEntitiesArg>(this, OnScalarsAdded);
            eventAggregator.Subscribe<AddedSpectrumEntitiesArg>(this, OnSpectrumAdded);
            eventAggregator.Subscribe<AddedMeasurementEntitiesArg>(this, OnMeasurementAdded);

            uniqueId = Guid.NewGuid().ToString();
            cachedItemsOutdated = true;
            cachedStatus = new Dictionary<string, CompressionStatus>();
        }

        protected override Compression.CompressionServiceClient CreateClient()
        {
            return new Compression.CompressionServiceClient(new InstanceContext(this));
        }

        public event EventHandler<CompressionStatusChangedArgs> CompressionStatusChanged;
        
        public void AddMeasurements(string dbName, IEnumerable<MeasurementId> scalars)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("AddMeasurements"))
            {
                var timer = Stopwatch.StartNew();
                
                try
                {
                    // Any communication failure is only logged, so the event handlers that call
                    // this never see an exception.
                    ExecuteActionOnClient(connection => connection.AddMeasurementsAsync(dbName, scalars.ToArray()));
                }
                catch (Exception e)
                {
                    log.Error("Communication failed.", e);
                }
                finally
                {
                    // Runs on success and failure alike, logging the elapsed milliseconds.
                    log.Performance(string.Format(LogConstants.TimePerformanceText, timer.ElapsedMilliseconds));
                }
            }
        }

        public IEnumerable<MeasurementId> GetLastMeasurementValue(string dbName, IEnumerable<int> dbNodeIDs)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("GetLastMeasurementValue"))
            {
                var timer = Stopwatch.StartNew();

                try
                {
                    var res = ExecuteFunctionOnClient(
                        connection => connection.GetLastMeasurementValue(dbName, dbNodeIDs.ToArray()));
                    // A null reply is turned into an exception so the catch below logs it and
                    // returns an empty list; callers therefore always get a list, which is empty
                    // on any failure.
                    if (res == null)
                    {
                        throw new Exception("Result of GetLastMeasurement(" + dbName + ") is null. Returning empty list.");
                    }
                    return res.ToList();

                }
                catch (Exception e)
                {
                    log.Error("Communication failed.", e);
                    return new List<MeasurementId>();
                }
                finally
                {
                    log.Performance(string.Format(LogConstants.TimePerformanceText, timer.ElapsedMilliseconds));
                }
            }
        }

        public void DeleteMeasurements(string dbName, IEnumerable<int> dbNodeKeys)
        {
            ExecuteActionOnClient(connection => connection.DeleteMeasurements(dbName, dbNodeKeys.ToArray()));
        }

        public List<CompressionStatusChangedArgs> GetCompressionStatusOfPlants()
        {
            lock (cachSynchronizer)
            {
                if (!cachedItemsOutdated)
                {
                    // Cache hit: builds a fresh list of plant and status pairs, so callers cannot
                    // change the cache through it.
                    return cachedStatus.Select(item => new CompressionStatusChangedArgs{Plant = item.Key, Status = item.Value}).ToList();
                }

                // Cache outdated: the server's answer is returned as is, and this path does not
                // store it; the remote call runs while the cache lock is held.
                return ExecuteFunctionOnClient(client => client.GetCompressionStatusOfPlants()).ToList();
            }
        }

        public CompressionStatus GetCompressionStatusOfPlant(string plantName)
        {
            lock (cachSynchronizer)
            {
                // A plant missing from the cache is fetched from the server even when the cache is
                // current.
                if (!cachedItemsOutdated && cachedStatus.ContainsKey(plantName))
                {
                    return cachedStatus[plantName];
                }
            }

            // The remote call runs outside the lock so cache readers and pushes are not held up
            // during it; the reply is stored even when the cache is outdated.
            var status =  ExecuteFunctionOnClient(client => client.GetCompressionStatusOfPlant(plantName));

            lock (cachSynchronizer)
            {
                cachedStatus[plantName] = status;
                return cachedStatus[plantName];
            }
        }
        
        public void Initialize()
        {
            ExecuteActionOnClient(connection => connection.InitializeAsync());
        }

		public void Start(string dbName)
		{
            ExecuteActionOnClient(connection => connection.StartAsync(dbName));
            // Marked only after the request is issued, so later status reads ask the server until
            // a refresh or a push makes the cache current.
            cachedItemsOutdated = true;
		}

        public void Stop(string dbName)
        {
            ExecuteActionOnClient(connection => connection.StopAsync(dbName));
            cachedItemsOutdated = true;
        }

        public void StopAll()
        {
            ExecuteActionOnClient(connection => connection.StopAllAsync());
            cachedItemsOutdated = true;
        }

        public void HeartBeat(string id)
        {
            ExecuteActionOnClient(client => client.HeartBeat(id));
        }

        public void RegisterToChanges(string id)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("RegisterToChanges"))
            {
                log.DebugFormat("Registers to updates of the compression service with ID <{0}>", id);
                ExecuteActionOnClient(client => client.RegisterToChanges(id));
            }
        }

        public void UnregisterToChanges(string id)
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("UnregisterToChanges"))
            {
                log.DebugFormat("Unregisters to updates of the compression service with ID <{0}>", id);
                ExecuteActionOnClient(client => client.UnregisterToChanges(id));
            }
        }

        /// <summary>
        /// Registering before the reload means a change made during it is still pushed; the
        /// heartbeat starts last, once the cache is filled.
        /// </summary>
        protected override void OnNewEstablishedConnection()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("OnNewEstablishedConnection"))
            {
                RegisterToChanges(uniqueId);
                RefreshCompressionStatus();
                StartHeartBeatTimer();
            }
        }

        protected override void DisposeCommunication()
        {
            using (ThreadContext.Stacks[LogConstants.Method].Push("DisposeCommunication"))
            {
                log.Debug("Disposing Compression Service Client");
                // Without a connection the cache can no longer be kept current, so reads fall back
                // to the server.
                cachedItemsOutdated = true;
                DisposeHeartBeat();

                base.DisposeCommunication();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Unregistering is tried only over an open channel; a failure is logged as a
                // warning and base disposal still runs.
                if (CommunicationOpen)
                {
                    UnregisterToChanges(uniqueId);
                }
            }
            catch (Exception e)
            {
                log.Warn("Could not unregister to changes from the compression server.", e);
            }

            base.Dispose(disposing);
        }

        protected override void OnFaulted(object sender, EventArgs e)
        {
            // Restarts the heartbeat after a fault, so ticks keep calling HeartBeat and failures
            // keep being handled in SendHeartBeat.
            base.OnFaulted(sender, e);
            StartHeartBeatTimer();
        }

        private void StartHeartBeatTimer()
        {
            // Disposing any earlier timer first, under the lock, keeps only one heartbeat timer
            // running even when a fault and a reconnect start it at once.
            lock (threadSynchronizer)
            {
                DisposeHeartBeat();

                // The callback ignores its state argument; ticks run on thread-pool threads and
                // can overlap when one call takes longer than a second.
                heartBeatTimer = new Timer(_ => { SendHeartBeat(); }, null, HeartBeatTime, HeartBeatTime);
            }
        }

        private void RefreshCompressionStatus()
        {
            // Set before the remote call so reads during the reload go to the server instead of a
            // half-filled cache.
            cachedItemsOutdated = true;
            var currentCompressionStatus = ExecuteFunctionOnClient(client => client.GetCompressionStatusOfPlants());

            lock (cachSynchronizer)
            {
                foreach (var status in currentCompressionStatus)
                {
                    // Entries are overwritten or added, never removed, so a plant the server no
                    // longer reports keeps its old status.
                    cachedStatus[status.Plant] = status.Status;
                }
                cachedItemsOutdated = false;
            }
        }

        private void OnSetupChanged(SetupChangedArg setupChangedArg)
        {
            Start(setupChangedArg.DatabaseName);
        }

        private void OnSpectrumAdded(AddedSpectrumEntitiesArg eventArg)
        {
            // Null arguments are ignored, and only spectrum entities that are MeasurementId are
            // forwarded.
            if (eventArg != null)
            {
                AddMeasurements(eventArg.DatabaseName, eventArg.SpectrumEntities.OfType<MeasurementId>().ToList());
            }
        }

        private void OnMeasurementAdded(AddedMeasurementEntitiesArg eventArg)
        {
            if (eventArg != null)
            {
                AddMeasurements(eventArg.DatabaseName, eventArg.Measurements);
            }
        }

        private void OnScalarsAdded(AddedScalarEntitiesArg eventArg)
        {
            if (eventArg != null)
            {
                AddMeasurements(eventArg.DatabaseName, eventArg.Entities.ToList());
            }
        }

        public void CompressionOfPlantChanged(string plantName, CompressionStatus status)
        {
            // Cache update and event both run on a task from TaskFactory, so the callback returns
            // at once and handlers run off the callback thread.
            Action asyncInvoker = () =>
            {
                lock (cachSynchronizer)
                {
                    cachedStatus[plantName] = status;
                    // A single pushed plant also marks the whole cache current.
                    cachedItemsOutdated = false;
                }
                OnCompressionStatusChanged(plantName, status);
            };

            TaskFactory.StartNewTask(asyncInvoker);
        }

        private void OnCompressionStatusChanged(string plant, CompressionStatus compressionStatus)
        {
            // Handlers are read once, so the last one unsubscribing meanwhile cannot make this throw.
            var handler = CompressionStatusChanged;
            if (handler != null)
            {
                handler(this, new CompressionStatusChangedArgs
                {
                    Plant = plant, 
                    Status = compressionStatus
                });
            }
        }

        private void DisposeHeartBeat()
        {
            // Heartbeat ticks that fail together dispose from several threads at once.
            lock (threadSynchronizer)
            {
                if (heartBeatTimer != null)
                {
                    heartBeatTimer.Dispose();
                    heartBeatTimer = null;
                }
            }
        }

        private void SendHeartBeat()
        {
            // An unreachable server and any other failure both tear the connection down and mark
            // the cache outdated; only the log level differs.
            try
            {
                HeartBeat(uniqueId);
            }
            catch (EndpointNotFoundException e)
            {
                log.Warn("Compression server is not available.", e);
                cachedItemsOutdated = true;
                DisposeCommunication();
            }
            catch (Exception e)
            {
                log.Error("Could not send Heart beat to compression server.", e);
                DisposeCommunication();
                cachedItemsOutdated = true;
            }
        }
    }
}
