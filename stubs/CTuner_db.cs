// Stand-in for the server's database layer (CTuner.net.DB and its table context): the tables that
// src/ reads and writes, as records whose m_X fields are the columns X. Only the members that src/
// calls; the where clauses come from the callers, values of new SQL go in as ODBC parameters.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Dorvotro.DB_interface;
using Oris.Certification;
using Oris.ColorTunerWeb;

namespace CTuner.DB
{
	public class Db_table<T> where T : new()
	{
		private readonly string m_table;

		public Db_table(string p_table)
		{
			m_table = p_table;
		}

		public T find_single(string p_where, out string p_error_msg, params object[] p_values)
		{
			var list = find_list(p_where + " LIMIT 1", out p_error_msg, p_values);
			return list != null && list.Count > 0 ? list[0] : default(T);
		}

		/// <summary>Gives null and the error when the query fails.</summary>
		public List<T> find_list(string p_where, out string p_error_msg, params object[] p_values)
		{
			p_error_msg = null;
			try
			{
				var list = new List<T>();
				using (var reader = CTuner.net.DB.command("SELECT * FROM " + m_table + " " + p_where, p_values).ExecuteReader())
				{
					while (reader.Read())
					{
						var record = new T();
						for (int i = 0; i < reader.FieldCount; i++)
						{
							var field = typeof(T).GetField("m_" + reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
							if (field == null || reader.IsDBNull(i)) continue;
							var type = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
							var value = reader.GetValue(i);
							field.SetValue(record, type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
						}
						list.Add(record);
					}
				}
				return list;
			}
			catch (Exception e)
			{
				p_error_msg = e.Message;
				return null;
			}
		}

		/// <summary>Inserts every field of the record; a row with the same unique key is left alone.</summary>
		public void insert_ignore_record(T p_record, out string p_error_msg)
		{
			var fields = typeof(T).GetFields().Where(f => f.Name != "m_ID").ToArray();
			string sql = "INSERT IGNORE INTO " + m_table + " (" + String.Join(",", fields.Select(f => f.Name.Substring(2)))
				+ ") VALUES (" + String.Join(",", fields.Select(f => "?")) + ")";
			CTuner.net.DB.execute(sql, out p_error_msg, fields.Select(f => f.GetValue(p_record)).ToArray());
		}

		public void delete_record_with_where_clause(string p_where, out string p_error_msg)
		{
			CTuner.net.DB.execute("DELETE FROM " + m_table + " " + p_where, out p_error_msg);
		}
	}
}

namespace CTuner.net
{
	public class DB
	{
		private static OdbcConnection m_connection;
		public static Db_context g_db_context = new Db_context();

		/// <summary>Opens the database by DSN. A failure shows in the errors of the calls that follow.</summary>
		public static void init_db(string p_dsn)
		{
			m_connection = new OdbcConnection("DSN=" + p_dsn);
			try
			{
				m_connection.Open();
			}
			catch (OdbcException)
			{
			}
		}

		public static string db_quote(string p_value)
		{
			return p_value == null ? "NULL" : "'" + Lynx_odbc_intf_base.Quote(p_value) + "'";
		}

		/// <summary>Escapes the LIKE wildcards % and _ of the value, then turns * into %.</summary>
		public static string db_quote_for_like(string p_value)
		{
			return p_value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("*", "%");
		}

		public static string db_quote_datetime(DateTime? p_value)
		{
			return p_value == null ? "NULL" : "'" + p_value.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
		}

		public static OdbcCommand command(string p_sql, params object[] p_values)
		{
			var command = new OdbcCommand(p_sql, m_connection);
			foreach (object value in p_values)
			{
				command.Parameters.AddWithValue("?", value ?? DBNull.Value);
			}
			return command;
		}

		/// <summary>Runs a statement; gives the rows affected, or -1 with the error.</summary>
		public static int execute(string p_sql, out string p_error_msg, params object[] p_values)
		{
			p_error_msg = null;
			try
			{
				return command(p_sql, p_values).ExecuteNonQuery();
			}
			catch (Exception e)
			{
				p_error_msg = e.Message;
				return -1;
			}
		}

		/// <summary>The first column of the first row as text, null when there is no row.</summary>
		public static string scalar(string p_sql, out string p_error_msg, params object[] p_values)
		{
			p_error_msg = null;
			try
			{
				object value = command(p_sql, p_values).ExecuteScalar();
				return value == null || value == DBNull.Value ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				p_error_msg = e.Message;
				return null;
			}
		}
	}

	public class Db_context
	{
		public CTuner.DB.Db_table<Ctw_Job> Jobs = new CTuner.DB.Db_table<Ctw_Job>("TJob");
		public CTuner.DB.Db_table<Ctw_File> Files = new CTuner.DB.Db_table<Ctw_File>("TFile");
		public CTuner.DB.Db_table<Ctw_FileAttribData> FileAttribDatas = new CTuner.DB.Db_table<Ctw_FileAttribData>("TFileAttribData");
		public CTuner.DB.Db_table<Ctw_FilePreview> FilePreviews = new CTuner.DB.Db_table<Ctw_FilePreview>("TFilePreview");
		public CTuner.DB.Db_table<Ctw_FileColorSeparation> FileColorSeparations = new CTuner.DB.Db_table<Ctw_FileColorSeparation>("TFileColorSeparation");
		public CTuner.DB.Db_table<NDLG_CPPrintObject> PrintObjects = new CTuner.DB.Db_table<NDLG_CPPrintObject>("TPrintObject");
	}
}

namespace Oris.ColorTunerWeb
{
	public class Ctw_Job
	{
		public int m_ID;
		public string m_MasterFilename;
		public bool m_AutomaticPreview;
		public bool m_MultiPagePreview;
	}

	public class Ctw_File
	{
		public int m_ID;
		public int m_JobID;
		public string m_Name;
		public DateTime? m_ModDetectTime;
		/// <summary>A file is persisted under its name.</summary>
		public string m_PersistAsFilename { get { return m_Name; } }
	}

	public class Ctw_FileAttribData
	{
		public int m_FileID;
		public int m_Page;
		public string m_Name;
		public string m_Value;
		public DateTime? m_ModifyTime;
	}

	public class Ctw_FilePreview
	{
		public int m_FileID;
		public int m_Page;
		public int m_SizeX;
		public int m_SizeY;
		public byte[] m_Data;
		public DateTime? m_PreviewTime;
	}

	public class Ctw_FileColorSeparation
	{
		public int m_FileID;
		public int m_Page;
		public string m_SeparationName;
		public string m_SeparationVisual;
	}
}

namespace Oris.Certification
{
	public class NDLG_CPPrintObject
	{
		public int m_ID;
		public string m_Name;
		public string m_ProofSupplierName;
	}
}
