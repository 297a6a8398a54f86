/*
 * Declares the compression service for each plant database. It covers adding and deleting
 * measurements, the last values per node key id, and starting and stopping with a status-changed
 * event. It also covers client change registration.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System;
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain.Compression;

    public interface ICompressionService
    {
        event EventHandler<CompressionStatusChangedArgs> CompressionStatusChanged;

        void AddMeasurements(string dbName, IEnumerable<MeasurementId> scalars);

        /// <summary>
        /// CmmBl uses the returned timestamps to drop incoming values that are not newer than them.
        /// </summary>
        IEnumerable<MeasurementId> GetLastMeasurementValue(string dbName, IEnumerable<int> dbNodeIDs);

        void DeleteMeasurements(string dbName, IEnumerable<int> dbNodeKeys);

        List<CompressionStatusChangedArgs> GetCompressionStatusOfPlants();

        CompressionStatus GetCompressionStatusOfPlant(string plantName);

        void Initialize();

        void Start(string dbName);

        void Stop(string dbName);

        void StopAll();

        void HeartBeat(string id);

        void RegisterToChanges(string id);

        void UnregisterToChanges(string id);
    }
}
