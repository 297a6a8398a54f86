// A stand-in for the CVM admin service (IAdminServer, duplex). The plants and their PostgreSQL connection strings come
// from the connectionStrings of its app.config; CreateEntry/RemoveEntry change that list, Start/StopDataAcquisition set
// a flag per plant, the database version is kept per plant, and each change is called back to the registered clients.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using NorsaVex.CVM.Services.Background.Shared;
    using IAdminServerCallback = NorsaVex.CVM.Common.BackgroundClients.AdminService.IAdminServerCallback;

    [ServiceContract(Name = "IAdminServer", Namespace = "http://tempuri.org/", SessionMode = SessionMode.Required,
        CallbackContract = typeof(IAdminServerCallback))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AdminService
    {
        private readonly double latestVersion = double.Parse(ConfigurationManager.AppSettings["LatestDatabaseVersion"], CultureInfo.InvariantCulture);
        private readonly Dictionary<string, PlantEntryWithVersionInfo> plants = new Dictionary<string, PlantEntryWithVersionInfo>();
        private readonly ConcurrentDictionary<string, IAdminServerCallback> listeners = new ConcurrentDictionary<string, IAdminServerCallback>();

        public AdminService()
        {
            foreach (ConnectionStringSettings plant in ConfigurationManager.ConnectionStrings)
            {
                Add(plant.Name, plant.ConnectionString, latestVersion);
            }
        }

        public IEnumerable<string> PlantNames => plants.Keys.ToList();

        /// <summary>
        /// Empty while the plant's database is not on the latest version, as the client's cache answers.
        /// </summary>
        [OperationContract]
        public string GetConnectionString(string databaseName)
        {
            return plants.TryGetValue(databaseName, out var plant) && plant.LatestDatabaseVersion ? plant.ConnectionString : string.Empty;
        }

        [OperationContract]
        public string GetConnectionStringRegardingVersion(string databaseName)
        {
            return plants.TryGetValue(databaseName, out var plant) ? plant.ConnectionString : string.Empty;
        }

        [OperationContract]
        public string CreateEntry(string databaseName)
        {
            return CreateEntryWithSpecificVersion(databaseName, latestVersion);
        }

        [OperationContract]
        public string CreateEntryWithSpecificVersion(string databaseName, double databaseVersion)
        {
            var plant = Add(databaseName, string.Format(ConfigurationManager.AppSettings["NewPlantConnectionString"], databaseName), databaseVersion);
            Notify(client => client.DatabaseListChanged());
            return plant.ConnectionString;
        }

        [OperationContract]
        public double GetDatabaseVersion(string databaseName)
        {
            return plants.TryGetValue(databaseName, out var plant) ? plant.DatabaseVersion : -1;
        }

        [OperationContract]
        public bool ContainsPlant(string databaseName)
        {
            return plants.ContainsKey(databaseName);
        }

        [OperationContract]
        public void RemoveEntry(string databaseName)
        {
            plants.Remove(databaseName);
            Notify(client => client.DatabaseListChanged());
        }

        [OperationContract]
        public string[] GetAllPlantNames()
        {
            return plants.Keys.ToArray();
        }

        [OperationContract]
        public PlantEntryWithVersionInfo[] GetAllPlantNamesWithVersionInfo()
        {
            return plants.Values.ToArray();
        }

        [OperationContract]
        public void StartDataAcquisition(string databaseName)
        {
            SetDataAcquisition(databaseName, true);
        }

        [OperationContract]
        public void StopDataAcquisition(string databaseName)
        {
            SetDataAcquisition(databaseName, false);
        }

        [OperationContract]
        public bool VerifyIfDataAcquisitionIsRunning(string databaseName)
        {
            return plants.TryGetValue(databaseName, out var plant) && plant.DataAcquisitionRunning;
        }

        [OperationContract]
        public void UpdateDatabaseVersionToLatest(string databaseName)
        {
            plants[databaseName].DatabaseVersion = latestVersion;
            plants[databaseName].LatestDatabaseVersion = true;
            Notify(client => client.DatabaseListChanged());
        }

        [OperationContract]
        public void HeartBeat(string id)
        {
            Program.SeenClients[id] = DateTime.UtcNow;
        }

        [OperationContract]
        public void RegisterToChanges(string id)
        {
            listeners[id] = OperationContext.Current.GetCallbackChannel<IAdminServerCallback>();
            HeartBeat(id);
        }

        [OperationContract]
        public void UnregisterToChanges(string id)
        {
            listeners.TryRemove(id, out _);
        }

        private void SetDataAcquisition(string databaseName, bool running)
        {
            plants[databaseName].DataAcquisitionRunning = running;
            Notify(client => client.DataAcquisitionChanged(databaseName, running));
        }

        private PlantEntryWithVersionInfo Add(string name, string connectionString, double version)
        {
            return plants[name] = new PlantEntryWithVersionInfo
            {
                PlantName = name, ConnectionString = connectionString, DatabaseVersion = version,
                LatestDatabaseVersion = version >= latestVersion
            };
        }

        /// <summary>
        /// Calls back off the operation's thread; a client that cannot be reached is dropped from the list.
        /// </summary>
        private void Notify(Action<IAdminServerCallback> callback)
        {
            foreach (var listener in listeners)
            {
                Task.Run(() =>
                {
                    try { callback(listener.Value); }
                    catch (Exception) { listeners.TryRemove(listener.Key, out _); }
                });
            }
        }
    }
}
