// Stand-in for the server's job layer (CTuner.net.Job_info, System_info, JT): a job, its master
// file, its job ticket values (TParameterValue), flags and file details, and the system
// parameters, all in the database. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Oris;
using Oris.Colors;
using Oris.ColorTunerWeb;

namespace CTuner.net
{
	public class Job_info
	{
		public Ctw_Job m_job;
		private Ctw_File m_file;

		public int id { get { return m_job.m_ID; } }
		public bool automatic_preview_enabled { get { return m_job.m_AutomaticPreview; } }
		public bool multi_page_preview_enabled { get { return m_job.m_MultiPagePreview; } }

		/// <summary>The job of a stored file; null without an error when the file belongs to no job.</summary>
		public static Job_info create_from_master_file(string p_filename, out string p_error_msg)
		{
			var file = DB.g_db_context.Files.find_single("WHERE Name = ?", out p_error_msg, p_filename);
			if (file == null) return null;
			var job = DB.g_db_context.Jobs.find_single("WHERE ID = ?", out p_error_msg, file.m_JobID);
			return job == null ? null : new Job_info { m_job = job, m_file = file };
		}

		public static Job_info create_with_id(int p_id, out string p_error_msg)
		{
			var job = DB.g_db_context.Jobs.find_single("WHERE ID = ?", out p_error_msg, p_id);
			if (job == null)
			{
				if (p_error_msg == null) p_error_msg = "Job " + p_id + " not found.";
				return null;
			}
			return new Job_info { m_job = job };
		}

		/// <summary>The stored file of the job whose name is the job's master file name.</summary>
		public Ctw_File get_master_job_file(out string p_error_msg)
		{
			var files = DB.g_db_context.Files.find_list("WHERE JobID = ?", out p_error_msg, id);
			if (files == null) return null;
			m_file = files.FirstOrDefault(f => Path.GetFileName(f.m_Name) == m_job.m_MasterFilename);
			if (m_file == null) p_error_msg = "Job " + id + " has no master file.";
			return m_file;
		}

		public string get_jobticket_param(string p_name, out string p_error_msg)
		{
			return DB.scalar("SELECT Value FROM TParameterValue WHERE JobID = ? AND Name = ?", out p_error_msg, id, p_name);
		}

		public void set_jobticket_param(string p_name, string p_value, out string p_error_msg)
		{
			DB.execute("REPLACE INTO TParameterValue (JobID, Name, Value) VALUES (?, ?, ?)", out p_error_msg, id, p_name, p_value);
		}

		public void set_flag(string p_name, string p_value)
		{
			string error_msg;
			DB.execute("REPLACE INTO TJobFlag (JobID, Name, Value) VALUES (?, ?, ?)", out error_msg, id, p_name, p_value);
		}

		/// <summary>Stores each detail of the file as a name and value row of the page.</summary>
		public bool set_detail_info(Dictionary<string, string> p_details, int p_page, out string p_error_msg)
		{
			p_error_msg = null;
			foreach (var detail in p_details)
			{
				DB.execute("REPLACE INTO TFileAttribData (FileID, Page, Name, Value, ModifyTime) VALUES (?, ?, ?, ?, NOW())",
					out p_error_msg, m_file.m_ID, p_page, detail.Key, detail.Value);
				if (p_error_msg != null) return false;
			}
			return true;
		}

		public bool set_file_preview(int p_page, int p_size_x, int p_size_y, byte[] p_data, out string p_error_msg)
		{
			return DB.execute("REPLACE INTO TFilePreview (FileID, Page, SizeX, SizeY, Data, PreviewTime) VALUES (?, ?, ?, ?, ?, NOW())",
				out p_error_msg, m_file.m_ID, p_page, p_size_x, p_size_y, p_data) >= 0;
		}

		/// <summary>
		/// The colour modifications of the ticket value CT60_PROOF_MODIFY_COLOR, by original
		/// separation: "ORIGINAL=TARGET" entries split by ';', the target either a colour info
		/// line ("name", visual) or a bare name such as OMIT or CMYK.
		/// </summary>
		public Dictionary<string, Pje_separation> modified_colors
		{
			get
			{
				string error_msg;
				var colors = new Dictionary<string, Pje_separation>();
				string value = get_jobticket_param("CT60_PROOF_MODIFY_COLOR", out error_msg);
				foreach (string entry in (value ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int i = entry.IndexOf('=');
					if (i < 0) continue;
					string target = entry.Substring(i + 1).Trim();
					colors[entry.Substring(0, i).Trim()] = Pje_separation.parse_color_info(target) ?? new Pje_separation { name = target };
				}
				return colors;
			}
		}
	}

	public class System_info
	{
		public static string get_system_parameter(string p_name, out string p_error_msg, bool p_required)
		{
			string value = DB.scalar("SELECT Value FROM TSystemParameter WHERE Name = ?", out p_error_msg, p_name);
			if (p_required && String.IsNullOrEmpty(value) && p_error_msg == null) p_error_msg = "System parameter " + p_name + " not set.";
			return value;
		}
	}

	public class JT
	{
		/// <summary>True when the job ticket value mail_events names one of the events (comma lists).</summary>
		public static bool is_email_notification_desired(string p_events, Job_info p_job_info, string p_error_msg)
		{
			string error_msg;
			var desired = (p_job_info.get_jobticket_param("mail_events", out error_msg) ?? "").Split(',').Select(e => e.Trim());
			return p_events.Split(',').Select(e => e.Trim()).Any(e => e != "" && desired.Contains(e));
		}

		/// <summary>Writes the modifications as COLOR=(001=(SEP,...),...) into the MODIFY qualifier.</summary>
		public static void set_param_color_modifications(Dictionary<string, Pje_separation> p_colors, Xml_node p_node)
		{
			var color_node = p_node.set_child("COLOR", null);
			int sepnum = 0;
			foreach (var color in p_colors)
			{
				var sep_node = color_node.set_child(String.Format("{0:D3}", ++sepnum), null);
				sep_node.set_child("SEP", null);
				string target = color.Value.name;
				bool omit = String.IsNullOrEmpty(target) || target == "OMIT" || target == "NONE";
				if (omit) sep_node.set_child("OMIT", null);
				else if (target == "CMYK") sep_node.set_child("CMYK", null);
				sep_node.set_child("SOURCE", "\"(" + color.Key + ")\"");
				if (!omit && target != "CMYK") sep_node.set_child("TARGET", "\"" + target + "\"");
			}
		}
	}
}
