/*
 * Declares the traffic-light operations, keyed by plant: alarms are added or updated per plant,
 * lights are asked for by node key, changes since known versions come back as deltas, and a
 * plant's tree can be updated or removed and its calculation switched on or off.
 */
namespace NorsaVex.CVM.Services.Background.Shared.Interfaces
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.LogView;
    using NorsaVex.CVM.Common.Domain.TrafficLightService;

    public interface ITrafficLightsService
    {
        void AddNewAlarms(string Plant);

        void UpdateAlarms(string Plant, List<int> AlarmIds);

        List<TrafficLight> GetTrafficLights(List<NodeKey> nodeKeys);

        List<TrafficDeltaContainer> GetTrafficDelta(List<DeltaStatus> plantStatuses);

        void Initialize();

        void UpdatePlantTree(string Plant);

        void ChangeTrafficLightCalculationForPlant(string Plant, bool Enable);

        bool IsTrafficLightCalculationEnabled(string Plant);

        void RemovePlantTree(string database);
    }
}
