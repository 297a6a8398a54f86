/*
 * Runs as one service instance that allows concurrent calls. It re-raises each
 * IOPCExportEventService call as the matching IExportEvents event for whoever subscribed.
 */
using System.Collections.Generic;
using System.ServiceModel;
using NorsaVex.CVM.Common.Domain;
using NorsaVex.CVM.Services.Background.Shared.Interfaces;

namespace NorsaVex.CVM.Services.Background.OPCExport.OPCExportComService
{
    /// <summary>
    /// The single hosted instance of IOPCExportEventService; each call is handed on as an event.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class OPCExportEventService : IOPCExportEventService, IExportEvents
    {
        public event SetupChanged SetupChangedEvent;

        public event ScalarEventHandler AddedScalarEvent;

        public event AlarmChangedEventHandler AlarmChangedEvent;

        public void ImportScalarValues(string plant, List<ScalarEntity> scalars)
        {
            // The null-conditional invoke drops the call when no handler is subscribed. Handlers
            // run synchronously on the calling service thread, so they can run concurrently.
            AddedScalarEvent?.Invoke(plant, scalars);
        }

        public void ChangedAlarms(string plant, List<int> alarmIds)
        {
            AlarmChangedEvent?.Invoke(plant, alarmIds);
        }

        public void SetupChanged(string plant)
        {
            SetupChangedEvent?.Invoke(plant);
        }

        /// <summary>
        /// Has an empty body; the call only completes.
        /// </summary>
        public void PingPong()
        {
        }
    }
}
