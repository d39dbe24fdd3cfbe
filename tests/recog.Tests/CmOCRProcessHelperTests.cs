/*
 * Checks recog and CmOCRProcessHelper against images in a Data folder next to the test binaries.
 * TestFiles gives each test instance its own temporary folder and removes it on Dispose.
 * RecogTests starts recog.exe under mono the way a user would and checks the text it writes.
 * CmOCRProcessHelperTests wraps each test with Init in the constructor and with clearing the
 * callback and UnInit in Dispose, because xUnit builds a new instance for every test. The tests
 * cover progress, stopping, failures, orientation, PDF output and code reading.
 */
using SoltaRix.Helpers.CmOCR;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

// ネイティブのエンジンは一つなので、テストを並べて走らせない。
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace recog.Tests
{
    /// <summary>
    /// テスト画像と作業フォルダ。
    /// </summary>
    public abstract class TestFiles : IDisposable
    {
        /// <summary>
        /// A random name gives each instance a fresh folder, so output files from different tests
        /// never collide.
        /// </summary>
        protected readonly string workDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected TestFiles()
        {
            Directory.CreateDirectory(workDirectory);
        }

        public virtual void Dispose()
        {
            // The recursive delete also removes every output file the test wrote.
            Directory.Delete(workDirectory, true);
        }

        protected static string Data(string name)
        {
            // Paths are resolved against the base directory, not the current working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }
    }

    /// <summary>
    /// recog を利用者と同じように起動する。
    /// </summary>
    public class RecogTests : TestFiles
    {
        [Fact]
        public void RecogWritesTheTextOfTheImageToDst()
        {
            string dst = Path.Combine(workDirectory, "lines.txt");
            // Quoting keeps paths with spaces as single arguments, and the working directory lets
            // the relative recog.exe resolve.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", $"recog.exe \"{Data("lines.png")}\" \"{dst}\"")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
            };
            using (Process recog = Process.Start(startInfo))
            {
                // WaitForExit waits up to 60 seconds, and a timeout fails the test before dst is
                // read.
                Assert.True(recog.WaitForExit(60000));
            }
            string text = File.ReadAllText(dst);
            Assert.Contains("Hello recognition", text);
            Assert.Contains("Second line 42", text);
        }
    }

    /// <summary>
    /// プログラムと同じように CmOCRProcessHelper を呼ぶ。
    /// </summary>
    public class CmOCRProcessHelperTests : TestFiles
    {
        private readonly string dst;

        public CmOCRProcessHelperTests()
        {
            dst = Path.Combine(workDirectory, "result.txt");
            Assert.True(CmOCRProcessHelper.Init());
        }

        public override void Dispose()
        {
            // Clearing the callback means a lambda registered by one test is not left in the
            // helper after that test ends.
            CmOCRProcessHelper.GetProcessProgress(null);
            CmOCRProcessHelper.UnInit();
            base.Dispose();
        }

        private string ReadText(string src)
        {
            // Each call overwrites dst, so the returned text belongs to this source only.
            Assert.True(CmOCRProcessHelper.ProcessOCR(new List<string> { src }, dst, "eng"));
            return File.ReadAllText(dst);
        }

        #region Process OCR
        [Fact]
        public void ProgressIsReportedForEachPage()
        {
            List<string> twoPages = new List<string> { Data("lines.png"), Data("lines.png") };
            List<int> pages = new List<int>();
            List<int> positions = new List<int>();
            ProgressCallBack progress = (Pos, Page, State, nThreadIndex) => { positions.Add(Pos); pages.Add(Page); return true; };
            CmOCRProcessHelper.GetProcessProgress(progress);
            Assert.True(CmOCRProcessHelper.ProcessOCR(twoPages, dst, "eng"));
            // With two pages, Page is 1 and then 2, and Pos is 50 and then 100, the share of pages
            // done.
            Assert.Equal(new[] { 1, 2 }, pages);
            Assert.Equal(new[] { 50, 100 }, positions);

            List<int> oldPages = new List<int>();
            OldProgressCallBack oldProgress = (Pos, Page, State) => { oldPages.Add(Page); return true; };
            // The three-argument callback form also gets one call per page.
            CmOCRProcessHelper.GetOldProcessProgress(oldProgress);
            Assert.True(CmOCRProcessHelper.ProcessOCR(twoPages, dst, "eng"));
            Assert.Equal(new[] { 1, 2 }, oldPages);
            // This keeps the delegate reachable through both runs, since only this local refers to
            // it.
            GC.KeepAlive(progress);
        }

        [Fact]
        public void StopProcessEndsTheRun()
        {
            List<int> pages = new List<int>();
            // The stop is requested from inside the first page's report.
            ProgressCallBack progress = (Pos, Page, State, nThreadIndex) => { pages.Add(Page); return CmOCRProcessHelper.StopProcess(); };
            CmOCRProcessHelper.GetProcessProgress(progress);
            Assert.False(CmOCRProcessHelper.ProcessOCR(new List<string> { Data("lines.png"), Data("lines.png") }, dst, "eng"));
            // The run returns false and only page 1 is reported, so the stop takes effect before
            // the second page.
            Assert.Equal(new[] { 1 }, pages);
        }

        [Fact]
        public void ProcessOCRFailsForAMissingImageOrLanguage()
        {
            // A missing file and an unknown language code both give false instead of throwing.
            Assert.False(CmOCRProcessHelper.ProcessOCR(new List<string> { Data("missing.png") }, dst, "eng"));
            Assert.False(CmOCRProcessHelper.ProcessOCR(new List<string> { Data("lines.png") }, dst, "xyz"));
        }
        #endregion

        #region Orientation
        [Fact]
        public void DetectOrientationWritesTheUprightImage()
        {
            string upright = Path.Combine(workDirectory, "upright.png");
            // The turned image is written upright to a new file, which a plain run can then read.
            Assert.True(CmOCRProcessHelper.DetectOrientation(Data("turned.png"), upright, "eng"));
            Assert.Contains("quick brown fox", ReadText(upright));
        }

        [Fact]
        public void OrientationInExportReadsATurnedPageOnce()
        {
            CmOCRProcessHelper.OpenOrientationInExport(true);
            Assert.Contains("quick brown fox", ReadText(Data("turned.png")));
            // The setting lasts for a single run: the second read of the same turned page no
            // longer finds the text.
            Assert.DoesNotContain("quick brown fox", ReadText(Data("turned.png")));
        }
        #endregion

        #region PDF
        [Fact]
        public void SetPdfParameterChoosesWhetherThePageImageIsKept()
        {
            string searchable = Path.Combine(workDirectory, "searchable.pdf");
            string textOnly = Path.Combine(workDirectory, "textOnly.pdf");
            CmOCRProcessHelper.SetPdfParameter(0, 1);
            Assert.True(CmOCRProcessHelper.ProcessOCR(new List<string> { Data("lines.png") }, searchable, "eng"));
            CmOCRProcessHelper.SetPdfParameter(2, 1);
            Assert.True(CmOCRProcessHelper.ProcessOCR(new List<string> { Data("lines.png") }, textOnly, "eng"));
            // The first setting is restored so later tests in this process do not inherit mode 2.
            CmOCRProcessHelper.SetPdfParameter(0, 1);

            // ISO-8859-1 maps every byte to one character, so binary PDF content reads without
            // decoding errors and markers such as %PDF can be searched.
            string withImage = File.ReadAllText(searchable, Encoding.GetEncoding("ISO-8859-1"));
            string withoutImage = File.ReadAllText(textOnly, Encoding.GetEncoding("ISO-8859-1"));
            Assert.StartsWith("%PDF", withImage);
            Assert.StartsWith("%PDF", withoutImage);
            Assert.Contains("/Subtype /Image", withImage);
            Assert.DoesNotContain("/Subtype /Image", withoutImage);
        }
        #endregion

        #region CodeRecognize
        [Fact]
        public void CodeRecognizeReadsBarcodesAndQRCodes()
        {
            Assert.Equal(new[] { "UPPER-111", "LOWER-222" }, CmOCRProcessHelper.CodeRecognize(Data("barcodes.png"), 0, 0));
            // On the same image, changing the third argument from 0 to 1 narrows the result from
            // both codes to UPPER-111.
            Assert.Equal(new[] { "UPPER-111" }, CmOCRProcessHelper.CodeRecognize(Data("barcodes.png"), 0, 1));
            Assert.Equal(new[] { "recog QR text" }, CmOCRProcessHelper.CodeRecognize(Data("qr.png"), 1, 0));
            // A missing file yields an empty result rather than an exception.
            Assert.Empty(CmOCRProcessHelper.CodeRecognize(Data("missing.png"), 0, 0));
        }
        #endregion
    }
}
