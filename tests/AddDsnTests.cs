using System.Data.Odbc;
using Xunit;

namespace Ctw_maintenance.Tests
{
    public class AddDsnTests
    {
        private static int AddDsn(string dsn, out string output)
        {
            return TestDatabase.Run(out output, "add_dsn", "--dsn", dsn, "--description", "added by a test", "--server", "localhost",
                "--port", "3306", "--database", "ctw_test", "--user", "ctw", "--password", "ctw");
        }

        [Fact]
        public void AddDsnCreatesADataSourceThatConnects()
        {
            TestDatabase.Reset("workflow.sql");
            string output;
            Assert.Equal(0, AddDsn("ctw_test_added", out output));
            Assert.Contains("DSN ctw_test_added created.", output);
            using (var connection = new OdbcConnection("DSN=ctw_test_added"))
            {
                connection.Open();
                Assert.Equal("Proof queue", new OdbcCommand("SELECT Name FROM TWorkflowType WHERE ID = 1", connection).ExecuteScalar());
            }
        }

        [Fact]
        public void AddDsnWithoutANameReportsTheInstallerError()
        {
            string output;
            Assert.Equal(1, AddDsn("", out output));
            Assert.Contains("No data source name given (DSN=).", output);
        }
    }
}
