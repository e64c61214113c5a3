/*
 * End-to-end tests of the maintenance program's command-line verbs: export, import, restore and
 * upgrade. Each test runs Program.Main against the database filled from workflow.sql, then checks
 * the exit code, the printed text and the rows left behind. Export writes workflow 1 to a
 * temporary XML file. Several tests edit that file before importing or restoring it, to steer the
 * program into a failure or an edge case.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Ctw_maintenance.Tests
{
    public class WorkflowCommandTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own temporary file.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public WorkflowCommandTests()
        {
            // Runs before every test, so each one starts from the same rows whatever the test
            // before it changed.
            TestDatabase.Reset("workflow.sql");
        }

        private string Export()
        {
            string output;
            // Exports workflow type 1 to the temporary file with --backup and requires exit code
            // 0.
            Assert.Equal(0, TestDatabase.Run(out output, "export", "--dsn", TestDatabase.Dsn, "--id", "1", "--file", file, "--backup"));
            return output;
        }

        [Fact]
        public void ExportThenImportCreatesACopyUnderANewName()
        {
            Export();
            var document = XDocument.Load(file);
            // The exported workflow type carries the two nodes of workflow 1.
            Assert.Equal(2, document.Root.Element("workflowtype").Element("workflownodes").Elements("workflownode").Count());

            string output;
            // The original still exists, so the import stores a copy whose Name and InternalName
            // gain the suffix "#1".
            Assert.Equal(0, TestDatabase.Run(out output, "import", "--dsn", TestDatabase.Dsn, "--file", file));
            string id = TestDatabase.Scalar("SELECT ID FROM TWorkflowType WHERE Name = 'Proof queue#1' AND InternalName = 'PROOFQ#1'");
            Assert.Equal("2", TestDatabase.Scalar("SELECT COUNT(*) FROM TWorkflowNode WHERE WorkflowTypeID = " + id));
            Assert.Equal("7", TestDatabase.Scalar("SELECT PrinterID FROM TWorkflowNode WHERE InternalName = 'PROOF' AND WorkflowTypeID = " + id));
            // The copy gets its own paths, status commands and application parameters, counted
            // through its new nodes.
            Assert.Equal("2", TestDatabase.Scalar("SELECT COUNT(*) FROM TWorkflowPath wp, TWorkflowNode wn WHERE wp.WorkflowNodeID = wn.ID AND wn.WorkflowTypeID = " + id));
            Assert.Equal("2", TestDatabase.Scalar("SELECT COUNT(*) FROM TJobStatusCmd jsc, TWorkflowNode wn WHERE jsc.WorkflowNodeID = wn.ID AND wn.WorkflowTypeID = " + id));
            // The parameter value keeps its leading and trailing spaces through the export and
            // import.
            Assert.Equal("  %file%  ", TestDatabase.Scalar("SELECT ap.Value FROM TApplParameter ap, TWorkflowNode wn WHERE ap.ApplicationID = wn.ApplicationID AND ap.Type = 'var' AND wn.WorkflowTypeID = " + id));
            Assert.Equal("3", TestDatabase.Scalar("SELECT Options FROM TWorkflowType WHERE ID = " + id));

            // A second import of the same file finds "#1" taken and uses "#2".
            Assert.Equal(0, TestDatabase.Run(out output, "import", "--dsn", TestDatabase.Dsn, "--file", file));
            Assert.Equal("1", TestDatabase.Scalar("SELECT COUNT(*) FROM TWorkflowType WHERE Name = 'Proof queue#2'"));
        }

        [Fact]
        public void RestoreRenamesTheExistingWorkflowAndStoresTheFileUnderItsName()
        {
            Export();
            string output;
            // Restoring while workflow 1 exists moves the existing one aside rather than replacing
            // it.
            Assert.Equal(0, TestDatabase.Run(out output, "restore", "--dsn", TestDatabase.Dsn, "--file", file));
            // The existing type, its node 22 and its user group each get the "#1" suffix.
            Assert.Equal("Proof queue#1", TestDatabase.Scalar("SELECT Name FROM TWorkflowType WHERE ID = 1"));
            Assert.Equal("Proof display#1", TestDatabase.Scalar("SELECT Name FROM TWorkflowNode WHERE ID = 22"));
            Assert.Equal("PROOFQ#1", TestDatabase.Scalar("SELECT InternalName FROM TUserGroup WHERE ID = 1"));
            // The file's content is stored as a new workflow under the original name.
            string id = TestDatabase.Scalar("SELECT ID FROM TWorkflowType WHERE Name = 'Proof queue' AND InternalName = 'PROOFQ'");
            Assert.Equal("2", TestDatabase.Scalar("SELECT COUNT(*) FROM TWorkflowNode WHERE WorkflowTypeID = " + id));
        }

        [Fact]
        public void AFailingStatementRollsTheImportBack()
        {
            Export();
            var document = XDocument.Load(file);
            // Node 99 does not exist in the exported file, so storing this path fails partway
            // through the import.
            document.Descendants("workflowpath").First().SetAttributeValue("fromnodeid", "99");
            document.Save(file);
            string output;
            Assert.Equal(1, TestDatabase.Run(out output, "import", "--dsn", TestDatabase.Dsn, "--file", file));
            // The counts equal those after Reset, so nothing the import wrote before the failure
            // remains.
            Assert.Equal("2", TestDatabase.Scalar("SELECT COUNT(*) FROM TWorkflowType"));
            Assert.Equal("5", TestDatabase.Scalar("SELECT COUNT(*) FROM TWorkflowNode"));
            Assert.Equal("1", TestDatabase.Scalar("SELECT COUNT(*) FROM TUserGroup"));
            Assert.Equal("1", TestDatabase.Scalar("SELECT COUNT(*) FROM TApplication"));

            // a failing restore gives the renamed user group back its name, and no other group
            TestDatabase.Execute("UPDATE TUserGroup SET ID = 5");
            TestDatabase.Execute("UPDATE TWorkflowType SET AllowUserGroupID = 5 WHERE ID = 1");
            TestDatabase.Execute("INSERT INTO TUserGroup (ID, Name, InternalName) VALUES (1, 'Operators', 'OPS')");
            Assert.Equal(1, TestDatabase.Run(out output, "restore", "--dsn", TestDatabase.Dsn, "--file", file));
            Assert.Equal("Proof queue", TestDatabase.Scalar("SELECT Name FROM TWorkflowType WHERE ID = 1"));
            // Group 5 has its original name back and group 1 is untouched.
            Assert.Equal("1:Operators:OPS,5:Access Proof queue:PROOFQ",
                TestDatabase.Scalar("SELECT GROUP_CONCAT(CONCAT_WS(':', ID, Name, InternalName) ORDER BY ID) FROM TUserGroup"));
        }

        [Fact]
        public void ImportSkipsOnlyTheParameterThatCannotBeStored()
        {
            Export();
            var document = XDocument.Load(file);
            // Node 1 gets a copy of node 0's application before the argument type is added, so
            // only the original application carries "timeissuedapplication".
            var nodes = document.Descendants("workflownode").ToList();
            var application = nodes[0].Element("application");
            nodes[1].Add(new XElement(application));
            application.Add(new XElement("argumenttype", "timeissuedapplication"));
            // The "speed" parameter refers to the type "nope", which does not exist, so it cannot
            // be stored.
            document.Root.Element("workflowtype").Element("workflowparameters").AddFirst(new XElement("parameter",
                new XAttribute("name", "speed"), new XAttribute("kind", "job"), new XAttribute("scope", "workflow"),
                new XElement("typeref", new XAttribute("name", "nope"), new XAttribute("basetype", "integer"))));
            document.Save(file);
            string output;
            // Exit code 0 shows the import goes on past the parameter it cannot store.
            Assert.Equal(0, TestDatabase.Run(out output, "import", "--dsn", TestDatabase.Dsn, "--file", file, "--workflowclass", "NewClass"));
            Assert.Equal("2", TestDatabase.Scalar("SELECT COUNT(*) FROM TApplParameter ap, TWorkflowNode wn, TWorkflowType wt WHERE ap.ApplicationID = wn.ApplicationID"
                + " AND wn.InternalName = 'PROOF' AND wn.WorkflowTypeID = wt.ID AND wt.Name = 'Proof queue#1'"));
            // With --workflowclass the parameter names are stored as "name@NewClass::". "copies"
            // keeps parameter type 31, while "speed" is left out.
            Assert.Equal("31", TestDatabase.Scalar("SELECT TParameterType_ID FROM TParameterName WHERE Name = 'copies@NewClass::'"));
            Assert.Equal("0", TestDatabase.Scalar("SELECT COUNT(*) FROM TParameterName WHERE Name = 'speed@NewClass::'"));
        }

        [Fact]
        public void ExportOfUntypedParametersWritesNoParameterTypes()
        {
            // With every parameter untyped, the export still lists the parameter but writes no
            // parametertype elements.
            TestDatabase.Execute("UPDATE TParameterName SET TParameterType_ID = NULL");
            Export();
            var document = XDocument.Load(file);
            Assert.Equal("copies", document.Root.Element("workflowtype").Element("workflowparameters").Element("parameter").Attribute("name").Value);
            Assert.Empty(document.Root.Elements("parametertype"));
        }

        [Fact]
        public void UpgradeGivesAPrinterQueueTheNodesAndPathsOfTheReference()
        {
            string output;
            // Upgrades queue 1 from the workflow named "Reference".
            Assert.Equal(0, TestDatabase.Run(out output, "upgrade", "--dsn", TestDatabase.Dsn, "--reference", "Reference", "--ids", "1"));
            Assert.Contains("Upgraded printer queue(ID=1) 'Proof queue'", output);
            Assert.Equal("3", TestDatabase.Scalar("SELECT COUNT(*) FROM TWorkflowNode WHERE WorkflowTypeID = 1"));
            // Node 22 takes the description from the reference but keeps its own name and printer
            // 7.
            Assert.Equal("Proof display,7,new proof", TestDatabase.Scalar("SELECT CONCAT_WS(',', Name, PrinterID, Description) FROM TWorkflowNode WHERE ID = 22"));
            Assert.Equal("2", TestDatabase.Scalar("SELECT COUNT(*) FROM TWorkflowPath wp, TWorkflowNode wn WHERE wp.WorkflowNodeID = wn.ID AND wn.WorkflowTypeID = 1"));
            // The queue now has the reference's status command "oncheck", and the reference's
            // "speed" parameter exists under the class ProofClass.
            Assert.Equal("oncheck", TestDatabase.Scalar("SELECT ProgramName FROM TJobStatusCmd jsc, TWorkflowNode wn WHERE jsc.WorkflowNodeID = wn.ID AND wn.WorkflowTypeID = 1"));
            Assert.Equal("1", TestDatabase.Scalar("SELECT COUNT(*) FROM TParameterName WHERE Name = 'speed@ProofClass::'"));
        }

        [Fact]
        public void UpgradeFailsForAMissingReferenceAndForAQueueWithTwoPrinters()
        {
            string output;
            // A reference name that does not exist fails before any queue is touched.
            Assert.Equal(1, TestDatabase.Run(out output, "upgrade", "--dsn", TestDatabase.Dsn, "--reference", "Nope"));
            Assert.Contains("Reference workflow Nope not found", output);

            // Gives queue 1's nodes two different printers, 7 and 8, so the upgrade cannot tell
            // which printer belongs to the queue.
            TestDatabase.Execute("UPDATE TWorkflowNode SET PrinterID = 7 WHERE ID = 21");
            TestDatabase.Execute("INSERT INTO TPrinter (ID) VALUES (8)");
            TestDatabase.Execute("UPDATE TWorkflowNode SET PrinterID = 8 WHERE ID = 22");
            Assert.Equal(1, TestDatabase.Run(out output, "upgrade", "--dsn", TestDatabase.Dsn, "--reference", "Reference"));
            Assert.Contains("Printer not unique for queue id=1", output);
        }

        [Fact]
        public void AnUnknownVerbOrAMissingOptionPrintsTheUsage()
        {
            string output;
            // An unknown verb prints the usage text and exits with 1.
            Assert.Equal(1, TestDatabase.Run(out output, "frobnicate"));
            Assert.Contains("Usage:", output);
            // A known verb without its required --file option also exits with 1 and names the
            // missing option.
            Assert.Equal(1, TestDatabase.Run(out output, "export", "--dsn", TestDatabase.Dsn, "--id", "1"));
            Assert.Contains("--file must be specified.", output);
        }
    }
}
