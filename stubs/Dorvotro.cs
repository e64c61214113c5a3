// Stand-in for the server's Dorvotro libraries: the workflow type record, its enum metadata and
// the quoting of values for MySQL string literals. Only the members that src/ calls.
using System;
using System.Reflection;

namespace Dorvotro.ColorTunerWeb
{
	/// <summary>Flags of a workflow type, stored as text in TWorkflowType.Options.</summary>
	[Flags]
	public enum Workflow_type_options : uint
	{
	}

	public class Ctw_WorkflowType
	{
		public int m_ID;
		public string m_InternalName;
		public string m_Name;
		public string m_Description;
		public string m_WorkflowClass;
		public string m_TaskRequireHost;
		public Workflow_type_options m_Options { get; set; }
		public string m_JobTrackingDSN;
		public int? m_WorkflowStartNodeID;
		public int? m_Delete_Success_AfterSeconds;
		public int? m_Delete_Error_AfterSeconds;
		public uint? m_MaxTasksTotalCount;
		public uint? m_MaxTasksPerJobCount;
		public uint m_MaxServerHog;
	}
}

namespace Dorvotro.DB_interface
{
	public class Property_info
	{
		private PropertyInfo m_property;

		public static Property_info create_from_property(PropertyInfo p_property)
		{
			return new Property_info { m_property = p_property };
		}

		/// <summary>Sets the enum property from its text: flag names or a number, empty for none.
		/// Text that names no flag throws.</summary>
		public void set_enum_value(object p_record, string p_value)
		{
			object value = String.IsNullOrEmpty(p_value) ? Enum.ToObject(m_property.PropertyType, 0)
				: Enum.Parse(m_property.PropertyType, p_value, true);
			m_property.SetValue(p_record, value);
		}
	}

	public class Dorvotro_db_context
	{
		/// <summary>The inverse of Property_info.set_enum_value: no flag gives the empty text.</summary>
		public static string enum_flags_to_string(Enum p_value)
		{
			return Convert.ToUInt64(p_value) == 0 ? "" : p_value.ToString();
		}
	}

	public class Lynx_odbc_intf_base
	{
		/// <summary>Escapes a value for use inside a quoted MySQL string literal.</summary>
		public static string Quote(string p_value)
		{
			return p_value.Replace("\\", "\\\\").Replace("'", "\\'");
		}
	}
}
