// Stand-in for the server's Oris base library: program execution, number parsing, separation
// info, the message catalogue and e-mail. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Oris
{
	public class Xqt_program
	{
		/// <summary>Runs the program with one argument string; gives its exit code, -1 when it cannot start.</summary>
		public static int execute(string p_program, string p_arguments, string p_work_dir, out string p_stdout, out string p_stderr)
		{
			var info = new ProcessStartInfo(p_program, p_arguments)
			{
				WorkingDirectory = p_work_dir,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			try
			{
				using (var process = Process.Start(info))
				{
					var stderr = process.StandardError.ReadToEndAsync();
					p_stdout = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					p_stderr = stderr.Result;
					return process.ExitCode;
				}
			}
			catch (Exception e)
			{
				p_stdout = "";
				p_stderr = e.Message;
				return -1;
			}
		}
	}

	public class Basics
	{
		/// <summary>A number with a dot as decimal mark; 0 when the text is none.</summary>
		public static float dds_parse_float(string p_text)
		{
			float value;
			return float.TryParse(p_text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
		}
	}

	/// <summary>
	/// The server's message catalogue. Its texts are not here: messages/LANGUAGE.txt gives each
	/// message number a format made of the number and the arguments that its callers pass.
	/// </summary>
	public class Messages
	{
		private static Dictionary<int, string> m_messages = new Dictionary<int, string>();

		/// <summary>Loads the language (default enu); a language without a file is reported and enu is loaded.</summary>
		public static void load_msg_dll(string p_dll_path, string p_language, ref string p_error_msg)
		{
			string language = String.IsNullOrEmpty(p_language) ? "enu" : p_language;
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "messages", language + ".txt");
			if (!File.Exists(file))
			{
				p_error_msg = "No messages for language '" + language + "'.";
				file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "messages", "enu.txt");
			}
			m_messages.Clear();
			foreach (string line in File.ReadAllLines(file))
			{
				int tab = line.IndexOf('\t');
				if (tab > 0) m_messages[int.Parse(line.Substring(0, tab), CultureInfo.InvariantCulture)] = line.Substring(tab + 1);
			}
		}

		public static string get_message(int p_id)
		{
			string format;
			return m_messages.TryGetValue(p_id, out format) ? format : "[" + p_id + "]";
		}
	}

	public class Mail
	{
		/// <summary>
		/// Sends the message through the SMTP server, authenticating when a user is given. Gives
		/// null on success, else the error; the log text tells what the server answered.
		/// </summary>
		public static string send_email(string p_server, int p_port, string p_user, string p_password,
			string p_sender_addr, string p_sender_name, string p_recipient,
			string p_unused1, string p_unused2, string p_unused3, string p_unused4, string p_unused5,
			string p_subject, string p_body, out string p_log)
		{
			try
			{
				using (var client = new SmtpClient(p_server, p_port))
				using (var message = new MailMessage { From = new MailAddress(p_sender_addr, p_sender_name), Subject = p_subject, Body = p_body })
				{
					if (!String.IsNullOrEmpty(p_user)) client.Credentials = new NetworkCredential(p_user, p_password);
					message.To.Add(p_recipient);
					client.Send(message);
				}
				p_log = "Mail sent to " + p_recipient + ".";
				return null;
			}
			catch (Exception e)
			{
				p_log = e.Message;
				for (var inner = e.InnerException; inner != null; inner = inner.InnerException) p_log += " " + inner.Message;
				return e.Message;
			}
		}
	}
}

namespace Oris.Colors
{
	public class Pje_separation
	{
		public string name;
		public string visual;

		/// <summary>Parses a separation line "NAME", VISUAL; null for a line of another form.</summary>
		public static Pje_separation parse_color_info(string p_line)
		{
			var match = Regex.Match(p_line, "^\"([^\"]+)\",\\s*(.+)$");
			return match.Success ? new Pje_separation { name = match.Groups[1].Value, visual = match.Groups[2].Value.Trim() } : null;
		}
	}
}
