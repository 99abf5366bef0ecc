/*
 * Gives the tests direct access to the staging database the migration program uses: rebuild it,
 * run SQL, insert rows and read results back. Every public call opens its own connection and
 * disposes it before returning, so no state is held between calls and each call sees whatever the
 * last program run left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySqlConnector;

namespace IncidentReporter.Migrations.Tests
{
    /// <summary>
    /// The test side of telmevo_staging on the MariaDB stand-in that db/start.sh starts: the same
    /// server and credentials as the program's connection string.
    /// </summary>
    internal static class Db
    {
        /// <summary>
        /// Names no database, so it can connect while telmevo_staging is absent; StagingConnection
        /// adds the database for every other call.
        /// </summary>
        private const string ServerConnection = "Server=localhost;Port=3307;Uid=root;Pwd=<password>;";
        private const string StagingConnection = ServerConnection + "Database=telmevo_staging;";

        /// <summary>
        /// Walks up from the test output directory, parent by parent, and returns the first
        /// existing copy of relativePath. Reaching the file system root without a match throws
        /// FileNotFoundException.
        /// </summary>
        public static string RepositoryFile(string relativePath)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, relativePath);
                if (File.Exists(candidate)) return candidate;
            }
            throw new FileNotFoundException(relativePath);
        }

        /// <summary>Drops telmevo_staging and creates it anew, from db/baseline.sql when asked.</summary>
        public static void Recreate(bool withBaseline)
        {
            // A connection whose database does not exist cannot open, so the drop and create go
            // through the server-level connection.
            using (var connection = new MySqlConnection(ServerConnection))
            {
                connection.Open();
                Execute(connection, "DROP DATABASE IF EXISTS telmevo_staging; CREATE DATABASE telmevo_staging;");
            }
            // The whole baseline file is sent as one command over a staging connection, as a batch
            // of many statements.
            if (withBaseline) Execute(File.ReadAllText(RepositoryFile("db/baseline.sql")));
        }

        public static int Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open();
            return Execute(connection, sql, parameters);
        }

        /// <summary>
        /// Inserts one row, its columns and values taken from a dictionary or from the properties of
        /// an object, and returns its id.
        /// </summary>
        public static long Insert(string table, object row)
        {
            // A dictionary is used as given; any other object is read by reflection. For example,
            // new { name = "Plant" } gives INSERT INTO t (name) VALUES (@name). Table and property
            // names go into the SQL text as they are, so they must be valid identifiers.
            var values = row as IDictionary<string, object> ??
                row.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(row));
            var sql = $"INSERT INTO {table} ({string.Join(", ", values.Keys)}) " +
                $"VALUES ({string.Join(", ", values.Keys.Select(name => "@" + name))}); SELECT LAST_INSERT_ID();";
            // Nulls become DBNull so they are sent as SQL NULL. LAST_INSERT_ID() runs on the same
            // connection as the insert, which is why it returns this row's id.
            return Convert.ToInt64(Scalar(sql, values.Select(pair => ("@" + pair.Key, pair.Value ?? DBNull.Value)).ToArray()));
        }

        public static object Scalar(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open();
            using var command = Command(connection, sql, parameters);
            var value = command.ExecuteScalar();
            // A DBNull result comes back as null, so callers need to test only for null.
            return value is DBNull ? null : value;
        }

        public static List<object[]> Rows(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open();
            using var command = Command(connection, sql, parameters);
            using var reader = command.ExecuteReader();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                // Same mapping per cell, which lets callers cast columns straight to nullable
                // types such as DateTime?.
                for (var i = 0; i < row.Length; i++) if (row[i] is DBNull) row[i] = null;
                rows.Add(row);
            }
            return rows;
        }

        private static MySqlConnection Open()
        {
            // Returned open; the caller disposes it with using.
            var connection = new MySqlConnection(StagingConnection);
            connection.Open();
            return connection;
        }

        private static int Execute(MySqlConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using var command = Command(connection, sql, parameters);
            return command.ExecuteNonQuery();
        }

        private static MySqlCommand Command(MySqlConnection connection, string sql, (string Name, object Value)[] parameters)
        {
            var command = new MySqlCommand(sql, connection);
            // AddWithValue infers each parameter's database type from its value.
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            return command;
        }
    }
}
