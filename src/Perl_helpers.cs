/*
 * Command-line helpers that each take an argument array whose first entry is the executable, do
 * one maintenance task against the job database, and return 0 for success or a nonzero code, with
 * log text passed back through an out string. The email entry points all lead into one routine
 * that resolves recipient, sender and SMTP settings from the job ticket and the system parameters
 * before calling Oris.Mail. The CLI entry point reads proof settings from a job's ticket, edits
 * the parsed print CLI and writes the result to a file. Thumbnail and deep zoom work is done by
 * two nested classes that parse their own options, open the database named by --dsn and run
 * auto.exe for each image. Every entry point that touches jobs calls CTuner.net.DB.init_db before
 * looking a job up.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using CTuner;
using CTuner.net;
using Oris;
using Oris.Colors;


namespace Ctw_maintenance
{
	/// <summary>
	/// Static entry points that each receive the raw argument array with the executable at index 0,
	/// so real parameters start at index 1; the out string carries the log or error text for the
	/// caller.
	/// </summary>
	public class Perl_helpers
	{
		/// <summary>
		/// Compared with the results of Vms_cli.present; when a qualifier's result equals this
		/// value, the job ticket settings are written into that qualifier in place of the parsed
		/// ones.
		/// </summary>
		private const int MSG_FLAG_ISDEFAULT = 261401;

		/// <summary>
		/// This function sends an email of a notification event. It adds
		/// additional information on the job if the job ID is provided.
		/// It is used by Oris.Notification_event
		/// </summary>
		/// <param name="p_args">The arguments including the executable as first.</param>
		/// <param name="p_return_msg">The error or log text.</param>
		/// <returns>
		///  0: Successful - send message to log file by message code.\n
		///  1: Error      - send message to log file by message code.
		/// </returns>
		/// <remarks>
		/// ********* subroutines.pl legacy code *********
		/// </remarks>

		public static int pl_sub_send_notification_email(string[] p_args, out string p_return_msg)
		{
			// Ten entries are needed because index 9 is read: the executable, then event tag,
			// sender, recipient, host name, event type, event time, language, job id and DSN.
			if (p_args.Length <= 9)
			{
				p_return_msg = "Wrong number of parameters (should be 9) to pl_sub_send_notification_email";
				return 1;
			}
			string event_tag = p_args[1];
			string sender = p_args[2];
			string event_recipient = p_args[3];
			string hostname = p_args[4];
			string event_type = p_args[5];
			string event_time = p_args[6];
			string language = p_args[7];
			string job_id = p_args[8];
			string dsn = p_args[9];

			string errmsg = null;
			// Loads messages for the given language so that every get_message call below returns
			// text in that language; a load error only lands in errmsg and is not checked.
			Oris.Messages.load_msg_dll(null, language, ref errmsg);

			// localize the event type value
			//	thus "msg_event_print_end_success_oris" =>
			//	"Print job is finished successfully" or whatever

			string description_local = null;
			// The tag is matched by substring, not equality, and the first matching folder kind
			// wins; description_local stays null when none match and is only used by the three
			// job_copied cases below, where it fills the {0} slot of their format.
			if (event_tag.IndexOf("copied_to_error_folder") >= 0)
			{
				description_local = Oris.Messages.get_message(135299283);
			}
			else if (event_tag.IndexOf("copied_to_success_folder") >= 0)
			{
				description_local = Oris.Messages.get_message(135299291);
			}
			else if (event_tag.IndexOf("copied_to_output_folder") >= 0)
			{
				description_local = Oris.Messages.get_message(135299299);
			}

			// Known event type keys are replaced by their localized text; any other value falls
			// through unchanged and appears as is in the mail body.
			switch (event_type)
			{
				case "msg_event_added_to_scatterq_error":
					event_type = Oris.Messages.get_message(135299163);
					break;
				case "msg_event_print_end_error_ct60":
					event_type = Oris.Messages.get_message(135299139);
					break;
				case "msg_event_added_to_scatterq_warning":
					event_type = Oris.Messages.get_message(135299155);
					break;
				case "msg_event_print_end_warning_ct60":
					event_type = Oris.Messages.get_message(135299131);
					break;
				case "msg_event_added_to_scatterq_success":
					event_type = Oris.Messages.get_message(135299147);
					break;
				case "msg_event_print_end_success_ct60":
					event_type = Oris.Messages.get_message(135299123);
					break;
				case "msg_event_print_begin_ct60":
					event_type = Oris.Messages.get_message(135299115);
					break;

				case "msg_event_certification_requested_error":
					event_type = Oris.Messages.get_message(135299171);
					break;
				case "msg_event_certification_requested_warning":
					event_type = Oris.Messages.get_message(135299179);
					break;
				case "msg_event_certification_requested_success":
					event_type = Oris.Messages.get_message(135299187);
					break;

				case "msg_event_softproof_begin":
					event_type = Oris.Messages.get_message(135299195);
					break;
				case "msg_event_print_begin_oris":
					event_type = Oris.Messages.get_message(135299227);
					break;


				case "msg_event_softproof_end_error":
					event_type = Oris.Messages.get_message(135299203);
					break;
				case "msg_event_print_end_error_oris":
					event_type = Oris.Messages.get_message(135299235);
					break;
				case "msg_event_softproof_end_warning":
					event_type = Oris.Messages.get_message(135299211);
					break;
				case "msg_event_softproof_end_success":
					event_type = Oris.Messages.get_message(135299219);
					break;
				case "msg_event_print_end_warning_oris":
					event_type = Oris.Messages.get_message(135299243);
					break;
				case "msg_event_print_end_success_oris":
					event_type = Oris.Messages.get_message(135299251);
					break;

				case "msg_event_job_copied_warning":
					event_type = string.Format(Oris.Messages.get_message(135299259), description_local);
					break;
				case "msg_event_job_copied_success":
					event_type = string.Format(Oris.Messages.get_message(135299267), description_local);
					break;
				case "msg_event_job_copied_error":
					event_type = string.Format(Oris.Messages.get_message(135299275), description_local);
					break;
			}

			// The subject is built from the plain, not HTML-encoded, job info text; for recipient
			// 'Ops' it reads 'Ops, ' followed by the host message formatted with the host name.
			string jobinfo_local = String.Format(Oris.Messages.get_message(135299099), hostname);
			string subject = event_recipient + ", " + jobinfo_local;

			// Encoding happens after the subject is built, so only the values inserted into the
			// body templates are encoded; the subject keeps the raw text.
			jobinfo_local = System.Net.WebUtility.HtmlEncode(jobinfo_local);
			hostname = System.Net.WebUtility.HtmlEncode(hostname);
			event_type = System.Net.WebUtility.HtmlEncode(event_type);

			int message_id;
			// Reconstruct begin or end tags select a different body template; both templates
			// receive host name, event type and event time as {0}, {1} and {2}.
			if (event_tag.IndexOf("reconstruct_end") >= 0 || event_tag.IndexOf("reconstruct_begin") >= 0)
			{
				message_id = 135299315;
			}
			else
			{
				message_id = 135299307;
			}
			string content = string.Format(Oris.Messages.get_message(message_id), hostname, event_type, event_time);
			// The event text is then wrapped in an outer template, with the encoded job info as
			// {0} and the event body as {1}.
			content = String.Format(Oris.Messages.get_message(135299107), jobinfo_local, content);

			// A null events list skips the per-job notification check in the seven-argument
			// overload, so mail goes out whenever the job is found and the mail settings resolve;
			// p_args[2] is the value passed as p_to and the built subject as p_subject.
			return pl_sub_send_email_logged(null, content, sender, subject, dsn, job_id, out p_return_msg);

		}


		/// <summary>
		/// This function sends an email. It builds a subject line with the job's id.
		/// Originally this was implemented in Perl and called the CTuner utility.
		/// </summary>
		/// <param name="p_args">The arguments including the executable as first.</param>
		/// <param name="p_return_msg">The error or log text.</param>
		/// <returns>
		///  0: Successful - send message to log file by message code.\n
		///  1: Error      - send message to log file by message code.
		/// </returns>
		/// <remarks>
		/// ********* subroutines.pl legacy code *********
		/// </remarks>

		public static int pl_sub_send_email_logged(string[] p_args, out string p_return_msg)
		{
			// Messages are loaded with a null language before the argument check, so the overload
			// called below can fetch its result texts.
			string errmsg = null;
			Oris.Messages.load_msg_dll(null, null, ref errmsg);
			if (p_args.Length <= 5)
			{
				p_return_msg = "Wrong number of parameters (should be 5) to pl_sub_send_email_logged";
				return 1;
			}
			string p_to = p_args[1];
			string p_sender = p_args[2];
			string p_msg = p_args[3];
			string p_job_id = p_args[4];
			string p_dsn = p_args[5];
			// p_args[1] is passed as p_to and p_args[2] as the subject; the null events list means
			// no notification check, and the return code and text come straight from that
			// overload.
			return pl_sub_send_email_logged(null, p_msg, p_to, p_sender, p_dsn, p_job_id, out p_return_msg);
		}


		/// <summary>
		/// This function sends an email. It builds a subject line with the job's id.
		/// Originally this was implemented in Perl and called the CTuner utility.
		/// This version doesn't log any event to the error log file.
		/// </summary>
		/// <param name="p_args">The arguments including the executable as first.</param>
		/// <param name="p_error_msg">The error or log text.</param>
		/// <param name="p_log_message">This is the succeeding log text to be sent to the Oris error log.</param>
		/// <returns>
		///  0: Successful - send message to log file by message code.\n
		///  1: Error      - send message to log file by message code.
		/// </returns>
		/// <remarks>
		/// ********* subroutines.pl legacy code *********
		/// </remarks>

		public static int pl_sub_send_email(string[] p_args, out string p_error_msg, out string p_log_message)
		{
			// Unlike the logged variant, this one needs the job to exist: a missing or non-numeric
			// job id returns 1, with p_error_msg left as get_job_info set it.
			p_log_message = null;
			string errmsg = null;
			Oris.Messages.load_msg_dll(null, null, ref errmsg);
			if (p_args.Length <= 5)
			{
				p_error_msg = "Wrong number of parameters (should be 5) to pl_sub_send_email";
				p_log_message = null;
				return 1;
			}
			string p_to = p_args[1];
			string p_sender = p_args[2];
			string p_msg = p_args[3];
			string p_job_id = p_args[4];
			// The DSN at p_args[5] has to be opened before get_job_info, which looks the job up in
			// that database.
			CTuner.net.DB.init_db(p_args[5]);
			Job_info job_info = get_job_info(p_job_id, out p_error_msg);
			if (job_info == null)
			{
				return 1;
			}
			// p_args[2] becomes the subject of the core send routine; its error and log texts are
			// handed straight back to the caller.
			if (!pl_sub_send_email(p_msg, p_to, p_sender, job_info, out p_error_msg, out p_log_message))
			{
				return 1;
			};

			return 0;
		}

		/// <summary>
		/// Turns a job id string into a Job_info. Text that does not parse as an int and the value
		/// 0 both give null with p_error_msg null, so '12a' and '0' behave the same; otherwise the
		/// result and error text of Job_info.create_with_id are returned.
		/// </summary>
		private static Job_info get_job_info(string p_job_id, out string p_error_msg)
		{
			p_error_msg = null;
			int job_id = 0;
			int.TryParse(p_job_id, out job_id);
			if (job_id == 0)
			{
				return null;
			}
			return Job_info.create_with_id(job_id, out p_error_msg);
		}

		// used for communication with vmc and called by "pl_sub_send_notification_email"
		public static int pl_sub_send_email_logged(string p_events_now, string p_msg, string p_to,
			string p_subject, string p_dsn, string p_job_id, out string p_return_msg)
		{
			p_return_msg = null;
			string errmsg;
			string log_msg = null;
			// Opens the database named by p_dsn before the job lookup; a job that cannot be found
			// is not fatal yet, its error text is kept in log_msg for the warning returned at the
			// end.
			CTuner.net.DB.init_db(p_dsn);
			var job_info = get_job_info(p_job_id, out errmsg);
			if (job_info == null)
			{
				log_msg = errmsg;
			}
			// With a non-null events list and a known job, the job's notification setting is
			// consulted first; when no mail is wanted the method returns 0 without sending and
			// with p_return_msg still null.
			if (job_info != null && p_events_now != null && !CTuner.net.JT.is_email_notification_desired(
				p_events_now, job_info, null))
			{
				return 0;
			}
			// Sending is only tried when the job exists; success returns 0 with an -ORIS-I text
			// formatted from subject and recipient, and any failure, including a missing job,
			// falls through to the -ORIS-W text built from log_msg.
			if (job_info != null && pl_sub_send_email(p_msg, p_to, p_subject, job_info, out errmsg, out log_msg))
			{
				var msg = Oris.Messages.get_message(135299091);
				p_return_msg = "-ORIS-I, " + String.Format(msg, p_subject, p_to);
				return 0;
			}
			var msg2 = Oris.Messages.get_message(135299080);
			p_return_msg = "-ORIS-W, " + string.Format(msg2, log_msg);
			return 1;
		}
		/// <summary>
		/// This function sends an email to CTT Event Definition recipient.
		/// Originally this was implemented in Perl and called the CTuner utility.
		/// This version doesn't log any event to the error log file.
		/// </summary>
		/// <param name="p_error_msg">The error or log text.</param>
		/// <param name="p_log_message">This is the succeeding log text to be sent to the Oris error log.</param>
		/// <returns>
		///  true:  Successful.\n
		///  false: Error.
		/// </returns>
		/// <remarks>
		/// ********* CTuner.ct legacy code *********
		/// </remarks>
		public static bool pl_sub_send_email(string p_msg, string p_to, string p_subject, Job_info p_job_info, out string p_error_msg, out string p_log_message)
		{
			// Recipient and subject start from the arguments; every other mail setting starts
			// empty and is filled by the lookups below, where the IsNullOrEmpty guards keep the
			// first source that gave a value.
			p_log_message = null;
			string p_mail_recipient = p_to;
			string p_mail_subject = p_subject;
			string p_mail_sender_addr = null;
			string p_mail_sender_name = null;
			string p_mail_server_name = null;
			string p_mail_server_port = null;
			string p_mail_auth_username = null;
			string p_mail_auth_password = null;
			// Job ticket values come first for recipient and sender and only fill what the caller
			// left empty; a missing subject becomes 'Job <id>', e.g. 'Job 42' for job 42.
			if (p_job_info != null)
			{
				if (String.IsNullOrEmpty(p_mail_recipient))  p_mail_recipient = p_job_info.get_jobticket_param("mail_recipient", out p_error_msg);
				if (String.IsNullOrEmpty(p_mail_sender_addr))  p_mail_sender_addr = p_job_info.get_jobticket_param("mail_sender_addr", out p_error_msg);
				if (String.IsNullOrEmpty(p_mail_sender_name))  p_mail_sender_name = p_job_info.get_jobticket_param("mail_sender_name", out p_error_msg);
				if (String.IsNullOrEmpty(p_subject))  p_mail_subject = String.Format("Job {0}", p_job_info.id);
			}
			// System parameters fill in the sender address and name only when the job ticket gave
			// none.
			if (String.IsNullOrEmpty(p_mail_sender_addr))  p_mail_sender_addr = System_info.get_system_parameter("SYSTEM_EMAIL_ADDRESS", out p_error_msg, false);
			if (String.IsNullOrEmpty(p_mail_sender_name))  p_mail_sender_name = System_info.get_system_parameter("SYSTEM_EMAIL_NAME", out p_error_msg, false);

			// For SMTP server, port and login the order is reversed: system parameters win, and
			// the job ticket below is only used for values still empty.
			if (String.IsNullOrEmpty(p_mail_server_name))  p_mail_server_name = System_info.get_system_parameter("SYSTEM_SMTP_SERVERNAME", out p_error_msg, false);
			if (String.IsNullOrEmpty(p_mail_server_port))  p_mail_server_port = System_info.get_system_parameter("SYSTEM_SMTP_SERVERPORT", out p_error_msg, false);
			// The password is read only from the same source that supplied the user name, so a
			// system user name is never paired with a ticket password or the other way round.
			if (String.IsNullOrEmpty(p_mail_auth_username))
			{
				p_mail_auth_username = System_info.get_system_parameter("SYSTEM_SMTP_USERNAME", out p_error_msg, false);
				if (!String.IsNullOrEmpty(p_mail_auth_username))  p_mail_auth_password = System_info.get_system_parameter("SYSTEM_SMTP_PASSWORD", out p_error_msg, false);
			}
			if (p_job_info != null)
			{
				if (String.IsNullOrEmpty(p_mail_server_name))  p_mail_server_name = p_job_info.get_jobticket_param("mail_smtp_server", out p_error_msg);
				if (String.IsNullOrEmpty(p_mail_server_port))  p_mail_server_port = p_job_info.get_jobticket_param("mail_smtp_port", out p_error_msg);
				if (String.IsNullOrEmpty(p_mail_auth_username))
				{
					p_mail_auth_username = p_job_info.get_jobticket_param("mail_smtp_auth_user", out p_error_msg);
					if (!String.IsNullOrEmpty(p_mail_auth_username))  p_mail_auth_password = p_job_info.get_jobticket_param("mail_smtp_auth_pass", out p_error_msg);
				}
			}
			// When the sender name carries angle-bracket parts but the address has none, each
			// '<...>' part is cut from the name; this only runs when both name and address are
			// present.
			if (!String.IsNullOrEmpty(p_mail_sender_name) && !String.IsNullOrEmpty(p_mail_sender_addr) &&
				p_mail_sender_addr.IndexOfAny(new char[] { '<', '>' }) < 0)
			{
				// Each pass removes the first complete '<...>' part, e.g. 'Desk <a> Team <b>'
				// becomes 'Desk  Team '; the loop stops at a '<' with no closing '>' or one that
				// is the last character, which is then kept.
				while (true)
				{
					int i = p_mail_sender_name.IndexOf('<');
					if (i < 0 || i == p_mail_sender_name.Length - 1) break;
					int j = p_mail_sender_name.IndexOf('>', i + 1);
					if (j < 0) break;
					p_mail_sender_name = p_mail_sender_name.Substring(0, i) + p_mail_sender_name.Substring(j + 1);
				}
			}
			// Subject, recipient, sender address, server and port are required, while sender name
			// and login are optional; this early failure leaves p_log_message null.
			if (String.IsNullOrEmpty(p_mail_subject) || String.IsNullOrEmpty(p_mail_recipient) ||
				String.IsNullOrEmpty(p_mail_sender_addr) || String.IsNullOrEmpty(p_mail_server_name) ||
				String.IsNullOrEmpty(p_mail_server_port))
			{
				p_error_msg = "required option not specified or empty.";
				return false;
			}
			// The port text goes through int.Parse, which throws on non-numeric text;
			// Oris.Mail.send_email returns an error text that is empty on success, and its log
			// text comes back through p_log_message.
			p_error_msg = Oris.Mail.send_email(
				p_mail_server_name,
				int.Parse(p_mail_server_port),
				p_mail_auth_username,
				p_mail_auth_password,
				p_mail_sender_addr,
				p_mail_sender_name,
				p_mail_recipient,
				null,
				null,
				null,
				null,
				null,
				p_mail_subject,
				p_msg, out p_log_message
				);
			if (String.IsNullOrEmpty(p_error_msg))
			{
				return true;
			}
			// On failure the log text is flattened to one line and extended with the server
			// settings, a non-empty password shown only as '****', e.g. ' (smtp=mail1, port=25,
			// authid=, authpwd=)' when no login was set.
			p_log_message = p_log_message.Replace("\r", "");
			p_log_message = p_log_message.Replace("\n", "");
			p_log_message = p_log_message + " (smtp=" + p_mail_server_name + ", port=" + p_mail_server_port +
				", authid=" + p_mail_auth_username + ", authpwd=" + (String.IsNullOrEmpty(p_mail_auth_password) ? "" : "****") + ")";
			return false;
		}

		/// <summary>
		/// A fresh Deep_zoom instance per call keeps option state from one call out of the next;
		/// false from execute becomes exit code 1.
		/// </summary>
		public static int pl_sub_create_deepzoom_image(string[] p_args, out string p_return_msg)
		{
			Deep_zoom zoom = new Deep_zoom();

			if (!zoom.execute(p_args, out p_return_msg))
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Messages are loaded for the fixed language code 'enu'; a new Create_thumbs per call
		/// keeps its option flags from carrying over between calls.
		/// </summary>
		public static int pl_sub_create_thumbs(string[] p_args, out string p_return_msg)
		{
			string errmsg = null;
			Oris.Messages.load_msg_dll(null, "enu", ref errmsg);

			Create_thumbs tn = new Create_thumbs();
			if (!tn.execute(p_args, out p_return_msg))
			{
				return 1;
			};
			return 0;
		}

		/// <summary>
		/// Gets the CLI-qualifiers based on the stored ctw-k form values and adapts some of the CLI-values for the preview.
		/// This is the script for legacy compatibility
		/// </summary>
		/// <param name="p_args">arg[1]: General parameter like "JT, UPDATE_SOFTPROOF'<br />
		///	arg[2]: Log message code<br />
		/// arg[3]: Database dsn for communication with ctw.<br />
		/// arg[4]: job id<br />
		/// arg[5]: type relHome<br />
		/// arg[6]: hotfolder relHome<br />
		/// arg[7]: jt name<br />
		/// arg[8]: protocol_of_event.log (ffpe)<br />
		/// arg[9]: VMC_LOG_PATH + EVENT_LOG_DIR + VMCLog.'PID'</param>
		/// <param name="p_return_msg">This returns the log text to be used for the the CTuner log file.</param>
		/// <returns>
		///  0: Successful - send message to log file by message code.<br />
		///  1: Error      - send message to log file by message code.<br />
		/// >1: Error      - send generic message to log file.<br />
		/// -1: Error      - without any log file protocol.
		/// </returns>
		public static int pl_sub_auto_cli_modify_by_jt(string[] p_args, out string p_return_msg)
		{
			// This text is what the caller receives on every path that does not overwrite it,
			// including the successful return 0, so the return code is what signals success.
			p_return_msg = "-ORIS-W-Something";
			// Ten entries are needed because index 9 is read; the parameter list above gives the
			// meaning of each index.
			if (p_args.Length <= 9)
			{
				p_return_msg = "pl_sub_auto_cli_modify_by_jt: Wrong number of parameters (should be 9).";
				return 1;
			}
			string event_tag = p_args[1];
			string language = p_args[2];
			string dsn = p_args[3];
			string job_id = p_args[4];
			string type_home = p_args[5];
			string hotfolder_home = p_args[6];

			string jt_name = p_args[7];
			string outfile_path = p_args[8];
			string log_file = p_args[9];

			// The database has to be open and the messages loaded before the job lookup and the
			// get_message calls that follow.
			CTuner.net.DB.init_db(dsn);

			string msg_errmsg = null;
			Oris.Messages.load_msg_dll(null, language, ref msg_errmsg);

			string error_msg;
			Job_info job_info = get_job_info(job_id, out error_msg);
			if (job_info == null)
			{
				p_return_msg = "pl_sub_auto_cli_modify_by_jt: Job '" + job_id + "' could not be found.";
				return 1;
			}

			// cli_job_ticket holds the print CLI parsed from the ticket's print_proof value; every
			// later step edits this object, and it is written to p_args[8] at the end.
			var cli_job_ticket = new Oris.Vms_cli();

			// parsing the VMS-CLI
			string pjt_print = job_info.get_jobticket_param("print_proof", out error_msg);
			cli_job_ticket.parse_cli_line(pjt_print);
			// An empty copies value leaves pjt_copies empty; otherwise it becomes a qualifier text
			// such as '/COPIES=2'.
			string pjt_copies1 = job_info.get_jobticket_param("CT60_PROOF_COPIES", out error_msg);
			string pjt_copies = "";
			if (!String.IsNullOrEmpty(pjt_copies1)) pjt_copies = "/COPIES=" + pjt_copies1;
			string pjt_scale_mode = job_info.get_jobticket_param("CT60_PROOF_DOC_SCALE_MODE", out error_msg);
			string pjt_scale_x = job_info.get_jobticket_param("CT60_PROOF_DOC_SCALE_X", out error_msg);
			string pjt_scale_y = job_info.get_jobticket_param("CT60_PROOF_DOC_SCALE_Y", out error_msg);
			string pjt_orienta = job_info.get_jobticket_param("CT60_PROOF_DOC_ORIENT_MODE", out error_msg);
			// Scale defaults: X falls back to '1' and Y to X, so X='2' alone gives 2 by 2, and an
			// empty mode means use_factor.
			if (String.IsNullOrEmpty(pjt_scale_x)) pjt_scale_x = "1";
			if (String.IsNullOrEmpty(pjt_scale_y)) pjt_scale_y = pjt_scale_x;
			if (String.IsNullOrEmpty(pjt_scale_mode)) pjt_scale_mode = "use_factor";

			// Any mode outside the four known values is forced to shrink_to_paper; an empty mode
			// was already turned into use_factor above.
			if (pjt_scale_mode != "use_factor" && pjt_scale_mode != "shrink_to_paper" && pjt_scale_mode != "fit_to_paper" && pjt_scale_mode != "crop_to_paper")
				pjt_scale_mode = "shrink_to_paper";

			// Orientation '0' to '7' counts as a rotation code; fit_to_paper and mirror_to_paper
			// are kept as named modes, and any other text, becomes fit_to_paper.
			if (String.IsNullOrEmpty(pjt_orienta)) pjt_orienta = "0";
			bool is_rotation_orientation = false;
			if (pjt_orienta == "0" || pjt_orienta == "1" || pjt_orienta == "2" || pjt_orienta == "3" || pjt_orienta == "4" || pjt_orienta == "5" || pjt_orienta == "6" || pjt_orienta == "7")
				is_rotation_orientation = true;
			if (!is_rotation_orientation && pjt_orienta != "fit_to_paper" && pjt_orienta != "mirror_to_paper")
				pjt_orienta = "fit_to_paper";
			string pjt_scale = "";
			string pjt_orient = "";
			string pjt_preview_orient = "1";
			// The ADJUST qualifier is built in a separate Vms_cli, with MODE=USER and then USER
			// sub-values for orientation and scaling.
			Oris.Vms_cli adjust_cli = new Oris.Vms_cli();
			Oris.Xml_node scaling_node = adjust_cli.set_qualifier("ADJUST");
			Oris.Vms_cli.add_to_qualifier(scaling_node, "MODE", "USER");
			// Rotation codes are passed through unchanged, while the two paper modes map to
			// PAPERSIZE and PAPERMIRROR.
			if (is_rotation_orientation)
			{
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "ORIEN", pjt_orienta);
				pjt_orient = "/ORIEN=" + pjt_orienta;
			}
			else if (pjt_orienta == "fit_to_paper")
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "ORIEN", "PAPERSIZE");
			else if (pjt_orienta == "mirror_to_paper")
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "ORIEN", "PAPERMIRROR");
			// Mode choice: use_factor at 1 by 1 is NOSCALE, equal factors are FACTOR with one
			// SCALE, unequal ones XY_FACTOR with both, e.g. X=2, Y=3 gives SCALE 2 and XY_SCALE 3;
			// the paper modes map to PAPERSIZE, SHRINK and CROP. The tests compare text, so '1.0'
			// takes the FACTOR branch.
			if (pjt_scale_mode == "use_factor" && pjt_scale_x == "1" && pjt_scale_y == "1")
			{
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "MODE", "NOSCALE");
				pjt_scale = "/SCALE=1";
				if (pjt_orienta == "0")
				{
					pjt_preview_orient = "0";
				}
			}
			else if (pjt_scale_mode == "use_factor" && pjt_scale_x == pjt_scale_y)
			{
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "MODE", "FACTOR");
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "SCALE", pjt_scale_x);
			}
			else if (pjt_scale_mode == "use_factor")
			{
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "MODE", "XY_FACTOR");
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "SCALE", pjt_scale_x);
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "XY_SCALE", pjt_scale_y);
				pjt_scale = "/SCALE=" + pjt_scale_x + "/Y_SCALE=" + pjt_scale_y;
			}
			else if (pjt_scale_mode == "fit_to_paper")
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "MODE", "PAPERSIZE");
			else if (pjt_scale_mode == "shrink_to_paper")
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "MODE", "SHRINK");
			else if (pjt_scale_mode == "crop_to_paper")
				Oris.Vms_cli.add_to_qualifier(scaling_node, "USER", "MODE", "CROP");
			adjust_cli.build_cli_line();

			// modify proof quali according to JT
			if (cli_job_ticket.present("SCALE") == MSG_FLAG_ISDEFAULT ||
				cli_job_ticket.present("Y_SCALE") == MSG_FLAG_ISDEFAULT ||
				cli_job_ticket.present("ORIENTATION") == MSG_FLAG_ISDEFAULT)
			{
				// for compatibility until VMS-CLI 1.7 (when TRAFO was introduced into the ScaleRIP VMS files)
				cli_job_ticket.set_qualifier("SCALE", pjt_scale_x);
				cli_job_ticket.set_qualifier("Y_SCALE", pjt_scale_y);
				cli_job_ticket.set_qualifier("ORIENTATION", pjt_orienta);
			}

			// TRAFO gets the X and Y factors plus the angle and mirror that match the rotation
			// code; like the SCALE, Y_SCALE and ORIENTATION block above, it is only written when
			// present reports the default flag.
			if (cli_job_ticket.present("TRAFO") == MSG_FLAG_ISDEFAULT)
			{
				Oris.Xml_node trafo_node = cli_job_ticket.set_qualifier("TRAFO");
				Oris.Vms_cli.add_to_qualifier(trafo_node, "SCALE", new string[] { pjt_scale_x, pjt_scale_y });
				// Codes map as 1=90, 4=180, 5=270, 2=mirror only, 7=90 plus mirror, 6=180 plus
				// mirror, 3=270 plus mirror; code 0 and the named paper modes add no angle or
				// mirror.
				switch (pjt_orienta)
				{
					case "1":
						Oris.Vms_cli.add_to_qualifier(trafo_node, "ANGLE", "90");
						break;
					case "4":
						Oris.Vms_cli.add_to_qualifier(trafo_node, "ANGLE", "180");
						break;
					case "5":
						Oris.Vms_cli.add_to_qualifier(trafo_node, "ANGLE", "270");
						break;
					case "2":
						Oris.Vms_cli.add_to_qualifier(trafo_node, "MIRROR");
						break;
					case "7":
						Oris.Vms_cli.add_to_qualifier(trafo_node, "ANGLE", "90");
						Oris.Vms_cli.add_to_qualifier(trafo_node, "MIRROR");
						break;
					case "6":
						Oris.Vms_cli.add_to_qualifier(trafo_node, "ANGLE", "180");
						Oris.Vms_cli.add_to_qualifier(trafo_node, "MIRROR");
						break;
					case "3":
						Oris.Vms_cli.add_to_qualifier(trafo_node, "ANGLE", "270");
						Oris.Vms_cli.add_to_qualifier(trafo_node, "MIRROR");
						break;
				}
			}

			// A ticket printer device replaces the DEV qualifier; an empty value keeps whatever
			// the parsed CLI had.
			string pjt_device = job_info.get_jobticket_param("CT60_PRINTER_DEVICE", out error_msg);
			if (!String.IsNullOrEmpty(pjt_device))
			{
				cli_job_ticket.set_qualifier("DEV", pjt_device);
			}

			job_info.get_jobticket_param("CTW_FINAL_OUTPUT_FOLDER", out error_msg);
			job_info.get_jobticket_param("CTW_PROTOCOL_SUCCESS_FOLDER", out error_msg);
			job_info.get_jobticket_param("CTW_PROTOCOL_ERROR_FOLDER", out error_msg);

			// Layout options only change the CLI when the ticket has a value: center_width centres
			// on X only, center_all sets CENT with no value, center_none removes it, and any other
			// value leaves CENT as parsed.
			var pjt_centering = job_info.get_jobticket_param("CT60_PROOF_LAYOUT_CENTER", out error_msg);
			if (!String.IsNullOrEmpty(pjt_centering))
			{
				switch (pjt_centering)
				{
					case "center_none":
						cli_job_ticket.delete_qualifier("CENT");
						break;
					case "center_width":
						cli_job_ticket.set_qualifier("CENT", "X_DIRECTION");
						break;
					case "center_all":
						cli_job_ticket.set_qualifier("CENT");
						break;
				}
			}

			// MIRROR and INVERSE follow the same rule: '0' removes the qualifier, any other
			// non-empty value sets it, and an empty value leaves it as parsed.
			var pjt_mirror = job_info.get_jobticket_param("CT60_PROOF_LAYOUT_MIRROR", out error_msg);
			if (!String.IsNullOrEmpty(pjt_mirror))
			{
				if (pjt_mirror != "0") cli_job_ticket.set_qualifier("MIRROR");
				else cli_job_ticket.delete_qualifier("MIRROR");
			}
			var pjt_invert = job_info.get_jobticket_param("CT60_PROOF_LAYOUT_INVERT", out error_msg);
			if (!String.IsNullOrEmpty(pjt_invert))
			{
				if (pjt_invert != "0") cli_job_ticket.set_qualifier("INVERSE");
				else cli_job_ticket.delete_qualifier("INVERSE");
			}
			var pjt_twosided = job_info.get_jobticket_param("CT60_PROOF_LAYOUT_TWOSIDED", out error_msg);
			if (!String.IsNullOrEmpty(pjt_twosided))
			{
				if (pjt_twosided != "0")
				{
					// Two-sided printing builds IMPOSE with X and Y offsets for odd and even
					// pages; each missing offset defaults to '0'.
					Oris.Xml_node impose_node = cli_job_ticket.set_qualifier("IMPOSE");
					string pjt_layout_twosided_ofs_x_odd =
						job_info.get_jobticket_param("CT60_PROOF_LAYOUT_TWOSIDED_OFS_X_ODD", out error_msg);
					string pjt_layout_twosided_ofs_y_odd =
						job_info.get_jobticket_param("CT60_PROOF_LAYOUT_TWOSIDED_OFS_Y_ODD", out error_msg);
					string pjt_layout_twosided_ofs_x_even =
						job_info.get_jobticket_param("CT60_PROOF_LAYOUT_TWOSIDED_OFS_X_EVEN", out error_msg);
					string pjt_layout_twosided_ofs_y_even =
						job_info.get_jobticket_param("CT60_PROOF_LAYOUT_TWOSIDED_OFS_Y_EVEN", out error_msg);
					if (String.IsNullOrEmpty(pjt_layout_twosided_ofs_x_odd)) pjt_layout_twosided_ofs_x_odd = "0";
					if (String.IsNullOrEmpty(pjt_layout_twosided_ofs_y_odd)) pjt_layout_twosided_ofs_y_odd = "0";
					if (String.IsNullOrEmpty(pjt_layout_twosided_ofs_x_even)) pjt_layout_twosided_ofs_x_even = "0";
					if (String.IsNullOrEmpty(pjt_layout_twosided_ofs_y_even)) pjt_layout_twosided_ofs_y_even = "0";
					Oris.Vms_cli.add_to_qualifier(impose_node, "ODD", "X", pjt_layout_twosided_ofs_x_odd);
					Oris.Vms_cli.add_to_qualifier(impose_node, "ODD", "Y", pjt_layout_twosided_ofs_y_odd);
					Oris.Vms_cli.add_to_qualifier(impose_node, "EVEN", "X", pjt_layout_twosided_ofs_x_even);
					Oris.Vms_cli.add_to_qualifier(impose_node, "EVEN", "Y", pjt_layout_twosided_ofs_y_even);
				}
				else cli_job_ticket.delete_qualifier("IMPOSE");
			}

			// FILTERS
			var pjt_hcrop = job_info.get_jobticket_param("CT60_PROOF_FILTER_HCROP", out error_msg);
			// Filter values are compared as text: an empty value is first turned into '0', and any
			// text other than '0', such as '0.0', counts as switched on.
			var pjt_noise_c = job_info.get_jobticket_param("CT60_PROOF_FILTER_NOISE_C", out error_msg);
			var pjt_noise_m = job_info.get_jobticket_param("CT60_PROOF_FILTER_NOISE_M", out error_msg);
			var pjt_noise_y = job_info.get_jobticket_param("CT60_PROOF_FILTER_NOISE_Y", out error_msg);
			var pjt_noise_k = job_info.get_jobticket_param("CT60_PROOF_FILTER_NOISE_K", out error_msg);
			var pjt_noise_s = job_info.get_jobticket_param("CT60_PROOF_FILTER_NOISE_S", out error_msg);
			if (String.IsNullOrEmpty(pjt_hcrop)) pjt_hcrop = "0";
			if (String.IsNullOrEmpty(pjt_noise_c)) pjt_noise_c = "0";
			if (String.IsNullOrEmpty(pjt_noise_m)) pjt_noise_m = "0";
			if (String.IsNullOrEmpty(pjt_noise_y)) pjt_noise_y = "0";
			if (String.IsNullOrEmpty(pjt_noise_k)) pjt_noise_k = "0";
			if (String.IsNullOrEmpty(pjt_noise_s)) pjt_noise_s = "0";

			// HCLIP is set from the crop value, or removed when that value is '0'.
			if (pjt_hcrop != "0")
			{
				cli_job_ticket.set_qualifier("HCLIP", pjt_hcrop);
			}
			else
			{
				cli_job_ticket.delete_qualifier("HCLIP");
			}

			bool noise_enabled = false;
			// NOISE is created only when some channel is non-zero and then carries only the
			// non-zero channels, e.g. C=5 and K=2 add CYAN 5 and KEY 2.
			if (pjt_noise_c != "0" || pjt_noise_m != "0" || pjt_noise_y != "0" || pjt_noise_k != "0" || pjt_noise_s != "0")
			{
				noise_enabled = true;
				Oris.Xml_node noise_node = cli_job_ticket.set_qualifier("NOISE");
				if (pjt_noise_c != "0")
				{
					Oris.Vms_cli.add_to_qualifier(noise_node, "CYAN", pjt_noise_c);
				}
				if (pjt_noise_m != "0")
				{
					Oris.Vms_cli.add_to_qualifier(noise_node, "MAGENTA", pjt_noise_m);
				}
				if (pjt_noise_y != "0")
				{
					Oris.Vms_cli.add_to_qualifier(noise_node, "YELLOW", pjt_noise_y);
				}
				if (pjt_noise_k != "0")
				{
					Oris.Vms_cli.add_to_qualifier(noise_node, "KEY", pjt_noise_k);
				}
				if (pjt_noise_s != "0")
				{
					Oris.Vms_cli.add_to_qualifier(noise_node, "SPOCOL", pjt_noise_s);
				}
			}
			else
			{
				cli_job_ticket.delete_qualifier("NOISE");
			}

			// FILTER ON or OFF is written only when the parsed CLI reports the default flag for
			// either form, and it is ON when crop or any noise channel is active.
			if (cli_job_ticket.present("FILTER.ON") == MSG_FLAG_ISDEFAULT ||
				cli_job_ticket.present("FILTER.OFF") == MSG_FLAG_ISDEFAULT)
			{
				if ((pjt_hcrop != "0") | noise_enabled)
				{
					cli_job_ticket.set_qualifier("FILTER", "ON");
				}
				else
				{
					cli_job_ticket.set_qualifier("FILTER", "OFF");
				}
			}

			// SEPSELECT is rebuilt only when the ticket has a value: 'OFF' anywhere in it, in any
			// case, gives OFF; otherwise each comma-separated name loses its spaces and is
			// uppercased after a leading ON, e.g. 'c, spot 1' gives ON, C, SPOT1.
			var pjt_sepselect = job_info.get_jobticket_param("CT60_PROOF_SEPSELECT", out error_msg);
			if (!String.IsNullOrEmpty(pjt_sepselect))
			{
				Oris.Xml_node sepselect_node = cli_job_ticket.set_qualifier("SEPSELECT");
				bool has_separations = false;
				if (pjt_sepselect.IndexOf("OFF", StringComparison.InvariantCultureIgnoreCase) < 0)
				{
					var sepsel = pjt_sepselect.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string sep0 in sepsel)
					{
						string sep = sep0.Replace(" ", "");
						if (!String.IsNullOrEmpty(sep))
						{
							if (!has_separations) Oris.Vms_cli.add_to_qualifier(sepselect_node, "ON");
							Oris.Vms_cli.add_to_qualifier(sepselect_node, sep.ToUpperInvariant());
							has_separations = true;
						}
					}
				}
				// A value with no usable names, such as ', ,', also ends as OFF.
				if (!has_separations)
				{
					Oris.Vms_cli.add_to_qualifier(sepselect_node, "OFF");
				}
			}

			// Proof seqnum
			var pjt_proof_seqnum = job_info.get_jobticket_param("CT60_PROOF_SEQNUM", out error_msg);
			// The sequence number is raised and saved back to the ticket before the print object
			// checks, so each run that gets this far counts, e.g. empty gives 1 and '7' gives 8;
			// non-numeric text restarts at 1.
			int proof_seqnum = 0;
			int.TryParse(pjt_proof_seqnum, out proof_seqnum);
			proof_seqnum++;
			pjt_proof_seqnum = proof_seqnum.ToString();
			job_info.set_jobticket_param("CT60_PROOF_SEQNUM", pjt_proof_seqnum, out error_msg);
			Console.WriteLine("-ORIS-I, " + Oris.Messages.get_message(135299323));

			// Certification and Softproof Header
			var certify_flag = job_info.get_jobticket_param("CT60_CERTIFY_JOB", out error_msg);
			var print_object_spec = job_info.get_jobticket_param("cp_certification_print_object", out error_msg);
			var spotcolor_flag = job_info.get_jobticket_param("CT60_CERTIFY_SPOTCOLORS", out error_msg);
			// A print object spec must pick exactly one print object; without a spec, a set
			// certify flag only prints two warnings, and otherwise one info line is printed.
			if (!String.IsNullOrEmpty(print_object_spec))
			{
				List<Oris.Certification.NDLG_CPPrintObject> print_objects = null;
				// 'id,<n>' looks the print object up by numeric id among rows with HISTORY = 0; a
				// non-numeric id leaves print_objects null.
				if (print_object_spec.StartsWith("id,"))
				{
					string print_object_id = print_object_spec.Substring(3);
					int print_object_num;
					if (int.TryParse(print_object_id, out print_object_num))
					{
						print_objects = CTuner.net.DB.g_db_context.PrintObjects.find_list("WHERE ID = " + print_object_num + " AND HISTORY = 0", out error_msg);
					}
				}
				else if (print_object_spec.StartsWith("exact,"))
				{
					// 'exact,' is followed by a quoted name and proof supplier separated by
					// quote-comma-quote; the split leaves a leading quote on the first part and a
					// trailing quote on the second, which are cut before backslash-escaped quotes
					// are restored.
					var po_name_proofsupplier = print_object_spec.Substring(6).Split(new[] { "','" }, StringSplitOptions.None);

					var po_name_proofsupplier0 = po_name_proofsupplier[0].Substring(1);
					var po_name_proofsupplier1 = po_name_proofsupplier[1].Substring(0,
						po_name_proofsupplier[1].Length - 1);
					po_name_proofsupplier0 = po_name_proofsupplier0.Replace("\\'", "'");
					po_name_proofsupplier1 = po_name_proofsupplier1.Replace("\\'", "'");

					// Both names go through db_quote before being placed in the WHERE text.
					print_objects = CTuner.net.DB.g_db_context.PrintObjects.find_list("WHERE Name = "
						+ CTuner.net.DB.db_quote(po_name_proofsupplier0) + " AND ProofSupplierName = "
						+ CTuner.net.DB.db_quote(po_name_proofsupplier1) + " AND HISTORY = 0", out error_msg);
				}
				else
				{
					error_msg = "Unknown method to determine certification print object: '" + print_object_spec + "'";
					return -1;
				}

				// Anything other than exactly one match returns -1 before the CLI file is written,
				// with error_msg holding either the lookup failure text or the count found.
				if (print_objects == null || print_objects.Count != 1)
				{
					if (print_objects == null)
					{
						error_msg = Oris.Messages.get_message(135299339);
					}
					else
					{
						error_msg = String.Format(Oris.Messages.get_message(135299331), print_objects.Count);
					}
					return -1;
				};
				var print_object = print_objects[0];

				// Print Object or Proof Document Name
				Console.WriteLine("-ORIS-I, " + String.Format(Oris.Messages.get_message(135299347), print_object.m_Name));

				// Proof Supplier Name
				Console.WriteLine("-ORIS-I, " + String.Format(Oris.Messages.get_message(135299355), print_object.m_ProofSupplierName));

				// VERIFY gets the print object id and the sequence number saved above; NOCERTLABEL
				// is added when the certify flag is empty or '0', SPOTCOLORS when the spot color
				// flag is anything but empty or '0'.
				var verify_node = cli_job_ticket.get_qualifier("VERIFY");
				Oris.Vms_cli.add_to_qualifier(verify_node, "PRINT_OBJECT_ID", print_object.m_ID.ToString());
				Oris.Vms_cli.add_to_qualifier(verify_node, "PROOF_SEQNUM", pjt_proof_seqnum);
				// Certify
				if (String.IsNullOrEmpty(certify_flag) || certify_flag == "0")
					Oris.Vms_cli.add_to_qualifier(verify_node, "NOCERTLABEL");
				if ((!String.IsNullOrEmpty(spotcolor_flag)) && spotcolor_flag != "0")
					Oris.Vms_cli.add_to_qualifier(verify_node, "SPOTCOLORS");
			}
			else if (!String.IsNullOrEmpty(certify_flag) && certify_flag != "0")
			{
				Console.WriteLine("-ORIS-W, " + Oris.Messages.get_message(135299363));
				Console.WriteLine("-ORIS-W, " + Oris.Messages.get_message(135299371));
			}
			else
			{
				Console.WriteLine("-ORIS-I, " + Oris.Messages.get_message(135299379));
			}

			// for debugging show what the job ticket colormodify says
			var pjt_col_modify = job_info.get_jobticket_param("CT60_PROOF_MODIFY_COLOR", out error_msg);
			if (!String.IsNullOrEmpty(pjt_col_modify))
			{
				Console.WriteLine("Color modify from job ticket is : " + pjt_col_modify);
			}

			// Set colormodify
			parse_modify_colors(job_info, cli_job_ticket);

			// Only reached on the success path: the full edited CLI line, including the colour
			// MODIFY added just above, is written to p_args[8], replacing any existing file.
			File.WriteAllText(outfile_path, cli_job_ticket.build_cli_line());

			return 0;
		}

		/// <summary>
		/// Adds the job's color modifications to the CLI and logs them.
		/// </summary>
		private static void parse_modify_colors(Job_info p_job_info, Vms_cli p_target_cli)
		{
			// Without modified colours no MODIFY qualifier is created and nothing is logged.
			var modified_colors = p_job_info.modified_colors;
			if (modified_colors == null || modified_colors.Count == 0) return;
			var color_node = p_target_cli.set_qualifier("MODIFY");
			// set_param_color_modifications fills the MODIFY node; the loop below only builds log
			// lines.
			JT.set_param_color_modifications(modified_colors, color_node);
			// Five fixed slots keep the log order the same whatever the dictionary order: slot 0
			// for the default, then yellow, magenta, cyan and black or key; other separations are
			// appended after them, and empty slots are skipped when printing.
			List<string> c_log = new List<string>(5) { null, null, null, null, null };
			foreach (KeyValuePair<string, Pje_separation> k in modified_colors)
			{
				string c_orig = k.Key;
				Oris.Colors.Pje_separation c_info = k.Value;
				string c_name = c_info.name;
				string c_visual = c_info.visual;
				bool c_omit = false;
				bool target_is_cmyk = false;
				// An empty target name, OMIT or NONE means the separation is dropped; a CMYK
				// target leaves the visual value out of the log text.
				if (String.IsNullOrEmpty(c_name) || c_name == "OMIT" || c_name == "NONE")
				{
					c_omit = true;
				}
				else if (c_name == "CMYK")
				{
					target_is_cmyk = true;
				}

				// DEFAULT and ALL share slot 0, so if both occur the later one in iteration order
				// wins; BLACK and KEY share slot 4 the same way.
				if (c_orig == "DEFAULT" || c_orig == "ALL")
				{
					c_log[0] = "By default separations are " + (c_omit ? "not printed." :
					  "printed as '" + c_name + "'.");
				}
				else
				{
					string newtext = "Job separation '" + c_orig + "' is ";
					if (c_omit) newtext += "not printed.";
					else if (target_is_cmyk) newtext += "printed as '" + c_name + "'.";
					else newtext += "printed as '" + c_name + "' [" + c_visual + "].";
					// Names are matched case-insensitively, e.g. 'Cyan' lands in slot 3 with a
					// text like Job separation 'Cyan' is printed as 'Red' [visual].
					if (c_orig.ToUpperInvariant() == "YELLOW")
					{
						c_log[1] = newtext;
					}
					else if (c_orig.ToUpperInvariant() == "MAGENTA")
					{
						c_log[2] = newtext;
					}
					else if (c_orig.ToUpperInvariant() == "CYAN")
					{
						c_log[3] = newtext;
					}
					else if (c_orig.ToUpperInvariant() == "BLACK" || c_orig.ToUpperInvariant() == "KEY")
					{
						c_log[4] = newtext;
					}
					else
					{
						c_log.Add(newtext);
					}
				}
			}
			foreach (string cl in c_log)
			{
				if (cl != null) Console.WriteLine("-ORIS-I, " + cl);
			}
		}

		/// <summary>
		/// Writes one line to standard output; the nested classes use it for their progress and
		/// error messages.
		/// </summary>
		public static void add_log(string p_msg_to_log)
		{
			System.Console.WriteLine(p_msg_to_log);
		}

		/// <summary>
		/// Reads an integer column whatever its boxed width: an int is taken as is, a long is cast
		/// down to int, and DBNull gives 0.
		/// </summary>
		private static int get_int(OdbcDataReader p_db_data, string p_column)
		{
			var value = p_db_data[p_column];
			int intvalue = 0;
			if (value is int)
			{
				intvalue = (int)value;
			}
			else if (value is long)
			{
				intvalue = (int)(long)value;
			}
			else if (value != DBNull.Value)
			{
				intvalue = (int)value;
			}
			return intvalue;
		}

		/// <summary>
		/// This is the implementation for the thumbnail creation.
		/// </summary>
		private class Create_thumbs
		{
			/// <summary>
			/// Option flags set by execute from the command line; each instance serves one call.
			/// </summary>
			private bool m_verbose = false;
			private bool m_debug = false;
			private bool m_scan_db = false;
			private string m_dsn;
			/// <summary>
			/// Path of a fallback image in the executable's directory; it is set to null when that
			/// file is missing, which turns off the dummy thumbnail step in add_file.
			/// </summary>
			private string m_thumb_file_on_failure;

			public bool execute(string[] p_args, out string p_return_msg)
			{
				p_return_msg = null;
				List<string> filenames = new List<string>();
				bool is_ok;
				// Entries after the executable are flags or names: --dsn consumes the next entry,
				// and any other text, including unknown options, is taken as a file or, with
				// --scan, a directory.
				for (int z = 1; z < p_args.Length; z++) {
					if (p_args[z] == "--verbose") {
						m_verbose = true;
					}
					else if (p_args[z] == "--debug") {
						m_debug = true;
					}
					else if (p_args[z] == "--scan") {
						m_scan_db = true;
					}
					else if (p_args[z] == "--dsn") {
						m_dsn = p_args[++z];
					}
					else {
						filenames.Add(p_args[z]);
					}
				}
				// The DSN is required; with no names given the method still succeeds without doing
				// anything.
				if (String.IsNullOrEmpty(m_dsn)) {
					p_return_msg = "--dsn must be specified.";
					return false;
				}

				m_thumb_file_on_failure = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "create-thumbs-failed.jpg");
				if (!File.Exists(m_thumb_file_on_failure)) {
					System.Console.WriteLine("ctw_maintenance.exe: " + m_thumb_file_on_failure + ": no such file.\n");
					m_thumb_file_on_failure = null;
				}

				CTuner.net.DB.init_db(m_dsn);

				// One temp directory is shared by all files through the ref argument: the first
				// add_file creates it, later ones empty it, and it is deleted here unless --debug
				// keeps it.
				string thumbs_dir = null;
				foreach (string file_with_path in filenames) {
					if (m_scan_db) {
						is_ok = scan_db_files(file_with_path, ref thumbs_dir);
					}
					else {
						is_ok = add_file(file_with_path, ref thumbs_dir);
					}
					// The first file that fails stops the loop, yet execute still returns true;
					// only a missing DSN makes it return false.
					if (!is_ok) {
						break;
					}
				}
				if (!String.IsNullOrEmpty(thumbs_dir) && !m_debug)
					System.IO.Directory.Delete(thumbs_dir, true);
				return true;
			}


			/// <summary>
			/// Finds database files below a directory whose stored metadata or previews are older
			/// than their detected change time and regenerates their thumbnails.
			/// </summary>
			private bool scan_db_files(string p_filename, ref string p_thumbs_dir)
			{
				if (m_verbose) {
					System.Console.WriteLine("Create_thumbs: scan_db_files");
				}
				if (String.IsNullOrEmpty(p_filename)) {
					return true;
				}

				// The path is turned to backslashes and closed with a trailing '\*', e.g.
				// 'C:/jobs/a' becomes 'C:\jobs\a\*', then escaped for use in LIKE.
				string filename = p_filename.Replace('/', '\\');
				if (filename != "" && !filename.EndsWith("\\")) {
					filename += "\\";
				}
				filename += "*";		// match exactly directory with arbitrary children

				filename = DB.db_quote_for_like(filename);

				int num_scanned_files = 0;
				string where = "WHERE Name LIKE " + DB.db_quote(filename);
				string errmsg = null;
				// A query error stops scanning and returns false, which ends the file loop in
				// execute.
				var files = DB.g_db_context.Files.find_list(where, out errmsg);
				if (!String.IsNullOrEmpty(errmsg)) {
					add_log("Failed to scan thumbnail database, errmsg=" + errmsg);
					return false;
				}
				// A file is refreshed when it has attribute rows older than its detected change
				// time or, failing that, preview rows older than it; a null result from the
				// attribute query skips the file without a message.
				foreach (var tfile in files) {
					where = "WHERE FileID = " + tfile.m_ID + " AND ModifyTime < " + DB.db_quote_datetime(tfile.m_ModDetectTime);
					var file_attribs = DB.g_db_context.FileAttribDatas.find_list(where, out errmsg);
					//file_attribs holds the metadata
					if (file_attribs != null) {
						if (file_attribs.Count == 0) {
							where = "WHERE FileID = " + tfile.m_ID + " AND PreviewTime < " + DB.db_quote_datetime(tfile.m_ModDetectTime);
							var file_previews = DB.g_db_context.FilePreviews.find_list(where, out errmsg);
							if (file_previews == null || file_previews.Count == 0) {
								continue;
							}
						}
						// add_file's result is ignored here, so one failing file does not stop the
						// scan, and the counter counts attempts rather than successes.
						add_file(tfile.m_Name, ref p_thumbs_dir);
						num_scanned_files++;
					}
				}
				if (m_verbose) {
					System.Console.WriteLine("Create_thumbs: scanned " + num_scanned_files + " files.");
				}
				return true;
			}

			/// <summary>
			/// Returns true for anything skipped (empty name, missing file, no job, previews turned
			/// off, not the master file) and false for a lookup error, a temp directory that cannot
			/// be created or a failed render.
			/// </summary>
			private bool add_file(string p_filename, ref string p_thumbs_dir)
			{
				if (m_verbose) {
					System.Console.WriteLine("Create_thumbs: add_file");
				}
				if (String.IsNullOrEmpty(p_filename)) {
					return true;
				}

				string filename = p_filename.Replace('/', '\\');

				if (m_verbose) {
					System.Console.WriteLine("Create_thumbs: about to add '" + filename + "'");
				}

				if (!System.IO.File.Exists(filename)) {
					if (m_verbose) {
						System.Console.WriteLine("Create_thumbs: skipped because no such entry");
					}
					return true;
				}
				string errmsg = null;

				// The lookup treats the file as a possible job master file; an error text counts
				// as a database failure, while null with no error just means the file belongs to
				// no job.
				var ji = Job_info.create_from_master_file(filename, out errmsg);

				string skip = null;
				if (!String.IsNullOrEmpty(errmsg)) {
					add_log("Failed to query thumbnail database, errmsg=" + errmsg);
					return false;
				}

				if (ji == null) {
					skip = "file does not belong to a job";
				}
				else {
					if (!ji.automatic_preview_enabled) {
						skip = "job/workflow disables thumbnail creation";
					}
					else if (ji.m_job.m_MasterFilename != null && ji.m_job.m_MasterFilename != Path.GetFileName(filename)) {
						// A job with no master file name recorded accepts any file; otherwise the
						// bare file name must equal it exactly.
						skip = "no job master file";
					}
				}

				if (!String.IsNullOrEmpty(skip)) {
					if (m_verbose) {
						System.Console.WriteLine("Create_thumbs: skipped because " + skip);
					}
					return true;
				}

				// cleanup existing thumbnails in target dir - or create target dir
				if (!String.IsNullOrEmpty(p_thumbs_dir) && !m_debug) {
					// Later files reuse the temp directory after deleting its leftovers; in debug
					// mode the else branch runs instead, and since CreateDirectory accepts an
					// existing directory, old thumbnails stay.
					foreach (var file in Directory.GetFiles(p_thumbs_dir)) {
						File.Delete(file);
					}
				}
				else {
					// The name carries the process id, e.g. ORIS_THUMBS_4321 under the temp path,
					// so two processes running at once use different directories.
					p_thumbs_dir = Path.Combine(Path.GetTempPath(), "ORIS_THUMBS_" + Process.GetCurrentProcess().Id);
					try {
						Directory.CreateDirectory(p_thumbs_dir);
					}
					catch {
						add_log("Can't create temp directory");
						return false;
					}
					if (m_verbose) {
						System.Console.WriteLine("Create_thumbs: created temp dir '" + p_thumbs_dir + "'");
					}
				}
				string file_type;
				int num_pages;
				// File attributes are stored before rendering, and the detected type and page
				// count choose the rendering path.
				store_db_file_info(ji, filename, out file_type, out num_pages);
				Separations_collector separation_info = new Separations_collector();
				HashSet<int> page_numbers_generated = new HashSet<int>();
				bool all_succeeded = true;
				// A multi-page PDF with multi-page previews enabled gets one auto.exe run per
				// page, numbered from 1, and a failed page does not stop the rest; any other file
				// gets a single run with page 0, which may still leave several files for update_db
				// to number.
				if (file_type == "PDF" && num_pages > 1 && ji.multi_page_preview_enabled) {
					for (int i = 0; i < num_pages; i++) {
						if (!create_thumb_for_page(ji, filename, i + 1, separation_info, page_numbers_generated, ref p_thumbs_dir)) {
							all_succeeded = false;
						}
					}
				}
				else {
					all_succeeded = create_thumb_for_page(ji, filename, 0, separation_info, page_numbers_generated, ref p_thumbs_dir);
				}
				// Separation data is stored only when every run succeeded; if no page was produced
				// and the fallback image exists, it is stored as page 1 so the job still has a
				// preview.
				if (all_succeeded) {
					separation_info.store_db_separation_info(filename, m_debug);
					if (page_numbers_generated.Count == 0 && !String.IsNullOrEmpty(m_thumb_file_on_failure)) {
						add_log("No thumbnails generated for '" + p_filename + "'. Using dummy thumbnail indicating failure.");
						if (m_verbose) {
							System.Console.WriteLine("Create_thumbs: update_db thumb file=" + m_thumb_file_on_failure);
						}
						store_db_preview_image(ji, p_filename, 1, m_thumb_file_on_failure);
						page_numbers_generated.Add(1);
					}
				}

				// remove stale thumbnails
				if (page_numbers_generated.Count > 0) {
					// Preview rows for pages not produced in this run are deleted, e.g. after
					// pages 1 and 2 an old page 3 row goes; this also runs when some pages failed,
					// and a delete error is only logged.
					var page_list = String.Join(",", page_numbers_generated);
					var where = "WHERE FileID=(SELECT ID FROM TFile WHERE Name=" + DB.db_quote(filename)
						+ ") AND Page NOT IN (" + page_list + ")";
					DB.g_db_context.FilePreviews.delete_record_with_where_clause(where, out errmsg);
					if (!String.IsNullOrEmpty(errmsg)) {
						add_log("Failed to delete thumbnail database record, errmsg=" + errmsg);
					}
				}
				return all_succeeded;
			}

			private bool create_thumb_for_page(Job_info p_job_info, string p_filename, int p_page_num,
				Separations_collector p_separation_info, HashSet<int> p_page_numbers_generated, ref string p_thumbs_dir)
			{
				// Output is '<name>.thumb.jpg' in the temp directory; auto.exe may add a page
				// suffix to it, which scan_thumb_fnames picks up.
				string thumb_fname = Path.Combine(p_thumbs_dir, Path.GetFileName(p_filename) + ".thumb.jpg");
				Auto_cmdline cmdline = new Auto_cmdline(Auto_cmdline.k_create_thumb_base);
				cmdline.set_jpeg_rgb_output();
				// Thumbnails are RGB JPEGs bounded at 480 by 480 pixels for the given page, and
				// the separation query is added so the same run also reports separations.
				cmdline.add_qualifier("/PIX_X=480/PIX_Y=480");
				cmdline.set_parse_page(p_page_num);
				cmdline.set_input_output(p_filename, thumb_fname);
				p_separation_info.add_query_to_auto_cmd(cmdline);
				string cmd = cmdline.get_auto_cmdline();
				string run_dir_local = AppDomain.CurrentDomain.BaseDirectory;
				string stdout_local, stderr_local;
				// auto.exe is run from the executable's directory; a nonzero exit fails this page,
				// with its output printed only in verbose mode.
				int ret = Oris.Xqt_program.execute(Path.Combine(run_dir_local, "auto.exe"), cmd, run_dir_local, out stdout_local, out stderr_local);
				if (ret == 0) {
					if (m_verbose) {
						System.Console.WriteLine("Create_thumbs: thumbnail file(s) created");
					}
					p_separation_info.parse_stdout_to_separation_info(stdout_local, m_debug);
					update_db(p_job_info, p_filename, thumb_fname, p_page_num, p_page_numbers_generated);
				}
				else {
					if (m_verbose) {
						System.Console.WriteLine("Create_thumbs: thumbnail creation failed: ");
					}
					if (m_verbose) {
						System.Console.WriteLine(stdout_local + stderr_local);
					}
					return false;
				}
				return true;
			}

			private void update_db(Job_info p_job_info, string p_ori_filename, string p_thumbs_fname, int p_page_num,
				HashSet<int> p_page_numbers_generated)
			{
				List<string> thumb_filenames = new List<string>();
				List<string> page_numbers = new List<string>();
				List<Tuple<string, string>> extra_thumb_filenames = new List<Tuple<string, string>>();
				// Each thumbnail file auto.exe left for this source is stored as a preview and
				// then deleted from the temp directory.
				scan_thumb_fnames(p_thumbs_fname, thumb_filenames, page_numbers);
				if (m_verbose) {
					System.Console.WriteLine("Create_thumbs: update_db original file=" + p_ori_filename);
				}
				int max_page_num = 0;
				for (int i = 0; i < thumb_filenames.Count; i++) {
					string thumb_fname = thumb_filenames[i];
					string page_number = page_numbers[i];
					if (m_verbose) {
						System.Console.WriteLine("Create_thumbs: update_db thumb file='" + thumb_fname + "' raw page number='" + page_number + "'");
					}
					// A file with no suffix counts as page 1; a non-numeric suffix is held back
					// and numbered after the numeric pages.
					if (String.IsNullOrEmpty(page_number)) {
						page_number = "1";
					}
					int pg_num_int = 1;
					if (!int.TryParse(page_number, out pg_num_int)) {
						extra_thumb_filenames.Add(new Tuple<string, string>(thumb_fname, page_number));
						continue;
					}
					max_page_num = Math.Max(max_page_num, pg_num_int);
					// A page already stored earlier in this file's processing is reported on the
					// console but stored again.
					if (p_page_numbers_generated.Contains(pg_num_int)) {
						System.Console.WriteLine("twice page " + pg_num_int + " for '" + p_ori_filename + "'");
					}
					// In per-page mode the requested page number overrides the suffix, and only
					// the first numeric file is stored because the loop breaks after it.
					if (p_page_num != 0) {
						pg_num_int = p_page_num;
					}
					store_db_preview_image(p_job_info, p_ori_filename, pg_num_int, thumb_fname);
					// cleanup
					File.Delete(thumb_fname);
					p_page_numbers_generated.Add(pg_num_int);
					if (p_page_num != 0)
						break;
				}

				// Thumbnails whose page text is not a number are appended after the highest
				// numeric page, continuing from max_page_num. With no numeric pages, the first is
				// stored as page 1.
				if (p_page_num == 0) {
					foreach (Tuple<string, string> thumb_info in extra_thumb_filenames) {
						int pg_num_int = ++max_page_num;
						System.Console.WriteLine("'" + thumb_info.Item1 + "': page number '" + thumb_info.Item2
							+ "' stored as page " + pg_num_int + ".");
						store_db_preview_image(p_job_info, p_ori_filename, pg_num_int, thumb_info.Item1);
						File.Delete(thumb_info.Item1);
						p_page_numbers_generated.Add(pg_num_int);
					}
				}
			}

			/// <summary>
			/// Pixel size comes from File_type_finder and the JPEG bytes are stored as the preview
			/// of the given page; a database error is logged and gives false.
			/// </summary>
			private bool store_db_preview_image(Job_info p_job_info, string p_ori_filename, int p_page_num_int,
				string p_found_fname)
			{
				FiTyFi_info fi = new FiTyFi_info();
				File_type_finder.query_one_file_basic(p_found_fname, 0, fi);

				byte[] thumb_data = File.ReadAllBytes(p_found_fname);

				string errmsg = null;
				p_job_info.set_file_preview(p_page_num_int, fi.m_size_pix_x, fi.m_size_pix_y, thumb_data, out errmsg);
				if (!String.IsNullOrEmpty(errmsg)) {
					add_log("Failed to update thumbnail database record, errmsg=" + errmsg);
					return false;
				}

				return true;
			}

			/// <summary>
			/// Collects files in the thumbnail's directory that start with its base name and end
			/// with its extension, taking the text between as the page number, e.g. for
			/// 'a.pdf.thumb.jpg' the file 'a.pdf.thumb003.jpg' gives '003' and the file itself
			/// gives null.
			/// </summary>
			private void scan_thumb_fnames(string p_thumbs_fname, List<string> p_thumbs_fnames, List<string> p_page_numbers)
			{
				string pref = Path.GetFileNameWithoutExtension(p_thumbs_fname);
				string ext = Path.GetExtension(p_thumbs_fname);
				string dir = Path.GetDirectoryName(p_thumbs_fname);
				// The two output lists stay parallel: entry i of the page list belongs to entry i
				// of the file list.
				string[] files = Directory.GetFiles(dir, pref + "*" + ext);
				foreach (string left_path in files) {
					string left_filename = Path.GetFileName(left_path);
					string page_num = null;
					if (left_filename.Length > pref.Length + ext.Length) {
						page_num = left_filename.Substring(pref.Length, left_filename.Length - pref.Length - ext.Length);
					}
					p_thumbs_fnames.Add(left_path);
					p_page_numbers.Add(page_num);
				}
			}

			/// <summary>
			/// Reads type, page count and document details of the source and stores them as the
			/// job's detail info; type and page count are also returned for the render choice.
			/// </summary>
			private void store_db_file_info(Job_info p_job_info, string p_ori_filename, out string p_file_type, out int p_num_pages)
			{
				FiTyFi_info fi = new FiTyFi_info();
				File_type_finder.query_one_file_basic(p_ori_filename, 0, fi);
				p_file_type = fi.m_file_type;
				p_num_pages = fi.m_num_pages;
				Dictionary<string, string> pdl = new Dictionary<string, string>();
				pdl["file_type"] = fi.m_file_type;
				pdl["file_subtype"] = fi.m_file_subtype;
				pdl["file_colorspace"] = fi.m_file_colorspace;
				pdl["page_width_px"] = fi.m_size_pix_x.ToString();
				pdl["page_height_px"] = fi.m_size_pix_y.ToString();
				pdl["page_count"] = fi.m_num_pages.ToString();
				pdl["file_title"] = fi.m_meta_file_title;
				pdl["file_author"] = fi.m_meta_file_author;
				pdl["file_creator_tool"] = fi.m_file_creator_tool;
				pdl["file_creation_date"] = fi.m_file_create_date;
				pdl["pdf_version"] = fi.m_pdf_version;
				pdl["pdf_has_tags"] = "0";
				if (m_verbose) {
					System.Console.WriteLine("Create_thumbs: store_db_file_info file=" + p_ori_filename);
				}
				string errmsg = null;
				// set_detail_info is first called with index 0 and no page sizes, then once per
				// page with that page's millimetre size added to the same dictionary, so index 0
				// is written again for the first page; invariant culture keeps '.' as the decimal
				// separator.
				bool okay = p_job_info.set_detail_info(pdl, 0, out errmsg);
				if (okay) {
					for (int i = 0; i < fi.m_page_sizes_mm.Count; i++) {
						pdl["page_width_mm"] = fi.m_page_sizes_mm[i].m_x.ToString(System.Globalization.CultureInfo.InvariantCulture);
						pdl["page_height_mm"] = fi.m_page_sizes_mm[i].m_y.ToString(System.Globalization.CultureInfo.InvariantCulture);
						okay = p_job_info.set_detail_info(pdl, i, out errmsg);
						if (!okay) {
							break;
						}
					}
				}
				if (!okay) {
					add_log("Failed to store file attribute data, errmsg=" + errmsg);
				}
			}
		}

		/// <summary>
		/// This is the implementation for the DeepZoomer.
		/// </summary>
		private class Deep_zoom
		{
			/// <summary>
			/// Cleared by --skip_intermediate; while set, a TIFF intermediate is rendered before
			/// tiling.
			/// </summary>
			private bool m_build_intermediate = true;
			/// <summary>
			/// Set by --rip_devicen to tile straight from the source in DeviceN instead of from the
			/// intermediate TIFF.
			/// </summary>
			private bool m_rip_devicen = false;
			private bool m_verbose = false;
			private bool m_debug = false;
			private int m_jobid = 0;
			private string m_dsn = null;
			/// <summary>
			/// Tile resolution in lines per millimetre, changed by --lpmm; the intermediate is
			/// rendered at six times this value.
			/// </summary>
			private float m_lpmm = 23.622047f;
			private string m_intermediate_name = null;
			private string m_target_name = null;
			/// <summary>
			/// Output folder name, relative to the source file's folder; execute rejects '.'.
			/// </summary>
			private string m_target_dir = ".DeepZoom";
			/// <summary>
			/// Job flag given by --flag_name, set to 'available' or 'error' once processing ends.
			/// </summary>
			private string m_flag_name = null;
			/// <summary>
			/// --colmap entries in 'source=target' form, kept in command line order.
			/// </summary>
			private List<string> m_colmapping = new List<string>();
			private List<string> m_sepselect = new List<string>();
			private string m_spocotable = null;
			/// <summary>
			/// Page to render, from --page; execute turns 0 into 1.
			/// </summary>
			private int m_page_num = 0;

			/// <summary>
			/// If one processed a multi-page job with ctw_maintenance one got '002'
			/// as file extensions with dot notation or '_002' as appended string with nodot.
			/// </summary>
			private int fix_auto_multipage_filename(string p_out_file_name, string p_out_file_extension,
				string p_intended_file_name = null)
			{
				// With name 'X' and extension '.tif', the single-page output is 'X.tif' and the
				// numbered outputs are 'X001.tif' and 'X002.tif'; an empty extension selects the
				// directory branch, where the same names are tile folders. Returns 1 when a rename
				// happened, 0 otherwise.
				var p_out_file = p_out_file_name + p_out_file_extension;
				string page1_file = p_out_file_name + "001" + p_out_file_extension;
				string page2_file = p_out_file_name + "002" + p_out_file_extension;

				if (!String.IsNullOrEmpty(p_out_file_extension))
				{
					// A plain output older than page 001 comes from an earlier run and is removed
					// so page 001 can take its name; page 002 is removed too, and File.Delete does
					// not throw for a missing file.
					if (File.Exists(page1_file) && File.Exists(p_out_file) && File.GetLastWriteTimeUtc(p_out_file) < File.GetLastWriteTimeUtc(page1_file))
					{
						File.Delete(p_out_file);
					}
					// delete in cache view files set
					File.Delete(page2_file);
					// Without an intended name, page 001 is renamed to the plain name when no
					// plain file exists.
					if (p_intended_file_name == null)
					{
						if (!File.Exists(p_out_file) && File.Exists(page1_file))
						{
							File.Move(page1_file, p_out_file);
							return 1;
						}
					}
					else
					{
						// With an intended name, any old target is deleted first, and the plain
						// output is preferred over page 001 as the file to rename.
						var target_file = p_intended_file_name + p_out_file_extension;
						File.Delete(target_file);
						if (File.Exists(p_out_file))
						{
							File.Move(p_out_file, target_file);
							return 1;
						}
						else if (File.Exists(page1_file))
						{
							File.Move(page1_file, target_file);
							return 1;
						}
					}
				}
				else
				{
					// Directory form of the same steps, used for the DeviceN tile folder.
					if (Directory.Exists(page1_file) && Directory.Exists(p_out_file) && Directory.GetLastWriteTimeUtc(p_out_file) < Directory.GetLastWriteTimeUtc(page1_file))
					{
						Directory.Delete(p_out_file, true);
					}
					// cache view files set
					if (Directory.Exists(page2_file))
					{
						Directory.Delete(page2_file, true);
					}
					if (p_intended_file_name == null)
					{
						if (!Directory.Exists(p_out_file) && Directory.Exists(page1_file))
						{
							Directory.Move(page1_file, p_out_file);
							return 1;
						}
					}
					else
					{
						if (Directory.Exists(p_intended_file_name))
						{
							Directory.Delete(p_intended_file_name, true);
						}
						if (Directory.Exists(p_out_file))
						{
							Directory.Move(p_out_file, p_intended_file_name);
							return 1;
						}
						else if (Directory.Exists(page1_file))
						{
							Directory.Move(page1_file, p_intended_file_name);
							return 1;
						}
					}
				}
				// 0 when nothing was renamed, including when neither output exists.
				return 0;
			}

			/// <summary>
			/// Loads the job, finds its master file and processes it; the flag records how
			/// processing went, while the return value is true whenever the job and its file
			/// loaded.
			/// </summary>
			private bool add_jobid(int p_jobid, out string p_error_msg)
			{
				Job_info ji = Job_info.create_with_id(p_jobid, out p_error_msg);
				// The null-conditional keeps a missing job from throwing on this line; an error
				// text from either call ends processing with false.
				var tjf = ji?.get_master_job_file(out p_error_msg);
				if (!String.IsNullOrEmpty(p_error_msg)) {
					add_log("Failed to load job ID='" + p_jobid + "', errmsg=" + p_error_msg);
					return false;
				}
				string p_filename = tjf.m_PersistAsFilename;
				p_filename = p_filename.Replace('/', '\\');
				if (m_debug) {
					add_log("Job ID='" + p_jobid + "', File=" + p_filename);
				}
				// add_file's result only decides the flag value below.
				bool okay = add_file(p_filename, out p_error_msg);
				if (!String.IsNullOrEmpty(m_flag_name)) {
					string new_value = okay ? "available" : "error";
					if (m_debug) {
						add_log("For job ID='" + p_jobid + "', set flag '" + m_flag_name + "' to '" + new_value + "'");
					}
					ji.set_flag(m_flag_name, new_value);
				}
				return true;
			}

			private bool add_file(string p_filename, out string p_error_msg)
			{
				p_error_msg = null;
				if (m_verbose) {
					add_log("Processing '" + p_filename + "'.");
				}
				// A missing source file is logged and counted as success.
				if (!System.IO.File.Exists(p_filename)) {
					add_log("Skipped '" + p_filename + "' because no such entry.");
					return true;
				}

				// get deepzoom image directory and clean it up to avoid old files
				string target_directory = Path.Combine(Path.GetDirectoryName(p_filename), m_target_dir);
				// Targets sit in m_target_dir beside the source, e.g. source 'C:\jobs\a.pdf' with
				// target name 'tiles' gives 'C:\jobs\.DeepZoom\tiles'; the intermediate uses
				// m_intermediate_name there, or the target name, with '.tif' appended.
				string target_name = m_target_name;
				if (String.IsNullOrEmpty(target_name)) {
					target_name = Path.GetFileName(p_filename);
				}
				string target_filename = Path.Combine(target_directory, target_name);
				string intermediate_out_file_name;
				const string intermediate_file_extension = ".tif";
				if (String.IsNullOrEmpty(m_intermediate_name)) {
					intermediate_out_file_name = Path.Combine(target_directory, target_name);
				}
				else {
					intermediate_out_file_name = Path.Combine(target_directory, m_intermediate_name);
				}

				// The target directory is created when needed; existing content is not cleared
				// here.
				Directory.CreateDirectory(target_directory);

				if (m_verbose) {
					add_log("Target dir: '" + target_directory + "'");
					add_log("Target filename: '" + target_filename + "'");
					if (m_build_intermediate) {
						add_log("Intermediate filename: '" + intermediate_out_file_name + "*" + intermediate_file_extension + "'");
					}
				}

				Separations_collector separation_info = new Separations_collector();
				// Separation info from the intermediate run is stored right away; a failed
				// intermediate is only logged by create_intermediate_image and processing goes on.
				if (m_build_intermediate && create_intermediate_image(p_filename, intermediate_out_file_name,
					intermediate_file_extension, separation_info)) {
					separation_info.store_db_separation_info(p_filename, m_debug);
				}

				string page_index = "";
				bool ok;
				// DeviceN mode tiles straight from the source into a temporary DZ<pid> folder,
				// then moves the tile folder and its '.xml' file to the target name.
				if (m_rip_devicen) {
					// create a temporary deepzoom image directory
					string dz_temp = Path.Combine(target_directory, "DZ" + Process.GetCurrentProcess().Id);
					if (m_verbose) {
						add_log("Creating devicen deep zoom image " + target_name + " for page '" + page_index + "'.");
					}
					ok = create_deepzoom_image_devicen(p_filename, dz_temp, separation_info);
					if (ok) {
						// Both calls rename dz_temp or dz_temp001 to target_filename, once for the
						// folder and once for the '.xml' file.
						fix_auto_multipage_filename(dz_temp, "", target_filename);
						fix_auto_multipage_filename(dz_temp, ".xml", target_filename);
					}
					// if the above command wasn't called for producing intermediates then store db info
					if (ok && !m_build_intermediate) {
						// Separation info is stored here only when no intermediate run stored it
						// already.
						separation_info.store_db_separation_info(p_filename, m_debug);
					}
				}
				else {
					// The standard mode tiles the intermediate TIFF; with --skip_intermediate this
					// reads a TIFF left by an earlier run.
					string source_filename = intermediate_out_file_name + intermediate_file_extension;
					if (m_verbose) {
						add_log("Creating deep zoom image " + target_name + " for page '" + page_index + "'.");
					}
					ok = create_deepzoom_image(source_filename, target_filename);
				}
				return ok;
		   }

			/// <summary>
			/// Renders one page as a DeviceN TIFF at six times the tile resolution, normalizes
			/// auto.exe's page-numbered name, then reads the separation report from its output.
			/// </summary>
			private bool create_intermediate_image(string p_filename, string p_out_file_name,
				string p_out_file_extension, Separations_collector p_separation_info)
			{
				var p_out_file = p_out_file_name + p_out_file_extension;

				Auto_cmdline cmdline = new Auto_cmdline(Auto_cmdline.k_create_devicen_base);
				cmdline.set_tiff_devicen_output();
				cmdline.set_parse_page(m_page_num);
				cmdline.set_resolution(6 * m_lpmm);
				cmdline.set_input_output(p_filename, p_out_file);
				if (p_separation_info != null) {
					p_separation_info.add_query_to_auto_cmd(cmdline);
				}
				string cmd = cmdline.get_auto_cmdline();
				if (m_debug) {
					add_log("Debug information:\n\tAUTO CALL FROM create_intermediate_image:\n\t" + cmd + "\n");
				}
				string run_dir_local = AppDomain.CurrentDomain.BaseDirectory;
				string stdout_local, stderr_local;
				if (Oris.Xqt_program.execute(Path.Combine(run_dir_local, "auto.exe"), cmd, run_dir_local, out stdout_local, out stderr_local) != 0) {
					add_log("Intermediate image creation failed:" + stderr_local + stdout_local);
					return false;
				}
				// Renames 'name001.tif' to 'name.tif' when auto.exe numbered its output.
				fix_auto_multipage_filename(p_out_file_name, p_out_file_extension);
				if (p_separation_info != null) {
					p_separation_info.parse_stdout_to_separation_info(stdout_local, m_debug);
				}
				return true;
			}

			/// <summary>
			/// Tiles an RGB deep zoom image from the given file, adding colour mapping, separation
			/// selection and the spot color table to the auto.exe call.
			/// </summary>
			private bool create_deepzoom_image(string p_filename, string p_out_filename)
			{
				string cmod = null;
				if (m_colmapping.Count > 0) {
					string allcolmod = null;
					int sepnum = 0;
					foreach (string col in m_colmapping) {
						// Entries without '=' are skipped and take no number; the rest are
						// numbered in order with three digits, e.g. 'Spot A=OMIT' then 'Cyan=Red'
						// give 001=(SEP,OMIT,SOURCE="(Spot A)") and
						// 002=(SEP,SOURCE="(Cyan)",TARGET="Red").
						int equals_pos = col.IndexOf('=');
						if (equals_pos >= 0) {
							string srccol = col.Substring(0, equals_pos);
							string dstcol = col.Substring(equals_pos + 1);
							string colmod;
							if (dstcol == "OMIT") {
								colmod = string.Format("{0:D3}=(SEP,OMIT,SOURCE=\"({1})\")", ++sepnum, srccol);
							}
							else if (dstcol == "CMYK") {
								colmod = string.Format("{0:D3}=(SEP,CMYK,SOURCE=\"({1})\")", ++sepnum, srccol);
							}
							else {
								colmod = string.Format("{0:D3}=(SEP,SOURCE=\"({1})\",TARGET=\"{2}\")", ++sepnum, srccol, dstcol);
							}
							if (allcolmod == null) {
								allcolmod = colmod;
							}
							else {
								allcolmod += "," + colmod;
							}
							if (m_verbose) {
								add_log("Using color mapping " + string.Format("{0:D3}", sepnum) + ": '" + srccol + "' ==> '" + dstcol + "'");
							}
						}
					}
					if (allcolmod != null) {
						cmod = "/MODIFY=(COLOR=(" + allcolmod + "))";
					}
				}

				string sepsel = null;
				// Each selected separation is wrapped as "(name)" and joined, e.g. C and Spot 1
				// give /SEPSELECT=(SEPS=("(C)","(Spot 1)")).
				if (m_sepselect.Count > 0) {
					string allsepsel = null;
					foreach (string separation in m_sepselect) {
						if (allsepsel != null) {
							allsepsel += ",";
						}
						allsepsel += "\"(" + separation + ")\"";
					}
					if (allsepsel != null) {
						sepsel = "/SEPSELECT=(SEPS=(" + allsepsel + "))";
					}
				}

				if (!String.IsNullOrEmpty(m_spocotable) && m_verbose) {
					add_log("Using spot color table: " + m_spocotable);
				}

				// cmod and sepsel stay null when no entry applies and are passed to add_qualifier
				// as they are.
				Auto_cmdline cmdline = new Auto_cmdline(Auto_cmdline.k_create_tiles_base);
				cmdline.set_resolution(m_lpmm);
				cmdline.set_input_output(p_filename, p_out_filename);
				cmdline.add_qualifier(cmod);
				cmdline.add_qualifier(sepsel);
				cmdline.add_spoco_table(m_spocotable);
				cmdline.set_tiles_rgb_output();

				string cmd = cmdline.get_auto_cmdline();
				if (m_debug) {
					add_log("Debug information:\n\tAUTO CALL FROM create_deepzoom_image:\n\t" + cmd + "\n");
				}
				string run_dir_local = AppDomain.CurrentDomain.BaseDirectory;
				string stdout_local, stderr_local;
				if (Oris.Xqt_program.execute(Path.Combine(run_dir_local, "auto.exe"), cmd, run_dir_local, out stdout_local, out stderr_local) != 0) {
					add_log("Deep zoom image creation failed:" + stderr_local + stdout_local);
					return false;
				}
				return true;
			}

			/// <summary>
			/// DeviceN tiling of the page chosen by --page, with the separation query added so the
			/// same run fills separation info; --colmap and --sepselect are not applied here.
			/// </summary>
			private bool create_deepzoom_image_devicen(string p_filename, string p_out_filename,
				Separations_collector p_separation_info)
			{
				if (!String.IsNullOrEmpty(m_spocotable) && m_verbose) {
					add_log("Using spot color table: " + m_spocotable);
				}

				Auto_cmdline cmdline = new Auto_cmdline(Auto_cmdline.k_create_tiles_devicen_base);
				cmdline.set_resolution(m_lpmm);
				cmdline.set_parse_page(m_page_num);
				cmdline.set_input_output(p_filename, p_out_filename);
				cmdline.add_spoco_table(m_spocotable);
				cmdline.set_tiles_devicen_output();
				if (p_separation_info != null) {
					p_separation_info.add_query_to_auto_cmd(cmdline);
				}
				string cmd = cmdline.get_auto_cmdline();
				if (m_debug) {
					add_log("Debug information:\n\tAUTO CALL FROM create_deepzoom_image_devicen:\n\t" + cmd + "\n");
				}
				string run_dir_local = AppDomain.CurrentDomain.BaseDirectory;
				string stdout_local, stderr_local;
				if (Oris.Xqt_program.execute(Path.Combine(run_dir_local, "auto.exe"), cmd, run_dir_local, out stdout_local, out stderr_local) != 0) {
					add_log("Deep zoom image creation failed:" + stderr_local + stdout_local);
					return false;
				}
				if (p_separation_info != null) {
					p_separation_info.parse_stdout_to_separation_info(stdout_local, m_debug);
				}

				return true;
			}

			public bool execute(string[] p_args, out string p_return_msg)
			{
				p_return_msg = null;
				bool force_all = false;
				string errmsg;
				// Options that take a value read the next entry, which the loop then skips;
				// unknown options are ignored, and --jobid or --page keep 0 when their number does
				// not parse.
				for (int z = 1; z < p_args.Length; z++)
				{
					if (p_args[z] == "--force_all")
					{
						force_all = true;
					}
					else if (p_args[z] == "--verbose")
					{
						m_verbose = true;
					}
					else if (p_args[z] == "--debug")
					{
						m_debug = true;
					}
					else if (p_args[z] == "--skip_intermediate")
					{
						m_build_intermediate = false;
					}
					else if (p_args[z] == "--rip_devicen")
					{
						m_rip_devicen = true;
					}
					else if (p_args[z] == "--dsn")
					{
						m_dsn = p_args[++z];
					}
					else if (p_args[z] == "--intermediate_name")
					{
						m_intermediate_name = p_args[++z];
					}
					else if (p_args[z] == "--target_name")
					{
						m_target_name = p_args[++z];
					}
					else if (p_args[z] == "--flag_name")
					{
						m_flag_name = p_args[++z];
					}
					else if (p_args[z] == "--lpmm")
					{
						// --lpmm is parsed with Oris.Basics.dds_parse_float; a result of zero or
						// less is rejected below.
						m_lpmm = Oris.Basics.dds_parse_float(p_args[++z]);
					}
					else if (p_args[z] == "--jobid")
					{
						Int32.TryParse(p_args[++z], out m_jobid);
					}
					else if (p_args[z] == "--colmap")
					{
						m_colmapping.Add(p_args[++z]);
					}
					else if (p_args[z] == "--sepselect")
					{
						m_sepselect.Add(p_args[++z]);
					}
					else if (p_args[z] == "--spocotable")
					{
						m_spocotable = p_args[++z];
					}
					else if (p_args[z] == "--target_dir")
					{
						m_target_dir = p_args[++z];
					}
					else if (p_args[z] == "--page")
					{
						Int32.TryParse(p_args[++z], out m_page_num);
					}
					// we ignore unknown parameters
				}
				// Checks run in this order, each returning false with its own message: job id and
				// DSN, a target dir other than '.', a target name that is a bare file name, an
				// intermediate name of the same kind unless --skip_intermediate, and a positive
				// resolution.
				if (m_jobid == 0 || String.IsNullOrEmpty(m_dsn))
				{
					p_return_msg = "--jobid and --dsn must be specified.";
					return false;
				}
				if (m_target_dir == ".")
				{
					p_return_msg = "Target dir must not be same as source dir.";
					return false;
				}
				// An empty --target_name is refused as well, so the option is required; 'sub\x'
				// fails because its file name part is only 'x'.
				if (String.IsNullOrEmpty(m_target_name) || m_target_name != Path.GetFileName(m_target_name))
				{
					p_return_msg = "No directories allowed in --target_name.";
					return false;
				}
				if (m_build_intermediate)
				{
					if (String.IsNullOrEmpty(m_intermediate_name) || m_intermediate_name != Path.GetFileName(m_intermediate_name))
					{
						p_return_msg = "No directories allowed in --intermediate_name.";
						return false;
					}
				}
				if (m_lpmm <= 0)
				{
					p_return_msg = "The resolution must be greater than zero.";
					return false;
				}
				// Page 0 means no --page was given and becomes page 1.
				if (m_page_num == 0)
				{
					m_page_num = 1;
				}
				// Separation names are trimmed here, so ' C ' and 'C' select the same separation.
				for (int i = 0; i < m_sepselect.Count; i++)
				{
					m_sepselect[i] = m_sepselect[i].Trim();
				}
				if (m_debug || m_verbose)
				{
					System.Console.WriteLine("************************************************************************************");
					System.Console.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " Deepzoom version = 2.0 (ctw_maintenance.exe). Unicode mode = Yes!");
				}
				if (m_debug && m_verbose)
				{
					for (int i = 0; i < m_colmapping.Count; i++)
					{
						if (i == 0) System.Console.WriteLine("    'colmapping' => ");
						System.Console.WriteLine("        \"" + m_colmapping[i] + "\"");
					}
					System.Console.WriteLine("    'debug' => " + m_debug);
					System.Console.WriteLine("    'dsn' => \"" + m_dsn + "\"");
					System.Console.WriteLine("    'flag_name' => \"" + m_flag_name + "\"");
					System.Console.WriteLine("    'force_all' => " + force_all);
					System.Console.WriteLine("    'build_intermediate' => " + m_build_intermediate);
					System.Console.WriteLine("    'rip_devicen' => " + m_rip_devicen);
					System.Console.WriteLine("    'intermediate_name' => \"" + m_intermediate_name + "\"");
					System.Console.WriteLine("    'jobid' => \"" + m_jobid + "\"");
					System.Console.WriteLine("    'lpmm' => " + m_lpmm.ToString(System.Globalization.CultureInfo.InvariantCulture));
					System.Console.WriteLine("    'target_dir' => \"" + m_target_dir + "\"");
					System.Console.WriteLine("    'target_name' => \"" + m_target_name + "\"");
					for (int i = 0; i < m_sepselect.Count; i++)
					{
						if (i == 0) System.Console.WriteLine("    'sepselect' => ");
						System.Console.WriteLine("        \"" + m_sepselect[i] + "\"");
					}
				}
				// The database is opened only after every option passed its checks, and the single
				// job from --jobid is then processed.
				CTuner.net.DB.init_db(m_dsn);
				return add_jobid(m_jobid, out errmsg);
			}

		}

	}
}
