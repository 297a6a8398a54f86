/*
 * Looks up node_key rows by their natural key (node id, setup number, machine state) to learn
 * their database ids, or loads them all. Both methods read rows with ReadNodeKey from column 0,
 * matching the column order of Select.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.Connector
{
    using System.Collections.Generic;
    using System.Linq;

    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector;
    using NorsaVex.CVM.Common.Domain;

    public class NodeKeyDbConnector : INodeKeyDbConnector
    {
        private const string Select = "SELECT id, node_id, setup_no, machine_state FROM node_key";

        /// <summary>
        /// A stored key matches on NodeId, SetupNo and MachineState; the result keeps the given key's Database and
        /// Server, so it equals the given key.
        /// </summary>
        public IEnumerable<NodeKey> LoadNodeKeyBySQL(IConnection connection, IEnumerable<NodeKey> nodeKeys)
        {
            // Distinct relies on NodeKey equality, so a key given twice is queried and returned
            // once.
            List<NodeKey> given = nodeKeys.Distinct().ToList();
            // The three arrays are unnested into row tuples for the IN. ToDictionary throws if two
            // stored rows share one natural key.
            Dictionary<(int, int, int), int> ids = connection.Query(
                    Select + " WHERE (node_id, setup_no, machine_state) IN "
                    + "(SELECT * FROM unnest(@nodeIds, @setupNos, @machineStates))",
                    reader => connection.ReadNodeKey(reader, 0),
                    ("nodeIds", given.Select(key => key.NodeId).ToArray()),
                    ("setupNos", given.Select(key => key.SetupNo).ToArray()),
                    ("machineStates", given.Select(key => key.MachineState).ToArray()))
                .ToDictionary(key => (key.NodeId, key.SetupNo, key.MachineState), key => key.Id);

            // Given keys with no stored row are dropped, so the result can be shorter than the
            // input; the rest keep the input order. Example: given (1,2,0) and (4,5,0), with only
            // (1,2,0) stored as id 9, one key comes back, with Id 9.
            return given.Where(key => ids.ContainsKey((key.NodeId, key.SetupNo, key.MachineState)))
                .Select(
                    key => new NodeKey
                               {
                                   Id = ids[(key.NodeId, key.SetupNo, key.MachineState)],
                                   Database = key.Database,
                                   Server = key.Server,
                                   NodeId = key.NodeId,
                                   SetupNo = key.SetupNo,
                                   MachineState = key.MachineState
                               })
                .ToList();
        }

        public IEnumerable<NodeKey> LoadAllNodeKeys(IConnection connection)
        {
            return connection.Query(Select, reader => connection.ReadNodeKey(reader, 0));
        }
    }
}
