/*
 * Thin helpers that run Npgsql commands against a plant connection. Query, Execute and Scalar all
 * build their command through Command, which casts the IConnection to Connection to reach its Db
 * and adds each name-value tuple as a parameter. ReadNodeKey turns four consecutive reader columns
 * into a NodeKey tagged with the connection's database name.
 */
namespace NorsaVex.CVM.Common.DataAccessLayer.Connector
{
    using System;
    using System.Collections.Generic;

    using NorsaVex.CVM.Common.DataAccessLayer.ConnectionManagement;
    using NorsaVex.CVM.Common.DataAccessLayer.Interfaces;
    using NorsaVex.CVM.Common.Domain;

    using Npgsql;

    /// <summary>
    /// Runs parameterised SQL on a <see cref="Connection"/>; a null value is sent as SQL NULL.
    /// </summary>
    internal static class SqlExtensions
    {
        /// <summary>
        /// Every row is read through the read delegate into the list before the reader and command
        /// are disposed, so read must copy what it needs and not keep the reader.
        /// </summary>
        internal static List<T> Query<T>(this IConnection connection, string sql, Func<NpgsqlDataReader, T> read, params (string Name, object Value)[] parameters)
        {
            var result = new List<T>();
            using (NpgsqlCommand command = Command(connection, sql, parameters))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(read(reader));
                }
            }

            return result;
        }

        internal static int Execute(this IConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using (NpgsqlCommand command = Command(connection, sql, parameters))
            {
                // Returns the affected-row count that the server reports.
                return command.ExecuteNonQuery();
            }
        }

        internal static object Scalar(this IConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using (NpgsqlCommand command = Command(connection, sql, parameters))
            {
                // The result is null when no row comes back; a NULL first column comes back as
                // DBNull.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Reads id, node_id, setup_no and machine_state from the columns starting at <paramref name="first"/>.
        /// </summary>
        internal static NodeKey ReadNodeKey(this IConnection connection, NpgsqlDataReader reader, int first)
        {
            // With first = 2, columns 2 to 5 give Id, NodeId, SetupNo and MachineState; Server is
            // left unset.
            return new NodeKey
                       {
                           Database = ((Connection)connection).DatabaseName,
                           Id = reader.GetInt32(first),
                           NodeId = reader.GetInt32(first + 1),
                           SetupNo = reader.GetInt32(first + 2),
                           MachineState = reader.GetInt32(first + 3)
                       };
        }

        private static NpgsqlCommand Command(IConnection connection, string sql, (string Name, object Value)[] parameters)
        {
            // An IConnection that is not a Connection throws InvalidCastException here.
            var command = new NpgsqlCommand(sql, ((Connection)connection).Db);
            foreach ((string name, object value) in parameters)
            {
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }

            return command;
        }
    }
}
