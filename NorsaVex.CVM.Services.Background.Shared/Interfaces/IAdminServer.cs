/*
 * Declares the admin service's plant registry. It covers connection strings, plant entries with
 * their database versions, and data acquisition start, stop and check. Plant list and acquisition
 * changes are raised as events.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The admin service: the plants, their databases and data acquisition.
    /// </summary>
    public interface IAdminServer
    {
        event EventHandler<string> PlantDataAcquisitionChanged;

        event EventHandler PlantListChanged;

        string GetConnectionString(string databaseName);

        string GetConnectionStringRegardingVersion(string databaseName);

        string CreateEntry(string databaseName);

        string CreateEntryWithSpecificVersion(string databaseName, double databaseVersion);

        double GetDatabaseVersion(string databaseName);

        bool ContainsPlant(string databaseName);

        void RemoveEntry(string databaseName);

        List<string> GetAllPlantNames();

        /// <summary>
        /// HeartBeat, RegisterToChanges and UnregisterToChanges all take the same client id string.
        /// </summary>
        void HeartBeat(string id);

        void RegisterToChanges(string id);

        void UnregisterToChanges(string id);

        List<PlantEntryWithVersionInfo> GetAllPlantNamesWithVersionInfo();

        void StartDataAcquisition(string databaseName);

        void StopDataAcquisition(string databaseName);

        bool VerifyIfDataAcquisitionIsRunning(string databaseName);

        void UpdateDatabaseVersionToLatest(string databaseName);
    }
}
