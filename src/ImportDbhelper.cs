/*
 * Writes an imported workflow definition into the database as a chain of hand-built SQL
 * statements, and records undo statements for many of these inserts and renames in a shared
 * rollback dictionary. SaveToDb is the entry point. It resolves a name clash with an existing
 * workflow by adding a "#N" suffix, either to the incoming workflow or, for the restore verb, to
 * the existing rows. It then calls the save steps in a fixed order. Each step reads new row ids
 * with LAST_INSERT_ID and writes them back into the in-memory objects so later steps can reference
 * them: the workflow type id flows to nodes, application ids flow to nodes and parameters, and
 * node ids flow to status commands and paths. The dictionary's statements undo these writes when
 * replayed, as HandleImportException does in reverse on failure.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using Dorvotro;
using Dorvotro.DB_interface;
using Dorvotro.ColorTunerWeb;

namespace Ctw_maintenance
{
    /// <summary>
    /// Apart from SaveToDb and the MappedNodeid dictionary, members are static and pass all data
    /// through their parameters and through the objects held in the lists, which they update in
    /// place.
    /// </summary>
    public class ImportDbhelper
     {
            public  Dictionary<String, string> MappedNodeid = new Dictionary<string, string>();

            public ImportDbhelper()
            { }


            /// <summary>
            /// Saves one imported workflow type with all its parts and returns, through
            /// p_updated_name, the display name it was saved under. paraDictionary must hold a
            /// "Verb" entry. It must also hold a "displayname" entry whenever a node's printer
            /// query returns a value, because both are read with the indexer, which throws on a
            /// missing key. The objects in the lists are modified as ids become known, so the save
            /// steps below must keep their order. Each step adds undo statements to
            /// rollbackQueryDict, whose keys must not already be present because Dictionary.Add
            /// throws on a duplicate.
            /// </summary>
            public void SaveToDb(
                Ctw_WorkflowType p_workflow_type,
                out String p_updated_name,
                CtwMaintenanceDbInterface ctwMaintenanceDbInterface,
                Dictionary<string, string> rollbackQueryDict,
                List<CT_application> applicationList,
                List<CT_applparameter> applicationParameters,
                List<CT_application> timeIssuedApplicationList,
                List<CT_application> userIssuedApplicationList,
                List<CT_workflownode> p_workflow_nodes,
                Dictionary<string, string> paraDictionary,
                List<CT_jobstatuscmd> statusNodeList,
                List<CT_workflowpath> workFlowPathList,
                List<CT_parametername> workFlowParameterList
                )
            {
                string name = p_workflow_type.m_Name;
                string internalname = p_workflow_type.m_InternalName;
                string startnode = null;
                // startnode stays null when the type has no start node, and SaveWorkFlowType then
                // leaves the WorkflowStartNodeID column out of its insert.
                if (p_workflow_type.m_WorkflowStartNodeID.HasValue)
                {
                    startnode = p_workflow_type.m_WorkflowStartNodeID.ToString();
                }

                // A clash on either the display name or the internal name counts as an existing
                // workflow.
                string existquery = "SELECT ID FROM TWorkflowType WHERE Name = " + db_quote(name) + " OR InternalName = " + db_quote(internalname) + ";";
                string existsid = ctwMaintenanceDbInterface.ExecuteScalar(existquery);

                if (existsid != null) //Already exists
                {
                    // Finds the highest numeric suffix already used for this internal name. The
                    // LIKE pattern keeps only rows such as "WF#1" and "WF#3" (the bare "WF" row
                    // has no "#"), REPLACE strips the "WF#" prefix, and the remaining "1" and "3"
                    // are converted to numbers, giving 3.
                    string getMaxReworkCountQuery = "SELECT max(CONVERT(REPLACE(internalname," + db_quote(internalname + "#") + ", ''),UNSIGNED INTEGER))"
                                                + "FROM TWorkflowType where internalname like " + db_quote(EscapeSpecialCharacters(internalname) + "#%");
                    int maxReworkCount;
                    // When no suffixed row exists the query gives no number, TryParse fails and
                    // the count starts at 1; in the example above the new suffix is 3 + 1 = 4.
                    int newReworkCount = int.TryParse(ctwMaintenanceDbInterface.ExecuteScalar(getMaxReworkCountQuery), out maxReworkCount)
                                          ? maxReworkCount + 1
                                          : 1;

                    // With the restore verb, the existing rows are renamed with the suffix and the
                    // incoming workflow takes the original names. With any other verb, the
                    // existing rows stay as they are and the incoming workflow is saved under the
                    // suffixed names instead.
                    if (paraDictionary["Verb"] == "restore")
                    {
                        // The type is renamed first, then the display name of its node matching
                        // the PROOF pattern, then its access group, so the original names are free
                        // before SaveUserGroup and SaveWorkFlowType insert rows that use them.
                        UpdateTworkFlowType(ctwMaintenanceDbInterface, rollbackQueryDict,name,internalname,existsid, newReworkCount);
                        UpdateWorkFlowNode(ctwMaintenanceDbInterface, rollbackQueryDict, existsid, newReworkCount);
                        UpdateUserGroup(ctwMaintenanceDbInterface, rollbackQueryDict, name, internalname, existsid, newReworkCount);
                    }
                    else
                    {
                        // Rename our into - we'll make the old obsolete and keep the new configuration
                        internalname = internalname + "#" + newReworkCount;
                        // Both names get the same suffix, so with count 4 the pair "Demo" / "demo"
                        // becomes "Demo#4" / "demo#4", and the user group created below is named
                        // after the suffixed display name.
                        name = name + "#" + newReworkCount;
                    }
                }

                // Reports the display name that is actually written, suffixed or not, so messages
                // built from it match the stored row.
                p_updated_name = name;

                // The user group must exist before the workflow type, because SaveWorkFlowType
                // looks up its id to fill AllowUserGroupId.
                SaveUserGroup(ctwMaintenanceDbInterface, rollbackQueryDict, name, internalname);
                // Inserting the type sets m_WorkflowTypeID on every node, which the node inserts
                // below need.
                SaveWorkFlowType(p_workflow_type, ctwMaintenanceDbInterface, rollbackQueryDict, internalname, name, startnode, p_workflow_nodes);
                // The three application lists are saved before parameters and nodes, because
                // saving each application writes its new id into matching parameters and node
                // fields.
                SaveToApplication(ctwMaintenanceDbInterface,rollbackQueryDict,applicationList,applicationParameters,p_workflow_nodes);
                SaveToApplication(ctwMaintenanceDbInterface, rollbackQueryDict, timeIssuedApplicationList, applicationParameters, p_workflow_nodes);
                SaveToApplication(ctwMaintenanceDbInterface, rollbackQueryDict, userIssuedApplicationList, applicationParameters, p_workflow_nodes);
                SaveToApplicationParameter(ctwMaintenanceDbInterface, rollbackQueryDict,applicationParameters);
                // Nodes are inserted once type and application ids are known; each new node id is
                // then copied into the node object and its status commands, which the two
                // following steps depend on.
                SaveToWorkFlownode(ctwMaintenanceDbInterface, rollbackQueryDict,p_workflow_nodes,paraDictionary,statusNodeList);
                SaveToJobStatusCmd(ctwMaintenanceDbInterface, rollbackQueryDict, statusNodeList);
                SaveToWorkFlowPath(ctwMaintenanceDbInterface, rollbackQueryDict,p_workflow_nodes,workFlowPathList);
                // Parameter names use none of the ids assigned above, so this step does not depend
                // on its place in the sequence.
                SaveToParameterName(ctwMaintenanceDbInterface,rollbackQueryDict,workFlowParameterList); 

            }

            /// <summary>
            /// Moves the existing workflow's access group out of the way before a new one is
            /// inserted under the same names. The group is found by the same internal name and
            /// "Access "-prefixed name that SaveUserGroup writes. If none matches, userGroupId is
            /// null, db_quote turns it into NULL, and both the update and its undo compare id =
            /// NULL, which in SQL matches no row.
            /// </summary>
            private static void UpdateUserGroup(
                CtwMaintenanceDbInterface ctwMaintenanceDbInterface, 
                Dictionary<string, string> rollbackQueryDict,
                string workflowName,
                string workFlowInternalName,
                string id,
                int newId
                )
            {
                string getuserGroupIdQuery = "select id from tusergroup where internalname="+ db_quote(workFlowInternalName) + " and name=" 
                                            + db_quote("Access " + workflowName) + ";";
                string userGroupId = ctwMaintenanceDbInterface.ExecuteScalar(getuserGroupIdQuery);
                // After this update the old group holds neither the "Access " name nor the
                // original internal name, which SaveUserGroup is about to reuse.
                string updateuserGroupQuery = "Update tusergroup " +
                                       " set name=" + db_quote(workflowName + "#" + newId.ToString()) + ", internalname="
                                       + db_quote(workFlowInternalName + "#" + newId.ToString()) +" WHERE id = "+ db_quote(userGroupId) +";";
                ctwMaintenanceDbInterface.ExecuteNonQuery(updateuserGroupQuery);
                
                // The undo restores both original values by id. Its key is fixed, which works
                // because SaveToDb calls this at most once per call.
                rollbackQueryDict.Add("updateuserGroupQuery", "Update tusergroup " +
                                       "set name=" + db_quote("Access " + workflowName) + ", internalname="
                                       + db_quote(workFlowInternalName) + " WHERE id = " + db_quote(userGroupId) + ";");
            }

            /// <summary>
            /// Renames the clashing workflow type row, identified by id, to the suffixed names and
            /// records an undo statement that restores the originals. The console line is printed
            /// only when the update reports at least one changed row.
            /// </summary>
            private static void UpdateTworkFlowType(
                CtwMaintenanceDbInterface ctwMaintenanceDbInterface, 
                Dictionary<string, string> rollbackQueryDict, 
                string workflowName,
                string workFlowInternalName, 
                string id,
                int newId
               )
            {
              
                string updateTWorkFlowTypeQuery = "Update tworkflowtype " +
                                                 "set name=" + db_quote(workflowName + "#" + newId.ToString()) + ", internalname="
                                                 + db_quote(workFlowInternalName + "#" + newId.ToString()) + " WHERE id = " + db_quote(id) + ";";

                if (ctwMaintenanceDbInterface.ExecuteNonQuery(updateTWorkFlowTypeQuery) != 0)
                {
                    Console.WriteLine("Existing workflow " + workflowName + " renamed to " + EscapeSpecialCharacters(workflowName + "#" + newId.ToString()));
                }

                rollbackQueryDict.Add("updateTWorkFlowTypeQuery",   "Update tworkflowtype " +
                                       "set name=" + db_quote(workflowName) + ",  internalname="
                                       + db_quote(workFlowInternalName) + " WHERE id = " + db_quote(id) + ";");
                
            }

            /// <summary>
            /// Renames the display name of the clashing workflow's node whose internal name matches
            /// the PROOF pattern, appending the same "#N" suffix; its internal name is left alone.
            /// When no node matches, the method returns before writing anything or adding an undo
            /// entry.
            /// </summary>
            private static void UpdateWorkFlowNode(
                CtwMaintenanceDbInterface ctwMaintenanceDbInterface, 
                Dictionary<string, string> rollbackQueryDict, 
                string id,
                int newId             
                )
            {
                string tNodeWorkFlowNodeId ="";
                string existingName ="";
                // Matches "PROOF" and "PROOF#12" but not "PROOF12" or "XPROOF", since the pattern
                // is anchored at both ends.
                const string WORKFLOWNODE_INTERNALNAME_REGEX = @"^PROOF(#[0-9]+)?$";
             
                string updateNodeQuery = "SELECT wn.ID as id, wn.Name as name FROM TWorkflowType wt, TWorkflowNode wn WHERE " + 
                                         "wt.ID ="+ id +" AND wn.WorkflowTypeID = wt.ID " +
                                         " AND wn.InternalName REGEXP \"" + WORKFLOWNODE_INTERNALNAME_REGEX + "\""; 

                OdbcDataReader dr = ctwMaintenanceDbInterface.ExecuteQuery(updateNodeQuery);

                if (!dr.HasRows)
                    return;

                // Each row overwrites the two variables, so when several nodes match, only the
                // last row read is renamed and restored.
                while (dr.Read())
                {
                    tNodeWorkFlowNodeId = dr[0].ToString();
                    existingName = dr[1].ToString();
                }

                // With count 4, a node named "Proof queue" becomes "Proof queue#4".
                string updateTWorkflownodeQuery = "UPDATE TWorkflowNode SET Name = " + db_quote(existingName + "#" + newId.ToString()) +
                                                     " WHERE ID IN (" + tNodeWorkFlowNodeId + ")";

                if (ctwMaintenanceDbInterface.ExecuteNonQuery(updateTWorkflownodeQuery) != 0)
                {
                    Console.WriteLine("Existing queue display name " + existingName + " renamed to " + existingName + "#" + newId.ToString() + ".");
                }

                // The undo restores the name read before the rename, matching the row by its id as
                // a quoted literal.
                rollbackQueryDict.Add("updateTworkflownodeQuery", "Update TWorkflowNode set name=" + db_quote(existingName) + " WHERE id = " + db_quote(tNodeWorkFlowNodeId) + ";");
            }

            /// <summary>
            /// Creates or updates the jobticket parameter definitions. Each one first resolves its
            /// parameter type id from TParameterType, using the fixed AttributeType 1, the type
            /// description and, when given, the base type; a definition whose lookup returns
            /// nothing is reported and skipped. An existing row with the same kind and name is
            /// overwritten with the imported values; otherwise a new row is inserted and its undo
            /// statement recorded.
            /// </summary>
            private static void SaveToParameterName(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, Dictionary<string, string> rollbackQueryDict, List<CT_parametername> workFlowParameterList)
            {
                int AttributeType = 1;
                int existingParameterTypeCnt = 0;
                for (int j = 0; j < workFlowParameterList.Count; j++)
                {
                    CT_parametername workFlowParameterName = workFlowParameterList[j];
                    // A definition with no type reference keeps "0" here, so it is never skipped
                    // by the empty check below and is stored with type id "0".
                    string tParameterTypeId = "0";

                    if (!String.IsNullOrEmpty(workFlowParameterName.m_typeref))
                    {
                        // Without a base type the Value condition is dropped, so any type with
                        // this attribute type and description can match.
                        string sSql =
                            "SELECT pt.ID FROM TParameterType pt WHERE pt.AttributeType =" + AttributeType.ToString() +
                            "    AND pt.Description =" + db_quote(workFlowParameterName.m_typeref) + " " +
                            ((!String.IsNullOrEmpty(workFlowParameterName.m_basetype)) ? " AND pt.Value =" + db_quote(workFlowParameterName.m_basetype) : "") +
                            ";";
                        tParameterTypeId = ctwMaintenanceDbInterface.ExecuteScalar(sSql);
                    }
                    // The resolved id is written back into the definition object, so the insert or
                    // update below stores it.
                    workFlowParameterName.m_tparametertype_id = tParameterTypeId;

                    if (String.IsNullOrEmpty(workFlowParameterName.m_tparametertype_id))
                    {
                        Console.WriteLine("Jobticket parameter " + workFlowParameterName.m_typeref + ": Unrecognized basetype " + workFlowParameterName.m_basetype);
                        continue;
                    }

                    // Kind and name together identify a definition; a match means the row is
                    // reused rather than duplicated.
                    string checkExistobjQuery = "SELECT id from tparametername where kind=" + db_quote(workFlowParameterName.m_kind) + " and name=" + db_quote(workFlowParameterName.m_name) + ";";
                    string existingParameterid = ctwMaintenanceDbInterface.ExecuteScalar(checkExistobjQuery);

                    if (String.IsNullOrEmpty(existingParameterid))
                    {
                        string insertParameterObjQuery = @"INSERT INTO TParameterName (
                                                name, 
                                                kind,  
                                                options, 
                                                defaultvalue,
                                                description,
                                                accessmoderead, 
                                                accessmodewrite, 
                                                orderofpresentation, 
                                                allowmodcondition,
                                                helptext,
                                                tparametertype_id
                                            )VALUES("
                                                +
                                                            (db_quote(workFlowParameterName.m_name) + ",") +
                                                            (db_quote(workFlowParameterName.m_kind) + ",") +
                                                            (db_quote(workFlowParameterName.m_Options) + ",") +
                                                            (db_quote(workFlowParameterName.m_DefaultValue) + ",") +
                                                            (db_quote(workFlowParameterName.m_Description) + ",") +
                                                            (db_quote(workFlowParameterName.m_AccessModeRead) + ",") +
                                                            (db_quote(workFlowParameterName.m_AccessModeWrite) + ",") +
                                                            (db_quote(workFlowParameterName.m_OrderOfPresentation) + ",") +
                                                            (db_quote(workFlowParameterName.m_AllowModCondition) + ",") +
                                                            (db_quote(workFlowParameterName.m_HelpText) + ",") +
                                                            (db_quote(workFlowParameterName.m_tparametertype_id)) +")";

                        ctwMaintenanceDbInterface.ExecuteNonQuery(insertParameterObjQuery);
                        // LAST_INSERT_ID is read straight after the insert, before any other
                        // insert can replace it.
                        string newlyInsertedParameterNameId = ctwMaintenanceDbInterface.ExecuteScalar("SELECT LAST_INSERT_ID()");
                        // The loop index keeps keys unique within this call, which runs once per
                        // SaveToDb.
                        rollbackQueryDict.Add("workFlowParameterListInsertQuery" + j.ToString(),
                                                "Delete from TParameterName where id=" + newlyInsertedParameterNameId);

                    }
                    else
                    {
                        // Counts definitions that already existed and were updated; new inserts
                        // are not included in the total printed at the end.
                        existingParameterTypeCnt++;
                        string updateParameterObjQuery = @"UPDATE TParameterName SET name="+db_quote(workFlowParameterName.m_name)+
                                                          ",kind="+db_quote(workFlowParameterName.m_kind)+
                                                          ",options="+ db_quote(workFlowParameterName.m_Options)+
                                                          ",defaultvalue="+db_quote(workFlowParameterName.m_DefaultValue)+
                                                          ",description="+db_quote(workFlowParameterName.m_Description)+
                                                          ",accessmoderead="+ db_quote(workFlowParameterName.m_AccessModeRead)+
                                                          ",accessmodewrite="+ db_quote(workFlowParameterName.m_AccessModeWrite)+
                                                          ",orderofpresentation="+db_quote(workFlowParameterName.m_OrderOfPresentation)+
                                                          ",allowmodcondition="+db_quote(workFlowParameterName.m_AllowModCondition)+
                                                          ",helptext="+db_quote(workFlowParameterName.m_HelpText)+
                                                          ",tparametertype_id="+ db_quote(workFlowParameterName.m_tparametertype_id)+
                                                          " where id="+existingParameterid;
                        ctwMaintenanceDbInterface.ExecuteNonQuery(updateParameterObjQuery);
                    }
                }
                Console.WriteLine("Parameter type definitions re-used=" + existingParameterTypeCnt.ToString());
            }

            /// <summary>
            /// Inserts the paths between nodes. The paths refer to nodes by the ids used in the
            /// import data (m_NODEID), so the first pass swaps each reference for the database id
            /// that SaveToWorkFlownode stored in m_workflownodeid. This method must therefore run
            /// after the nodes are saved.
            /// </summary>
            private static void SaveToWorkFlowPath(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, Dictionary<string, string> rollbackQueryDict, List<CT_workflownode> p_workflow_nodes, List<CT_workflowpath> workFlowPathList)
            {
                #region mapInsertedIdWithOldId
                foreach (CT_workflowpath workFlowPath in workFlowPathList)
                {
                    foreach (CT_workflownode workFlowNode in p_workflow_nodes)
                    {
                        // The four checks are independent, so one node can fill several roles of
                        // the same path, for example both the source and the target of a loop back
                        // to itself. A reference with no matching node leaves its field unchanged.
                        if (workFlowPath.m_FROMNODEID == workFlowNode.m_NODEID)
                        {
                            workFlowPath.m_WorkflowNodeID = workFlowNode.m_workflownodeid;
                        }

                        if (workFlowPath.m_TONODEID == workFlowNode.m_NODEID)
                        {
                            workFlowPath.m_NextWorkflowNodeID = workFlowNode.m_workflownodeid;
                        }

                        if (workFlowPath.m_LOADNODEID == workFlowNode.m_NODEID)
                        {
                            workFlowPath.m_LoadWorkflowNodeID = workFlowNode.m_workflownodeid;
                        }

                        if (workFlowPath.m_LINKNODEID == workFlowNode.m_NODEID)
                        {
                            workFlowPath.m_LinkWorkflowNodeID = workFlowNode.m_workflownodeid;
                        }
                    }
                }
                #endregion

                for (int j = 0; j < workFlowPathList.Count; j++)
                {
                    CT_workflowpath workFlowPath = workFlowPathList[j];
                    // Node ids are written as bare numbers, and a missing next node becomes 0. The
                    // link and load columns are added to the column list and the value list under
                    // the same condition, so both lists stay aligned. When a condition is false
                    // the expression yields null, which string concatenation treats as an empty
                    // string.
                    string insertWorkFlowpathQuery = @"INSERT INTO TWorkflowPath (
                                                workflownodeid, 
                                                nextworkflownodeid,  
                                                pathusage, 
                                                filenameregex,
                                                fileoutputfolder,
                                                fileoutputname, 
                                                loadbalancefolder, 
                                                LinkOutputFolder, 
                                                options,
                                                description,"
                                                + ((!string.IsNullOrEmpty(workFlowPath.m_LinkWorkflowNodeID)) ? "LinkWorkflowNodeID," : null)
                                                + ((!string.IsNullOrEmpty(workFlowPath.m_LoadWorkflowNodeID)) ? "LoadWorkflowNodeID," : null)
                                                + @"
                                                createtime
                                                ) 
                                    VALUES(" + (workFlowPath.m_WorkflowNodeID) + "," +
                                                 ((!String.IsNullOrEmpty(workFlowPath.m_NextWorkflowNodeID)) ? (workFlowPath.m_NextWorkflowNodeID) + "," : "0,") +
                                                 (db_quote(workFlowPath.m_PathUsage) + ",") +
                                                 (db_quote(workFlowPath.m_FileNameRegex) + ",") +
                                                 (db_quote(workFlowPath.m_FileOutputFolder) + ",") +
                                                 (db_quote(workFlowPath.m_FileOutputName) + ",") +
                                                 (db_quote(workFlowPath.m_LoadBalanceFolder) + ",") +
                                                 (db_quote(workFlowPath.m_LinkOutputFolder) + ",") +
                                                 (db_quote(workFlowPath.m_Options) + ",") +
                                                 (db_quote(workFlowPath.m_Description) + ",") +
                                                 ((!string.IsNullOrEmpty(workFlowPath.m_LinkWorkflowNodeID)) ? (workFlowPath.m_LinkWorkflowNodeID) + "," : null) +
                                                 ((!string.IsNullOrEmpty(workFlowPath.m_LoadWorkflowNodeID)) ? (workFlowPath.m_LoadWorkflowNodeID) + "," : null) +
                                                "NOW());";

                    ctwMaintenanceDbInterface.ExecuteNonQuery(insertWorkFlowpathQuery);
                }
            }

            /// <summary>
            /// Inserts the status commands of the imported nodes. SaveToWorkFlownode fills each
            /// command's m_workflownodeid from the node with the same m_NODEID, so this must run
            /// after that step. The optional trigger and apply-to kinds get both a column and a
            /// value only when they are non-empty.
            /// </summary>
            private static void SaveToJobStatusCmd(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, Dictionary<string, string> rollbackQueryDict, List<CT_jobstatuscmd> statusNodeList)
            {
                for (int i = 0; i < statusNodeList.Count; i++)
                {
                    CT_jobstatuscmd statusNode = statusNodeList[i];
                    string insertjobStatusQuery = @"INSERT INTO TJobStatusCmd (
                                                workflownodeid, 
                                                programname,  
                                                programstep, 
                                                operation,
                                                options, "
                                                + ((string.IsNullOrEmpty(statusNode.m_TriggerOnObjectKind)) ? null : "triggeronobjectkind,")
                                                + ((string.IsNullOrEmpty(statusNode.m_ApplyToObjectKind)) ? null : "applytoobjectkind,")
                                                + @"
                                                name, 
                                                value, 
                                                message, 
                                                extrasql,  
                                                comment
                                                ) 
                                    VALUES(" + (db_quote(statusNode.m_workflownodeid) + ",") +
                                                (db_quote(statusNode.m_PROGRAMNAME) + ",") +
                                                (db_quote(statusNode.m_PROGRAMSTEP) + ",") +
                                                (db_quote(statusNode.m_Operation) + ",") +
                                                (db_quote(statusNode.m_Options) + ",") +
                                                 ((string.IsNullOrEmpty(statusNode.m_TriggerOnObjectKind)) ? null : (db_quote(statusNode.m_TriggerOnObjectKind) + ",")) +
                                                 ((string.IsNullOrEmpty(statusNode.m_ApplyToObjectKind)) ? null : (db_quote(statusNode.m_ApplyToObjectKind) + ",")) +
                                                 (db_quote(statusNode.m_Name) + ",") +
                                                 (db_quote(statusNode.m_Value) + ",") +
                                                 (db_quote(statusNode.m_Message) + ",") +
                                                 (db_quote(statusNode.m_ExtraSQL) + ",") +
                                                 (db_quote(statusNode.m_Comment)) +
                                                ");";

                    ctwMaintenanceDbInterface.ExecuteNonQuery(insertjobStatusQuery);
                }
            }

            /// <summary>
            /// Inserts every node under the new workflow type, using the type id and application
            /// ids copied into each node by the earlier steps. After each insert, the new node id
            /// is recorded for undo, stored in the node for SaveToWorkFlowPath, and copied into
            /// every status command with the same import node id for SaveToJobStatusCmd.
            /// </summary>
            private static void SaveToWorkFlownode(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, Dictionary<string, string> rollbackQueryDict, List<CT_workflownode> p_workflow_nodes, Dictionary<string, string> paraDictionary, List<CT_jobstatuscmd> statusNodeList)
            {
                for (int i = 0; i < p_workflow_nodes.Count; i++)
                {
                    CT_workflownode workFlowNode = p_workflow_nodes[i];
                    string printerId =null;
                    if (!string.IsNullOrEmpty(workFlowNode.m_printerid))
                    {
                        // m_printerid holds query text here: it is executed and its scalar result
                        // becomes the printer id. An empty result leaves printerId empty, so no
                        // printer column is written.
                        printerId = ctwMaintenanceDbInterface.ExecuteScalar(workFlowNode.m_printerid);
                    }
                        // When the printer query found a printer, the node's display name is
                        // replaced by paraDictionary["displayname"]. Optional columns (timer
                        // interval, task limit, the three application ids, printer) are each added
                        // to both lists under the same condition. Application and printer ids go
                        // in unquoted, as the numeric ids set earlier.
                        string insertworkFlowNodeQuery = @"INSERT INTO TWorkflowNode (
                                                internalname, 
                                                name,  
                                                description, 
                                                options, 
                                                reqfiledownloadpriv,
                                                hotfolderspec, 
                                                inputfolder,  
                                                tempfolder, 
                                                filestabilityseconds, " +
                                                @"filenameignoreregex, 
                                                filenameincluderegex,  
                                                filenameexcluderegex, 
                                                linkvalidatemilliseconds, " +
                                                @"taskrequirehost, 
                                                jobtrackingdsn, 
                                                jobplancondition, " +
                                                @"jobversionoption, " +
                                                ((string.IsNullOrEmpty(workFlowNode.m_TimerIntervalSeconds)) ? null : "timerintervalseconds,")
                                                + "usertriggermenutext, "
                                                + ((!string.IsNullOrEmpty(workFlowNode.m_MaxTasksTotalCount)) ? "maxtaskstotalcount," : null)
                                                + @"workflowtypeid,"
                                                + ((!string.IsNullOrEmpty(workFlowNode.m_application)) ? "applicationid," : null)
                                                + ((!string.IsNullOrEmpty(workFlowNode.m_timeissuedapplication)) ? "timeissuedapplicationid," : null)
                                                + ((!string.IsNullOrEmpty(workFlowNode.m_userissuedapplication)) ? "userissuedapplicationid," : null)
                                                + ((!string.IsNullOrEmpty(workFlowNode.m_printerid) && !String.IsNullOrEmpty(printerId))? "printerid," : null)
                                                + @"
                                                createtime 
                                                ) 
                                    VALUES(" + (db_quote(workFlowNode.m_InternalName) + ",") +
                                                 ((String.IsNullOrEmpty(printerId)) ? db_quote(workFlowNode.m_Name) : db_quote(paraDictionary["displayname"])) + "," +
                                                 (db_quote(workFlowNode.m_Description) + ",") +
                                                 (db_quote(workFlowNode.m_Options) + ",") +
                                                 (db_quote(workFlowNode.m_ReqFileDownloadPriv) + ",") +
                                                 (db_quote(workFlowNode.m_HotfolderSpec) + ",") +
                                                 (db_quote(workFlowNode.m_InputFolder) + ",") +
                                                 (db_quote(workFlowNode.m_TempFolder) + ",") +
                                                 (db_quote(workFlowNode.m_FileStabilitySeconds) + ",") +
                                                 (db_quote(workFlowNode.m_FilenameIgnoreRegex) + ",") +
                                                 (db_quote(workFlowNode.m_FilenameIncludeRegex) + ",") +
                                                 (db_quote(workFlowNode.m_FilenameExcludeRegex) + ",") +
                                                 (db_quote(workFlowNode.m_LinkValidateMilliSeconds) + ",") +
                                                 (db_quote(workFlowNode.m_TaskRequireHost) + ",") +
                                                 (db_quote(workFlowNode.m_JobTrackingDSN) + ",") +
                                                 (db_quote(workFlowNode.m_JobPlanCondition) + ",") +
                                                 (db_quote(workFlowNode.m_JobVersionOption) + ",") +
                                                 ((string.IsNullOrEmpty(workFlowNode.m_TimerIntervalSeconds)) ? null : (db_quote(workFlowNode.m_TimerIntervalSeconds) + ",")) +
                                                 (db_quote(workFlowNode.m_UserTriggerMenuText) + ",") +
                                                 ((!string.IsNullOrEmpty(workFlowNode.m_MaxTasksTotalCount)) ? (db_quote(workFlowNode.m_MaxTasksTotalCount) + ",") : null) +
                                                 (db_quote(workFlowNode.m_WorkflowTypeID) + ",") +
                                                 ((!string.IsNullOrEmpty(workFlowNode.m_application)) ? (workFlowNode.m_application + ",") : null) +
                                                 ((!string.IsNullOrEmpty(workFlowNode.m_timeissuedapplication)) ? (workFlowNode.m_timeissuedapplication + ",") : null) +
                                                 ((!string.IsNullOrEmpty(workFlowNode.m_userissuedapplication)) ? (workFlowNode.m_userissuedapplication + ",") : null) +
                                                 ((!string.IsNullOrEmpty(workFlowNode.m_printerid) && !String.IsNullOrEmpty(printerId)) ? (printerId + ",") : null)+
                                                 "NOW()"+
                                                ");";

                        ctwMaintenanceDbInterface.ExecuteNonQuery(insertworkFlowNodeQuery);
                        // LAST_INSERT_ID is read right after the insert; the loop index keeps the
                        // undo key unique for this call.
                        string newlyinsertedWorkFlowNodeId = ctwMaintenanceDbInterface.ExecuteScalar("SELECT LAST_INSERT_ID()");
                        rollbackQueryDict.Add("workflownodeInsertQuery" + i.ToString(), "Delete from TWorkflowNode where id=" + newlyinsertedWorkFlowNodeId);

                        workFlowNode.m_workflownodeid = newlyinsertedWorkFlowNodeId;

                        // Status commands are matched by import node id, so several commands can
                        // belong to one node, and a command with no matching node keeps its
                        // previous value.
                        foreach (CT_jobstatuscmd statusNode in statusNodeList)
                        {
                            if (statusNode.m_NODEID == workFlowNode.m_NODEID)
                            {
                                statusNode.m_workflownodeid = newlyinsertedWorkFlowNodeId;
                            }
                        }
                }
            }

            /// <summary>
            /// Inserts the application parameters. A parameter with no m_applicationid is skipped.
            /// UpdateApplicationId fills this field when a matching application is saved, so this
            /// must run after all three SaveToApplication calls.
            /// </summary>
            private static void SaveToApplicationParameter(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, Dictionary<string, string> rollbackQueryDict, List<CT_applparameter> applicationParameters)
            {
                for (int i = 0; i < applicationParameters.Count; i++)
                {
                    CT_applparameter actionParameter = applicationParameters.ElementAt(i);
                    if (String.IsNullOrEmpty(actionParameter.m_applicationid))
                    {
                        continue;
                    }
                    string insertActionParameterQuery = @"INSERT INTO TApplParameter (
                                                type, 
                                                options,  
                                                value, 
                                                importedvalue, 
                                                applicationid
                                                ) 
                                    VALUES(" + (db_quote(actionParameter.m_Type) + ",") +
                                                 (db_quote(actionParameter.m_Options) + ",") +
                                                 (db_quote(actionParameter.m_Value) + ",") +
                                                 (db_quote(actionParameter.m_ImportedValue) + ",") +
                                                 (db_quote(actionParameter.m_applicationid)) +
                                                ");";

                    ctwMaintenanceDbInterface.ExecuteNonQuery(insertActionParameterQuery);
                    string newlyInsertedApplicationParameterId = ctwMaintenanceDbInterface.ExecuteScalar("SELECT LAST_INSERT_ID()");
                    // An undo entry is added only when an id came back; its key uses the list
                    // index, which is unique because this method runs once per SaveToDb.
                    if (!String.IsNullOrEmpty(newlyInsertedApplicationParameterId))
                    {
                        rollbackQueryDict.Add("ActionParameter" + i.ToString(), "Delete from TApplParameter where id=" + newlyInsertedApplicationParameterId);
                    }
                }
            }

            /// <summary>
            /// Inserts one list of applications. SaveToDb calls it three times, once each for the
            /// plain, time-issued and user-issued lists. Every new id is pushed into the parameters
            /// and nodes that refer to that application.
            /// </summary>
            private static void SaveToApplication(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, Dictionary<string, string> rollbackQueryDict, List<CT_application> applicationList, List<CT_applparameter> applicationParameters, List<CT_workflownode> p_workflow_nodes)
            {
                #region treatAllThreeApplication
                for (int i = 0; i < applicationList.Count; i++)
                {
                    CT_application item = applicationList.ElementAt(i);
                    // The task limit column appears only when a value is given, mirrored in the
                    // value list so the two stay aligned.
                    string insertActionTypeQuery = @"INSERT INTO TApplication (
                                                actiontype, 
                                                progfilename,  
                                                successcodes, 
                                                failurecodes, 
                                                warningcodes, 
                                                filenameexcludecharset, 
                                                options,
                                                loadbalancetype, 
                                                loadbalancelimit, 
                                                loadlimitoption,
                                                description,"
                                                + ((!string.IsNullOrEmpty(item.m_MaxTasksTotalCount)) ? "maxtaskstotalcount," : null)
                                                + @"createtime
                                                ) 
                                    VALUES(" + (db_quote(item.m_ActionType) + ",") +
                                                 (db_quote(item.m_ProgFilename) + ",") +
                                                 (db_quote(item.m_SuccessCodes) + ",") +
                                                 (db_quote(item.m_FailureCodes) + ",") +
                                                 (db_quote(item.m_WarningCodes) + ",") +
                                                 (db_quote(item.m_FilenameExcludeCharSet) + ",") +
                                                 (db_quote(item.m_Options) + ",") +
                                                 (db_quote(item.m_LoadBalanceType) + ",") +
                                                 (db_quote(item.m_LoadBalanceLimit) + ",") +
                                                 (db_quote(item.m_LoadLimitOption) + ",") +
                                                 (db_quote(item.m_Description) + ",") +
                                                 ((!string.IsNullOrEmpty(item.m_MaxTasksTotalCount)) ? (db_quote(item.m_MaxTasksTotalCount) + ",") : null) +
                                                 "NOW()"+
                                                ");";

                    ctwMaintenanceDbInterface.ExecuteNonQuery(insertActionTypeQuery);
                    string newlyInsertedApplicationId = ctwMaintenanceDbInterface.ExecuteScalar("SELECT LAST_INSERT_ID()");
                    // Without an id nothing can be linked or undone, so the application's
                    // parameters and node fields keep their current values.
                    if (!String.IsNullOrEmpty(newlyInsertedApplicationId))
                    {
                        UpdateApplicationId(applicationParameters, item, newlyInsertedApplicationId);
                        UpdateNodeApplicationId(p_workflow_nodes, item, newlyInsertedApplicationId);

                        // Keying by the new row id rather than the loop index keeps keys distinct
                        // across the three calls; an index key would repeat in the second call and
                        // Dictionary.Add would throw.
                        rollbackQueryDict.Add("ActionType" + newlyInsertedApplicationId, "Delete from TApplication where id=" + newlyInsertedApplicationId);
                    }
                }
                #endregion
            }

            /// <summary>
            /// Links parameters to a just-saved application. Both the import node id and the
            /// argument type must match, so a node's parameters for its time-issued application are
            /// not attached to its plain application.
            /// </summary>
            private static void UpdateApplicationId(List<CT_applparameter> applicationParameters, CT_application item, string insertedid)
            {
                foreach (CT_applparameter actionParameter in applicationParameters)
                {
                    if (actionParameter.m_NODEID == item.m_NODEID && actionParameter.m_ARGUMENTTYPE == item.m_ARGUMENTTYPE)
                    {
                        actionParameter.m_applicationid = insertedid;
                    }
                }
            }

            /// <summary>
            /// Stores the new application id in the node field chosen by the argument type:
            /// "application", "timeissuedapplication" or "userissuedapplication". Any other
            /// argument type changes no node.
            /// </summary>
            private static void UpdateNodeApplicationId(List<CT_workflownode> p_workflow_nodes, CT_application item, string insertedid)
            {
                foreach (CT_workflownode workflowNode in p_workflow_nodes)
                {
                    if (item.m_ARGUMENTTYPE == "application" && item.m_NODEID == workflowNode.m_NODEID)
                    {
                        workflowNode.m_application = insertedid;
                    }
                    else if (item.m_ARGUMENTTYPE == "timeissuedapplication" && item.m_NODEID == workflowNode.m_NODEID)
                    {
                        workflowNode.m_timeissuedapplication = insertedid;
                    }
                    else if (item.m_ARGUMENTTYPE == "userissuedapplication" && item.m_NODEID == workflowNode.m_NODEID)
                    {
                        workflowNode.m_userissuedapplication = insertedid;
                    }
                }
            }

            /// <summary>
            /// Inserts the workflow type under the final names and links it to the access group
            /// that SaveUserGroup has just created, found by the same name pair. Optional columns
            /// are added to both lists under one condition each. Nullable numbers and the start
            /// node id are written unquoted, and the options flags are stored as the text from
            /// enum_flags_to_string. The new type id is then written into every node object.
            /// </summary>
            private static void SaveWorkFlowType(Ctw_WorkflowType p_workflow_type, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, Dictionary<string, string> rollbackQueryDict, string workFlowInternalName, string workflowName, string workFlowStartNodeId, List<CT_workflownode> p_workflow_nodes)
            {
                string getuserGroupIdQuery = "select id from tusergroup where internalname=" + db_quote(workFlowInternalName) + " and name="
                                            + db_quote("Access " + workflowName) + ";";
                // If the group lookup finds nothing, db_quote turns the null id into NULL, so the
                // type is inserted with no allowed user group.
                string userGroupId = ctwMaintenanceDbInterface.ExecuteScalar(getuserGroupIdQuery);

                string insertWorkFlowTypeQuery = "INSERT INTO tworkflowtype (" + "InternalName, " + "Name, " + "Description, " 
                                      + "WorkflowClass, "+
                                      ((string.IsNullOrEmpty(p_workflow_type.m_TaskRequireHost))?null:"TaskRequireHost, ")+"Options,"+
                                      ((string.IsNullOrEmpty(p_workflow_type.m_JobTrackingDSN))?null:"JobTrackingDSN, ") +
                                      ((workFlowStartNodeId == null)?null:"WorkflowStartNodeID, ")+
                                      ((p_workflow_type.m_Delete_Success_AfterSeconds.HasValue)? "Delete_Success_AfterSeconds,":null) +
                                      ((p_workflow_type.m_Delete_Error_AfterSeconds.HasValue)?"Delete_Error_AfterSeconds,":null) + 
                                      ((p_workflow_type.m_MaxTasksTotalCount.HasValue)?"MaxTasksTotalCount, ":null) +
                                      ((p_workflow_type.m_MaxTasksPerJobCount.HasValue)?"MaxTasksPerJobCount, ":null) +
                                      "MaxServerHog, createtime, AllowUserGroupId) VALUES("
                                      + (db_quote(workFlowInternalName) + ",")
                                      + (db_quote(workflowName) + ",")
                                      + (db_quote(p_workflow_type.m_Description) + ",")
                                      + (db_quote(p_workflow_type.m_WorkflowClass) + ",")
                                      + ((string.IsNullOrEmpty(p_workflow_type.m_TaskRequireHost))?null:(db_quote(p_workflow_type.m_TaskRequireHost) + ",")) +
                                      (db_quote(Dorvotro.DB_interface.Dorvotro_db_context.enum_flags_to_string(p_workflow_type.m_Options)) + ",")
                                      + ((string.IsNullOrEmpty(p_workflow_type.m_JobTrackingDSN))?null:(db_quote(p_workflow_type.m_JobTrackingDSN) + ",")) +
                                      ((workFlowStartNodeId == null)?null:(workFlowStartNodeId + ",")) +
                                      ((p_workflow_type.m_Delete_Success_AfterSeconds.HasValue) ?p_workflow_type.m_Delete_Success_AfterSeconds.ToString()+"," : null) +
                                      ((p_workflow_type.m_Delete_Error_AfterSeconds.HasValue)? p_workflow_type.m_Delete_Error_AfterSeconds.ToString()+"," : null) +
                                      ((p_workflow_type.m_MaxTasksTotalCount.HasValue)?p_workflow_type.m_MaxTasksTotalCount.ToString() + ",":null) +
                                      ((p_workflow_type.m_MaxTasksPerJobCount.HasValue)?p_workflow_type.m_MaxTasksPerJobCount.ToString() + ",":null) +
                                      p_workflow_type.m_MaxServerHog.ToString() + ",NOW()," + db_quote(userGroupId) + ");";

                ctwMaintenanceDbInterface.ExecuteNonQuery(insertWorkFlowTypeQuery);

                // Read right after the insert so the id belongs to this type row.
                string newlyinsertedWorkFlowTypeId = ctwMaintenanceDbInterface.ExecuteScalar("SELECT LAST_INSERT_ID()");
                foreach (CT_workflownode workFlowNode in p_workflow_nodes)
                {
                    workFlowNode.m_WorkflowTypeID = newlyinsertedWorkFlowTypeId;
                }
                rollbackQueryDict.Add("WorkFlowTypeInsertQuery", "delete from tworkflowtype where id="+db_quote(newlyinsertedWorkFlowTypeId)+";");
            }

            /// <summary>
            /// Creates the access group for the workflow: its name is "Access " plus the display
            /// name, and its internal name equals the workflow's internal name. Undo deletes by
            /// that same pair, matching how UpdateUserGroup and SaveWorkFlowType look the group up.
            /// </summary>
            private static void SaveUserGroup(CtwMaintenanceDbInterface ctwMaintenanceDbInterface, Dictionary<string, string> rollbackQueryDict, string workflowName, string workFlowInternalName)
            {
                string insertUserGroupQuery = "insert into TuserGroup(" + "name," + "internalname," + "description,"
                                              + "createtime"+") values("
                                              + (db_quote("Access "+workflowName) + ",") + (db_quote(workFlowInternalName) + ",")
                                              + (db_quote("Control access to a CT 6.0 printer queue.") + ",NOW());");

                ctwMaintenanceDbInterface.ExecuteNonQuery(insertUserGroupQuery);
                rollbackQueryDict.Add("UsergroupInsertQuery", "delete from tusergroup where internalname=" + db_quote(workFlowInternalName) + " and name=" + db_quote("Access " + workflowName) + ";");
            }

            /// <summary>
            /// Doubles single quotes and backslashes, so "a'b\c" becomes "a''b\\c". Used for the
            /// LIKE pattern in SaveToDb and for the rename message.
            /// </summary>
            static string EscapeSpecialCharacters(string value)
            {
                return (value.Replace("'", "''")).Replace("\\", "\\\\");
            }



            /// <summary>
            /// Turns a value into an SQL literal: null becomes the bare keyword NULL, and any other
            /// string is passed through Lynx_odbc_intf_base.Quote and wrapped in single quotes.
            /// Callers rely on the null case to store NULL in optional columns and to build
            /// conditions that match no row.
            /// </summary>
            public static string db_quote(string p_value)
            {
                if (p_value == null)
                    return "NULL";

                return "'" + Lynx_odbc_intf_base.Quote(p_value) + "'";
            }

    }
}
