using AdminServerClient = NorsaVex.CVM.Common.BackgroundClients.AdminService.AdminServerClient;
using IAdminServerCallback = NorsaVex.CVM.Common.BackgroundClients.AdminService.IAdminServerCallback;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System;
using NorsaVex.CVM.Services.Background.Shared;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace NorsaVex.CVM.Common.BackgroundClients
{
    /// <summary>
    /// Client side implementation to access the admin server.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AdminServer : ClientBase<AdminServerClient>, IAdminServer, IAdminServerCallback
    {
        /// <summary>
        /// Heartbeat interval in milliseconds, used both as first delay and period of the timer.
        /// </summary>
        private const int HeartBeatTime = 1000;
        /// <summary>
        /// Static, so every AdminServer instance in the process shares this one lock even though
        /// each has its own cache.
        /// </summary>
        private static object cachSynchronizer = new object();
        private string uniqueId;
        /// <summary>
        /// Keyed by plant name; filled only by DatabaseListChanged, which replaces the whole
        /// content.
        /// </summary>
        private IDictionary<string, PlantEntryWithVersionInfo> cachedPlantEntries;
        private Timer heartBeatTimer;
        /// <summary>
        /// While true, every read goes to the service instead of the cache. Any call that changes
        /// plants on the server sets it, and only a reload of the whole list clears it.
        /// </summary>
        private bool cachedItemsOutdated;


        /// <summary>
        /// Default constructur
        /// </summary>
        public AdminServer()
            : base("NorsaVex.CVM.Services.Background.Admin.AdminService")
        {
            // Identifies this client to the service for change registration, heartbeat and
            // unregistration; it stays the same across reconnects.
            uniqueId = Guid.NewGuid().ToString();

            cachedItemsOutdated = true;
            cachedPlantEntries = new Dictionary<string, PlantEntryWithVersionInfo>();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~AdminServer()
        {
            Dispose(false);
        }

        #region Interface implementation

        /// <summary>
        /// Event to notify the <see cref="BackgroundManager"/> about state changes of data acquisitions.
        /// </summary>
        public event EventHandler<string> PlantDataAcquisitionChanged;

        /// <summary>
        /// Event to notify the <see cref="BackgroundManager"/> about new databases in the system.
        /// </summary>
        public event EventHandler PlantListChanged;

        /// <summary>
        /// Return the connection string for the given database name.
        /// </summary>
        /// <param name="databaseName">the requested database name</param>
        /// <returns>the connection string for the requested database</returns>
        public string GetConnectionString(string databaseName)
        {
            log.DebugFormat("GetConnectionString: Ask Admin Service for connection string to database <{0}>", databaseName);

            // The cache answers only while the connection is open and no change is pending; a
            // plant missing from the cache gives an empty string without asking the service.
            if (CommunicationOpen && !cachedItemsOutdated)
            {
                lock (cachSynchronizer)
                {
                    if (cachedPlantEntries.ContainsKey(databaseName))
                    {
                        // A plant whose database is not on the latest version yields an empty
                        // string, so callers cannot connect to a database that is still being
                        // updated.
                        return (cachedPlantEntries[databaseName].DatabaseVersionState == DatabaseVersionState.LatestVersionApplied) ? cachedPlantEntries[databaseName].ConnectionString : string.Empty;
                    }
                }

                return string.Empty;
            }

            return ExecuteFunctionOnClient(connection =>
            {
                var connectionString = connection.GetConnectionString(databaseName);
                log.DebugFormat("GetConnectionSting: Retrieved the connection string for the database {0}", databaseName);

                return connectionString;
            });
        }

        /// <summary>
        /// Get the unique id for the selected database independent of the version.
        /// </summary>
        /// <param name="databaseName">The name of the plant.</param>
        /// <returns>An empty string if the database is currently updated. The unique id for this database connection or null.</returns>
        public string GetConnectionStringRegardingVersion(string databaseName)
        {
            if (CommunicationOpen && !cachedItemsOutdated)
            {
                lock (cachSynchronizer)
                {
                    if (cachedPlantEntries.ContainsKey(databaseName))
                    {
                        // Unlike GetConnectionString, this returns the cached string whatever the
                        // version state.
                        return cachedPlantEntries[databaseName].ConnectionString;
                    }

                    return string.Empty;
                }
            }

            log.DebugFormat("GetConnectionString: Ask Admin Service for connection string to database <{0}>", databaseName);

            return ExecuteFunctionOnClient(connection =>
            {
                var connectionString = connection.GetConnectionStringRegardingVersion(databaseName);
                log.DebugFormat("GetConnectionSting: Retrieved the connection string for the database {0}", databaseName);

                return connectionString;
            });

        }

        /// <summary>
        /// Create a new entry.
        /// The database must exists and can be reached.
        /// </summary>
        /// <param name="databaseName">the database name</param>
        /// <returns>The database</returns>
        public string CreateEntry(string databaseName)
        {
            // Marked outdated before the call so that reads made meanwhile go to the service until
            // the change callback refreshes the cache.
            cachedItemsOutdated = true;

            log.DebugFormat("CreateEntry: Create new database <{0}>", databaseName);

            return ExecuteFunctionOnClient(connection =>
            {
                var connectionString = connection.CreateEntry(databaseName);
                log.DebugFormat("CreateEntry: Retrieved the connection string for the database {0}", databaseName);

                return connectionString;
            });
        }

        /// <summary>
        /// Create an entry with a specific database version.
        /// The database is of this version and no update is done.
        /// This function is normally used when importing a plant with a version, which can not correctly updated.
        /// Because of this, the version is forced.
        /// </summary>
        /// <param name="databaseName">The name of the plant.</param>
        /// <param name="databaseVersion">The explicit database version.</param>
        /// <returns>The connection string for this database.</returns>
        public string CreateEntryWithSpecificVersion(string databaseName, double databaseVersion)
        {
            cachedItemsOutdated = true;

            log.DebugFormat("CreateEntryWithSpecificVersion: Create new database <{0}> with version <{1}>", databaseName, databaseVersion);

            return ExecuteFunctionOnClient(connection =>
            {
                var connectionString = connection.CreateEntryWithSpecificVersion(databaseName, databaseVersion);
                log.DebugFormat("CreateEntryWithSpecificVersion: Retrieved the connection string for the database {0}", databaseName);

                return connectionString;
            });
        }

        /// <summary>
        /// Return the database version of the selected plant.
        /// </summary>
        /// <param name="databaseName">The database name of the plant.</param>
        /// <returns>The current version of the database with -1 signalizing an error.</returns>
        public double GetDatabaseVersion(string databaseName)
        {
            if (CommunicationOpen && !cachedItemsOutdated)
            {
                lock (cachSynchronizer)
                {
                    if (cachedPlantEntries.ContainsKey(databaseName))
                    {
                        return cachedPlantEntries[databaseName].DatabaseVersion;
                    }
                }

                // -1 also stands for a plant unknown to the cache.
                return -1;
            }

            log.DebugFormat("GetDatabaseVersion: Get the version of the database from <{0}> ", databaseName);

            return ExecuteFunctionOnClient(connection =>
            {
                var version = connection.GetDatabaseVersion(databaseName);
                log.DebugFormat("GetDatabaseVersion: Retrieved for the database {0} the following version {1}", databaseName, version);

                return version;
            });
        }

        /// <summary>
        /// Verifies if Admin Service contains an entry for a specific database.
        /// </summary>
        /// <param name="databaseName">the database name</param>
        /// <returns>True if it is contained, false otherwise</returns>
        public bool ContainsPlant(string databaseName)
        {
            if (CommunicationOpen && !cachedItemsOutdated)
            {
                lock (cachSynchronizer)
                {
                    return cachedPlantEntries.ContainsKey(databaseName);
                }
            }

            log.DebugFormat("ContainsPlant: Ask Admin Servie if it contains the database <{0}>", databaseName);

            return ExecuteFunctionOnClient(connection => connection.ContainsPlant(databaseName));
        }

        /// <summary>
        /// Removes the entry from the Admin Service.
        /// </summary>
        /// <param name="databaseName">the database name</param>
        public void RemoveEntry(string databaseName)
        {
            cachedItemsOutdated = true;

            log.DebugFormat("RemoveEntry: Delete the database <{0}>", databaseName);

            ExecuteActionOnClient(connection => connection.RemoveEntry(databaseName));
        }

        /// <summary>
        /// Return the names of all plants hold by the Admin Service.
        /// </summary>
        /// <returns>The name of all plants</returns>
        public List<string> GetAllPlantNames()
        {
            if (CommunicationOpen && !cachedItemsOutdated)
            {
                lock (cachSynchronizer)
                {
                    // Only plants on the latest version are listed from the cache, while the
                    // service path returns whatever the service lists.
                    return cachedPlantEntries.Where(item => item.Value.DatabaseVersionState == DatabaseVersionState.LatestVersionApplied).Select(item => item.Value.PlantName).ToList();
                }
            }

            log.Debug("GetAllPlantNames: Get the list of all databases.");

            return ExecuteFunctionOnClient(connection => connection.GetAllPlantNames().ToList());
        }

        /// <summary>
        /// Keep the communication between Background-Manager and Background-Service alive.
        /// </summary>
        /// <param name="id"></param>
        public void HeartBeat(string id)
        {
            log.DebugFormat("HearBeat: Send a keep alive signal to the service.");

            ExecuteActionOnClient(connection => connection.HeartBeat(id));
        }

        /// <summary>
        /// Register to Admin Service changes.
        /// </summary>
        /// <param name="id">The id of the registration</param>
        public void RegisterToChanges(string id)
        {
            log.DebugFormat("RegisterToChanges: Register to changes of the admin service with id <{0}>.", id);

            ExecuteActionOnClient(connection => connection.RegisterToChanges(id));
        }

        /// <summary>
        /// Unregister to Admin Service changes.
        /// </summary>
        /// <param name="id">The id of the registration</param>
        public void UnregisterToChanges(string id)
        {
            log.DebugFormat("UnregisterToChanges: Unregister to changes of the admin service for id <{0}>.", id);

            ExecuteActionOnClient(connection => connection.UnregisterToChanges(id));
        }

        /// <summary>
        /// Return the name of all plants with version info.
        /// </summary>
        /// <returns>The detailed plant info for all plants in the system.</returns>
        public List<PlantEntryWithVersionInfo> GetAllPlantNamesWithVersionInfo()
        {
            if (CommunicationOpen && !cachedItemsOutdated)
            {
                lock (cachSynchronizer)
                {
                    // Returns a new list, but the entries are the cached objects themselves, so
                    // changes to them affect the cache.
                    return cachedPlantEntries.Values.ToList();
                }
            }

            log.Debug("GetAllPlantNamesWithVersionInfo: Get the list of all databases with version info.");

            return ExecuteFunctionOnClient(connection => connection.GetAllPlantNamesWithVersionInfo().ToList());
        }

        /// <summary>
        /// Start the data acquisition of the selected plant.
        /// </summary>
        /// <param name="databaseName">The name of the plant.</param>
        public void StartDataAcquisition(string databaseName)
        {
            cachedItemsOutdated = true;

            log.DebugFormat("StartDataAcquisition: Start the data acquisition for the database <{0}>.", databaseName);

            ExecuteFunctionOnClient(connection => connection.StartDataAcquisitionAsync(databaseName));
        }

        /// <summary>
        /// Stop the data acquisition of the selected plant.
        /// </summary>
        /// <param name="databaseName">The name of the plant.</param>
        public void StopDataAcquisition(string databaseName)
        {
            cachedItemsOutdated = true;

            log.DebugFormat("StopDataAcquisition: Stop the data acquisition for the database <{0}>.", databaseName);
            ExecuteFunctionOnClient(connection => connection.StopDataAcquisitionAsync(databaseName));
        }

        /// <summary>
        /// Return if the data acquisition is running for the selected database.
        /// </summary>
        /// <param name="databaseName">the name of the plant.</param>
        /// <returns>true if it is running, false otherwise.</returns>
        public bool VerifyIfDataAcquisitionIsRunning(string databaseName)
        {
            if (CommunicationOpen && !cachedItemsOutdated)
            {
                lock (cachSynchronizer)
                {
                    if (cachedPlantEntries.ContainsKey(databaseName))
                    {
                        return cachedPlantEntries[databaseName].DataAcquisitionRunning;
                    }
                }

                // A plant unknown to the cache counts as not running.
                return false;
            }

            log.DebugFormat("VerifyIfDataAcquisitionIsRunning: Verify if the data acquisition is running for the database <{0}>.", databaseName);

            return ExecuteFunctionOnClient(connection => connection.VerifyIfDataAcquisitionIsRunning(databaseName));
        }

        /// <summary>
        /// Update the database version to the lastes.
        /// </summary>
        /// <param name="databaseName">The plant database name.</param>
        public void UpdateDatabaseVersionToLatest(string databaseName)
        {
            cachedItemsOutdated = true;

            log.DebugFormat("UpdateDatabaseVersionToLatest: Update the database version for the plant <{0}> to the latest.", databaseName);

            ExecuteActionOnClient(connection => connection.UpdateDatabaseVersionToLatest(databaseName));
        }

        /// <summary>
        /// The service's callback. Mono's duplex channel runs a callback on the thread that receives the replies, so
        /// the list is reloaded on another thread: reloaded on this one, it would wait for a reply nobody receives.
        /// </summary>
        void IAdminServerCallback.DatabaseListChanged()
        {
            ExecuteInThread(DatabaseListChanged);
        }

        /// <summary>
        /// Implement the callback interface to AdminServer. This method
        /// gets called, if the list of plant databases is changed.
        /// </summary>
        public void DatabaseListChanged()
        {
            // The cache is cleared and refilled under the lock, so readers never see a half-filled
            // dictionary; a failing service call leaves it empty and marked outdated.
            lock (cachSynchronizer)
            {
                cachedPlantEntries.Clear();
                cachedItemsOutdated = true;

                var entries = ExecuteFunctionOnClient(client => client.GetAllPlantNamesWithVersionInfo());
                foreach (var plantEntry in entries)
                {
                    cachedPlantEntries[plantEntry.PlantName] = plantEntry;
                }
            }

            // Set outside the lock; a write flag set by another thread meanwhile can be
            // overwritten here.
            cachedItemsOutdated = false;

            // The event is raised off the callback thread so handlers that call back into the
            // service do not block the WCF callback.
            ExecuteInThread(() =>
            {
                if (PlantListChanged != null)
                {
                    PlantListChanged(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Implement the callback interface to AdminServer. This method
        /// gets called if the data acquisition state has changed.
        /// </summary>
        /// <param name="plantName">The name of the plant</param>
        /// <param name="dataAcquisitionRunning">True if the data acquisition is started, otherwise false</param>
        public void DataAcquisitionChanged(string plantName, bool dataAcquisitionRunning)
        {
            lock(cachSynchronizer)
            {
                // Only known plants are updated; a change for an unknown plant is still forwarded
                // by the event below.
                if (cachedPlantEntries.ContainsKey(plantName))
                {
                    cachedPlantEntries[plantName].DataAcquisitionRunning = dataAcquisitionRunning;
                }
            }

            ExecuteInThread(() =>
            {
                if (PlantDataAcquisitionChanged != null)
                {
                    PlantDataAcquisitionChanged(this, plantName);
                }
            });
        }

        #endregion

        /// <summary>
        /// Execute the given acion in a background thread so that we do not
        /// block the service client and thus a potential deadlock.
        /// </summary>
        /// <param name="action">the action to execute in a background thread</param>
        private void ExecuteInThread(Action action)
        {
            // Exceptions from the action are logged and swallowed, so a failing handler never
            // reaches the task or the caller.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    log.Error("Could not execute action in background thread.", ex);
                }
            });
        }

        /// <summary>
        /// This method is called to initialize the communication with the server.
        /// </summary>
        protected override void OnNewEstablishedConnection()
        {
            // Registration comes before loading the list so that changes made during the load
            // still arrive as callbacks; the heartbeat starts last, after the cache is filled.
            RegisterToChanges(uniqueId);
            DatabaseListChanged();

            StartHeartBeatTimer();
        }

        /// <summary>
        /// This method is called to dispose all up the communication with the server.
        /// </summary>
        protected override void DisposeCommunication()
        {
            // Marked outdated first, so reads after the connection is gone fall back to the
            // service path instead of the stale cache.
            cachedItemsOutdated = true;
            DisposeHeartBeat();

            base.DisposeCommunication();
        }

        /// <summary>
        /// Dispose the client
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Unregistering needs an open channel and is left out on the finalizer thread; a
                // failure here is only logged so the base disposal always runs.
                if (disposing && CommunicationOpen)
                {
                    UnregisterToChanges(uniqueId);
                }

                DisposeHeartBeat();
            }
            catch (Exception ex)
            {
                log.Warn("Could not unregister to changes from the Admin server.", ex);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Dispose the heart beat timer.
        /// </summary>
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

        /// <summary>
        /// Called if the state of the communication changes to Faulted.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">empty event argument</param>
        protected override void OnFaulted(object sender, EventArgs e)
        {
            base.OnFaulted(sender, e);

            //Retry to register to changes. Maybe the service is offline at the moment.
            StartHeartBeatTimer();
        }

        /// <summary>
        /// Start the heart beat timer.
        /// </summary>
        private void StartHeartBeatTimer()
        {
            // Any earlier timer is disposed first, under the lock, so at most one heartbeat timer
            // runs per instance even when a fault and a reconnect start it at once.
            lock (threadSynchronizer)
            {
                DisposeHeartBeat();

                // Timer callbacks run on pool threads and may overlap if a heartbeat takes longer
                // than the interval.
                heartBeatTimer = new Timer(state =>
                {
                    SendHeartBeat();
                }, null, HeartBeatTime, HeartBeatTime);
            }
        }

        /// <summary>
        /// Send a hear beat to the service.
        /// </summary>
        private void SendHeartBeat()
        {
            try
            {
                // A failing heartbeat tears the connection down; the next established connection
                // registers again and reloads the cache.
                HeartBeat(uniqueId);
            }
            catch (EndpointNotFoundException ex)
            {
                log.Warn("Admin server is not available.", ex);
                
                //the database list is for sure outdated there -
                //Because of this we dispose the client and
                //get a reinvoke after the server is back online
                cachedItemsOutdated = true;
                DisposeCommunication();
            }
            catch (Exception ex)
            {
                log.Error("Could not send Heart beat to admin server.", ex);
                DisposeCommunication();

                cachedItemsOutdated = true;
            }
        }

        /// <summary>
        /// Create a client instance.
        /// </summary>
        /// <returns></returns>
        protected override AdminServerClient CreateClient()
        {
            // The instance context wraps this object, so the service's callbacks land in
            // DatabaseListChanged and DataAcquisitionChanged of this instance.
            return new AdminServerClient(new InstanceContext(this));
        }
    }
}
