/*
 * Command-line entry point for workflow maintenance. The first argument picks a verb. Export,
 * import, restore, upgrade and add_dsn are parsed as "--name value" options and checked for
 * required names, while the pl_sub_ verbs pass the whole argument array to Perl_helpers. All
 * option verbs except add_dsn open one CtwMaintenanceDbInterface and give it, with a shared
 * StringBuilder of errors, to the helper that does the work. The returned int is the process exit
 * code, and it is 1 on usage, file or connection errors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Dorvotro.ColorTunerWeb;

namespace Ctw_maintenance
{
    public class Program
    {
        /// <summary>
        /// Printed for an unknown verb and after each usage error; options in brackets are
        /// optional, and the required names checked in RunCommand must stay in step with this text.
        /// </summary>
        private const string Usage = "Usage: ctw_maintenance.exe VERB ...\n"
            + "  export --dsn D --id N --file OUT.xml [--backup] [--watched_folder DIR]\n"
            + "  import|restore --dsn D --file IN.xml [--name N] [--workflowclass C] [--printer_id ID] [--displayname N]\n"
            + "  upgrade --dsn D --reference NAME [--ids 1,2,...]\n"
            + "  add_dsn --dsn NAME --description T --server H --port P --database DB --user U --password PW\n"
            + "  pl_sub_create_thumbs --dsn D [--scan] [--verbose] [--debug] FILE...\n"
            + "  pl_sub_create_deepzoom_image --jobid N --dsn D --target_name T --intermediate_name I ...\n"
            + "  pl_sub_send_email|pl_sub_send_email_logged TO SENDER MESSAGE JOB_ID DSN\n"
            + "  pl_sub_send_notification_email EVENT_TAG SENDER RECIPIENT HOST EVENT_TYPE EVENT_TIME LANGUAGE JOB_ID DSN\n"
            + "  pl_sub_auto_cli_modify_by_jt EVENT_TAG LANGUAGE DSN JOB_ID TYPE_HOME HOTFOLDER_HOME JT_NAME OUTFILE LOG_FILE";

        public static int Main(string[] args)
        {
            string message = null;
            string log;
            int result;
            // With no arguments the verb is the empty string, which falls to the default case,
            // prints the usage and exits with 1.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "export":
                case "import":
                case "restore":
                case "upgrade":
                case "add_dsn":
                    // The option verbs return from here, so the message printing below applies
                    // only to the pl_sub_ verbs.
                    return RunCommand(args);
                case "pl_sub_create_thumbs":
                    // Each Perl_helpers call gets args with args[0], the verb itself, still in it,
                    // and its int result becomes the exit code.
                    result = Perl_helpers.pl_sub_create_thumbs(args, out message);
                    break;
                case "pl_sub_create_deepzoom_image":
                    result = Perl_helpers.pl_sub_create_deepzoom_image(args, out message);
                    break;
                case "pl_sub_send_email":
                    result = Perl_helpers.pl_sub_send_email(args, out message, out log);
                    if (!string.IsNullOrEmpty(log)) Console.WriteLine(log);
                    break;
                case "pl_sub_send_email_logged":
                    result = Perl_helpers.pl_sub_send_email_logged(args, out message);
                    break;
                case "pl_sub_send_notification_email":
                    result = Perl_helpers.pl_sub_send_notification_email(args, out message);
                    break;
                case "pl_sub_auto_cli_modify_by_jt":
                    result = Perl_helpers.pl_sub_auto_cli_modify_by_jt(args, out message);
                    break;
                default:
                    Console.WriteLine(Usage);
                    return 1;
            }
            if (!string.IsNullOrEmpty(message)) Console.WriteLine(message);
            return result;
        }

        /// <summary>
        /// The commands with "--name value" options.
        /// </summary>
        private static int RunCommand(string[] args)
        {
            string verb = args[0];
            var options = new Dictionary<string, string>();
            for (int z = 1; z < args.Length; z++)
            {
                // "--backup" is the only flag without a value and is tested first so it does not
                // take the next argument; every other "--name" takes the following argument, so
                // "--id 5 --backup" gives id=5 and backup=true. A repeated option keeps its last
                // value, and a bare word or a trailing "--name" ends with a usage error.
                if (args[z] == "--backup")
                    options["backup"] = "true";
                else if (args[z].StartsWith("--") && z + 1 < args.Length)
                    options[args[z].Substring(2)] = args[++z];
                else
                    return UsageError("unknown or incomplete option " + args[z]);
            }
            // Any verb other than export, upgrade or add_dsn is import or restore here, and those
            // two share the dsn and file requirement.
            string[] required = verb == "export" ? new[] { "dsn", "id", "file" }
                : verb == "upgrade" ? new[] { "dsn", "reference" }
                : verb == "add_dsn" ? new[] { "dsn", "description", "server", "port", "database", "user", "password" }
                : new[] { "dsn", "file" };
            foreach (string name in required)
            {
                if (!options.ContainsKey(name)) return UsageError("--" + name + " must be specified.");
            }
            // Gives null for an option that was not given, which is how the optional ones such as
            // ids, watched_folder and name reach the helpers.
            Func<string, string> option = name => options.ContainsKey(name) ? options[name] : null;

            // add_dsn only registers an ODBC data source and returns before any database
            // connection is opened.
            if (verb == "add_dsn")
            {
                string error;
                if (!Odbc_cp_interface.add_system_dsn(option("dsn"), option("description"), option("server"), option("port"),
                        option("database"), option("user"), option("password"), out error))
                {
                    Console.WriteLine("Creating DSN " + option("dsn") + " failed: " + error);
                    return 1;
                }
                Console.WriteLine("DSN " + option("dsn") + " created.");
                return 0;
            }

            // The constructor appends to errorMsg when the connection does not open, so a
            // non-empty builder here means no usable connection.
            var errorMsg = new StringBuilder();
            var ctwMaintenanceDbInterface = new CtwMaintenanceDbInterface(option("dsn"), errorMsg);
            if (errorMsg.Length > 0)
            {
                Console.WriteLine(errorMsg.ToString());
                return 1;
            }
            if (verb == "export")
            {
                // backup is true from the mere presence of --backup; the exporter's return value
                // is the exit code as it is, and errorMsg is not printed here.
                return new ExportHelper().jm_maint_workflow_export(option("id"), options.ContainsKey("backup"), option("watched_folder"),
                    option("file"), ctwMaintenanceDbInterface, errorMsg, new ImportDbhelper());
            }
            if (verb == "upgrade")
            {
                int upgraded = UpgradeHelper.Upgrade(errorMsg, ctwMaintenanceDbInterface, option("ids"), option("reference"));
                // errorMsg is printed only for a non-zero result, so messages collected during a
                // successful upgrade are not shown.
                if (upgraded != 0) Console.WriteLine(errorMsg.ToString());
                return upgraded;
            }
            return Import(verb, option, ctwMaintenanceDbInterface, errorMsg);
        }

        /// <summary>
        /// import and restore: read the workflow file into its records, then store them.
        /// </summary>
        private static int Import(string verb, Func<string, string> option, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, StringBuilder errorMsg)
        {
            XDocument document;
            try
            {
                // A missing or malformed file ends with exit code 1 before any database work.
                document = XDocument.Load(option("file"));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            var workflowType = new Ctw_WorkflowType();
            // name and workflowclass are null when not given; any error from reading the type
            // stops the import before records are read or stored.
            WorkFlowTypeHelper.FetchWorkFlowType(document, workflowType, option("name"), option("workflowclass"), errorMsg);
            if (errorMsg.Length > 0)
            {
                Console.WriteLine(errorMsg.ToString());
                return 1;
            }
            // "Verb" carries import or restore on to the helpers that receive this dictionary;
            // displayname falls back to the name just read into workflowType.
            var paraDictionary = new Dictionary<string, string>
            {
                { "Verb", verb },
                { "workflowclass", workflowType.m_WorkflowClass },
                { "displayname", option("displayname") ?? workflowType.m_Name },
            };
            // Without --printer_id the key is absent rather than present with a null value.
            if (option("printer_id") != null) paraDictionary["printer.id"] = option("printer_id");

            // Filled from the same document by the three import helpers below, then handed
            // together to SaveToDb.
            var workflowNodes = new List<CT_workflownode>();
            var applications = new List<CT_application>();
            var timeIssuedApplications = new List<CT_application>();
            var userIssuedApplications = new List<CT_application>();
            var printers = new List<CT_printer>();
            var statusCommands = new List<CT_jobstatuscmd>();
            var applicationParameters = new List<CT_applparameter>();
            var workflowPaths = new List<CT_workflowpath>();
            var workflowParameters = new List<CT_parametername>();
            // The same dictionary goes to SaveToDb and then to HandleImportException, so the
            // second sees whatever the first put in it.
            var rollbackQueryDict = new Dictionary<string, string>();
            WorkFlowNodesHelper.ImportWorkFlowNodes(document, workflowNodes, applications, timeIssuedApplications, userIssuedApplications,
                printers, statusCommands, applicationParameters, paraDictionary);
            WorkflowPathsHelper.ImportWorkflowPaths(document, workflowPaths);
            JobTicketParameterHelper.ImportJobTicketParameters(document, paraDictionary, workflowParameters, "workflow");

            string updatedName;
            new ImportDbhelper().SaveToDb(workflowType, out updatedName, ctwMaintenanceDbInterface, rollbackQueryDict, applications,
                applicationParameters, timeIssuedApplications, userIssuedApplications, workflowNodes, paraDictionary, statusCommands,
                workflowPaths, workflowParameters);
            // errorMsg is not checked after SaveToDb; HandleImportException receives it with the
            // rollback queries and the updated name, and its return is the exit code.
            return new Exceptionhelper().HandleImportException(errorMsg, rollbackQueryDict, ctwMaintenanceDbInterface, updatedName);
        }

        /// <summary>
        /// Prints the reason, then the full usage, and gives exit code 1 for the caller to return.
        /// </summary>
        private static int UsageError(string error)
        {
            Console.WriteLine(error);
            Console.WriteLine(Usage);
            return 1;
        }
    }
}
