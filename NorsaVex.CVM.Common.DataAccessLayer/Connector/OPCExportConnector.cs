/*
 * Loads from one plant database the setup data the OPC export needs, in a single GetData call: the
 * tree of nodes, the generic parameters, and the channel setups with their measurement setups.
 * Tree nodes are read first and linked to their parents in memory. Measurement setups are then
 * attached to the channel they name and split by the node type of their tree node. The connection
 * must be a Connection, because its DatabaseName is read.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.Connector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NorsaVex.CVM.Common.DataAccessLayer.ConnectionManagement;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.Setup;
    using NorsaVex.CVM.Common.Domain.Setup.Channel;
    using NorsaVex.CVM.Common.Domain.Setup.Enums;
    using NorsaVex.CVM.Common.Domain.Setup.TreeStructure;

    using Npgsql;

    public class OPCExportConnector : IOPCExportConnector
    {
        public void GetData(
            IConnection connection,
            out IEnumerable<TreeNode> treeNodes,
            out IEnumerable<GenericParameter> genericParameters,
            out IEnumerable<ChannelSetupData> channelSetupData)
        {
            // Each row keeps its parent key beside the node, because parents can be linked only
            // once all nodes exist.
            List<(TreeNode Node, int? ParentKey)> rows = connection.Query(
                "SELECT db_node_key, parent_key, node_type, name, visible, enabled, machine_state_name FROM tree_node ORDER BY db_node_key",
                reader =>
                    {
                        // node_type holds the enum member's name; Enum.Parse throws on a name that
                        // is not a SetupNodeType member.
                        var type = (SetupNodeType)Enum.Parse(typeof(SetupNodeType), reader.GetString(2));
                        // Only MachineState nodes become MachineStateTreeNode and read
                        // machine_state_name; other nodes ignore that column.
                        TreeNode node = type == SetupNodeType.MachineState
                                            ? new MachineStateTreeNode { MachineStateName = reader.IsDBNull(6) ? null : reader.GetString(6) }
                                            : new TreeNode();
                        node.DbNodeKey = reader.GetInt32(0);
                        node.NodeType = type;
                        node.Name = reader.GetString(3);
                        node.Visible = reader.GetBoolean(4);
                        node.Enabled = reader.GetBoolean(5);
                        return (node, reader.IsDBNull(1) ? (int?)null : reader.GetInt32(1));
                    });
            // ToDictionary throws on a repeated db_node_key.
            Dictionary<int, TreeNode> tree = rows.ToDictionary(row => row.Node.DbNodeKey, row => row.Node);
            foreach ((TreeNode node, int? parentKey) in rows.Where(row => row.ParentKey.HasValue))
            {
                // A parent_key with no tree_node row throws KeyNotFoundException here, and
                // Children must already be non-null on every node.
                node.Parent = tree[parentKey.Value];
                node.Parent.Children.Add(node);
            }

            // Every node, root or child, goes into the flat list; roots are the nodes whose Parent
            // is null.
            treeNodes = tree.Values.ToList();

            // The cast throws InvalidCastException for any other IConnection.
            string database = ((Connection)connection).DatabaseName;
            // Each parameter gets a NodeKey with only Id and Database set.
            genericParameters = connection.Query(
                "SELECT node_key_id, name, value FROM generic_parameter",
                reader => new GenericParameter
                              {
                                  NodeKey = new NodeKey { Id = reader.GetInt32(0), Database = database },
                                  Name = reader.GetString(1),
                                  Value = reader.GetString(2)
                              });

            // Channels are keyed by db_node_key so that each setup can find its channel by
            // channel_key.
            Dictionary<int, ChannelSetupData> channels = connection.Query(
                    "SELECT db_node_key, unit, sensor_angle, offset_value FROM channel_setup",
                    reader => new ChannelSetupData
                                  {
                                      DbNodeKey = reader.GetInt32(0),
                                      ChannelSetting = new ChannelSetting
                                                           {
                                                               Unit = reader.IsDBNull(1) ? null : reader.GetString(1),
                                                               SensorAngle = reader.GetDouble(2),
                                                               OffsetValue = reader.GetDouble(3)
                                                           }
                                  })
                .ToDictionary(channel => channel.DbNodeKey);
            // Each setup row carries its channel key and its tree node's type name, which is used
            // below to choose the list. The four limits are read as column pairs starting at 8.
            var setups = connection.Query(
                "SELECT m.channel_key, t.node_type, m.db_node_key, m.description, m.unit, m.measurement_type, m.detector, m.reference_value, "
                + "m.alert_high, m.alert_high_enable, m.alert_low, m.alert_low_enable, m.danger_high, m.danger_high_enable, m.danger_low, m.danger_low_enable "
                + "FROM measurement_setup m JOIN tree_node t USING (db_node_key) ORDER BY m.db_node_key",
                reader => (ChannelKey: reader.GetInt32(0), NodeType: reader.GetString(1), Setup: new MeasurementSetup
                              {
                                  DbNodeKey = reader.GetInt32(2),
                                  Description = reader.IsDBNull(3) ? null : reader.GetString(3),
                                  Unit = reader.IsDBNull(4) ? null : reader.GetString(4),
                                  Type = (MeasurementType)Enum.Parse(typeof(MeasurementType), reader.GetString(5)),
                                  Detector = (DetectorType)Enum.Parse(typeof(DetectorType), reader.GetString(6)),
                                  ScalarLimits = new ScalarLimits
                                                     {
                                                         Reference = reader.IsDBNull(7) ? null : new ReferenceSetting { ReferenceValue = reader.GetDouble(7) },
                                                         AlertHigh = ReadLimit(reader, 8),
                                                         AlertLow = ReadLimit(reader, 10),
                                                         DangerHigh = ReadLimit(reader, 12),
                                                         DangerLow = ReadLimit(reader, 14)
                                                     }
                              }));

            // A ScalarMeasurement node's setup joins the channel's scalar list, any other one the primary list.
            foreach (var row in setups)
            {
                // A setup whose channel_key has no channel_setup row throws KeyNotFoundException.
                ChannelSetupData channel = channels[row.ChannelKey];
                (row.NodeType == nameof(SetupNodeType.ScalarMeasurement) ? channel.ScalarMeasurement : channel.PrimaryMeasurement).Add(row.Setup);
            }

            channelSetupData = channels.Values.ToList();
        }

        /// <summary>
        /// Null where the limit value is NULL; else the value and the enable flag of the next column.
        /// </summary>
        private static LimitSetting ReadLimit(NpgsqlDataReader reader, int column)
        {
            // Example: alert_high 5.0 in column 8 with true in column 9 gives an enabled AlertHigh
            // of 5.0.
            return reader.IsDBNull(column) ? null : new LimitSetting { LimitValue = reader.GetDouble(column), Enable = reader.GetBoolean(column + 1) };
        }
    }
}
