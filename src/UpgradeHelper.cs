/*
 * Re-templates printer-queue workflows from a named reference workflow, entirely through SQL text
 * sent over the shared ctwMaintenanceDbInterface. Upgrade picks the queues and checks that each is
 * bound to exactly one printer. It then looks up the reference workflow and the queue's names, and
 * calls CopyWorkflowNodesAndPaths, EstablishQueueUserGroup and
 * BuildJobticketParameterDefinitionsImpl in that order for each queue. The node copy runs first
 * because the status command and path copies match target rows to reference rows by InternalName.
 * Errors collect in the caller's errorMsg StringBuilder, and text left in it after any queue ends
 * the run.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.Odbc;

namespace Ctw_maintenance
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls, so all data passes through
    /// parameters and the database.
    /// </summary>
    class UpgradeHelper
    {
        /// <summary>
        /// Returns 1 as soon as an iteration ends with text in errorMsg. Every other exit returns
        /// Exceptionhelper.HandleUpgradeException(errorMsg): after the early checks, after a break
        /// out of the queue loop, or after the last queue. p_ids is a comma-separated list of
        /// workflow type IDs; when it is empty, the workflow types that have a printer-bound node
        /// are upgraded.
        /// </summary>
        public static int Upgrade(StringBuilder errorMsg, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, string p_ids, string p_reference_workflow_name)
        {
            // Every queue is re-templated from the reference workflow, so a null or empty name
            // aborts before any query runs.
            if (String.IsNullOrEmpty(p_reference_workflow_name))
            {
                errorMsg.Append("Error: template workflow name not specified.");
                return Exceptionhelper.HandleUpgradeException(errorMsg);
            }

            String queryStringIds = null;
            // Without explicit IDs, the query selects workflow types that have at least one node
            // bound to a printer.
            if (String.IsNullOrEmpty(p_ids))
            {
                queryStringIds = @"SELECT wt.ID as wt_id, wt.name as wt_name FROM TWorkflowType wt, TWorkflowNode wn "
                                + @"WHERE wt.ID = wn.WorkflowTypeID "
                                + @"  AND wn.PrinterID IS NOT NULL";
            }
            else
            {
                // Entries are trimmed, and any entry that does not parse as a long is dropped
                // before the list is spliced into IN(...). For example " 12, abc ,7" becomes
                // "12,7". WHERE 1 is always true and only lets the AND clause follow.
                var values = String.Join(",", p_ids.Split(',').Select(id => id.Trim()).Where(id => { long parsedId; return long.TryParse(id, out parsedId); }).ToList());
                queryStringIds = @"SELECT wt.ID as wt_id, wt.name as wt_name FROM TWorkflowType wt "
                                + @"WHERE 1 "
                                + @"  AND wt.ID IN(" + values + ")";
            }

            // Both query variants are sorted by workflow name, so queues are processed and
            // reported in name order.
            queryStringIds = queryStringIds + " ORDER BY wt_name";
            var resultEnumerator = ctwMaintenanceDbInterface.ExecuteQuery(queryStringIds);
            // Processing continues only while errorMsg is still empty; any text already in it at
            // this point aborts before a queue is touched.
            if (errorMsg.Length > 0)
            {
                errorMsg.Append("Error: Upgrade failed to determine printer queues");
                return Exceptionhelper.HandleUpgradeException(errorMsg);        // abort further processing
            }
            // Each row is one queue: column 0 is its workflow type ID and column 1 its name.
            while (resultEnumerator.Read())   // queues loop
            {
                // Reset for each queue and overwritten only when the printer query returns a row;
                // the count checks below end the loop before the "0" defaults could reach any SQL.
                string printerId = "0";
                string printerQueueId = "0";

                // Label used only in the success message, e.g. "(ID=12) 'Queue A'".
                string upgradePrinter = "(ID=" + resultEnumerator[0] + ") '" + resultEnumerator[1] + "'";

                // DISTINCT collapses several nodes bound to the same printer into one row, so the
                // count below counts printers, not nodes.
                string queryStringPrinter = @"SELECT DISTINCT wn.PrinterID as printer_id FROM TWorkflowType wt, TWorkflowNode wn "
                                           + @"WHERE wt.ID = " + resultEnumerator[0] + " "
                                           + @"  AND wt.ID = wn.WorkflowTypeID "
                                           + @"  AND wn.PrinterID IS NOT NULL";
                var resultPrinterEnumerator = ctwMaintenanceDbInterface.ExecuteQuery(queryStringPrinter);
                // A null reader breaks out of the loop, so control reaches the final
                // HandleUpgradeException call with the message set.
                if (resultPrinterEnumerator == null)
                {
                    errorMsg.Append("Error: Upgrade failed to determine printer queue properties");
                    break;
                }
                // Each row read overwrites printerQueueId and printerId. When exactly one printer
                // exists, they end up holding this queue's ID and that printer's ID.
                int printerCount = 0;
                while (resultPrinterEnumerator.Read())   // printers within the queue loop
                {
                    ++printerCount;                     // will catch integrity error if more than one
                    printerQueueId = resultEnumerator[0].ToString();
                    printerId = resultPrinterEnumerator[0].ToString();
                }
                resultPrinterEnumerator.Close();
                // Zero printers or several printers stop the whole run, not just this queue,
                // because the break leaves the queue loop with errorMsg set.
                if (printerCount > 1)   // more than one printer found
                {
                    errorMsg.Append("Printer not unique for queue id=" + resultEnumerator[0]);
                    break;
                }
                if (printerCount == 0)  // no printer bound to the queue
                {
                    errorMsg.Append("No printer for queue id=" + resultEnumerator[0]);
                    break;
                }

                //
                // find the workflow id and class of the reference workflow named in the command line.
                //
                string queryStringTemplateWorkflow = @"SELECT wt.ID, wt.WorkflowClass FROM TWorkflowType wt "
                                           + @" WHERE wt.Name=" + ImportDbhelper.db_quote(p_reference_workflow_name) + " limit 1;";

                // The lookup depends only on p_reference_workflow_name, so every iteration finds
                // the same row. limit 1 keeps a single row if names repeat.
                var resultTemplateWorkflow = ctwMaintenanceDbInterface.ExecuteQuery(queryStringTemplateWorkflow);
                if (!resultTemplateWorkflow.HasRows)
                {
                    errorMsg.Append("Reference workflow " + p_reference_workflow_name + " not found");
                    break;
                }
                resultTemplateWorkflow.Read();
                
                // The reference class drives the parameter renaming in
                // BuildJobticketParameterDefinitionsImpl, and the reference ID is the source of
                // the node copy.
                string templateWorkflowClass = resultTemplateWorkflow[1].ToString();

                string refWorkflowTypeId = resultTemplateWorkflow[0].ToString();
                resultTemplateWorkflow.Close();

                //
                // find workflow name and internal name of the queue being upgraded 
                //
                string workflowNameQueryString = @"SELECT wt.Name, wt.InternalName, (SELECT COUNT(*) FROM TJob job WHERE job.WorkflowTypeID = wt.ID) as job_count FROM TWorkflowType wt WHERE wt.ID = " + printerQueueId + ";";
                // Column 0 is the queue's display name and column 1 its internal name; both become
                // the name and internal name of the queue's user group.
                var workflowNameResultEnumerator = ctwMaintenanceDbInterface.ExecuteQuery(workflowNameQueryString);
                // A missing row appends to errorMsg without a break, which leads to the Console
                // output and return 1 after this branch.
                if (workflowNameResultEnumerator == null || !workflowNameResultEnumerator.HasRows)
                {
                    errorMsg.Append("Error fininding internal and external name");
                }
                else
                {
                    workflowNameResultEnumerator.Read();

                    string workflowName = workflowNameResultEnumerator[0].ToString();
                    string internalName = workflowNameResultEnumerator[1].ToString();
                    workflowNameResultEnumerator.Close();

                    //
                    // find PROOF node name
                    //
                    string nodeNameQueryString = @"SELECT wn.Name FROM TWorkflowNode wn WHERE wn.PrinterID = " + printerId + " AND wn.WorkflowTypeID = " + printerQueueId + ";";
                    // Finds the queue's node bound to its printer; that node's current name is
                    // carried over to the new PROOF node. Only the first row is used if several
                    // match.
                    var nodeNameResultEnumerator = ctwMaintenanceDbInterface.ExecuteQuery(nodeNameQueryString);
                    if (nodeNameResultEnumerator == null || !nodeNameResultEnumerator.HasRows)
                    {
                        errorMsg.Append("Error fininding display queue name");
                    }
                    else  // found name
                    {
                        nodeNameResultEnumerator.Read();
                        string printerQueueProofNodeName = nodeNameResultEnumerator[0].ToString();
                        nodeNameResultEnumerator.Close();
                        // mcFields and mcData each start with a comma and pair up column by
                        // column, so they can be spliced after an existing column or value. The
                        // '3' values are written as ModifyUserID and CreateUserID, matching the
                        // user id 3 passed below.
                        string mcFields = @", ModifyTime, ModifyUserID, CreateTime, CreateUserID";
                        string mcData = ", NOW(), '3', NOW(), '3'";

                        // Both IF expressions are evaluated per node inside the update in
                        // CopyWorkflowNodesAndPaths, where wn is the reference node. A node with
                        // InternalName 'PROOF' gets the queue's old display name and printerId;
                        // every other node takes the reference node's name and a NULL printer. For
                        // printerId 5, the second expression reads IF(wn.InternalName!='PROOF',
                        // NULL, '5').
                        String substatement = "IF(wn.InternalName!='PROOF', wn.Name, " + ImportDbhelper.db_quote(printerQueueProofNodeName) + ")"; 

                        // Int32.Parse throws if an ID does not fit an int. The user group and
                        // parameter steps run only when this call returns true, which every path
                        // of CopyWorkflowNodesAndPaths does.
                        if (CopyWorkflowNodesAndPaths(ctwMaintenanceDbInterface, Int32.Parse(refWorkflowTypeId),
					                                  Int32.Parse(printerQueueId),
					                                  substatement,
					                                  "IF(wn.InternalName!='PROOF', NULL, '" + printerId + "')",
					                                  mcFields,
					                                  mcData,
					                                  3,		// user id
					                                  true)) // reuse existing nodes
                        {
                            string queueGroupId = EstablishQueueUserGroup(ctwMaintenanceDbInterface, workflowName, internalName, Int32.Parse(printerQueueId), mcFields, mcData );
                            // An empty group ID skips the parameter definitions without adding to
                            // errorMsg, so the queue is still reported as upgraded.
                            if (queueGroupId != "")
                            {
                                BuildJobticketParameterDefinitionsImpl(ctwMaintenanceDbInterface, printerQueueId, templateWorkflowClass);
                            }
                        }
                    }
                }
                // Any error text from this iteration ends the whole run with return 1 after
                // printing it; HandleUpgradeException is not called on this path.
                if (errorMsg.Length <= 0)  
                {
                    Console.WriteLine("Upgraded printer queue" + upgradePrinter);
                }
                else  // fail
                {
                    Console.WriteLine(errorMsg.ToString());
                    return 1;
                }
            } // queue loop
            // Reached after the last queue, or after a break with errorMsg set; the return value
            // is left to HandleUpgradeException.
            return Exceptionhelper.HandleUpgradeException(errorMsg);
        }

        /// <summary>
        /// Makes the nodes, status commands and paths of workflow type newWtId mirror those of
        /// srcWtId, matching nodes of both types by InternalName. wnNameSql and wnPrinterSql are
        /// raw SQL expressions evaluated against the source node alias wn. modifyAndCreationFields
        /// and modifyAndCreationData must begin with a comma and match in count. Without
        /// reUseExistingNodes, only the status command and path copies run, so target nodes with
        /// matching internal names must already exist, and no old rows are removed.
        /// </summary>
        static bool CopyWorkflowNodesAndPaths(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, int srcWtId, int newWtId, String wnNameSql, string wnPrinterSql, string modifyAndCreationFields, string modifyAndCreationData, int userId, bool reUseExistingNodes = false)
        {
            // The reuse branch keeps target node rows whose internal name also exists in the
            // source, so their IDs stay the same, and rebuilds everything attached to them.
            if (reUseExistingNodes) {
                //get all targeted workflow nodes
                string queryStringParam = @"SELECT wn.ID, wn.Name, wn.PrinterID FROM TWorkflowNode wn "
                                + @"WHERE wn.WorkflowTypeID =" + newWtId + ";";
                var res = ctwMaintenanceDbInterface.ExecuteQuery(queryStringParam);
                res.Close();

                //reset name and printerid of all targeted workflow nodes
                string updateStringParam = @"UPDATE TWorkflowNode wn "
                                + @"SET wn.Name = NULL, wn.PrinterID = NULL "
                                + @"WHERE wn.WorkflowTypeID = " + newWtId + ";";
                // Name and PrinterID of every target node are cleared first. Nodes that the later
                // update matches get fresh values, and the rest are deleted further down.
                ctwMaintenanceDbInterface.ExecuteNonQuery(updateStringParam);

                //create new workflow nodes if name does not exist
                queryStringParam = @"INSERT IGNORE TWorkflowNode (ID, InternalName, Name, PrinterID, WorkflowTypeID, ModifyTime, ModifyUserID, CreateTime, CreateUserID)"
                                + @" SELECT NULL, wn.InternalName, NULL, NULL," + newWtId + ", NOW()," + userId +", NOW(), " + userId + ""
                                + @"   FROM TWorkflowNode wn "
                                + @"   WHERE wn.WorkflowTypeID = " + srcWtId + ";";
                // Inserts one row per source node with a NULL name and printer, stamped with
                // userId. IGNORE makes MySQL skip rows that would break a unique key instead of
                // failing, so whether an existing node gets a twin depends on the table's keys.
                ctwMaintenanceDbInterface.ExecuteNonQuery(queryStringParam);


                //update all nodes with new name and printerid for existing nodes
                updateStringParam = @"UPDATE TWorkflowNode wn_new, TWorkflowNode wn "
                                + @"SET wn_new.ModifyUserID = " + userId + ", wn_new.ModifyTime = NOW(), "
				                + @"wn_new.Name = " + wnNameSql + ", "
				                + @"wn_new.PrinterID =" + wnPrinterSql + ", "
				                + @"wn_new.Description = wn.Description, "
				                + @"wn_new.Options = wn.Options, "
				                + @"wn_new.ReqFileDownloadPriv = wn.ReqFileDownloadPriv, "
				                + @"wn_new.HotfolderSpec = wn.HotfolderSpec, "
				                + @"wn_new.InputFolder = wn.InputFolder, "
				                + @"wn_new.TempFolder = wn.TempFolder, "
				                + @"wn_new.FileStabilitySeconds = wn.FileStabilitySeconds, "
				                + @"wn_new.LinkValidateMilliSeconds = wn.LinkValidateMilliSeconds, "
				                + @"wn_new.FilenameIgnoreRegex = wn.FilenameIgnoreRegex, "
				                + @"wn_new.FilenameIncludeRegex = wn.FilenameIncludeRegex, "
				                + @"wn_new.FilenameExcludeRegex = wn.FilenameExcludeRegex, "
				                + @"wn_new.JobTrackingDSN = wn.JobTrackingDSN, "
				                + @"wn_new.JobPlanCondition = wn.JobPlanCondition, "
				                + @"wn_new.JobVersionOption = wn.JobVersionOption, "
				                + @"wn_new.ApplicationID = wn.ApplicationID, "
				                + @"wn_new.TimeIssuedApplicationID = wn.TimeIssuedApplicationID, "
				                + @"wn_new.UserIssuedApplicationID = wn.UserIssuedApplicationID, "
				                + @"wn_new.TaskRequireHost = wn.TaskRequireHost, "
				                + @"wn_new.UserTriggerMenuText = wn.UserTriggerMenuText "
                                + @"WHERE wn_new.InternalName = wn.InternalName "
                                + @"AND wn_new.WorkflowTypeID = " + newWtId +" AND wn.WorkflowTypeID =" + srcWtId ;
                // Joins each target node to the source node with the same InternalName and copies
                // its settings, while Name and PrinterID come from the caller's expressions. With
                // Upgrade's expressions, the target of a source 'PROOF' node gets the old display
                // name and the queue's printer.
                ctwMaintenanceDbInterface.ExecuteNonQuery(updateStringParam);

                //delete all nodes that do not map to any node of the source workflow
                updateStringParam = @"DELETE wn_new "
                                + @"FROM TWorkflowNode wn_new LEFT JOIN TWorkflowNode wn ON (wn.InternalName = wn_new.InternalName AND wn.WorkflowTypeID = " + srcWtId + ") "
                                + @"WHERE wn_new.WorkflowTypeID = " + newWtId + " AND ISNULL(wn.ID)";
                // The LEFT JOIN with ISNULL(wn.ID) selects target nodes that have no source node
                // of the same internal name. Deleting them leaves the target with mapped internal
                // names only.
                ctwMaintenanceDbInterface.ExecuteNonQuery(updateStringParam);
                //clean status commands from the newly crated or existing nodes in the targeted printerqueue
                updateStringParam = @"DELETE jsc "
                                + @"FROM TWorkflowNode wn, TJobStatusCmd jsc "
                                + @"WHERE wn.WorkflowTypeID = " + newWtId +" AND jsc.WorkflowNodeID = wn.ID";
                // Old status commands of the target are dropped so the copy below does not add to
                // them.
                ctwMaintenanceDbInterface.ExecuteNonQuery(updateStringParam);

                updateStringParam = @"DELETE wp "
                                + @"FROM TWorkflowNode wn, TWorkflowPath wp "
                                + @"WHERE wn.WorkflowTypeID = " + newWtId + " AND (wp.WorkflowNodeID = wn.ID OR (wp.NextWorkflowNodeID = wn.ID AND wp.NextWorkflowNodeID != 0))";
                // Removes paths that start at or lead to a target node. NextWorkflowNodeID 0 marks
                // a path with no next node, so such paths are matched only through WorkflowNodeID.
                ctwMaintenanceDbInterface.ExecuteNonQuery(updateStringParam);
            }

            //create all status nodes as described in dump source printer
            string queryString = @"INSERT TJobStatusCmd("
                      + @"WorkflowNodeID,"
                      + @"ProgramName,"
                      + @"ProgramStep,"
                      + @"Comment,"
                      + @"ModifyTime,"
                      + @"ModifyUserID,"
                      + @"Operation,"
                      + @"Options,"
                      + @"TriggerOnObjectKind,"
                      + @"ApplyToObjectKind,"
                      + @"Name,"
                      + @"Value,"
                      + @"Message,"
                      + @"ExtraSQL)"
                      + @" SELECT wn_new.ID, jsc.ProgramName, jsc.ProgramStep, jsc.Comment, jsc.ModifyTime,jsc.ModifyUserID,jsc.Operation,jsc.Options,jsc.TriggerOnObjectKind,jsc.ApplyToObjectKind,jsc.Name,jsc.Value,jsc.Message,jsc.ExtraSQL "
                      + @"FROM TWorkflowNode wn_old, TWorkflowNode wn_new, TJobStatusCmd jsc "
                      + @"WHERE wn_old.WorkflowTypeID = " + srcWtId +" "
                      + @"  AND jsc.WorkflowNodeID = wn_old.ID "
                      + @"  AND wn_new.WorkflowTypeID = " + newWtId +" "
                      + @"  AND wn_new.InternalName = wn_old.InternalName ";
            // Copies each source status command to every target node with the same InternalName;
            // ModifyTime and ModifyUserID come from the source row, not from userId.
            ctwMaintenanceDbInterface.ExecuteNonQuery(queryString);

            //now all paths between nodes will be reproduced between new nodes...
            string queryString2 = @"INSERT TWorkflowPath ("
                          + @"  WorkflowNodeID,"
                          + @"  NextWorkflowNodeID,"
                          + @"  PathUsage"
                          + modifyAndCreationFields + @","
                          + @"  Description,"
                          + @"  FileNameRegex,"
                          + @"  LoadWorkflowNodeID,"
                          + @"  LoadBalanceFolder,"
                          + @"  FileOutputFolder,"
                          + @"  FileOutputName,"
                          + @"  LinkWorkflowNodeID,"
                          + @"  LinkOutputFolder,"
                          + @"  Options)"
                          + @" SELECT wn_new.ID, IFNULL(wn_new_next.ID, 0), wp_old.PathUsage"
                          + modifyAndCreationData + @","
                          + @"        wp_old.Description,"
                          + @"        wp_old.FileNameRegex,"
                          + @"        wn_new_load.ID,"
                          + @"        wp_old.LoadBalanceFolder,"
                          + @"        FileOutputFolder,"
                          + @"        wp_old.FileOutputName,"
                          + @"        wn_new_link.ID,"
                          + @"        wp_old.LinkOutputFolder,"
                          + @"        wp_old.Options"
                          + @" FROM ((((((TWorkflowNode wn_old, TWorkflowPath wp_old, TWorkflowNode wn_new)"
                          + @" LEFT JOIN TWorkflowNode wn_old_next ON ("
                          + @"      wn_old_next.ID = wp_old.NextWorkflowNodeID"
                          + @"  ))"
                          + @" LEFT JOIN TWorkflowNode wn_new_next ON ("
                          + @"      wn_new_next.InternalName = wn_old_next.InternalName AND wn_new_next.WorkflowTypeID = wn_new.WorkflowTypeID"
                          + @"  ))"
                          + @" LEFT JOIN TWorkflowNode wn_old_link ON ("
                          + @"      wn_old_link.ID = wp_old.LinkWorkflowNodeID"
                          + @"  ))"
                          + @" LEFT JOIN TWorkflowNode wn_new_link ON ("
                          + @"      wn_new_link.InternalName = wn_old_link.InternalName AND wn_new_link.WorkflowTypeID = wn_new.WorkflowTypeID"
                          + @"  ))"
                          + @" LEFT JOIN TWorkflowNode wn_old_load ON ("
                          + @"      wn_old_load.ID = wp_old.LoadWorkflowNodeID"
                          + @"  ))"
                          + @" LEFT JOIN TWorkflowNode wn_new_load ON ("
                          + @"      wn_new_load.InternalName = wn_old_load.InternalName AND wn_new_load.WorkflowTypeID = wn_new.WorkflowTypeID"
                          + @"  )"
                          + @" WHERE wn_old.WorkflowTypeID = " + srcWtId + " AND wp_old.WorkflowNodeID = wn_old.ID AND wn_new.WorkflowTypeID = " + newWtId + " AND wn_new.InternalName = wn_old.InternalName ";
            // Path endpoints are translated through InternalName: the reference's next, load and
            // link node IDs are looked up among nodes of the target type. A next node without a
            // counterpart becomes 0 through IFNULL, while unmatched load and link nodes become
            // NULL. The caller's modify and creation columns are spliced in after PathUsage, which
            // is why both strings begin with a comma.
            ctwMaintenanceDbInterface.ExecuteNonQuery(queryString2);
            // Every path through the method returns true, so the caller's check does not depend on
            // the statements' outcome.
            return true;
        }

        /// insert a new queue user group into TUserGroup
        static string EstablishQueueUserGroup(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, 
                                            string workflowName, 
                                            string internalName, 
                                            int newWtId, 
                                            string modifyAndCreationFields, 
                                            string modifyAndCreationData)
        {
            // Stays empty if the group cannot be found after the insert; Upgrade reads the empty
            // string as a signal to skip parameter definitions.
            string grpid = "";

            // check if there already is a user group id assigned
            string queryGrpString = @"SELECT ug.ID as ugrpid FROM TWorkflowType wt, TUserGroup ug "
                          + @"WHERE wt.ID = " + newWtId + @" AND ug.ID = wt.AllowUserGroupID";
            OdbcDataReader grpResult = ctwMaintenanceDbInterface.ExecuteQuery(queryGrpString);

            // A queue already linked through AllowUserGroupID to an existing group returns that
            // group's ID, with no insert or update.
            if (grpResult.HasRows)  // group already established
            {
                grpResult.Read();
                return grpResult[0].ToString();
            }

            // insert the new group for this workflow (printer queue)
            string queryString = @"INSERT IGNORE TUserGroup (ID, Name, InternalName"
                          + modifyAndCreationFields
                          + @", Description) "
                          + @"VALUES (NULL," + ImportDbhelper.db_quote(workflowName) + @", " + ImportDbhelper.db_quote(internalName) + modifyAndCreationData
                          + @",'Control access to a CT 6.0 printer queue.')";
            // modifyAndCreationData lands between the quoted internal name and the description,
            // giving VALUES (NULL, name, internal name, NOW(), '3', NOW(), '3','Control access
            // ...') with Upgrade's arguments.
            ctwMaintenanceDbInterface.ExecuteNonQuery(queryString);

            // retrieve the ID of the group
            String queryIdString = @"SELECT ID FROM TUserGroup WHERE InternalName =" + ImportDbhelper.db_quote(internalName) + ";";
            // Looking the group up by InternalName finds it whether the insert just added it or it
            // was already present.
            OdbcDataReader result = ctwMaintenanceDbInterface.ExecuteQuery(queryIdString);
            if (result.HasRows)
            {
                result.Read();
                grpid = result[0].ToString();
            }

            // update the targeted workflow with it's ugid
            string queryUpdateString = @"UPDATE TWorkflowType wt SET wt.AllowUserGroupID = " + grpid + " "
                          + @"WHERE wt.ID = " + newWtId + ";";
            // Links the queue's workflow type to the group, so the check at the top returns that
            // group on a later run.
            ctwMaintenanceDbInterface.ExecuteQuery(queryUpdateString);
            return grpid;
        }

        /// <summary>
        /// copy jobticket fields from reference into targeted printer, also rename them accordingly (@ClassName) 
        /// </summary>
        public static void BuildJobticketParameterDefinitionsImpl(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, string printerQueueId, string referenceWorkflowClassName)
        {
            // Marks the reference class's parameters, e.g. "@ClassA::" for a reference class
            // ClassA.
            string replacedChars = "@" + referenceWorkflowClassName + "::";
                   
            // For each parameter whose name contains the reference marker but not the target's
            // "@class::" marker, inserts a copy named with the text before the first '@', then
            // "@", the target class and "::". With reference ClassA and target ClassB,
            // "Copies@ClassA::" yields "Copies@ClassB::". INSTR returns 0 when the text is absent,
            // so if both classes are equal no row qualifies.
            string queryString = "INSERT IGNORE TParameterName (ID, Kind, Name, TParameterType_ID, Options, DefaultValue, Description, AccessModeRead, AccessModeWrite, OrderOfPresentation, AllowModCondition, HelpText) " +
                      "SELECT NULL, pn.Kind, CONCAT(SUBSTRING_INDEX(pn.Name,\"@\",1), \"@\", wt.WorkflowClass, \"::\") , pn.TParameterType_ID, pn.Options, pn.DefaultValue, pn.Description, pn.AccessModeRead, pn.AccessModeWrite, pn.OrderOfPresentation, pn.AllowModCondition, pn.HelpText " +
                      "FROM TWorkflowType wt, TParameterName pn " +
                      "WHERE wt.ID =" + printerQueueId + " AND NOT INSTR(pn.Name, CONCAT(\"@\", wt.WorkflowClass, \"::\")) AND INSTR(pn.Name, " + ImportDbhelper.db_quote(replacedChars) + ")";

            // INSERT IGNORE skips rows that would break a unique key on TParameterName rather than
            // failing the statement.
            ctwMaintenanceDbInterface.ExecuteNonQuery(queryString);

        }
    }
}
