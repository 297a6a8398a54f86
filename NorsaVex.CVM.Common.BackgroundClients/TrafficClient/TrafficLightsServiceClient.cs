namespace NorsaVex.CVM.Common.BackgroundClients.TrafficClient {
    // Mono's WCF has no task-based operations (it would send an Async method as an operation of its own), so the
    // Async methods the wrappers call run the synchronous operation on a task.
    // The task holds the proxy's lock, as ClientBase's calls do: Mono's client hands the next reply on a channel to
    // whichever request waits for one.
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TrafficLightsServiceClient : System.ServiceModel.ClientBase<ITrafficLightsService>, ITrafficLightsService
    {
        public TrafficLightsServiceClient()
        {
        }

        public TrafficLightsServiceClient(string endpointConfigurationName)
                : base(endpointConfigurationName)
        {
        }

        public TrafficLightsServiceClient(string endpointConfigurationName, string remoteAddress)
                : base(endpointConfigurationName, remoteAddress)
        {
        }

        public TrafficLightsServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
                : base(endpointConfigurationName, remoteAddress)
        {
        }

        public TrafficLightsServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
                : base(binding, remoteAddress)
        {
        }
        
        public void AddNewAlarms(string Plant)
        {
            base.Channel.AddNewAlarms(Plant);
        }
        
        public System.Threading.Tasks.Task AddNewAlarmsAsync(string Plant)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.AddNewAlarms(Plant); });
        }
        
        public void UpdateAlarms(string Plant, int[] AlarmIds)
        {
            base.Channel.UpdateAlarms(Plant, AlarmIds);
        }
        
        public System.Threading.Tasks.Task UpdateAlarmsAsync(string Plant, int[] AlarmIds)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.UpdateAlarms(Plant, AlarmIds); });
        }
        
        public NorsaVex.CVM.Common.Domain.LogView.TrafficLight[] GetTrafficLights(NorsaVex.CVM.Common.Domain.NodeKey[] nodeKeys)
        {
            return base.Channel.GetTrafficLights(nodeKeys);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Common.Domain.LogView.TrafficLight[]> GetTrafficLightsAsync(NorsaVex.CVM.Common.Domain.NodeKey[] nodeKeys)
        {
            return base.Channel.GetTrafficLightsAsync(nodeKeys);
        }
        
        public NorsaVex.CVM.Common.Domain.TrafficLightService.TrafficDeltaContainer[] GetTrafficDelta(NorsaVex.CVM.Common.Domain.LogView.DeltaStatus[] plantStatuses)
        {
            return base.Channel.GetTrafficDelta(plantStatuses);
        }
        
        public System.Threading.Tasks.Task<NorsaVex.CVM.Common.Domain.TrafficLightService.TrafficDeltaContainer[]> GetTrafficDeltaAsync(NorsaVex.CVM.Common.Domain.LogView.DeltaStatus[] plantStatuses)
        {
            return base.Channel.GetTrafficDeltaAsync(plantStatuses);
        }
        
        public void Initialize()
        {
            base.Channel.Initialize();
        }
        
        public System.Threading.Tasks.Task InitializeAsync()
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.Initialize(); });
        }
        
        public void UpdatePlantTree(string Plant)
        {
            base.Channel.UpdatePlantTree(Plant);
        }
        
        public System.Threading.Tasks.Task UpdatePlantTreeAsync(string Plant)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.UpdatePlantTree(Plant); });
        }
        
        public void ChangeTrafficLightCalculationForPlant(string Plant, bool Enable)
        {
            base.Channel.ChangeTrafficLightCalculationForPlant(Plant, Enable);
        }
        
        public System.Threading.Tasks.Task ChangeTrafficLightCalculationForPlantAsync(string Plant, bool Enable)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.ChangeTrafficLightCalculationForPlant(Plant, Enable); });
        }
        
        public bool IsTrafficLightCalculationEnabled(string Plant)
        {
            return base.Channel.IsTrafficLightCalculationEnabled(Plant);
        }
        
        public System.Threading.Tasks.Task<bool> IsTrafficLightCalculationEnabledAsync(string Plant)
        {
            return base.Channel.IsTrafficLightCalculationEnabledAsync(Plant);
        }
        
        public void RemovePlantTree(string database)
        {
            base.Channel.RemovePlantTree(database);
        }
        
        public System.Threading.Tasks.Task RemovePlantTreeAsync(string database)
        {
            return System.Threading.Tasks.Task.Run(() => { lock (this) base.Channel.RemovePlantTree(database); });
        }
    }
}
