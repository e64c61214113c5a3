/*
 * Runs pl_sub_auto_cli_modify_by_jt for jobs seeded from print.sql and compares the print line it
 * writes to a temporary file. The job ticket in TParameterValue supplies the starting line in
 * print_proof and the values that rewrite it: scale, orientation, separation selection, colour
 * modifications and the certification print object. Cases change single ticket entries with
 * SetTicket and run the verb again on the same job.
 */
using System.IO;
using Xunit;

namespace Ctw_maintenance.Tests
{
    public class PrintLineTests
    {
        /// <summary>
        /// GetTempFileName creates the file, so Modify deletes it before each run, and a run that
        /// writes nothing is not mistaken for one that wrote a line.
        /// </summary>
        private readonly string outfile = Path.GetTempFileName();

        public PrintLineTests()
        {
            TestDatabase.Reset("print.sql");
        }

        private int Modify(int job, out string line)
        {
            string output;
            File.Delete(outfile);
            // type_home, hotfolder_home, jt_name and log_file are the same literal values for
            // every run.
            int result = TestDatabase.Run(out output, "pl_sub_auto_cli_modify_by_jt", "JT", "enu", TestDatabase.Dsn, job.ToString(),
                "type_home", "hotfolder_home", "jt_name", outfile, "log_file");
            // A null line means the verb wrote no output file.
            line = File.Exists(outfile) ? File.ReadAllText(outfile) : null;
            return result;
        }

        private static void SetTicket(int job, string name, string value)
        {
            // The value goes inside the SQL quotes as given, which is why the print object case
            // passes its own backslash escapes.
            TestDatabase.Execute("REPLACE INTO TParameterValue (JobID, Name, Value) VALUES (" + job + ", '" + name + "', '" + value + "')");
        }

        [Fact]
        public void TheTicketRewritesThePrintLineIntoTheOutputFile()
        {
            string line;
            Assert.Equal(0, Modify(1, out line));
            Assert.Equal("/DEV=EPSON9900/CENT/FILTER=ON/SCALE=2/Y_SCALE=3/ORIENTATION=1/TRAFO=(SCALE=(2,3),ANGLE=90)"
                + "/IMPOSE=(ODD=(X=5,Y=0),EVEN=(X=0,Y=0))/NOISE=(CYAN=4)/SEPSELECT=(ON,CYAN,MAGENTA)"
                + "/MODIFY=(COLOR=(001=(SEP,OMIT,SOURCE=\"(Cyan)\"),002=(SEP,SOURCE=\"(PANTONE 185 C)\",TARGET=\"Red\")))", line);
            // The run also leaves CT60_PROOF_SEQNUM at 5 in the ticket.
            Assert.Equal("5", TestDatabase.Scalar("SELECT Value FROM TParameterValue WHERE JobID = 1 AND Name = 'CT60_PROOF_SEQNUM'"));
        }

        [Fact]
        public void OrientationAndScaleFillTrafoOnlyWhenTheLineHasNone()
        {
            string line;
            SetTicket(1, "print_proof", "/DEV=X");
            // Mode 7 gives ANGLE=90 together with MIRROR in TRAFO, as the assert below shows.
            SetTicket(1, "CT60_PROOF_DOC_ORIENT_MODE", "7");
            SetTicket(1, "CT60_PROOF_DOC_SCALE_X", "1.5");
            // With no Y scale left for any job, the X scale of 1.5 fills both SCALE values.
            TestDatabase.Execute("DELETE FROM TParameterValue WHERE Name = 'CT60_PROOF_DOC_SCALE_Y'");
            Modify(1, out line);
            Assert.Contains("/TRAFO=(SCALE=(1.5,1.5),ANGLE=90,MIRROR)", line);

            // A non-numeric mode appears in ORIENTATION as fit_to_paper and adds no ANGLE.
            SetTicket(1, "CT60_PROOF_DOC_ORIENT_MODE", "sideways");
            Modify(1, out line);
            Assert.Contains("/ORIENTATION=fit_to_paper/TRAFO=(SCALE=(1.5,1.5))/", line);

            // When the line already has these qualifiers, they stay first and unchanged.
            SetTicket(1, "print_proof", "/SCALE=1/Y_SCALE=1/ORIENTATION=0/TRAFO=(SCALE=(1,1))");
            Modify(1, out line);
            Assert.StartsWith("/SCALE=1/Y_SCALE=1/ORIENTATION=0/TRAFO=(SCALE=(1,1))/", line);
        }

        [Fact]
        public void ASeparationSelectionWithOffOrNoNamesSwitchesTheSelectionOff()
        {
            string line;
            Assert.Equal(0, Modify(2, out line));
            Assert.EndsWith("/SEPSELECT=(OFF)", line);
            // A list of blanks and commas names no separation, so the selection is switched off
            // again.
            SetTicket(2, "CT60_PROOF_SEPSELECT", " , ");
            Modify(2, out line);
            Assert.EndsWith("/SEPSELECT=(OFF)", line);
        }

        [Fact]
        public void ThePrintObjectIsFoundByIdOrByNameAndSupplierAndMustExist()
        {
            string line;
            Assert.Equal(0, Modify(2, out line));
            // The VERIFY label is quoted because it holds a slash, which would otherwise end the
            // qualifier in the line syntax.
            Assert.Equal("/DEV=X/SCALE=1/TRAFO=(SCALE=(1,1))/VERIFY=(LABEL=\"a/b\",PRINT_OBJECT_ID=5,PROOF_SEQNUM=1,NOCERTLABEL)"
                + "/Y_SCALE=1/ORIENTATION=0/FILTER=OFF/SEPSELECT=(OFF)", line);

            // The exact,NAME,SUPPLIER form finds the same object 5 through its name and supplier,
            // one of which holds an escaped quote; the sequence number rises to 2 on this second
            // run.
            SetTicket(2, "cp_certification_print_object", "exact,\\'Fogra 39\\',\\'O\\\\\\'Brien\\'");
            Assert.Equal(0, Modify(2, out line));
            Assert.Contains("PRINT_OBJECT_ID=5,PROOF_SEQNUM=2", line);

            // id,6 names an object that does not exist, so the verb returns -1 and writes no file.
            SetTicket(2, "cp_certification_print_object", "id,6");
            Assert.Equal(-1, Modify(2, out line));
            Assert.Null(line);
        }

        [Fact]
        public void TooFewArgumentsOrAnUnknownJobFail()
        {
            string output;
            // Four arguments instead of the nine that Modify passes.
            Assert.Equal(1, TestDatabase.Run(out output, "pl_sub_auto_cli_modify_by_jt", "JT", "enu", TestDatabase.Dsn, "1"));
            Assert.Contains("Wrong number of parameters", output);
            string line;
            // Job 3 makes the verb exit with 1.
            Assert.Equal(1, Modify(3, out line));
        }
    }
}
