// A stand-in for the CVM compression service (ICompressionService, duplex). It keeps a compression status per plant,
// set by Start/Stop/StopAll/Initialize (Initialize starts every plant of the admin stand-in) and called back to the
// registered clients, and the last measurement per node key of each plant from AddMeasurements, which
// GetLastMeasurementValue answers and DeleteMeasurements removes.
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using NorsaVex.CVM.Common.Domain.Compression;
    using NorsaVex.CVM.Services.Background.Shared.Interfaces;

    /// <summary>
    /// The client's callback, sent one-way: Mono's duplex channel takes a callback's reply for a request to the service
    /// and hands the client's next request to the waiting callback instead.
    /// </summary>
    public interface ICompressionServiceCallback
    {
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICompressionService/CompressionOfPlantChanged")]
        void CompressionOfPlantChanged(string plantName, CompressionStatus status);
    }

    [ServiceContract(Name = "ICompressionService", Namespace = "http://tempuri.org/", SessionMode = SessionMode.Required,
        CallbackContract = typeof(ICompressionServiceCallback))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class CompressionService
    {
        private readonly Dictionary<string, CompressionStatus> status = new Dictionary<string, CompressionStatus>();
        private readonly Dictionary<Tuple<string, int>, MeasurementId> lastValues = new Dictionary<Tuple<string, int>, MeasurementId>();
        private readonly ConcurrentDictionary<string, ICompressionServiceCallback> listeners = new ConcurrentDictionary<string, ICompressionServiceCallback>();
        private Task callbacks = Task.CompletedTask;

        [OperationContract]
        public void AddMeasurements(string dbName, MeasurementId[] scalars)
        {
            foreach (var measurement in scalars)
            {
                lastValues[Tuple.Create(dbName, measurement.NodeKeyId)] = measurement;
            }
        }

        [OperationContract]
        public void Initialize()
        {
            foreach (var plant in Program.Admin.PlantNames)
            {
                SetStatus(plant, CompressionStatus.Started);
            }
        }

        [OperationContract]
        public void Start(string dbName)
        {
            SetStatus(dbName, CompressionStatus.Started);
        }

        [OperationContract]
        public void Stop(string dbName)
        {
            SetStatus(dbName, CompressionStatus.Stopped);
        }

        [OperationContract]
        public void StopAll()
        {
            foreach (var plant in status.Keys.ToList())
            {
                SetStatus(plant, CompressionStatus.Stopped);
            }
        }

        [OperationContract]
        public MeasurementId[] GetLastMeasurementValue(string dbName, int[] dbNodeIDs)
        {
            return dbNodeIDs.Select(id => Tuple.Create(dbName, id)).Where(lastValues.ContainsKey).Select(key => lastValues[key]).ToArray();
        }

        [OperationContract]
        public void DeleteMeasurements(string dbName, int[] dbNodeKeys)
        {
            foreach (var id in dbNodeKeys)
            {
                lastValues.Remove(Tuple.Create(dbName, id));
            }
        }

        [OperationContract]
        public CompressionStatusChangedArgs[] GetCompressionStatusOfPlants()
        {
            return status.Select(plant => new CompressionStatusChangedArgs { Plant = plant.Key, Status = plant.Value }).ToArray();
        }

        [OperationContract]
        public CompressionStatus GetCompressionStatusOfPlant(string plantName)
        {
            return status.TryGetValue(plantName, out var plantStatus) ? plantStatus : CompressionStatus.Stopped;
        }

        [OperationContract]
        public void HeartBeat(string id)
        {
            Program.SeenClients[id] = DateTime.UtcNow;
        }

        [OperationContract]
        public void RegisterToChanges(string id)
        {
            listeners[id] = OperationContext.Current.GetCallbackChannel<ICompressionServiceCallback>();
            HeartBeat(id);
        }

        [OperationContract]
        public void UnregisterToChanges(string id)
        {
            listeners.TryRemove(id, out _);
        }

        /// <summary>
        /// Calls back off the operation's thread, each change after the one before, so a client learns the changes in
        /// the order they were made; a client that cannot be reached is dropped from the list.
        /// </summary>
        private void SetStatus(string plant, CompressionStatus plantStatus)
        {
            status[plant] = plantStatus;
            callbacks = callbacks.ContinueWith(previous =>
            {
                foreach (var listener in listeners)
                {
                    try { listener.Value.CompressionOfPlantChanged(plant, plantStatus); }
                    catch (Exception) { listeners.TryRemove(listener.Key, out _); }
                }
            });
        }
    }
}
