using System;
using System.Data.Odbc;
using System.Text;

namespace Ctw_maintenance
{
    /// <summary>
    /// The database of the workflow commands: one ODBC connection by DSN for every statement of a
    /// run, so LAST_INSERT_ID() answers for the insert before it. A failing statement appends its
    /// message to errorMsg instead of throwing.
    /// </summary>
    public class CtwMaintenanceDbInterface
    {
        private readonly OdbcConnection connection;
        private readonly StringBuilder errorMsg;

        public CtwMaintenanceDbInterface(string dsn, StringBuilder errorMsg)
        {
            this.errorMsg = errorMsg;
            connection = new OdbcConnection("DSN=" + dsn);
            try
            {
                connection.Open();
            }
            catch (OdbcException e)
            {
                errorMsg.AppendLine(e.Message);
            }
        }

        /// <summary>
        /// On failure the reader has no rows.
        /// </summary>
        public OdbcDataReader ExecuteQuery(string query)
        {
            try
            {
                return new OdbcCommand(query, connection).ExecuteReader();
            }
            catch (Exception e)
            {
                errorMsg.AppendLine(e.Message);
                return new OdbcCommand("SELECT NULL LIMIT 0", connection).ExecuteReader();
            }
        }

        /// <summary>
        /// Returns the number of rows affected, 0 on failure.
        /// </summary>
        public int ExecuteNonQuery(string query)
        {
            try
            {
                return new OdbcCommand(query, connection).ExecuteNonQuery();
            }
            catch (Exception e)
            {
                errorMsg.AppendLine(e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a string, null when there is no row.
        /// </summary>
        public string ExecuteScalar(string query)
        {
            try
            {
                object value = new OdbcCommand(query, connection).ExecuteScalar();
                return value == null ? null : value.ToString();
            }
            catch (Exception e)
            {
                errorMsg.AppendLine(e.Message);
                return null;
            }
        }
    }
}
