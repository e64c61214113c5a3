/*
 * Helpers shared by every test. They reset and query the ODBC test database, run Program.Main
 * in-process, and capture its console output. Reset is meant to run before a test so data from the
 * test before it cannot leak in.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ctw_maintenance.Tests
{
    /// <summary>
    /// The test database that setup.sh creates, reached by its DSN, and the program's entry.
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// The CTW_DSN environment variable overrides the default DSN.
        /// </summary>
        public static readonly string Dsn = Environment.GetEnvironmentVariable("CTW_DSN") ?? "ctw_test";

        public static string DataFile(string name)
        {
            // Data files are looked up in a "data" folder next to the test assembly.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        /// <summary>Empties every table, then runs the statements of the data files (each ends with ';' at the end of a line).</summary>
        public static void Reset(params string[] dataFiles)
        {
            using (var connection = Open())
            {
                var tables = new List<string>();
                // The table list is read in full before any TRUNCATE, because the reader must be
                // closed before the same connection runs other commands.
                using (var reader = new OdbcCommand("SHOW TABLES", connection).ExecuteReader())
                    while (reader.Read()) tables.Add(reader.GetString(0));
                foreach (string table in tables) new OdbcCommand("TRUNCATE TABLE " + table, connection).ExecuteNonQuery();
                foreach (string file in dataFiles)
                    foreach (string statement in Regex.Split(File.ReadAllText(DataFile(file)), ";\\s*\n").Where(s => s.Trim() != ""))
                        new OdbcCommand(statement, connection).ExecuteNonQuery();
            }
        }

        public static OdbcConnection Open()
        {
            var connection = new OdbcConnection("DSN=" + Dsn);
            connection.Open();
            return connection;
        }

        public static string Scalar(string sql)
        {
            // Convert.ToString turns a null or DBNull result into "", so a missing row compares as
            // an empty string.
            using (var connection = Open())
                return Convert.ToString(new OdbcCommand(sql, connection).ExecuteScalar());
        }

        public static void Execute(string sql)
        {
            using (var connection = Open())
                new OdbcCommand(sql, connection).ExecuteNonQuery();
        }

        /// <summary>Runs the action; gives what it printed.</summary>
        public static string Capture(Action action)
        {
            // Console.Out is restored in finally, so a throwing action does not leave later tests
            // writing into this StringWriter.
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }

        /// <summary>Runs Program.Main; gives its exit code and what it printed.</summary>
        public static int Run(out string output, params string[] args)
        {
            int result = 0;
            // The lambda assigns the exit code to the captured local, since Capture itself returns
            // only the text.
            output = Capture(() => result = Program.Main(args));
            return result;
        }
    }
}
