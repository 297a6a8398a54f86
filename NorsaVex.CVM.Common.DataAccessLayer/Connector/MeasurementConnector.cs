/*
 * Writes measurement entities into one table per kind, using a single INSERT ... SELECT FROM
 * unnest per call that binds each column as one array. Scalars also store a value, while every
 * other kind stores only node key id and time stamp through the shared Insert helper. Methods
 * returning int pass on what Execute returns; the others drop it.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.Connector
{
    using System.Collections.Generic;
    using System.Linq;

    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces.Connector;
    using NorsaVex.CVM.Common.Domain;
    using NorsaVex.CVM.Common.Domain.Cmm;
    using NorsaVex.CVM.Common.Domain.Compression;

    /// <summary>
    /// Stores each kind of measurement in its own table, one INSERT per call; the node key ids must be set.
    /// </summary>
    public class MeasurementConnector :
        IScalarDbConnector,
        IMachineStateEntityConnector,
        IBinaryEntityConnector,
        IDutEntityConnector,
        ISpectrumEntityConnector,
        ISegConnector
    {
        public int SaveScalars(IConnection connection, IEnumerable<ScalarEntity> scalars)
        {
            // Materialized once so every array is built from the same items in the same order,
            // since unnest pairs them by position.
            List<ScalarEntity> list = scalars.ToList();
            // Example: scalars (key 5, t1, 1.5) and (key 6, t2, 2.0) become arrays [5,6], [t1,t2],
            // [1.5,2.0], which unnest turns back into two rows. An empty input inserts nothing.
            return connection.Execute(
                "INSERT INTO scalar_measurement (node_key_id, time_stamp, value) SELECT * FROM unnest(@ids, @times, @values)",
                ("ids", list.Select(item => item.NodeKeyId).ToArray()),
                ("times", list.Select(item => item.TimeStamp).ToArray()),
                ("values", list.Select(item => item.Value).ToArray()));
        }

        public int SaveMachineStateInDatabase(IConnection connection, IEnumerable<MachineStateEntity> machineStates)
        {
            return Insert(connection, "machine_state_measurement", machineStates);
        }

        public int SaveBinariesInDatabase(IConnection connection, IEnumerable<BinaryEntity> binaries)
        {
            return Insert(connection, "binary_measurement", binaries);
        }

        public void SaveDutsInDatabase(IConnection connection, IEnumerable<DutEntity> duts)
        {
            Insert(connection, "dut_measurement", duts);
        }

        public void SaveSpectrumsInDatabase(IConnection connection, IEnumerable<SpectrumEntity> spectrums)
        {
            Insert(connection, "spectrum_measurement", spectrums);
        }

        public void SaveSegsInDatabase(IConnection connection, IEnumerable<SegEntity> segs)
        {
            Insert(connection, "seg_measurement", segs);
        }

        /// <summary>
        /// Takes any NodeKeyBase sequence because IEnumerable&lt;T&gt; is covariant, so each entity
        /// type passes in unchanged.
        /// </summary>
        private static int Insert(IConnection connection, string table, IEnumerable<NodeKeyBase> items)
        {
            List<NodeKeyBase> list = items.ToList();
            // The table name is put into the SQL text rather than bound, and only the literal
            // names in this class reach it.
            return connection.Execute(
                $"INSERT INTO {table} (node_key_id, time_stamp) SELECT * FROM unnest(@ids, @times)",
                ("ids", list.Select(item => item.NodeKeyId).ToArray()),
                ("times", list.Select(item => item.TimeStamp).ToArray()));
        }
    }
}
