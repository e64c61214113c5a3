/*
 * Unit tests of the helpers that map workflow XML and parameter types without the command line.
 * They cover the number codes for scalar and attribute types, how null="true" differs from an
 * empty element when nodes and paths are read, and how FetchWorkFlowType reports a bad value
 * through the StringBuilder it is given instead of throwing.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Dorvotro.ColorTunerWeb;
using Xunit;

namespace Ctw_maintenance.Tests
{
    public class WorkflowRuleTests
    {
        [Fact]
        public void ScalarAndAttributeTypesConvertBothWaysAndUnknownNamesDoNot()
        {
            // Each listed scalar type survives a trip to its number and back.
            foreach (string name in new[] { "string", "integer", "float", "filename", "dir_name", "dsn_name", "applcall", "blobdata", "flags" })
                Assert.Equal(name, JobTicketParameterHelper.ConvertNumToScalarType(JobTicketParameterHelper.ConvertScalarTypeToNum(name)));
            // "color" maps to "9", but "9" maps back to "", so that pair converts one way only.
            Assert.Equal("9", JobTicketParameterHelper.ConvertScalarTypeToNum("color"));
            Assert.Equal("", JobTicketParameterHelper.ConvertNumToScalarType("9"));

            // Attribute type numbers 0 to 16 survive the trip through their names, and 17 has no
            // name.
            for (int i = 0; i <= 16; i++)
                Assert.Equal(i.ToString(), JobTicketParameterHelper.ConvertAttrTypeToNum(JobTicketParameterHelper.ConvertNumToAttrType(i.ToString())));
            Assert.Null(JobTicketParameterHelper.ConvertNumToAttrType("17"));
        }

        [Fact]
        public void NullTrueGivesNullWhereAnEmptyElementGivesEmptyText()
        {
            // jobtrackingdsn and options carry null="true", while description is an empty element.
            // options also holds the text "x".
            var document = XDocument.Parse("<ORISDATA><workflowtype><workflownodes><workflownode nodeid=\"1\">"
                + "<internalname>IN</internalname><jobtrackingdsn null=\"true\" /><description /></workflownode></workflownodes>"
                + "<workflowpaths><workflowpath fromnodeid=\"1\" tonodeid=\"0\" pathusage=\"u\" loadnodeid=\"\" linknodeid=\"\">"
                + "<options null=\"true\">x</options><description /></workflowpath></workflowpaths></workflowtype></ORISDATA>");
            var nodes = new List<CT_workflownode>();
            // All the other lists and the dictionary are passed empty, since this node has no
            // application, printer or status command.
            WorkFlowNodesHelper.ImportWorkFlowNodes(document, nodes, new List<CT_application>(), new List<CT_application>(), new List<CT_application>(),
                new List<CT_printer>(), new List<CT_jobstatuscmd>(), new List<CT_applparameter>(), new Dictionary<string, string>());
            Assert.Equal("IN", nodes[0].m_InternalName);
            Assert.Null(nodes[0].m_JobTrackingDSN);
            Assert.Equal("", nodes[0].m_Description);

            var paths = new List<CT_workflowpath>();
            WorkflowPathsHelper.ImportWorkflowPaths(document, paths);
            // null="true" wins over the element's text "x".
            Assert.Null(paths[0].m_Options);
            Assert.Equal("", paths[0].m_Description);
        }

        [Fact]
        public void ABadNumberOrOptionInTheWorkflowTypeLandsInErrorMsg()
        {
            var errorMsg = new StringBuilder();
            var workflowType = new Ctw_WorkflowType();
            // "many" is not a number. The error is written into errorMsg, yet the name and options
            // read from the same document are still set.
            WorkFlowTypeHelper.FetchWorkFlowType(XDocument.Parse("<ORISDATA><workflowtype><name>W</name><options>1</options>"
                + "<maxtaskstotalcount>many</maxtaskstotalcount></workflowtype></ORISDATA>"), workflowType, null, null, errorMsg);
            Assert.Contains("FormatException", errorMsg.ToString());
            Assert.Equal("W", workflowType.m_Name);
            Assert.Equal("1", Dorvotro.DB_interface.Dorvotro_db_context.enum_flags_to_string(workflowType.m_Options));

            errorMsg.Clear();
            // An options value that is not a valid flag value is reported as an ArgumentException
            // in errorMsg.
            WorkFlowTypeHelper.FetchWorkFlowType(XDocument.Parse("<ORISDATA><workflowtype><options>bogus</options></workflowtype></ORISDATA>"),
                new Ctw_WorkflowType(), null, null, errorMsg);
            Assert.Contains("ArgumentException", errorMsg.ToString());
        }
    }
}
