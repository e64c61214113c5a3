/*
 * Reads every workflowpath element of the exported document into a CT_workflowpath and appends it
 * to the caller's list. The connected node ids and the path usage come from attributes. The other
 * settings come from child elements matched by name, where null="true" stores null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Ctw_maintenance
{
    class WorkflowPathsHelper
    {
        /// <summary>
        /// workFlowPathList is only appended to; a document without a root adds nothing.
        /// </summary>
        public static void ImportWorkflowPaths(XDocument document, List<CT_workflowpath> workFlowPathList)
        {
            if (document.Root == null)
            {
                return;
            }
            // Paths are gathered from the workflowpaths element of every child of the root, as nodes
            // are (workflowtype/workflowpaths/workflowpath).
            IEnumerable<XElement> workflowpaths = document.Root.Elements().Elements("workflowpaths").Elements("workflowpath");
            for (int i = 0; i < workflowpaths.Count(); i++)
            {
                var workflowpath = workflowpaths.ElementAt(i);

                CT_workflowpath ctw_workflowpath = new CT_workflowpath();
                // All five attributes are required. Attribute returns null for a missing one, and
                // reading its Value then throws a NullReferenceException, which stops the import
                // and leaves the earlier paths in the list.
                ctw_workflowpath.m_FROMNODEID = workflowpath.Attribute("fromnodeid").Value;
                ctw_workflowpath.m_TONODEID = workflowpath.Attribute("tonodeid").Value;
                ctw_workflowpath.m_LOADNODEID = workflowpath.Attribute("loadnodeid").Value;
                ctw_workflowpath.m_LINKNODEID = workflowpath.Attribute("linknodeid").Value;
                ctw_workflowpath.m_PathUsage = workflowpath.Attribute("pathusage").Value;

                // Unknown child names are ignored, and a repeated name leaves the last value.
                foreach (XElement path in workflowpath.Elements())
                {
                    string value = path.Value;
                    if (path.Attribute("null") != null && path.Attribute("null").Value == "true")
                        value = null;
                    if (path.Name.ToString() == "filenameregex")
                        ctw_workflowpath.m_FileNameRegex = value;
                    if (path.Name.ToString() == "fileoutputfolder")
                        ctw_workflowpath.m_FileOutputFolder = value;
                    if (path.Name.ToString() == "fileoutputname")
                        ctw_workflowpath.m_FileOutputName = value;
                    if (path.Name.ToString() == "loadbalancefolder")
                        ctw_workflowpath.m_LoadBalanceFolder = value;
                    if (path.Name.ToString() == "linkoutputfolder")
                        ctw_workflowpath.m_LinkOutputFolder = value;
                    if (path.Name.ToString() == "options")
                        ctw_workflowpath.m_Options = value;
                    if (path.Name.ToString() == "description")
                        ctw_workflowpath.m_Description = value;
                }
                workFlowPathList.Add(ctw_workflowpath);
            }
        }
    }
}
