namespace NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector
{
    using System.Collections.Generic;
    using NorsaVex.CVM.Common.Core;
    using NorsaVex.CVM.Common.Domain.Common;

    public interface IAlarmDbConnector
    {
        /// <summary>
        /// Stores each alarm: an alarm with an Id updates that row, one without updates the active alarm of its node
        /// key with the same code, or else is inserted. Returns one ReturnInfo per alarm, in order, and the ids of
        /// the rows written in <paramref name="changedIds"/>.
        /// </summary>
        IEnumerable<ReturnInfo> SaveAlarms(IConnection connection, IEnumerable<Alarm> alarms, out List<int> changedIds);

        /// <summary>
        /// The active alarms whose node is no longer in the plant tree.
        /// </summary>
        IEnumerable<Alarm> ScanForOrphanedAlarms(IConnection connection);

        IEnumerable<Alarm> GetAlarms(IConnection connection, IEnumerable<int> alarmIds);

        IEnumerable<Alarm> GetActiveOrNotAcknowledgedAlarms(IConnection connection);

        IEnumerable<Alarm> GetActiveAlarmsForNode(IConnection connection, int nodeKeyId);
    }
}
