/*
 * Checks the single argument string that Auto_cmdline builds. The setters are called in any order,
 * yet the line comes out in a fixed order: quoted input, PSFLAGS, base qualifiers, the set
 * options, added qualifiers and output, all wrapped in escaped quotes once.
 */
using Xunit;

namespace Ctw_maintenance.Tests
{
    public class AutoCmdlineTests
    {
        [Fact]
        public void TheLineHasInputFlagsQualifiersAndOutputInOrderAndIsQuotedOnce()
        {
            var cmdline = new Auto_cmdline("/BASE");
            cmdline.set_jpeg_rgb_output();
            cmdline.set_parse_page(3);
            cmdline.set_resolution(72.5f);
            cmdline.add_qualifier("/EXTRA");
            cmdline.add_spoco_table("t.tab");
            // The input is set last yet printed first, and its own quotes are escaped together
            // with the quotes put around it.
            cmdline.set_input_output("in \"x\".pdf", "out.jpg");
            Assert.Equal("\"\\\"in \\\"x\\\".pdf\\\" /PSFLAGS=604373005/BASE/PARSE_PAGE=3/MM_R=72.5/WRITE=(JPEG,RGB,LATECONV,TEMP)/COMPRESS=(JPEG=3)"
                + "/EXTRA/SPOCOTABLE=\\\"t.tab\\\"/OUT=\\\"out.jpg\\\"\"", cmdline.get_auto_cmdline());
        }

        [Fact]
        public void PageZeroSelectsNoPageAndClearsBit128()
        {
            var cmdline = new Auto_cmdline("");
            cmdline.set_parse_page(2);
            cmdline.set_parse_page(0);
            cmdline.set_input_output("i", "o");
            Assert.Equal("\"\\\"i\\\" /PSFLAGS=" + (604373005 & ~128) + "/OUT=\\\"o\\\"\"", cmdline.get_auto_cmdline());
        }
    }
}
