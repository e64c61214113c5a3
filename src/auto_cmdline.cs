/*
 * Builds a quoted command line for an external image-processing program and turns that program's
 * standard output into per-file separation records. Auto_cmdline is created with one of the
 * k_*_base strings and configured through its setters. get_auto_cmdline then joins the pieces in a
 * fixed order and escapes the result. Separations_collector adds a query qualifier to the same
 * builder, reads the marked block of the captured output into a name-to-visual dictionary, and
 * writes that dictionary to the database for a named file. The dictionary is shared state that
 * persists between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ctw_maintenance
{
    /// <summary>
    /// Keeps each part of the command line in its own field, so the setters may be called in most
    /// orders. The output setters overwrite the flags value, so set_parse_page(0) must come after
    /// them for its bit clearing to survive.
    /// </summary>
    public class Auto_cmdline
    {
        /// <summary>
        /// Alternative base strings for the constructor. get_auto_cmdline inserts the chosen one
        /// right after the /PSFLAGS value, so it must start with a slash-prefixed qualifier, as all
        /// four do.
        /// </summary>
        public const string k_create_thumb_base = "/MOREPSFLAGS=517/STRICT=(VALUE=0)/PARSE_MM_RES=12/DCSCONVERT/MULTI1BIT/ZOOM=6/INPIC/NOK100/ORIENTATION=0/TRF_I=(CUB)/NOTIFFALPHA/COL_SCALE=EURO";
        public const string k_create_devicen_base = "/PSPARSE/MOREPSFLAGS=2048/DCSCONVERT/MULTI1BIT/ZOOM=6/INPIC/TRF_I=(CUB)/STRICT=(VALUE=0)/ICC=(OUT=original,RI_OUT=AUTO,EMBEDDED=ALWAYSNO)/NOK100";
        public const string k_create_tiles_base = "/ZOOM=1/STRICT=(VALUE=0)/ICC=(OUT=original,RI_OUT=AUTO,EMBEDDED=ALWAYSNO)/NOK100";
        public const string k_create_tiles_devicen_base = "/PSPARSE/MOREPSFLAGS=2048/ZOOM=1/MULTI1BIT/ICC=(OUT=original,RI_OUT=AUTO,EMBEDDED=ALWAYSNO)/NOK100";
        private string m_base_cmdline;
        /// <summary>
        /// Written out as /PSFLAGS=. The output setters replace it whole, and set_parse_page(0)
        /// clears its 128 bit.
        /// </summary>
        private int m_psflags_value;
        private string m_pgselect_value;
        private string m_input_filename;
        private string m_output_filename;
        /// <summary>
        /// Starts null. C# concatenation treats null as empty, so the first add_qualifier call
        /// simply yields that qualifier.
        /// </summary>
        private string m_added_qualifiers;
        private string m_output_type;
        /// <summary>
        /// Zero means no /MM_R qualifier is written.
        /// </summary>
        private float m_resolution;
        private string m_spoco_table;

        public Auto_cmdline(string p_base_cmdline)
        {
            m_base_cmdline = p_base_cmdline;
            // Same value as set_jpeg_rgb_output sets. Without an output setter, however,
            // m_output_type stays null and no /WRITE qualifier appears.
            m_psflags_value = 604373005;
            m_pgselect_value = "";
            m_resolution = 0;
        }

        public void add_qualifier(string p_qualifier)
        {
            // Appended verbatim, in call order, with no separator, so each qualifier must carry
            // its own leading slash. Duplicates are not detected.
            m_added_qualifiers += p_qualifier;
        }

        public void add_spoco_table(string p_spoco_table)
        {
            // A null or empty table leaves /SPOCOTABLE out. A later call replaces an earlier one.
            m_spoco_table = p_spoco_table;
        }

        public void set_parse_page(int p_page_num)
        {
            // Page 0 drops /PARSE_PAGE and clears the 128 flag bit. Any other value, negatives
            // included, is written as given (3 gives /PARSE_PAGE=3) and leaves the flags
            // untouched.
            if (p_page_num == 0)
            {
                m_psflags_value &= ~128;
                m_pgselect_value = "";
            }
            else
                m_pgselect_value = "/PARSE_PAGE=" + p_page_num;
        }

        public void set_input_output(string p_input_filename, string p_output_filename)
        {
            m_input_filename = p_input_filename;
            m_output_filename = p_output_filename;
        }

        public void set_resolution(float p_resolution)
        {
            m_resolution = p_resolution;
        }

        /// <summary>
        /// Each output setter resets the flags and replaces the /WRITE part, so the last one called
        /// wins.
        /// </summary>
        public void set_jpeg_rgb_output()
        {
            m_psflags_value = 604373005;
            m_output_type = "/WRITE=(JPEG,RGB,LATECONV,TEMP)/COMPRESS=(JPEG=3)";
        }

        public void set_tiff_devicen_output()
        {
            m_psflags_value = 1179673;
            m_output_type = "/WRITE=(TIFF,DEVICEN,TEMP)/COMPRESSION=LZW";
        }

        public void set_tiles_rgb_output()
        {
            m_psflags_value = 0;
            m_output_type = "/WRITE=(JPEG,RGB,LATECONV,TEMP)/COMPRESSION=(JPEG=12)/SPTILES=(SIZE=256,DEEPZOOM,OVERLAP=1)";
        }

        public void set_tiles_devicen_output()
        {
            m_psflags_value = 1179673;
            m_output_type = "/WRITE=(JPG2000,DEVICEN,TEMP)/COMPRESS=(JPEG=12)/SPTILES=(DEEPZOOM,SIZE=256,OVERLAP=1)";
        }

        public string get_auto_cmdline()
        {
            // Order: flags, base, page selection, resolution, output type, added qualifiers, spoco
            // table, then the input file in front and /OUT at the end. Example: input a.pdf, page
            // 2 and resolution 1.5 give "a.pdf"
            // /PSFLAGS=<value><base>/PARSE_PAGE=2/MM_R=1.5/WRITE=...
            string cmdline = "/PSFLAGS=" + m_psflags_value + m_base_cmdline + m_pgselect_value;
            // Invariant culture keeps the decimal point a dot, so 1.5 prints as 1.5 even under a
            // comma-decimal locale.
            if (m_resolution != 0) { cmdline += "/MM_R=" + m_resolution.ToString(CultureInfo.InvariantCulture); }
            cmdline += m_output_type;
            cmdline += m_added_qualifiers;
            if (!String.IsNullOrEmpty(m_spoco_table)) { cmdline += "/SPOCOTABLE=\"" + m_spoco_table + "\""; }
            // Quoting the file names keeps paths with spaces as one argument. A null name becomes
            // an empty pair of quotes.
            cmdline = "\"" + m_input_filename + "\" " + cmdline + "/OUT=\"" + m_output_filename + "\"";
            cmdline = quote_for_auto(cmdline);
            return cmdline;
        }

        public static string quote_for_auto(string p_auto_cmdline)
        {
            string s;
            // Backslash-escapes each inner quote, then wraps the whole string in quotes, so "in"
            // /OUT="out" becomes "\"in\" /OUT=\"out\"". Existing backslashes are not doubled.
            s = p_auto_cmdline.Replace("\"", "\\\"");
            s = "\"" + s + "\"";
            return s;
        }
    }

    public class Separations_collector
    {
        /// <summary>
        /// The HEADER and TRAILER texts must match the marker lines that
        /// parse_stdout_to_separation_info looks for, or nothing is collected.
        /// </summary>
        public void add_query_to_auto_cmd(Auto_cmdline p_auto_cmdline)
        {
            p_auto_cmdline.add_qualifier("/QUERY/SEPARATIONS=(DETAILS=SPOT,HEADER=\"[SEPARATION_INFO]\",TRAILER=\"[-SEPARATION_INFO]\")");
        }

        public void store_db_separation_info(string p_filename, bool p_log_inserts)
        {
            string error_msg;
            // find Id of file in database
            Oris.ColorTunerWeb.Ctw_File db_file = CTuner.net.DB.g_db_context.Files.find_single("WHERE Name=" + CTuner.net.DB.db_quote(p_filename), out error_msg);
            // A lookup error is only logged. If a record was still returned, the inserts go ahead.
            if (!String.IsNullOrEmpty(error_msg)) { Perl_helpers.add_log("Failed to find file '" + p_filename + "' for separation info, errmsg=" + error_msg); }
            if (db_file != null)
            {
                // Inserts one row per collected separation, each with page -1. An empty dictionary
                // inserts nothing, and the first failed insert stops the loop.
                foreach (KeyValuePair<string, string> sep_entry in m_separation_info)
                {
                    Oris.ColorTunerWeb.Ctw_FileColorSeparation link = new Oris.ColorTunerWeb.Ctw_FileColorSeparation();
                    link.m_FileID = db_file.m_ID;       // link to file
                    link.m_Page = -1;                   // all pages
                    link.m_SeparationName = sep_entry.Key;
                    link.m_SeparationVisual = sep_entry.Value;
                    if (p_log_inserts) { Perl_helpers.add_log("Storing separation info: -1;" + link.m_SeparationName + ";" + link.m_SeparationVisual + ";" + p_filename); }
                    CTuner.net.DB.g_db_context.FileColorSeparations.insert_ignore_record(link, out error_msg);
                    if (!String.IsNullOrEmpty(error_msg))
                    {
                        Perl_helpers.add_log("Failed to store separation info for '" + p_filename + "'" + error_msg);
                        break;                  // probably failing on all records
                    }
                }
            }
        }

        public void parse_stdout_to_separation_info(string p_stdout_string, bool p_log_parsing)
        {
            // Splitting on both CR and LF with empty entries removed handles either line-ending
            // style and drops blank lines.
            string[] lines = p_stdout_string.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Only lines strictly between a header and a trailer marker are parsed. Because the
            // flag toggles, several marked blocks in one output are all read.
            bool parsing = false;
            foreach(string line in lines)
            {
                if (!parsing)
                {
                    if (line == "[SEPARATION_INFO]") { parsing = true; }
                    continue;
                }
                // done if parsing and end of separation info
                if (line == "[-SEPARATION_INFO]")
                {
                    parsing = false;
                    continue;
                }
                // try to parse
                string name, visual;
                if (parse_auto_color_info(line, out name, out visual))
                {
                    if (p_log_parsing) { Perl_helpers.add_log("Parsing color '" + line + "' to name='" + name + "', visual='" + visual + "'"); }
                    // A name seen twice keeps its last visual. Entries also pile up across calls,
                    // since the dictionary is never cleared.
                    m_separation_info[name] = visual;
                }
                else
                {
                    // Logged whatever p_log_parsing says, and skipped.
                    Perl_helpers.add_log("Unable to parse color '" + line + "'");
                }
            }
        }

        /// <summary>
        /// Handles the four process colours given either by name (Cyan gives visual C255) or in
        /// visual form ("K255, cxf" gives name Black). Anything else goes to
        /// Pje_separation.parse_color_info.
        /// </summary>
        private bool parse_auto_color_info(string p_line, out string p_name, out string p_visual)
        {
            string _line = p_line;
            // first remove quotes
            if (_line.StartsWith("\"") && _line.EndsWith("\""))
            {
                _line = _line.Substring(1, _line.Length - 2);
            }
            switch(_line)
            {
                case "Cyan":
                    p_name = _line;
                    p_visual = "C255";
                    break;
                case "Magenta":
                    p_name = _line;
                    p_visual = "M255";
                    break;
                case "Yellow":
                    p_name = _line;
                    p_visual = "Y255";
                    break;
                case "Black":
                    p_name = _line;
                    p_visual = "K255";
                    break;
                case "C255, cxf":
                    p_name = "Cyan";
                    p_visual = _line;
                    break;
                case "M255, cxf":
                    p_name = "Magenta";
                    p_visual = _line;
                    break;
                case "Y255, cxf":
                    p_name = "Yellow";
                    p_visual = _line;
                    break;
                case "K255, cxf":
                    p_name = "Black";
                    p_visual = _line;
                    break;
                default:
                    p_name = null;
                    p_visual = null;
                    // Receives the original line with its quotes, not the stripped copy. A null
                    // result returns false and leaves both outputs null.
                    Oris.Colors.Pje_separation separation = Oris.Colors.Pje_separation.parse_color_info(p_line);
                    if (separation == null) { return false; }
                    p_name = separation.name;
                    p_visual = separation.visual;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Maps separation name to visual. parse_stdout_to_separation_info fills it, and
        /// store_db_separation_info reads it.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> m_separation_info = new System.Collections.Generic.Dictionary<string, string>();
    }
}
