using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data.Odbc;
using System.Linq;

namespace Ctw_maintenance
{
    public class ExportHelper
    {
        /// <summary>
        /// Generate a workflow DOM containing a complete workflow/hotfolder
        /// configuration and write it to an XML file.
        /// </summary>
        /// <param name="p_workflow_type_id">Export this workflow type</param>
        /// <param name="p_backup_semantics">Include node status commands and job ticket parameters?</param>
        /// <param name="p_watched_folder">path to watched file folder in the filesystem</param>
        /// <param name="p_output_file">write workflow xml to this file</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="errorMsg">Error message from function</param>
        /// <param name="importDbhelper"></param>
        /// <returns></returns>
        public int jm_maint_workflow_export(string p_workflow_type_id, bool p_backup_semantics, string p_watched_folder, 
                string p_output_file, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, StringBuilder errorMsg, ImportDbhelper importDbhelper)
        {
            // Any text added to errorMsg while the DOM is built counts as a failure, and then no
            // file is written.
            var document = GetWorkflowDom(p_workflow_type_id, p_backup_semantics, p_watched_folder, ctwMaintenanceDbInterface, errorMsg, importDbhelper);
            // Write output XML
            if (errorMsg.Length <= 0)
            {
                document.Save(p_output_file);
                return 0;
            }
            else
            {
                Console.WriteLine(errorMsg.ToString());
                return 1;
            } 
        }

        private XmlDocument GetWorkflowDom(string p_workflow_type_id, bool p_backup_semantics, string p_watched_folder, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, StringBuilder errorMsg, ImportDbhelper importDbhelper)
        {
            var parameterTypeIds = new Dictionary<string, string>();
            var document = new XmlDocument();
            XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            var workflowElement = ExportHelper.OrisDataXmlNode(document, "ORISDATA", "version", "1.0", null, false);
            var meta = workflowElement.AppendChild(ExportHelper.OrisDataXmlNode(document, "meta", null, null, null));
            meta.AppendChild(ExportHelper.OrisDataXmlNode(document, "description", null, null, "TALNENIX-ORIS Workflow"));
            meta.AppendChild(ExportHelper.OrisDataXmlNode(document, "timestamp", "zone", "GMT", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")));
            var hostname = System.Environment.GetEnvironmentVariable("COMPUTERNAME");
            if (hostname != null)
            {
                meta.AppendChild(ExportHelper.OrisDataXmlNode(document, "hostname", null, null, hostname));
            }
            meta.AppendChild(ExportHelper.OrisDataXmlNode(document, "watchedfolder", null, null, p_watched_folder));
            // The workflow type must be appended before the parameter types. Appending it fills
            // parameterTypeIds with the type IDs that the parameter types export then reads.
            DomAppendWorkflowType(workflowElement, p_workflow_type_id, ctwMaintenanceDbInterface, document, p_backup_semantics, parameterTypeIds, importDbhelper, errorMsg);
            if (p_backup_semantics) DomAppendJobticketParamTypes(workflowElement, parameterTypeIds, ctwMaintenanceDbInterface, errorMsg, document);
            // The declaration is added before the root element so it comes first in the saved
            // file.
            document.AppendChild(xmldecl);
            document.AppendChild(workflowElement);
            return document;
        }

        /// <summary>
        /// Generate content of workflow DOM's "jobticketparamtypes" element.
        /// </summary>
        /// <param name="parentElem">XML document element under which new element is inserted</param>
        /// <param name="parameterTypeIds">Only export parameters which are referenced by this workflow export</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="errorMsg">Error message from function</param>
        /// <param name="doc">XML document with exported data</param>
        private static void DomAppendJobticketParamTypes(XmlElement parentElem, Dictionary<string, string> parameterTypeIds, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, StringBuilder errorMsg, XmlDocument doc)
        {
            // Returns with no output when no exported parameter referenced a type.
            if (parameterTypeIds.Count <= 0) return;
            // Keys are parameter type IDs collected while exporting parameters. Empty keys are
            // dropped, and a key that is no integer becomes the SQL literal NULL, which matches no
            // row in the IN list. With only empty keys the IN list would be empty, so nothing is
            // queried.
            var idList = String.Join(",", parameterTypeIds.Keys.ToList().Where(x => !string.IsNullOrEmpty(x)).Select(x => SqlId(x)));
            if (idList.Length <= 0) return;

            // Parameter types are stored as several rows per ID. Sorting AttributeType 1 (the name
            // row) first, then other positive types ascending, then negative (enum) types by
            // 1000-AttributeType, makes the first row of each ID the one that opens the
            // "parametertype" element. For example, types 1, 3, -2 and -5 sort as 1, 3, 1002,
            // 1005.
            string p_query = $"SELECT ID,AttributeType,Value,Description,EmbeddedScalarType,EmbeddedBrowseInfo FROM TParameterType WHERE ID IN ({idList}) ORDER BY ID,IF(AttributeType>0,AttributeType,1000-AttributeType),Value";
            var reader = ctwMaintenanceDbInterface.ExecuteQuery(p_query);
            string ID_now = "undef";
            XmlNode ptElem = null;
            while (reader.Read())
            {
                var ID = reader["ID"].ToString();
                // The first row of each new ID must be its name row (AttributeType 1). Otherwise
                // the whole ID is reported as having no name and each of its rows is skipped,
                // because ID_now is never set to that ID.
                if (ID_now != ID)
                {
                    // new ptDef started -> initialization
                    if (reader["AttributeType"].ToString() != "1")
                    {
                        // the current parameter has no name
                        errorMsg.Append("Parameter Type ID=" + ID + " has no name - ignored.");
                        continue;
                    }

                    string attName = JobTicketParameterHelper.ConvertNumToScalarType(reader["Value"].ToString());
                    var child = doc.CreateElement("parametertype");
                    child.SetAttribute("name", reader["Description"].ToString());
                    child.SetAttribute("basetype", attName);
                    ID_now = ID;
                    ptElem = parentElem.AppendChild(child);
                    continue;
                }

                // append a child element to 'attr' element
                if (ptElem == null)
                {
                    errorMsg.Append("no current type for ID=" + ID_now);
                    return;
                }
                string attrTypeVal;
                // Negative attribute types are enum entries and are written as "enum" followed by
                // the number, so -3 becomes "enum-3". Positive types use the attribute type name
                // table. This conversion throws if the column is not an integer.
                if (Convert.ToInt32(reader["AttributeType"].ToString())<0)
                {
                    attrTypeVal = "enum" + reader["AttributeType"]?.ToString();
                } else
                {
                    attrTypeVal = JobTicketParameterHelper.ConvertNumToAttrType(reader["AttributeType"].ToString());
                }
             

                var attrVal = ptElem.AppendChild(ExportHelper.OrisDataXmlNode(doc, "attr", "type", attrTypeVal));
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Find the not-null elements
                    // with name of ODBC column = name of XML element
                    var colName = reader.GetName(i);
                    var colValue = reader[i].ToString();

                    switch (colName)
                    {
                        case ("ID"): break;
                        case ("AttributeType"): break;
                        // Embedded columns are optional. They are written only when non-empty, and
                        // the scalar type is written by its name, not its number.
                        case ("EmbeddedScalarType"):
                            if (string.IsNullOrEmpty(colValue)) continue;
                            attrVal.AppendChild(ExportHelper.OrisDataXmlNode(doc, colName, null, null, JobTicketParameterHelper.ConvertNumToScalarType(colValue)));
                            continue;
                        case ("EmbeddedBrowseInfo"):
                            if (string.IsNullOrEmpty(colValue)) continue;
                            attrVal.AppendChild(ExportHelper.OrisDataXmlNode(doc, colName, "xml:space", "preserve", colValue));
                            continue;
                        case ("Value"):
                        case ("Description"):
                            // Value and Description keep their whitespace on re-import through
                            // xml:space="preserve".
                            attrVal.AppendChild(ExportHelper.OrisDataXmlNode(doc, colName, "xml:space", "preserve", colValue));
                            continue;
                        default:
                            attrVal.AppendChild(ExportHelper.OrisDataXmlNode(doc, colName, null, null, colValue));
                            continue;
                    }

                }
            }
        }
        /// <summary>
        /// Generate content of workflow DOM "workflowtype" element and
        /// recurse to subelements.
        /// </summary>
        /// <param name="parentElem">XML document element under which new element is inserted</param>
        /// <param name="id">TWorkflowType#ID to export</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="doc">XML document with exported data</param>
        /// <param name="p_backup_semantics">Include node status commands and job ticket parameters?</param>
        /// <param name="parameterTypeIds"></param>
        /// <param name="importDbhelper"></param>
        /// <param name="errorMsg">Error message from function</param>
        private void DomAppendWorkflowType(XmlElement parentElem, string id, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, XmlDocument doc, bool p_backup_semantics,
            Dictionary<string, string> parameterTypeIds,ImportDbhelper importDbhelper, StringBuilder errorMsg)
        {
            string p_query = "SELECT InternalName, Name, Description, WorkflowClass, TaskRequireHost, Options, "
                + "JobtrackingDSN, WorkflowStartNodeID, Delete_Success_AfterSeconds, Delete_Error_AfterSeconds, "
                + "MaxTasksTotalCount, MaxTasksPerJobCount, MaxServerHog "
                + "FROM TWorkflowType wt "
                + "WHERE ID =" + SqlId(id) + ";";
            var reader = ctwMaintenanceDbInterface.ExecuteQuery(p_query);

            // An unknown ID fails the export, so no file without a workflowtype is written.
            if (!reader.HasRows)
            {
                errorMsg.Append("no such workflow");
                return;
            }

            while (reader.Read())
            {
                var WorkflowTypeElement = parentElem.AppendChild(ExportHelper.OrisDataXmlNode(doc, "workflowtype"));
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // These columns carry null="true" so the importer can tell a stored NULL from
                    // an empty string. ToString() turns a DB NULL into empty text.
                    if (reader.GetName(i) == "WorkflowStartNodeID" || reader.GetName(i) == "Delete_Error_AfterSeconds" ||
                        reader.GetName(i) == "JobtrackingDSN")
                    {
                        WorkflowTypeElement.AppendChild(ExportHelper.OrisDataXmlNode(doc, reader.GetName(i), "null", "true", reader[i].ToString()));
                    }
                    else
                    {
                        WorkflowTypeElement.AppendChild(ExportHelper.OrisDataXmlNode(doc, reader.GetName(i), null, null, reader[i].ToString()));
                    }
                }
                var workflowXmlNodes = WorkflowTypeElement.AppendChild(ExportHelper.OrisDataXmlNode(doc, "workflownodes"));
                // Nodes must be exported before paths, because exporting nodes fills
                // importDbhelper.MappedNodeid, and the path export looks up node IDs there. The
                // workflowclass value also serves as the workflow scope name for parameters.
                DomAppendWorkflowNodes(workflowXmlNodes, id, reader["workflowclass"].ToString(), ctwMaintenanceDbInterface, doc, p_backup_semantics, parameterTypeIds, importDbhelper);
                var workflowpathsNode = WorkflowTypeElement.AppendChild(OrisDataXmlNode(doc, "workflowpaths"));
                DomAppendWorkflowPaths(workflowpathsNode, id, ctwMaintenanceDbInterface, doc, importDbhelper);
                if (p_backup_semantics)
                {
                    var parametersElem = WorkflowTypeElement.AppendChild(ExportHelper.OrisDataXmlNode(doc, "workflowparameters"));
                    // With a workflow scope and no hotfolder name, only parameters named
                    // "name@<workflowclass>::" are exported here.
                    DomAppendJobticketParameter(parametersElem, reader["workflowclass"].ToString(), null, ctwMaintenanceDbInterface, doc, parameterTypeIds);
                }
            }
        }

        /// <summary>
        /// Generate content of workflow DOM "workflowpaths" element and recurse to subelements.
        /// </summary>
        /// <param name="parentElem">XML document element under which new element is inserted</param>
        /// <param name="wtId">TWorkflowType#ID to export</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="doc">XML document with exported data</param>
        /// <param name="importDbhelper"></param>
        private void DomAppendWorkflowPaths(XmlNode parentElem, string wtId, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, XmlDocument doc, ImportDbhelper importDbhelper)
        {
            string p_query = "SELECT wp.WorkflowNodeID as FromNodeID, wp.NextWorkflowNodeID as ToNodeID,"
                + " wp.PathUsage, wp.FileNameRegex, wp.FileOutputFolder, wp.FileOutputName, "
                + " wp.LoadWorkflowNodeID as LoadNodeID, wp.LoadBalanceFolder, "
                + " wp.LinkWorkflowNodeID as LinkNodeID, wp.LinkOutputFolder, "
                + " wp.Options, wp.Description "
                + " FROM TWorkflowNode wn, TWorkflowPath wp"
                + " WHERE wn.WorkflowTypeID = " + SqlId(wtId) + "   AND wp.WorkflowNodeID = wn.ID"
                + " ORDER BY wp.WorkflowNodeID, wp.PathUsage, wp.NextWorkflowNodeID, wp.LoadWorkflowNodeID, wp.LinkWorkflowNodeID";
            var reader = ctwMaintenanceDbInterface.ExecuteQuery(p_query);

            while (reader.Read())
            {
                var child = doc.CreateElement("workflowpath");
                if (!string.IsNullOrEmpty("FromNodeID"))
                    child.SetAttribute("fromnodeid", importDbhelper.MappedNodeid[reader["FromNodeID"].ToString()]);
                if (!string.IsNullOrEmpty("ToNodeID"))
                {
                    var toNodeid = reader["ToNodeID"].ToString();
                    // A target of "0" is kept as is and not looked up in the map.
                    child.SetAttribute("tonodeid", toNodeid == "0" ? toNodeid : importDbhelper.MappedNodeid[toNodeid]);
                }
                if (!string.IsNullOrEmpty("PathUsage"))
                    child.SetAttribute("pathusage", reader["PathUsage"].ToString());
                if (!string.IsNullOrEmpty("LoadNodeID"))
                {
                    var loadNodeid = reader["LoadNodeID"].ToString();
                    // An empty (NULL) load or link node stays empty. Any other value must be in
                    // the node map.
                    child.SetAttribute("loadnodeid", string.IsNullOrEmpty(loadNodeid)? loadNodeid: importDbhelper.MappedNodeid[loadNodeid]);
                }
                if (!string.IsNullOrEmpty("LinkNodeID"))
                {
                    var linkNodeid = reader["LinkNodeID"].ToString();
                    child.SetAttribute("linknodeid", string.IsNullOrEmpty(linkNodeid) ? linkNodeid : importDbhelper.MappedNodeid[linkNodeid]);
                }

                // get contents (values which are not specified as attribute): create subelement, otherwise: set attribute
                XmlNode wppathnode = parentElem.AppendChild(child);

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var fieldName = reader.GetName(i);
                    var field = reader[i].ToString();
                    // These columns are already written as attributes, so they are not repeated as
                    // child elements.
                    if (fieldName == "FromNodeID" || fieldName == "ToNodeID" || fieldName == "PathUsage" ||
                        fieldName == "LoadNodeID" || fieldName == "LinkNodeID")
                        continue;
                    wppathnode.AppendChild(ExportHelper.OrisDataXmlNode(doc, fieldName, null, null, field));
                }
            }
        }

        /// <summary>
        /// Generate content of workflow DOM "workflownodes" element and recurse to subelements.
        /// </summary>
        /// <param name="parentElem">XML document element under which new element is inserted</param>
        /// <param name="id">TWorkflowType#ID whose nodes are exported</param>
        /// <param name="wfScopeName">workflow name for scoping</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="doc">XML document with exported data</param>
        /// <param name="p_backup_semantics">Include node status commands and job ticket parameters?</param>
        /// <param name="parameterTypeIds">keys=parameterType#ID, values not used yet</param>
        /// <param name="importDbhelper">Receives the mapping of database node IDs to exported node IDs</param>
        private void DomAppendWorkflowNodes(XmlNode parentElem, string id, string wfScopeName, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, XmlDocument doc, bool p_backup_semantics,
            Dictionary<string, string> parameterTypeIds, ImportDbhelper importDbhelper)
        {
            string p_query = "SELECT ID, InternalName, Name, PrinterID, Description, Options, ReqFileDownloadPriv, HotfolderSpec, "
                + "InputFolder, TempFolder, FileStabilitySeconds, FilenameIgnoreRegex, FilenameIncludeRegex, FilenameExcludeRegex, "
                + "LinkValidateMilliSeconds, TaskRequireHost, JobTrackingDSN, JobPlanCondition, JobVersionOption, ApplicationID, "
                + "TimeIssuedApplicationID, UserIssuedApplicationID, TimerIntervalSeconds, UserTriggerMenuText, MaxTasksTotalCount "
                + "FROM TWorkflowNode wn WHERE WorkflowTypeID =" + SqlId(id) + ";";
            var reader = ctwMaintenanceDbInterface.ExecuteQuery(p_query);
            // Nodes are numbered from 1 in query order, and these numbers replace the database IDs
            // in the file. The query has no ORDER BY, so the numbering follows whatever order the
            // database returns.
            int nodeNumber = 1;

            while (reader.Read())
            {
                var dbNodeId = reader["ID"].ToString();
                // Add throws on a duplicate database ID. The same helper instance must therefore
                // not be reused for a second export without clearing the map.
                importDbhelper.MappedNodeid.Add(dbNodeId, nodeNumber.ToString());
                var nodeElem = parentElem.AppendChild(OrisDataXmlNode(doc, "workflownode", "nodeid", nodeNumber.ToString()));
                nodeNumber++;
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var fieldName = reader.GetName(i);
                    var field = reader[i].ToString();
                    switch (fieldName)
                    {
                        case ("ID"): continue;
                        case ("ApplicationID"):
                        case ("TimeIssuedApplicationID"):
                        case ("UserIssuedApplicationID"):
                            // The element tag drops "ID", so ApplicationID is written as
                            // "application" and TimeIssuedApplicationID as
                            // "timeissuedapplication".
                            DomAppendApplication(nodeElem, field, fieldName.Replace("ID", ""), ctwMaintenanceDbInterface, doc);
                            continue;
                        case ("PrinterID"):
                            DomAppendPrinter(nodeElem, field, ctwMaintenanceDbInterface, doc, "printer");
                            continue;
                        case ("JobTrackingDSN"):
                            nodeElem.AppendChild(OrisDataXmlNode(doc, fieldName, "null", "true", field));
                            continue;
                        default:
                            nodeElem.AppendChild(OrisDataXmlNode(doc, fieldName, null, null, field));
                            continue;
                    }
                }
                var statusCmdsElem = nodeElem.AppendChild(OrisDataXmlNode(doc, "jobstatuscmds"));
                domAppendJobStatusCmd(statusCmdsElem, dbNodeId, ctwMaintenanceDbInterface, doc);
                if (p_backup_semantics)
                {
                    var parametersElem = nodeElem.AppendChild(OrisDataXmlNode(doc, "workflowparameters"));
                    // The first call exports parameters local to this node, named
                    // "name@<InternalName>". The second exports the hotfolder-scoped ones, named
                    // "name@<workflowclass>::<InternalName>".
                    DomAppendJobticketParameter(parametersElem, null, reader["InternalName"].ToString(), ctwMaintenanceDbInterface, doc, parameterTypeIds);
                    DomAppendJobticketParameter(parametersElem, wfScopeName, reader["InternalName"].ToString(), ctwMaintenanceDbInterface, doc, parameterTypeIds);
                }
            }
        }

        /// <summary>
        /// Generate content of workflow DOM "jobticketparamdefs" element and recurse to subelements.
        /// </summary>
        /// <param name="parentElem">XML document element under which new element is inserted</param>
        /// <param name="wfScopeName">workflow name for scoping</param>
        /// <param name="hfScopeName">hotfolder name for scoping</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="doc">XML document with exported data</param>
        /// <param name="parameterTypeIds">keys=parameterType#ID, values not used yet</param>
        private void DomAppendJobticketParameter(XmlNode parentElem, string wfScopeName, string hfScopeName,
            CtwMaintenanceDbInterface ctwMaintenanceDbInterface, XmlDocument doc, Dictionary<string, string> parameterTypeIds)
        {
            string scope = "global";
            string scopeName = "";
            if (!string.IsNullOrEmpty(wfScopeName))
            {
                scope = "workflow";
                scopeName = wfScopeName + "::";
            }

            if (!string.IsNullOrEmpty(hfScopeName))
            {
                scope = string.IsNullOrEmpty(wfScopeName) ? "local" : "hotfolder";
                scopeName += hfScopeName;
            }
            // The regex matches "@<scope>" at the end of the name or followed by another "@". With
            // no scope it also matches names that contain no "@", which are the global parameters.
            // For example, with wf "W" and node "N" the pattern is "@W::N(@|$)".
            string namePattern = "@" + scopeName + "(@|$)";
            if (string.IsNullOrEmpty(scopeName)) namePattern = "(^[^@]+$|" + namePattern + ")";
            // The part before the first "@" is exported as the plain parameter name. The LEFT JOIN
            // with AttributeType = 1 picks only the name row of the type, so parameters without a
            // type still appear.
            string p_query = "SELECT SUBSTRING_INDEX(pn.Name,\"@\",1) as Name,pn.Kind,pt.ID as TypeID,pt.Description as TypeName,pt.Value as BaseType,pn.Options,"
                +"pn.DefaultValue,pn.Description,pn.AccessModeRead,pn.AccessModeWrite,pn.OrderOfPresentation,"
                +"pn.AllowModCondition,pn.HelpText FROM TParameterName pn LEFT JOIN TParameterType pt ON pt.AttributeType = 1"
                +"   AND pt.ID = pn.TParameterType_ID WHERE Name REGEXP \"" + SqlString(namePattern) + "\" ORDER BY Name";
            var reader = ctwMaintenanceDbInterface.ExecuteQuery(p_query);

            while (reader.Read())
            {
                string parameterTypeRef = null;
                string parameterTypeRefName = null;
                var child = doc.CreateElement("parameter");
                child.SetAttribute("name", reader["Name"].ToString());
                child.SetAttribute("kind", reader["Kind"].ToString());
                child.SetAttribute("scope", scope);
                var parameterNode = parentElem.AppendChild(child);
                // Resolve parametertype to name/value
                string basetype = JobTicketParameterHelper.ConvertNumToScalarType(reader["basetype"].ToString());
                if (!string.IsNullOrEmpty(reader["typename"].ToString()))
                {
                    parameterTypeRefName = reader["typename"].ToString();


                }
                if (!string.IsNullOrEmpty(basetype))
                {
                    parameterTypeRef = basetype;
                }

                if (!string.IsNullOrEmpty(parameterTypeRefName) || !string.IsNullOrEmpty(parameterTypeRef))
                {
                    var typeElement = doc.CreateElement("typeref");
                    typeElement.SetAttribute("name", parameterTypeRefName);
                    typeElement.SetAttribute("basetype", basetype);
                    parameterNode.AppendChild(typeElement);
                }
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string fieldName = reader.GetName(i);
                    string field = reader[i].ToString();
                    switch (fieldName)
                    {
                        case ("Name"): continue;
                        case ("Kind"): continue;
                        case ("TypeName"): continue;
                        case ("BaseType"): continue;
                        case ("TypeID"):
                            // Each referenced type ID is recorded once, so the type definitions
                            // can be exported later. An empty TypeID is also recorded, and the
                            // type export filters it out.
                            if (parameterTypeIds.ContainsKey(field)) continue;
                            parameterTypeIds.Add(field, true.ToString());
                            continue;
                        case ("DefaultValue"):
                        case ("Description"):
                        case ("HelpText"):
                            parameterNode.AppendChild(ExportHelper.OrisDataXmlNode(doc, fieldName, "xml:space", "preserve", field));
                            continue;
                        default:
                            parameterNode.AppendChild(ExportHelper.OrisDataXmlNode(doc, fieldName, null, null, field));
                            continue;
                    }

                }
            }
        }
 

        /// <summary>
        /// Generate content of workflow DOM "statements" element and recurse to subelements.
        /// </summary>
        /// <param name="parentElem">XML document element under which new element is inserted</param>
        /// <param name="wnId">TWorkflowNode#ID to export</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="doc">XML document with exported data</param>
        private void domAppendJobStatusCmd(XmlNode parentElem, string wnId, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, XmlDocument doc)
        {
            string p_query = "SELECT ProgramName, ProgramStep, Operation, Options, TriggerOnObjectKind, ApplyToObjectKind,"
                + " Name, Value, Message, ExtraSQL, Comment FROM TJobStatusCmd WHERE WorkflowNodeID = " + SqlId(wnId) + " ORDER BY ProgramName, ProgramStep";
            var reader = ctwMaintenanceDbInterface.ExecuteQuery(p_query);
            while (reader.Read())
            {
                XmlNode statementElem = null;
                XmlNode programNode = null;
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var fieldName = reader.GetName(i);
                    var field = reader[i].ToString();
                    switch (fieldName)
                    {
                        // Lower-case labels never match, because the reader returns the column
                        // names as written in the SELECT.
                        case ("programname"):
                            continue;
                        case ("programstep"):
                            continue;
                        case ("ProgramName"):
                            // Only the first ProgramName of a row opens a "program" element. Each
                            // row gets its own program element holding one statement.
                            if (parentElem == null || programNode != null) continue;
                            programNode = parentElem.AppendChild(ExportHelper.OrisDataXmlNode(doc, "program", "name", field));
                            continue;
                        case ("ProgramStep"):
                            if (parentElem == null) continue;
                            statementElem = programNode.AppendChild(ExportHelper.OrisDataXmlNode(doc, "statement", "label", field));
                            continue;
                        default:
                            if (statementElem != null) statementElem.AppendChild(ExportHelper.OrisDataXmlNode(doc, fieldName, "xml:space", "preserve", field));
                            continue;
                    }

                }
            }
        }

        /// <summary>
        /// Generate content of workflow DOM "printer" element.
        /// </summary>
        /// <param name="parentElem">p_parent_elem: XML document element under which new element is inserted</param>
        /// <param name="printerId">TPrinter#ID to export - or null to export printerTag as null attribute</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="doc">XML document with exported data</param>
        private void DomAppendPrinter(XmlNode parentElem, string printerId, CtwMaintenanceDbInterface ctwMaintenanceDbInterface = null, XmlDocument doc = null, string printerTag = "printer")
        {
            if (string.IsNullOrEmpty(printerId))
            {
                // A node with no printer still gets an empty printer element, so the element is
                // always present.
                parentElem.AppendChild(OrisDataXmlNode(doc, printerTag));
                return;
            }
            string p_query = "SELECT Manufacturer, Model, DeviceKind, DeviceName, DisplayName, Capabilities "
                + "FROM TPrinter WHERE ID =" + SqlId(printerId) + ";";

            // The null check comes after the query text is built. With no connector, nothing is
            // appended for a set printer ID.
            if (ctwMaintenanceDbInterface == null) return;

            var reader = ctwMaintenanceDbInterface.ExecuteQuery(p_query);
            while (reader.Read())
            {
                var printerElem = parentElem.AppendChild(OrisDataXmlNode(doc, printerTag));
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // with name of ODBC column = name of XML element
                    printerElem.AppendChild(OrisDataXmlNode(doc, reader.GetName(i), null, null, reader[i].ToString()));
                }
            }
        }

         /// <summary>
        /// Generate content of workflow DOM "application" element and recurse to subelements.
        /// </summary>
        /// <param name="parentElem">Parent element</param>
        /// <param name="applId">TApplication#ID to export</param>
        /// <param name="applTag">Use this string as ORIS DOM element name for the application</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="doc">XML document with exported data</param>
        private void DomAppendApplication(XmlNode parentElem, string applId, string applTag, CtwMaintenanceDbInterface ctwMaintenanceDbInterface, XmlDocument doc)
        {
            // Nodes with no application get no element at all, unlike printers.
            if (string.IsNullOrEmpty(applId)) return;
            if (string.IsNullOrEmpty(applTag)) applTag = "application";
            string p_query = "SELECT ActionType, ProgFilename, SuccessCodes, FailureCodes, WarningCodes, FilenameExcludeCharSet, "
                + "Options, Priority, LoadBalanceType, LoadBalanceLimit, LoadLimitOption, Description, MaxTasksTotalCount "
                + "FROM TApplication WHERE ID =" + SqlId(applId) + ";";

            var reader = ctwMaintenanceDbInterface.ExecuteQuery(p_query);
            while (reader.Read())
            {
                var applElem = parentElem.AppendChild(OrisDataXmlNode(doc, applTag));
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    applElem.AppendChild(OrisDataXmlNode(doc, reader.GetName(i), null, null, reader[i].ToString()));
                }
                var applParamsElem = applElem.AppendChild(OrisDataXmlNode(doc, "arguments"));
                DomAppendApplicationParameter(applParamsElem, applId, ctwMaintenanceDbInterface, doc);
            }
        }

        /// <summary>
        /// Generate content of workflow DOM "arguments" element and recurse to
        /// subelements.
        /// </summary>
        /// <param name="parentElem">XML document element under which new element is inserted</param>
        /// <param name="applId">TApplication#ID whose parameters are exported</param>
        /// <param name="ctwMaintenanceDbInterface">DB connector</param>
        /// <param name="doc">XML document with exported data</param>
        private void DomAppendApplicationParameter(XmlNode parentElem, string applId, CtwMaintenanceDbInterface ctwMaintenanceDbInterface , XmlDocument doc)
        {
            string p_query = "SELECT Type, Options, Value, ImportedValue FROM TApplParameter "
                + "WHERE ApplicationID = " + SqlId(applId) + " ORDER BY ID;";
            var reader = ctwMaintenanceDbInterface.ExecuteQuery(p_query);
            // Argument order is kept as a 1-based position attribute, in table ID order.
            int position = 1;

            while (reader.Read())
            {
                var parameterElem = parentElem.AppendChild(OrisDataXmlNode(doc, "parameter", "position", position.ToString()));
                position++;
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var fieldName = reader.GetName(i);
                    var field = reader[i].ToString();
                    if (fieldName == "Value" || fieldName == "ImportedValue")
                    {
                        parameterElem.AppendChild(OrisDataXmlNode(doc, fieldName, "xml:space", "preserve", field));
                    }
                    else
                    {
                        parameterElem.AppendChild(OrisDataXmlNode(doc, fieldName, null, null, field));
                    }
                }
            }
        }

        /// <summary>
        /// Return the given ID as a number for SQL, or the SQL literal NULL if it is no integer.
        /// </summary>
        /// <param name="id">ID value</param>
        private static string SqlId(string id)
        {
            long number;
            // Only integer text reaches the SQL. Any other input becomes NULL, which matches no
            // rows, so a bad ID exports nothing and causes no error.
            return long.TryParse(id, out number) ? number.ToString() : "NULL";
        }

        /// <summary>
        /// Escape a value for use inside a double-quoted SQL string literal.
        /// </summary>
        /// <param name="value">Value to escape</param>
        private static string SqlString(string value)
        {
            // Backslashes are doubled first, so the backslashes added in front of quotes are not
            // doubled again.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Create a DOM element.
        /// </summary>
        /// <param name="doc">p_doc: XML document containing node</param>
        /// <param name="tag">p_tag: tag-string of DOM element</param>
        /// <param name="attr">p_attr: (optional) name of attribute to set</param>
        /// <param name="value">p_val: (optional) value of attribute to set</param>
        /// <param name="childval">p_childval: (optional) new text content of DOM node to set</param>
        /// <param name="tagTolower">Convert tag to lower case</param>
        private static XmlElement OrisDataXmlNode(XmlDocument doc, string tag, string attr = null, string value = null, string childval = null, bool tagTolower = true)
        {

            // Database column names become lower-case tags by default, and the importer matches
            // them in lower case, for example "defaultvalue". Only the root "ORISDATA" keeps its
            // case.
            var tNode = tagTolower?doc.CreateElement(tag.ToLowerInvariant()): doc.CreateElement(tag);
            if (attr != null) tNode.SetAttribute(attr, value);
            // An empty or null value gives an element with no text. A NULL and an empty string
            // look the same unless a null="true" marker is added.
            if (!string.IsNullOrEmpty(childval)) tNode.InnerText = childval;
            return tNode;
        }
    }
}
