namespace NorsaVex.CVM.Common.BackgroundClients.TrafficClient {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TrafficClient.ITrafficLightsService")]
    public interface ITrafficLightsService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/AddNewAlarms", ReplyAction="http://tempuri.org/ITrafficLightsService/AddNewAlarmsResponse")]
        void AddNewAlarms(string Plant);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/AddNewAlarms", ReplyAction="http://tempuri.org/ITrafficLightsService/AddNewAlarmsResponse")]
        System.Threading.Tasks.Task AddNewAlarmsAsync(string Plant);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/UpdateAlarms", ReplyAction="http://tempuri.org/ITrafficLightsService/UpdateAlarmsResponse")]
        void UpdateAlarms(string Plant, int[] AlarmIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/UpdateAlarms", ReplyAction="http://tempuri.org/ITrafficLightsService/UpdateAlarmsResponse")]
        System.Threading.Tasks.Task UpdateAlarmsAsync(string Plant, int[] AlarmIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/GetTrafficLights", ReplyAction="http://tempuri.org/ITrafficLightsService/GetTrafficLightsResponse")]
        NorsaVex.CVM.Common.Domain.LogView.TrafficLight[] GetTrafficLights(NorsaVex.CVM.Common.Domain.NodeKey[] nodeKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/GetTrafficLights", ReplyAction="http://tempuri.org/ITrafficLightsService/GetTrafficLightsResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Common.Domain.LogView.TrafficLight[]> GetTrafficLightsAsync(NorsaVex.CVM.Common.Domain.NodeKey[] nodeKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/GetTrafficDelta", ReplyAction="http://tempuri.org/ITrafficLightsService/GetTrafficDeltaResponse")]
        NorsaVex.CVM.Common.Domain.TrafficLightService.TrafficDeltaContainer[] GetTrafficDelta(
                    NorsaVex.CVM.Common.Domain.LogView.DeltaStatus[] plantStatuses);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/GetTrafficDelta", ReplyAction="http://tempuri.org/ITrafficLightsService/GetTrafficDeltaResponse")]
        System.Threading.Tasks.Task<NorsaVex.CVM.Common.Domain.TrafficLightService.TrafficDeltaContainer[]> GetTrafficDeltaAsync(NorsaVex.CVM.Common.Domain.LogView.DeltaStatus[] plantStatuses);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/Initialize", ReplyAction="http://tempuri.org/ITrafficLightsService/InitializeResponse")]
        void Initialize();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/Initialize", ReplyAction="http://tempuri.org/ITrafficLightsService/InitializeResponse")]
        System.Threading.Tasks.Task InitializeAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/UpdatePlantTree", ReplyAction="http://tempuri.org/ITrafficLightsService/UpdatePlantTreeResponse")]
        void UpdatePlantTree(string Plant);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/UpdatePlantTree", ReplyAction="http://tempuri.org/ITrafficLightsService/UpdatePlantTreeResponse")]
        System.Threading.Tasks.Task UpdatePlantTreeAsync(string Plant);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/ChangeTrafficLightCalculationForPlant", ReplyAction="http://tempuri.org/ITrafficLightsService/ChangeTrafficLightCalculationForPlantResponse")]
        void ChangeTrafficLightCalculationForPlant(string Plant, bool Enable);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/ChangeTrafficLightCalculationForPlant", ReplyAction="http://tempuri.org/ITrafficLightsService/ChangeTrafficLightCalculationForPlantResponse")]
        System.Threading.Tasks.Task ChangeTrafficLightCalculationForPlantAsync(string Plant, bool Enable);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/IsTrafficLightCalculationEnabled", ReplyAction="http://tempuri.org/ITrafficLightsService/IsTrafficLightCalculationEnabledRespons" +
            "e")]
        bool IsTrafficLightCalculationEnabled(string Plant);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/IsTrafficLightCalculationEnabled", ReplyAction="http://tempuri.org/ITrafficLightsService/IsTrafficLightCalculationEnabledRespons" +
            "e")]
        System.Threading.Tasks.Task<bool> IsTrafficLightCalculationEnabledAsync(string Plant);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/RemovePlantTree", ReplyAction="http://tempuri.org/ITrafficLightsService/RemovePlantTreeResponse")]
        void RemovePlantTree(string database);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrafficLightsService/RemovePlantTree", ReplyAction="http://tempuri.org/ITrafficLightsService/RemovePlantTreeResponse")]
        System.Threading.Tasks.Task RemovePlantTreeAsync(string database);
    }
}
