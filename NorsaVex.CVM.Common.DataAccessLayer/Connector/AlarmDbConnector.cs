/*
 * Reads and writes alarm rows through IConnection, joining each alarm with its node_key row.
 * SaveAlarms updates or inserts each given alarm and reports the ids it touched, with one AllOk
 * ReturnInfo per alarm. The read methods share one SELECT that differs only by its WHERE clause
 * and is ordered by alarm id.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.Connector
{
    using System.Collections.Generic;
    using System.Linq;

    using NorsaVex.CVM.Common.Core;
    using NorsaVex.CVM.Common.Core.Enumerations;
    using NorsaVex.CVM.Common.Core.Tools;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector;
    using NorsaVex.CVM.Common.Domain.Common;
    using NorsaVex.CVM.Common.Domain.LogView;

    using Npgsql;

    public class AlarmDbConnector : IAlarmDbConnector
    {
        /// <summary>
        /// Columns 0 to 5 are alarm fields, and columns 6 to 9 are the node key, which ReadNodeKey
        /// reads starting at column 6.
        /// </summary>
        private const string Select =
            "SELECT a.id, a.alarm_code, a.alarm_kind, a.active, a.time_stamp, a.ok_time, k.id, k.node_id, k.setup_no, k.machine_state "
            + "FROM alarm a JOIN node_key k ON k.id = a.node_key_id";

        public IEnumerable<ReturnInfo> SaveAlarms(IConnection connection, IEnumerable<Alarm> alarms, out List<int> changedIds)
        {
            var returnInfos = new List<ReturnInfo>();
            changedIds = new List<int>();
            foreach (Alarm alarm in alarms)
            {
                (string, object)[] values =
                    {
                        ("id", alarm.Id), ("nodeKeyId", alarm.NodeKeyId), ("code", (int)alarm.AlarmCode), ("kind", (int?)alarm.AlarmKind),
                        ("active", alarm.Active), ("timeStamp", alarm.TimeStamp), ("okTime", alarm.OkTime)
                    };
                // The UPDATE matches by id. When id is zero or less, it instead matches the active
                // alarm with the same node key and code. Where the UPDATE returns no id, the ??
                // runs the INSERT. Example: an alarm with Id 0, node key 7 and code 3 updates the
                // active row for node 7 and code 3 if one exists; otherwise a new row is inserted.
                object id = connection.Scalar(
                                "UPDATE alarm SET alarm_kind = @kind, active = @active, time_stamp = @timeStamp, ok_time = @okTime "
                                + "WHERE id = @id OR (@id <= 0 AND node_key_id = @nodeKeyId AND alarm_code = @code AND active) RETURNING id",
                                values)
                            ?? connection.Scalar(
                                "INSERT INTO alarm (node_key_id, alarm_code, alarm_kind, active, time_stamp, ok_time) "
                                + "VALUES (@nodeKeyId, @code, @kind, @active, @timeStamp, @okTime) RETURNING id",
                                values);
                // The unboxing cast throws if the returned id is null or not an int.
                changedIds.Add((int)id);
                // The index is the alarm's position in the input, 0 for the first, since Count is
                // read before the Add.
                returnInfos.Add(ErrorCodeType.AllOk.AsReturnInfo(returnInfos.Count));
            }

            return returnInfos;
        }

        public IEnumerable<Alarm> ScanForOrphanedAlarms(IConnection connection)
        {
            // Orphaned means active with no tree_node whose db_node_key equals the alarm's node
            // key.
            return Read(connection, " WHERE a.active AND NOT EXISTS (SELECT 1 FROM tree_node t WHERE t.db_node_key = a.node_key_id)");
        }

        public IEnumerable<Alarm> GetAlarms(IConnection connection, IEnumerable<int> alarmIds)
        {
            // The ids are bound as one array and matched with ANY, so an empty list returns no
            // alarms.
            return Read(connection, " WHERE a.id = ANY(@ids)", ("ids", alarmIds.ToArray()));
        }

        public IEnumerable<Alarm> GetActiveOrNotAcknowledgedAlarms(IConnection connection)
        {
            // acknowledged is only filtered on here; ReadAlarm does not read it into the Alarm.
            return Read(connection, " WHERE a.active OR NOT a.acknowledged");
        }

        public IEnumerable<Alarm> GetActiveAlarmsForNode(IConnection connection, int nodeKeyId)
        {
            return Read(connection, " WHERE a.active AND a.node_key_id = @id", ("id", nodeKeyId));
        }

        private static List<Alarm> Read(IConnection connection, string where, params (string, object)[] parameters)
        {
            return connection.Query(Select + where + " ORDER BY a.id", reader => ReadAlarm(connection, reader), parameters);
        }

        private static Alarm ReadAlarm(IConnection connection, NpgsqlDataReader reader)
        {
            // alarm_kind may be NULL and maps to a null AlarmKind, while ok_time must not be NULL,
            // since GetDateTime throws on NULL.
            return new Alarm
                       {
                           Id = reader.GetInt32(0),
                           AlarmCode = (AlarmCodeType)reader.GetInt32(1),
                           AlarmKind = reader.IsDBNull(2) ? (AlarmKind?)null : (AlarmKind)reader.GetInt32(2),
                           Active = reader.GetBoolean(3),
                           TimeStamp = reader.GetDateTime(4),
                           OkTime = reader.GetDateTime(5),
                           NodeKeyId = reader.GetInt32(6),
                           NodeKey = connection.ReadNodeKey(reader, 6)
                       };
        }
    }
}
