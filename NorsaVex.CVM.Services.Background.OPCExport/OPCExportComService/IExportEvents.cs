using System.Collections.Generic;
using NorsaVex.CVM.Common.Domain;

namespace NorsaVex.CVM.Services.Background.OPCExport.OPCExportComService
{
    public delegate void SetupChanged(string plant);

    public delegate void ScalarEventHandler(string plant, List<ScalarEntity> values);

    public delegate void AlarmChangedEventHandler(string plant, List<int> alarmIds);

    /// <summary>
    /// The calls received by the OPC export event service, as events for the plant models.
    /// </summary>
    public interface IExportEvents
    {
        event SetupChanged SetupChangedEvent;

        event ScalarEventHandler AddedScalarEvent;

        event AlarmChangedEventHandler AlarmChangedEvent;
    }
}
