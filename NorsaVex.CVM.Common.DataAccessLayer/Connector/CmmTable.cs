/*
 * Supplies the load and save delegates that Connection.CreateConnector hands the generic Cmm
 * connector. Load reads every cmm row with its node key, and Save writes one Cmm's version and
 * last contact back.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.Connector
{
    using System.Collections.Generic;

    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.Domain.Cmm;

    /// <summary>
    /// The SQL of the cmm table, for the generic connector of <see cref="Cmm"/>.
    /// </summary>
    internal static class CmmTable
    {
        internal static IEnumerable<Cmm> Load(IConnection connection)
        {
            // The node key columns start at index 2, where ReadNodeKey reads them.
            return connection.Query(
                "SELECT c.version, c.last_contact, k.id, k.node_id, k.setup_no, k.machine_state "
                + "FROM cmm c JOIN node_key k ON k.id = c.node_key_id",
                reader => new Cmm { Version = reader.GetInt32(0), LastContact = reader.GetDateTime(1), NodeKey = connection.ReadNodeKey(reader, 2) });
        }

        internal static void Save(IConnection connection, Cmm cmm)
        {
            // Rows are matched by node_key_id, so NodeKey must be set; a Cmm with no cmm row
            // updates nothing.
            connection.Execute(
                "UPDATE cmm SET version = @version, last_contact = @lastContact WHERE node_key_id = @id",
                ("version", cmm.Version),
                ("lastContact", cmm.LastContact),
                ("id", cmm.NodeKey.Id));
        }
    }
}
