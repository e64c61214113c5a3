/*
 * Runs the add_dsn command through TestDatabase.Run, then opens the new ODBC data source and reads
 * a workflow type name, which proves the source reaches the seeded ctw_test database. A second
 * case gives an empty name and expects exit code 1 with the installer's message.
 */
using System.Data.Odbc;
using System.Diagnostics;
using Xunit;

namespace Ctw_maintenance.Tests
{
    public class AddDsnTests
    {
        /// <summary>
        /// Only the name, user and password vary; server, port and database stay fixed, so every
        /// created source points at ctw_test on localhost port 3306.
        /// </summary>
        private static int AddDsn(string dsn, out string output, string user = "ctw", string password = "ctw")
        {
            return TestDatabase.Run(out output, "add_dsn", "--dsn", dsn, "--description", "added by a test", "--server", "localhost",
                "--port", "3306", "--database", "ctw_test", "--user", user, "--password", password);
        }

        [Fact]
        public void AddDsnCreatesADataSourceThatConnects()
        {
            // The queries below expect this seed to hold a TWorkflowType row with ID 1 named Proof
            // queue.
            TestDatabase.Reset("workflow.sql");
            string output;
            Assert.Equal(0, AddDsn("ctw_test_added", out output));
            Assert.Contains("DSN ctw_test_added created.", output);
            using (var connection = new OdbcConnection("DSN=ctw_test_added"))
            {
                connection.Open();
                Assert.Equal("Proof queue", new OdbcCommand("SELECT Name FROM TWorkflowType WHERE ID = 1", connection).ExecuteScalar());
            }

            // a password that holds a ';' reaches the data source whole
            Process.Start("mysql", "-e \"CREATE USER IF NOT EXISTS 'ctw_semicolon'@'localhost' IDENTIFIED BY 'pass;word';"
                + " GRANT SELECT ON ctw_test.* TO 'ctw_semicolon'@'localhost'\"").WaitForExit();
            // The user created by the mysql call above has only SELECT on ctw_test, which is all
            // the query at the end needs.
            Assert.Equal(0, AddDsn("ctw_test_semicolon", out output, "ctw_semicolon", "pass;word"));
            using (var connection = new OdbcConnection("DSN=ctw_test_semicolon"))
            {
                connection.Open();
                Assert.Equal("Proof queue", new OdbcCommand("SELECT Name FROM TWorkflowType WHERE ID = 1", connection).ExecuteScalar());
            }
        }

        [Fact]
        public void AddDsnWithoutANameReportsTheInstallerError()
        {
            string output;
            // An empty name must give exit code 1 and the installer's text, which quotes the empty
            // DSN= value.
            Assert.Equal(1, AddDsn("", out output));
            Assert.Contains("No data source name given (DSN=).", output);
        }
    }
}
