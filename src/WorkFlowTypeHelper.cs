/*
 * Fills a Ctw_WorkflowType from the workflowtype element under the document root, matching each
 * child element by name. The counted and timed settings are converted to nullable integers using
 * the invariant culture. A caller-supplied name and workflow class replace the document's values
 * when non-empty. Failures are not thrown: a missing root or any exception while reading is
 * appended to errorMsg, and fields set before the failure stay set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dorvotro.ColorTunerWeb;
using Dorvotro.DB_interface;
using System.Xml.Linq;
using System.Globalization;

namespace Ctw_maintenance
{
    public class WorkFlowTypeHelper
    {
        /// <summary>
        /// p_workflow_type is modified in place and errorMsg is only appended to, so an empty
        /// errorMsg afterwards means no failure was recorded.
        /// </summary>
        public static void FetchWorkFlowType(XDocument document, Ctw_WorkflowType p_workflow_type, string p_name, String p_workflowclass, StringBuilder errorMsg)
        {
            if (document.Root == null)
            {
                errorMsg.Append("document root is null");
                return;
            }

            try
            {
                Property_info options_property_info = Property_info.create_from_property(typeof(Ctw_WorkflowType).GetProperty("m_Options"));

                // Children of every workflowtype element under the root are read in order, so when
                // there is more than one such element, later values overwrite earlier ones.
                IEnumerable<XElement> XWorkflowType = document.Root.Elements("workflowtype");
                // m_ID is reset to 0 whatever the object held before.
                p_workflow_type.m_ID = 0;
                foreach (var workflowtype in XWorkflowType.Elements())
                {
                    string value = workflowtype.Value;

                    if (workflowtype.Attribute("null") != null && workflowtype.Attribute("null").Value == "true")
                            value = null;

                    if (workflowtype.Name.ToString() == "internalname")
                        p_workflow_type.m_InternalName = value;
                    // The override applies only when the document has a name element; without one,
                    // p_name is not used and m_Name keeps its prior value.
                    if (workflowtype.Name.ToString() == "name")
                        p_workflow_type.m_Name = (string.IsNullOrEmpty(p_name)) ? value : p_name;
                    if (workflowtype.Name.ToString() == "description")
                        p_workflow_type.m_Description = value;
                    if (workflowtype.Name.ToString() == "workflowclass")
                        p_workflow_type.m_WorkflowClass = (string.IsNullOrEmpty(p_workflowclass)) ? value : p_workflowclass;
                    if (workflowtype.Name.ToString() == "taskrequirehost")
                        p_workflow_type.m_TaskRequireHost = value;
                    if (workflowtype.Name.ToString() == "options")
                    {
                        // The options text goes through the property helper created above for
                        // m_Options instead of being stored directly.
                        options_property_info.set_enum_value(p_workflow_type, value);
                    }
                    if (workflowtype.Name.ToString() == "jobtrackingdsn")
                        p_workflow_type.m_JobTrackingDSN = value;
                    if (workflowtype.Name.ToString() == "workflowstartnodeid")
                    {
                        // Empty text or null="true" stores null. Other text must be a whole number
                        // in invariant format, such as "3600"; otherwise int.Parse throws and the
                        // catch below reports it.
                        if (string.IsNullOrEmpty(value))
                            p_workflow_type.m_WorkflowStartNodeID = null;
                        else
                            p_workflow_type.m_WorkflowStartNodeID = int.Parse(value, CultureInfo.InvariantCulture);
                    }
                    if (workflowtype.Name.ToString() == "delete_success_afterseconds")
                    {
                        if (string.IsNullOrEmpty(value))
                            p_workflow_type.m_Delete_Success_AfterSeconds = null;
                        else
                            p_workflow_type.m_Delete_Success_AfterSeconds = int.Parse(value, CultureInfo.InvariantCulture);
                    }
                    if (workflowtype.Name.ToString() == "delete_error_afterseconds")
                    {
                        if (string.IsNullOrEmpty(value))
                            p_workflow_type.m_Delete_Error_AfterSeconds = null;
                        else
                            p_workflow_type.m_Delete_Error_AfterSeconds = int.Parse(value, CultureInfo.InvariantCulture);
                    }
                    if (workflowtype.Name.ToString() == "maxtaskstotalcount")
                    {
                        // The uint fields also reject negative numbers, with an OverflowException
                        // that is caught below.
                        if (string.IsNullOrEmpty(value))
                            p_workflow_type.m_MaxTasksTotalCount = null;
                        else
                            p_workflow_type.m_MaxTasksTotalCount = uint.Parse(value, CultureInfo.InvariantCulture);
                    }
                    if (workflowtype.Name.ToString() == "maxtasksperjobcount")
                    {
                        if (string.IsNullOrEmpty(value))
                            p_workflow_type.m_MaxTasksPerJobCount = null;
                        else
                            p_workflow_type.m_MaxTasksPerJobCount = uint.Parse(value, CultureInfo.InvariantCulture);
                    }
                    // Unlike the fields above, an empty or null value is not mapped to null here:
                    // uint.Parse throws and the error goes to errorMsg.
                    if (workflowtype.Name.ToString() == "maxserverhog")
                        p_workflow_type.m_MaxServerHog = uint.Parse(value, CultureInfo.InvariantCulture);
                }            
            }
            catch (Exception myException)
            {
                // Append uses the exception's ToString, so its type, message and stack trace are
                // all added.
                errorMsg.Append(myException);
            }
        }
    }
}
