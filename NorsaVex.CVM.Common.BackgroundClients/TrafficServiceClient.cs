/*
 * Wraps a traffic lights service proxy so that each call runs through ClientBase's
 * ExecuteFunctionOnClient, which gets a proxy from CreateClient. The constructor resolves an event
 * aggregator from a Unity container (the service locator's container by default) and subscribes to
 * alarm and setup change events. Alarm changes are sent on to the service through UpdateAlarms,
 * and setup changes through UpdatePlantTree. The void methods call the proxy's async operations
 * and do not await the task they get back, while the query methods return the proxy's results
 * converted to lists.
 */
using TrafficLightsServiceClient = NorsaVex.CVM.Common.BackgroundClients.TrafficClient.TrafficLightsServiceClient;
using NorsaVex.CVM.Common.Core.Events;
using NorsaVex.CVM.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Log;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Common.Domain.Arguments;
using NorsaVex.CVM.Common.Domain.LogView;
using NorsaVex.CVM.Common.Domain.TrafficLightService;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;
using log4net;
using CommonServiceLocator;
using Unity;
using System.Collections.Generic;
using System.Linq;

namespace NorsaVex.CVM.Common.BackgroundClients
{
    /// <summary>
    /// Client side implementation to access the traffic lights service.
    /// </summary>
    public class TrafficServiceClient : ClientBase<TrafficLightsServiceClient>, ITrafficLightsService
    {
        private static readonly ILog specialLog = log4net.LogManager.GetLogger(typeof(TrafficServiceClient));

        /// <summary>
        /// CTOR
        /// </summary>
        public TrafficServiceClient()
            : this(ServiceLocator.Current.GetInstance<IUnityContainer>())
        {
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="container">The unity container to resolve the event aggregator from</param>
        public TrafficServiceClient(IUnityContainer container)
            : base("NorsaVex.CVM.Services.Background.TrafficLight.TrafficLightsServer")
        {
            // The aggregator is only used here and is not stored; each subscription passes this
            // instance as the subscriber.
            IEventAggregator eventAggregator = container.Resolve<IEventAggregator>();

            eventAggregator.Subscribe<AlarmChangedArg>(this, OnAlarmChanged);
            eventAggregator.Subscribe<SetupChangedArg>(this, OnSetupChanged);
        }

        /// <summary>
        /// A null argument is ignored; otherwise the service rebuilds the tree of the named
        /// database.
        /// </summary>
        private void OnSetupChanged(SetupChangedArg eventArg)
        {
            if (eventArg != null)
            {
                UpdatePlantTree(eventArg.DatabaseName);
            }
        }

        /// <summary>
        /// Unlike the admin client, no InstanceContext is passed here, so no callback object is
        /// attached to the proxy.
        /// </summary>
        protected override TrafficLightsServiceClient CreateClient()
        {
            return new TrafficLightsServiceClient();
        }

        /// <summary>
        /// This event is called, if one or more alarms are changed at any controller
        /// </summary>
        /// <param name="eventArg"></param>
        private void OnAlarmChanged(AlarmChangedArg eventArg)
        {
            // Push puts the method name on log4net's thread context stack for log lines written
            // inside the block, and disposing it at the end of the using pops it again.
            using (ThreadContext.Stacks[LogConstants.Method].Push("OnAlarmChanged"))
            {
                // Checking IsDebugEnabled first means the id list is only joined when debug
                // logging is on; ids 3 and 7 log as "3, 7".
                if (specialLog.IsDebugEnabled && eventArg != null)
                {
                    specialLog.DebugFormat("Received following alarm ids. {0}", string.Join(", ", eventArg.AlarmIdList));
                }

                if (eventArg != null)
                {
                    UpdateAlarms(eventArg.DatabaseName, eventArg.AlarmIdList);
                }
            }
        }

        public void AddNewAlarms(string Plant)
        {
            ExecuteFunctionOnClient(connection => connection.AddNewAlarmsAsync(Plant));
        }

        public void UpdateAlarms(string Plant, List<int> AlarmIds)
        {
            // The list is copied to an array for the proxy; a null list makes ToArray throw inside
            // the delegate.
            ExecuteFunctionOnClient(connection => connection.UpdateAlarmsAsync(Plant, AlarmIds.ToArray()));
        }

        /// <summary>
        /// Keys go to the proxy as an array, and the array it returns comes back as a new list.
        /// </summary>
        public List<TrafficLight> GetTrafficLights(List<NodeKey> nodeKeys)
        {
            return ExecuteFunctionOnClient(connection => connection.GetTrafficLights(nodeKeys.ToArray()).ToList());
        }

        public List<TrafficDeltaContainer> GetTrafficDelta(List<DeltaStatus> plantStatuses)
        {
            return ExecuteFunctionOnClient(connection => connection.GetTrafficDelta(plantStatuses.ToArray()).ToList());
        }

        public void Initialize()
        {
            ExecuteFunctionOnClient(connection => connection.InitializeAsync());
        }

        public void UpdatePlantTree(string Plant)
        {
            ExecuteFunctionOnClient(connection => connection.UpdatePlantTreeAsync(Plant));
        }

        public void ChangeTrafficLightCalculationForPlant(string Plant, bool Enable)
        {
            ExecuteFunctionOnClient(connection => connection.ChangeTrafficLightCalculationForPlantAsync(Plant, Enable));
        }

        /// <summary>
        /// Unlike the setter above, this waits for and returns the service's answer.
        /// </summary>
        public bool IsTrafficLightCalculationEnabled(string Plant)
        {
            return ExecuteFunctionOnClient(connection => connection.IsTrafficLightCalculationEnabled(Plant));
        }

        public void RemovePlantTree(string database)
        {
            ExecuteFunctionOnClient(connection => connection.RemovePlantTreeAsync(database));
        }
    }
}
