/*
 * Turns the workflow nodes of an exported workflow XML document into flat record lists: one
 * CT_workflownode per node, plus the applications, application parameters, printer and job status
 * commands found under it. ImportWorkFlowNodes walks the nodes in document order. For each node it
 * copies the known child elements into fields, then hands the same node element to
 * GetApplicationWithArguments, GetPrinterNode and GetJobStatusNode. Every derived record carries
 * the node's id, which ties it back to its node. The node is appended to p_workflow_nodes before
 * GetPrinterNode runs, because that helper finds it there by id and stores a printer lookup query
 * on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Ctw_maintenance
{
    class WorkFlowNodesHelper
    {
        /// <summary>
        /// All list arguments are outputs that are only appended to, never cleared, so a second
        /// call for another document adds to what is already there. paraDictionary is only read,
        /// for its printer.id entry.
        /// </summary>
        public static void ImportWorkFlowNodes(XDocument document, List<CT_workflownode> p_workflow_nodes,
            List<CT_application> applications,
            List<CT_application> timeIssuedApplications,
            List<CT_application> userIssuedApplications,
            List<CT_printer> printers,
            List<CT_jobstatuscmd> listStatusNode,
            List<CT_applparameter> applicationParameters,
            Dictionary<string, string> paraDictionary)
        {
            // A document without a root adds nothing to any list and reports nothing.
            if (document.Root == null)
            {
                return;
            }
            // Takes the workflownode elements from the workflownodes element of every child of the
            // root, where the export writes them (workflowtype/workflownodes/workflownode).
            IEnumerable<XElement> workflownodes = document.Root.Elements().Elements("workflownodes").Elements("workflownode");
            // Count() and ElementAt(i) evaluate the lazy query again on each call, so i addresses
            // the same element each time only while the document stays unchanged during the loop.
            for (int i = 0; i < workflownodes.Count(); i++)
            {
                CT_workflownode p_workflow_node = new CT_workflownode();
                // The id is the value of the element's first attribute, whatever its name. A
                // workflownode with no attributes makes FirstAttribute null, and reading Value
                // then throws a NullReferenceException that nothing here catches, ending the whole
                // import.
                var nodeid = workflownodes.ElementAt(i).FirstAttribute.Value;
                p_workflow_node.m_NODEID = nodeid;
                //TWorkflowNode
                foreach (XElement workflownode in workflownodes.ElementAt(i).Elements())
                {
                    // Each child is matched by element name against the fields below. A child
                    // marked null="true" stores null instead of its text, names not listed are
                    // ignored, and a name repeated within one node leaves the last value.
                    string value = workflownode.Value;
                    if (workflownode.Attribute("null") != null && workflownode.Attribute("null").Value == "true")
                        value = null;
                    if (workflownode.Name.ToString() == "internalname")
                        p_workflow_node.m_InternalName = value;
                    if (workflownode.Name.ToString() == "name")
                        p_workflow_node.m_Name = value;
                    if (workflownode.Name.ToString() == "description")
                        p_workflow_node.m_Description = value;
                    if (workflownode.Name.ToString() == "options")
                        p_workflow_node.m_Options = value;
                    if (workflownode.Name.ToString() == "reqfiledownloadpriv")
                        p_workflow_node.m_ReqFileDownloadPriv = value;
                    if (workflownode.Name.ToString() == "hotfolderspec")
                        p_workflow_node.m_HotfolderSpec = value;
                    if (workflownode.Name.ToString() == "inputfolder")
                        p_workflow_node.m_InputFolder = value;
                    if (workflownode.Name.ToString() == "tempfolder")
                        p_workflow_node.m_TempFolder = value;
                    // Numeric-looking settings such as this one are kept as unparsed strings.
                    if (workflownode.Name.ToString() == "filestabilityseconds")
                        p_workflow_node.m_FileStabilitySeconds = value;
                    if (workflownode.Name.ToString() == "filenameignoreregex")
                        p_workflow_node.m_FilenameIgnoreRegex = value;
                    if (workflownode.Name.ToString() == "filenameincluderegex")
                        p_workflow_node.m_FilenameIncludeRegex = value;
                    if (workflownode.Name.ToString() == "filenameexcluderegex")
                        p_workflow_node.m_FilenameExcludeRegex = value;
                    if (workflownode.Name.ToString() == "linkvalidatemilliseconds")
                        p_workflow_node.m_LinkValidateMilliSeconds = value;
                    if (workflownode.Name.ToString() == "taskrequirehost")
                        p_workflow_node.m_TaskRequireHost = value;
                    if (workflownode.Name.ToString() == "jobtrackingdsn")
                        p_workflow_node.m_JobTrackingDSN = value;
                    if (workflownode.Name.ToString() == "jobplancondition")
                        p_workflow_node.m_JobPlanCondition = value;
                    if (workflownode.Name.ToString() == "jobversionoption")
                        p_workflow_node.m_JobVersionOption = value;
                    if (workflownode.Name.ToString() == "timerintervalseconds")
                        p_workflow_node.m_TimerIntervalSeconds = value;
                    if (workflownode.Name.ToString() == "usertriggermenutext")
                        p_workflow_node.m_UserTriggerMenuText = value;
                    if (workflownode.Name.ToString() == "maxtaskstotalcount")
                        p_workflow_node.m_MaxTasksTotalCount = value;
                }
                // Added here, before GetPrinterNode, so that helper can find this node by id and
                // set its m_printerid.
                p_workflow_nodes.Add(p_workflow_node);
                //TApplParameter
                CT_application argumentApplication = new CT_application();
                CT_application timeIssuedApplication = new CT_application();
                CT_application userIssuedApplication = new CT_application();
                // Only the first application element of a node is read and further ones are
                // ignored; the same holds for the two kinds below.
                XElement applicationNodes = workflownodes.ElementAt(i).Elements("application").FirstOrDefault();
                if (applicationNodes != null)
                {
                    // The argType tag tells the three application kinds apart in the shared
                    // applicationParameters.
                    GetApplicationWithArguments(applicationNodes, argumentApplication, nodeid, applicationParameters, "application");
                    applications.Add(argumentApplication);
                }
                XElement timeIssuedApplicationNodes = workflownodes.ElementAt(i).Elements("timeissuedapplication").FirstOrDefault();
                if (timeIssuedApplicationNodes != null)
                {
                    GetApplicationWithArguments(timeIssuedApplicationNodes, timeIssuedApplication, nodeid, applicationParameters, "timeissuedapplication");
                    timeIssuedApplications.Add(timeIssuedApplication);
                }
                XElement userIssuedApplicationNodes = workflownodes.ElementAt(i).Elements("userissuedapplication").FirstOrDefault();
                if (userIssuedApplicationNodes != null)
                {
                    GetApplicationWithArguments(userIssuedApplicationNodes, userIssuedApplication, nodeid, applicationParameters, "userissuedapplication");
                    userIssuedApplications.Add(userIssuedApplication);
                }
                //TPrinter
                GetPrinterNode(workflownodes, i, printers, nodeid, p_workflow_nodes, paraDictionary);
                //TJobStatusCmd
                GetJobStatusNode(workflownodes, i, p_workflow_node, listStatusNode);
            }
        }

        /// <summary>
        /// Emits one CT_jobstatuscmd per statement element of every program in the node's first
        /// jobstatuscmds element; for example, two programs with three and one statements give four
        /// records. Each record takes the node id from p_workflow_node, the program name from the
        /// program's first attribute and the step from the statement's first attribute, so those
        /// elements need at least one attribute.
        /// </summary>
        private static void GetJobStatusNode(IEnumerable<XElement> workflownodes, int i, CT_workflownode p_workflow_node, List<CT_jobstatuscmd> listStatusNode)
        {
            var jobstatuscmds = workflownodes.ElementAt(i).Elements("jobstatuscmds").FirstOrDefault();
            // A node without jobstatuscmds adds no records.
            if (jobstatuscmds == null)
            {
                return;
            }
            var programs = jobstatuscmds.Elements("program");
            for (int k = 0; k < programs.Count(); k++)
            {
                var statements = programs.ElementAt(k).Elements("statement");
                for (int p = 0; p < statements.Count(); p++)
                {
                    CT_jobstatuscmd jobstatuscmd = new CT_jobstatuscmd();
                    jobstatuscmd.m_NODEID = p_workflow_node.m_NODEID;
                    jobstatuscmd.m_PROGRAMNAME = programs.ElementAt(k).FirstAttribute.Value;
                    jobstatuscmd.m_PROGRAMSTEP = statements.ElementAt(p).FirstAttribute.Value;
                    // Same name matching and null="true" rule as for the node fields; unknown
                    // children are skipped.
                    foreach (XElement statement in statements.ElementAt(p).Elements())
                    {
                        string value = statement.Value;
                        if (statement.Attribute("null") != null && statement.Attribute("null").Value == "true")
                            value = null;
                        if (statement.Name.ToString() == "operation")
                            jobstatuscmd.m_Operation = value;
                        if (statement.Name.ToString() == "options")
                            jobstatuscmd.m_Options = value;
                        if (statement.Name.ToString() == "triggeronobjectkind")
                            jobstatuscmd.m_TriggerOnObjectKind = value;
                        if (statement.Name.ToString() == "applytoobjectkind")
                            jobstatuscmd.m_ApplyToObjectKind = value;
                        if (statement.Name.ToString() == "name")
                            jobstatuscmd.m_Name = value;
                        if (statement.Name.ToString() == "value")
                            jobstatuscmd.m_Value = value;
                        if (statement.Name.ToString() == "message")
                            jobstatuscmd.m_Message = value;
                        if (statement.Name.ToString() == "extrasql")
                            jobstatuscmd.m_ExtraSQL = value;
                        if (statement.Name.ToString() == "comment")
                            jobstatuscmd.m_Comment = value;
                    }
                    listStatusNode.Add(jobstatuscmd);
                }
            }
        }

        /// <summary>
        /// Reads the node's first printer element into one CT_printer. For each entry of
        /// p_workflow_nodes whose id equals nodeid, it stores in m_printerid the text of an SQL
        /// subquery that picks the best matching TPrinter row, not an id itself. The printer record
        /// is appended even when no node matches.
        /// </summary>
        private static void GetPrinterNode(IEnumerable<XElement> workflownodes, int i, List<CT_printer> printers, string nodeid, List<CT_workflownode> p_workflow_nodes, Dictionary<string, string> paraDictionary)
        {
            XElement printer = workflownodes.ElementAt(i).Elements("printer").FirstOrDefault();
            // An empty or absent printer element adds nothing to printers and leaves the
            // node's printer id untouched.
            if (printer == null || !printer.HasElements)
            {
                return;
            }
            CT_printer ctw_printer = new CT_printer();
            ctw_printer.m_NODEID = nodeid;
            foreach (XElement printernode in printer.Elements())
            {
                string value = printernode.Value;
                if (printernode.Attribute("null") != null && printernode.Attribute("null").Value == "true")
                    value = null;
                if (printernode.Name.ToString() == "manufacturer")
                    ctw_printer.m_Manufacturer = value;
                if (printernode.Name.ToString() == "model")
                    ctw_printer.m_Model = value;
                if (printernode.Name.ToString() == "devicekind")
                    ctw_printer.m_DeviceKind = value;
                if (printernode.Name.ToString() == "devicename")
                    ctw_printer.m_DeviceName = value;
                if (printernode.Name.ToString() == "displayname")
                    ctw_printer.m_DisplayName = value;
                if (printernode.Name.ToString() == "capabilities")
                    ctw_printer.m_Capabilities = value;
            }
            // Every node with a matching id gets the same query; with unique ids, only the node
            // the caller just added matches.
            foreach (CT_workflownode node in p_workflow_nodes)
            {
                if (node.m_NODEID != nodeid)
                    continue;
                List<String> conditionList = new List<string>();
                List<string> scoreList = new List<string>();
                // Manufacturer and model, when set, are joined with AND into one term of weight
                // 16, so both must match for that term to count.
                if (!string.IsNullOrEmpty(ctw_printer.m_Manufacturer))
                    conditionList.Add("manufacturer=" + ImportDbhelper.db_quote(ctw_printer.m_Manufacturer));
                if (!string.IsNullOrEmpty(ctw_printer.m_Model))
                    conditionList.Add("model=" + ImportDbhelper.db_quote(ctw_printer.m_Model));
                // The printer.id entry comes from paraDictionary, not from the XML, so it adds the
                // same weight-32 term to every node's printer query.
                if (paraDictionary.ContainsKey("printer.id"))
                    scoreList.Add(" 32*(ID =" + ImportDbhelper.db_quote(paraDictionary["printer.id"]) + ")");
                if (!string.IsNullOrEmpty(ctw_printer.m_Manufacturer) || !string.IsNullOrEmpty(ctw_printer.m_Model))
                    scoreList.Add(" 16*(" + string.Join(" AND ", conditionList) + ")");
                if (!string.IsNullOrEmpty(ctw_printer.m_DeviceName))
                    scoreList.Add(" 8* (DeviceName = " + ImportDbhelper.db_quote(ctw_printer.m_DeviceName) + ")");
                if (!string.IsNullOrEmpty(ctw_printer.m_DisplayName))
                    scoreList.Add(" 4* (displayname =" + ImportDbhelper.db_quote(ctw_printer.m_DisplayName) + ")");
                // The weighted terms are ORed in WHERE, so a row matching any one of them
                // qualifies, and summed in ORDER BY, where a true comparison counts as 1. Example:
                // with manufacturer and device name set and no printer.id, a row matching both
                // scores 16+8=24 and wins over a row matching only the device name (8). With no
                // usable field, m_printerid is left as it was.
                if (scoreList.Count > 0)
                {
                    String sql = "(SELECT ID FROM TPrinter WHERE " + string.Join(" OR ", scoreList) + " ORDER BY " + string.Join(" + ", scoreList) + " DESC LIMIT 1 )";
                    node.m_printerid = sql;
                }
            }
            printers.Add(ctw_printer);
        }

        /// <summary>
        /// Fills p_application from the application element and appends one parameter record per
        /// argument.
        /// </summary>
        private static void GetApplicationWithArguments(XElement applicationNodes, CT_application p_application, string nodeid, List<CT_applparameter> applicationParameters, string argType)
        {
            // The argType passed in is set first, but an argumenttype child overrides it on the
            // application record, while the parameter records below always keep argType.
            p_application.m_NODEID = nodeid;
            p_application.m_ARGUMENTTYPE = argType;
            foreach (XElement applicationnode in applicationNodes.Elements())
            {
                string value = applicationnode.Value;
                if (applicationnode.Attribute("null") != null && applicationnode.Attribute("null").Value == "true")
                    value = null;
                if (applicationnode.Name.ToString() == "actiontype")
                    p_application.m_ActionType = value;
                if (applicationnode.Name.ToString() == "progfilename")
                    p_application.m_ProgFilename = value;
                if (applicationnode.Name.ToString() == "successcodes")
                    p_application.m_SuccessCodes = value;
                if (applicationnode.Name.ToString() == "failurecodes")
                    p_application.m_FailureCodes = value;
                if (applicationnode.Name.ToString() == "warningcodes")
                    p_application.m_WarningCodes = value;
                if (applicationnode.Name.ToString() == "filenameexcludecharset")
                    p_application.m_FilenameExcludeCharSet = value;
                if (applicationnode.Name.ToString() == "options")
                    p_application.m_Options = value;
                if (applicationnode.Name.ToString() == "priority")
                    p_application.m_Priority = value;
                if (applicationnode.Name.ToString() == "loadbalancetype")
                    p_application.m_LoadBalanceType = value;
                if (applicationnode.Name.ToString() == "loadbalancelimit")
                    p_application.m_LoadBalanceLimit = value;
                if (applicationnode.Name.ToString() == "loadlimitoption")
                    p_application.m_LoadLimitOption = value;
                if (applicationnode.Name.ToString() == "description")
                    p_application.m_Description = value;
                if (applicationnode.Name.ToString() == "maxtaskstotalcount")
                    p_application.m_MaxTasksTotalCount = value;
                if (applicationnode.Name.ToString() == "argumenttype")
                    p_application.m_ARGUMENTTYPE = value;
            }
            // Only the first arguments element is read. Each parameter becomes one
            // CT_applparameter whose position is the value of the parameter element's first
            // attribute.
            var arguments = applicationNodes.Elements("arguments").FirstOrDefault();
            if (arguments != null)
            {
                var parameters = arguments.Elements("parameter");
                for (int n = 0; n < parameters.Count(); n++)
                {
                    CT_applparameter applparameter = new CT_applparameter();
                    applparameter.m_NODEID = nodeid;
                    applparameter.m_ARGUMENTTYPE = argType;
                    applparameter.m_POSITION = parameters.ElementAt(n).FirstAttribute.Value;
                    foreach (var parameter in parameters.ElementAt(n).Elements())
                    {
                        string value = parameter.Value;
                        if (parameter.Attribute("null") != null && parameter.Attribute("null").Value == "true")
                            value = null;
                        if (parameter.Name.ToString() == "type")
                            applparameter.m_Type = value;
                        if (parameter.Name.ToString() == "options")
                            applparameter.m_Options = value;
                        if (parameter.Name.ToString() == "value")
                            applparameter.m_Value = value;
                        if (parameter.Name.ToString() == "importedvalue")
                            applparameter.m_ImportedValue = value;
                    }
                    // Parameters of all nodes share this one list, so NODEID is what ties each
                    // record to its node.
                    applicationParameters.Add(applparameter);
                }
            }
        }
    }
}
