// A stand-in for the CVM traffic lights service (ITrafficLightsService). Per plant it keeps the alarm ids it is told of
// and a version that every alarm or plant-tree change raises; it answers a light (with the plant's alarm count) for each
// node key of a plant whose tree it knows and whose calculation is on, the plants changed since the versions a caller
// holds, and the calculation flag per plant (on until switched off).
namespace NorsaVex.CVM.Stubs.CvmServices
{
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.LogView;
    using NorsaVex.CVM.Common.Domain.TrafficLightService;

    [ServiceContract(Name = "ITrafficLightsService", Namespace = "http://tempuri.org/")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class TrafficLightsService
    {
        private readonly Dictionary<string, int> versions = new Dictionary<string, int>();
        private readonly Dictionary<string, HashSet<int>> alarms = new Dictionary<string, HashSet<int>>();
        private readonly Dictionary<string, bool> calculation = new Dictionary<string, bool>();

        [OperationContract]
        public void AddNewAlarms(string Plant)
        {
            UpdateAlarms(Plant, new int[0]);
        }

        [OperationContract]
        public void UpdateAlarms(string Plant, int[] AlarmIds)
        {
            if (!alarms.ContainsKey(Plant))
            {
                alarms[Plant] = new HashSet<int>();
            }
            alarms[Plant].UnionWith(AlarmIds);
            UpdatePlantTree(Plant);
        }

        [OperationContract]
        public TrafficLight[] GetTrafficLights(NodeKey[] nodeKeys)
        {
            return nodeKeys.Where(key => versions.ContainsKey(key.Database) && IsTrafficLightCalculationEnabled(key.Database))
                .Select(key => new TrafficLight { NodeKey = key, AlarmCount = Alarms(key.Database).Count }).ToArray();
        }

        [OperationContract]
        public TrafficDeltaContainer[] GetTrafficDelta(DeltaStatus[] plantStatuses)
        {
            return plantStatuses.Where(status => versions.ContainsKey(status.Plant) && versions[status.Plant] > status.Version)
                .Select(status => new TrafficDeltaContainer { Plant = status.Plant, Version = versions[status.Plant], AlarmIds = Alarms(status.Plant).ToList() })
                .ToArray();
        }

        /// <summary>
        /// Takes the tree of every plant of the admin stand-in.
        /// </summary>
        [OperationContract]
        public void Initialize()
        {
            foreach (var plant in Program.Admin.PlantNames)
            {
                UpdatePlantTree(plant);
            }
        }

        [OperationContract]
        public void UpdatePlantTree(string Plant)
        {
            versions[Plant] = versions.TryGetValue(Plant, out var version) ? version + 1 : 1;
        }

        [OperationContract]
        public void ChangeTrafficLightCalculationForPlant(string Plant, bool Enable)
        {
            calculation[Plant] = Enable;
        }

        [OperationContract]
        public bool IsTrafficLightCalculationEnabled(string Plant)
        {
            return !calculation.TryGetValue(Plant, out var enabled) || enabled;
        }

        [OperationContract]
        public void RemovePlantTree(string database)
        {
            versions.Remove(database);
            alarms.Remove(database);
        }

        private HashSet<int> Alarms(string plant)
        {
            return alarms.TryGetValue(plant, out var ids) ? ids : new HashSet<int>();
        }
    }
}
