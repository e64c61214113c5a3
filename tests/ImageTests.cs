/*
 * Drives pl_sub_create_thumbs and pl_sub_create_deepzoom_image against a database seeded from
 * images.sql, with each test's job files in a fresh temporary folder. Each test registers files in
 * TFile, runs the command, then reads previews, file attributes, separations and job flags back
 * with SQL. The expected sizes and separations follow from the auto program, which copies
 * blank.jpg or blank.tif and prints four process colours plus the Separation entries of a PDF, so
 * the checks cover what the commands store and name rather than image content.
 */
using System;
using System.IO;
using Xunit;

namespace Ctw_maintenance.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// A new GUID per instance keeps the folders apart; xUnit creates a new instance for each
        /// test, so every test has its own folder.
        /// </summary>
        private readonly string jobs = Path.Combine(Path.GetTempPath(), "ctw_jobs_" + Guid.NewGuid().ToString("N"));

        public ImageTests()
        {
            // The constructor runs before every test, so each test starts from the images.sql
            // data.
            TestDatabase.Reset("images.sql");
        }

        /// <summary>Copies the file into the job's folder and stores it with the program's spelling of its name.</summary>
        private string AddFile(int job, string source, string name)
        {
            // The job number doubles as the file ID and picks the folder jobs/JOB/NAME.
            string path = Path.Combine(jobs, job.ToString(), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(source, path);
            // A path /tmp/j/1/page.jpg is stored as \tmp\j\1\page.jpg; the second Replace doubles
            // each backslash so that the MySQL string literal keeps it.
            TestDatabase.Execute("INSERT INTO TFile (ID, JobID, Name, ModDetectTime) VALUES (" + job + ", " + job + ", '"
                + path.Replace('/', '\\').Replace("\\", "\\\\") + "', NOW() - INTERVAL 1 HOUR)");
            return path;
        }

        /// <summary>
        /// Blank JPEG from the test binaries' folder, used as a ready-made job file.
        /// </summary>
        private static string Blank { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blank.jpg"); } }

        [Fact]
        public void ThumbsStorePreviewsDetailsAndSeparationsOfJobFiles()
        {
            string jpeg = AddFile(1, Blank, "page.jpg");
            string pdf = AddFile(2, TestDatabase.DataFile("two_pages.pdf"), "doc.pdf");
            // stray.jpg sits in the jobs root with no TFile row, so the command has to skip it and
            // say why.
            string stray = Path.Combine(jobs, "stray.jpg");
            File.Copy(Blank, stray);
            // A preview row for page 3 of file 2 exists beforehand, and afterwards only pages 1
            // and 2 remain, so rows for pages the file does not have are dropped.
            TestDatabase.Execute("INSERT INTO TFilePreview (FileID, Page) VALUES (2, 3)");
            string output;
            Assert.Equal(0, TestDatabase.Run(out output, "pl_sub_create_thumbs", "--dsn", TestDatabase.Dsn, "--verbose", jpeg, pdf, stray));
            Assert.Contains("Create_thumbs: skipped because file does not belong to a job", output);
            // File 1 gets one preview for page 1, whose size and data length of 631 come from the
            // blank image that the auto program writes.
            Assert.Equal("1:8x8:631", TestDatabase.Scalar("SELECT GROUP_CONCAT(CONCAT(Page, ':', SizeX, 'x', SizeY, ':', LENGTH(Data))) FROM TFilePreview WHERE FileID = 1"));
            Assert.Equal("1,2", TestDatabase.Scalar("SELECT GROUP_CONCAT(Page ORDER BY Page) FROM TFilePreview WHERE FileID = 2"));
            Assert.Equal("JPEG", TestDatabase.Scalar("SELECT Value FROM TFileAttribData WHERE FileID = 1 AND Page = 0 AND Name = 'file_type'"));
            Assert.Equal("2", TestDatabase.Scalar("SELECT Value FROM TFileAttribData WHERE FileID = 2 AND Page = 0 AND Name = 'page_count'"));
            // Page attributes use their page number and file attributes use page 0; the width is
            // compared as stored text, with all its digits.
            Assert.Equal("100.000152777778", TestDatabase.Scalar("SELECT Value FROM TFileAttribData WHERE FileID = 2 AND Page = 1 AND Name = 'page_width_mm'"));
            Assert.Equal("Two pages", TestDatabase.Scalar("SELECT Value FROM TFileAttribData WHERE FileID = 2 AND Page = 0 AND Name = 'file_title'"));
            // Page -1 holds file-wide separations; the JPEG gets the four process colours that the
            // auto program prints for every query.
            Assert.Equal("4", TestDatabase.Scalar("SELECT COUNT(*) FROM TFileColorSeparation WHERE FileID = 1 AND Page = -1"));
            // The spot colour is taken from a Separation entry of the PDF and stored together with
            // its visual.
            Assert.Equal("DeviceCMYK", TestDatabase.Scalar("SELECT SeparationVisual FROM TFileColorSeparation WHERE FileID = 2 AND SeparationName = 'PANTONE 185 C'"));
        }

        [Fact]
        public void AMultiPageFileWithoutMultiPagePreviewGetsOnePreviewPerNumberedOutput()
        {
            string pdf = AddFile(3, TestDatabase.DataFile("two_pages.pdf"), "doc.pdf");
            string output;
            // Without --verbose and without a page selection, the PDF still yields one preview row
            // per page, read from the numbered outputs that the auto program writes.
            Assert.Equal(0, TestDatabase.Run(out output, "pl_sub_create_thumbs", "--dsn", TestDatabase.Dsn, pdf));
            Assert.Equal("1,2", TestDatabase.Scalar("SELECT GROUP_CONCAT(Page ORDER BY Page) FROM TFilePreview WHERE FileID = 3"));
        }

        [Fact]
        public void ScanRegeneratesOnlyTheFilesWhosePreviewsAreOlderThanTheFile()
        {
            string jpeg = AddFile(1, Blank, "page.jpg");
            string output;
            // Without --dsn the command stops with exit code 1.
            Assert.Equal(1, TestDatabase.Run(out output, "pl_sub_create_thumbs", jpeg));
            Assert.Contains("--dsn must be specified.", output);

            // A preview two hours old is older than the file's ModDetectTime of one hour ago,
            // which marks the file out of date.
            TestDatabase.Execute("INSERT INTO TFilePreview (FileID, Page, PreviewTime) VALUES (1, 1, NOW() - INTERVAL 2 HOUR)");
            // The file_type attribute stamped now does not stop the scan from picking the file,
            // since its preview is still older.
            TestDatabase.Execute("INSERT INTO TFileAttribData (FileID, Page, Name, ModifyTime) VALUES (1, 0, 'file_type', NOW())");
            Assert.Equal(0, TestDatabase.Run(out output, "pl_sub_create_thumbs", "--dsn", TestDatabase.Dsn, "--verbose", "--scan", Path.GetDirectoryName(jpeg)));
            Assert.Contains("Create_thumbs: scanned 1 files.", output);
            // SizeX 8 shows that the old preview row, which had no size, was replaced.
            Assert.Equal("8", TestDatabase.Scalar("SELECT SizeX FROM TFilePreview WHERE FileID = 1"));

            // The second scan finds the new preview newer than the file and rebuilds nothing.
            Assert.Equal(0, TestDatabase.Run(out output, "pl_sub_create_thumbs", "--dsn", TestDatabase.Dsn, "--verbose", "--scan", Path.GetDirectoryName(jpeg)));
            Assert.Contains("Create_thumbs: scanned 0 files.", output);
        }

        [Fact]
        public void DeepZoomWritesTheIntermediateTheTilesAndTheFlag()
        {
            string pdf = AddFile(2, TestDatabase.DataFile("two_pages.pdf"), "doc.pdf");
            string output;
            Assert.Equal(0, TestDatabase.Run(out output, "pl_sub_create_deepzoom_image", "--jobid", "2", "--dsn", TestDatabase.Dsn,
                "--target_name", "zoom", "--intermediate_name", "inter", "--flag_name", "deepzoom"));
            // Output goes into a .DeepZoom folder beside the job file, holding the intermediate
            // TIFF, the tile folder named by --target_name and its .xml descriptor.
            string target = Path.Combine(Path.GetDirectoryName(pdf), ".DeepZoom");
            Assert.True(File.Exists(Path.Combine(target, "inter.tif")));
            Assert.True(File.Exists(Path.Combine(target, "zoom", "0", "0_0.jpg")));
            Assert.True(File.Exists(Path.Combine(target, "zoom.xml")));
            Assert.Equal("available", TestDatabase.Scalar("SELECT Value FROM TJobFlag WHERE JobID = 2 AND Name = 'deepzoom'"));
            // Five rows: the four process colours and the PDF's spot colour.
            Assert.Equal("5", TestDatabase.Scalar("SELECT COUNT(*) FROM TFileColorSeparation WHERE FileID = 2"));
        }

        [Fact]
        public void DeepZoomDeviceNRenamesItsOutputOntoTheTargetAgainAndAgain()
        {
            string jpeg = AddFile(1, Blank, "page.jpg");
            string target = Path.Combine(Path.GetDirectoryName(jpeg), ".DeepZoom");
            string output;
            // Two runs show that a second rename onto an existing target still succeeds.
            for (int run = 0; run < 2; run++)
            {
                Assert.Equal(0, TestDatabase.Run(out output, "pl_sub_create_deepzoom_image", "--jobid", "1", "--dsn", TestDatabase.Dsn,
                    "--target_name", "zoomdn", "--intermediate_name", "inter", "--flag_name", "dz", "--rip_devicen"));
                Assert.True(File.Exists(Path.Combine(target, "zoomdn", "0", "0_0.jpg")));
                Assert.True(File.Exists(Path.Combine(target, "zoomdn.xml")));
                // No entry starting with DZ is left in the target folder after either run.
                Assert.Empty(Directory.GetFileSystemEntries(target, "DZ*"));
            }
            Assert.Equal("available", TestDatabase.Scalar("SELECT Value FROM TJobFlag WHERE JobID = 1 AND Name = 'dz'"));
        }

        [Fact]
        public void DeepZoomRefusesBadOptions()
        {
            string output;
            // Each case breaks one rule: no --jobid, a --target_dir equal to the source, a
            // directory in either name, a non-numeric --lpmm, and an unknown job.
            string[][] cases =
            {
                new[] { "--dsn", TestDatabase.Dsn, "--target_name", "t" },
                new[] { "--jobid", "1", "--dsn", TestDatabase.Dsn, "--target_name", "t", "--intermediate_name", "i", "--target_dir", "." },
                new[] { "--jobid", "1", "--dsn", TestDatabase.Dsn, "--target_name", "dir/t", "--intermediate_name", "i" },
                new[] { "--jobid", "1", "--dsn", TestDatabase.Dsn, "--target_name", "t", "--intermediate_name", "dir/i" },
                new[] { "--jobid", "1", "--dsn", TestDatabase.Dsn, "--target_name", "t", "--intermediate_name", "i", "--lpmm", "x" },
                new[] { "--jobid", "99", "--dsn", TestDatabase.Dsn, "--target_name", "t", "--intermediate_name", "i" },
            };
            // The messages line up with the cases by index.
            string[] messages =
            {
                "--jobid and --dsn must be specified.", "Target dir must not be same as source dir.", "No directories allowed in --target_name.",
                "No directories allowed in --intermediate_name.", "The resolution must be greater than zero.",
                "Failed to load job ID='99', errmsg=Job 99 not found.",
            };
            for (int i = 0; i < cases.Length; i++)
            {
                // The verb goes in front of each case's options to make the full argument list.
                var args = new string[cases[i].Length + 1];
                args[0] = "pl_sub_create_deepzoom_image";
                cases[i].CopyTo(args, 1);
                Assert.Equal(1, TestDatabase.Run(out output, args));
                Assert.Contains(messages[i], output);
            }
        }
    }
}
