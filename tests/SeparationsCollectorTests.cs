/*
 * Checks that separation colours are parsed from tool output and stored per file. Only lines
 * inside a [SEPARATION_INFO] block are kept, and a line that cannot be parsed is reported in the
 * console output.
 */
using Xunit;

namespace Ctw_maintenance.Tests
{
    public class SeparationsCollectorTests
    {
        [Fact]
        public void OnlyLinesBetweenTheMarkersOfEveryBlockAreStoredAndOthersAreLogged()
        {
            TestDatabase.Reset();
            TestDatabase.Execute("INSERT INTO TFile (ID, JobID, Name) VALUES (4, 1, 'f.pdf')");
            CTuner.net.DB.init_db(TestDatabase.Dsn);
            var collector = new Separations_collector();
            string output = TestDatabase.Capture(() =>
            {
                // "Magenta" and "Yellow" sit outside the blocks and must not be stored. "nonsense"
                // lies inside the first block but cannot be parsed. The second block uses CRLF
                // line ends and has no closing marker, yet its line is still kept.
                collector.parse_stdout_to_separation_info("Magenta\n[SEPARATION_INFO]\n\"Cyan\"\nK255, cxf\nnonsense\n[-SEPARATION_INFO]\n"
                    + "Yellow\n[SEPARATION_INFO]\r\n\"Spot 1\", C0M50Y0K0\r\n", false);
                collector.store_db_separation_info("f.pdf", false);
            });
            Assert.Contains("Unable to parse color 'nonsense'", output);
            // The expected text shows that a bare K value is stored as Black and a quoted "Cyan"
            // as C255, sorted by name.
            Assert.Equal("Black=K255, cxf;Cyan=C255;Spot 1=C0M50Y0K0",
                TestDatabase.Scalar("SELECT GROUP_CONCAT(CONCAT(SeparationName, '=', SeparationVisual) ORDER BY SeparationName SEPARATOR ';') FROM TFileColorSeparation WHERE FileID = 4 AND Page = -1"));
        }
    }
}
