/*
 * Runs the built CheckDocTrackRevisions.exe under mono as a separate process and asserts only on
 * its exit code. WriteDocx builds a minimal .docx holding just word/document.xml, so each case
 * controls exactly which revision elements exist. Expected codes: 0 without revisions, 1 with a
 * w:ins, 9 with no argument, 3 for a missing file, 2 for an unreadable file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace CheckDocTrackRevisions.Tests
{
    // 以用户的方式在mono下运行构建好的程序，检查其返回码
    public class ProgramTests
    {
        /// <summary>
        /// Climbs four folders from the test output directory to the src build output, so src must
        /// be built in Debug first.
        /// </summary>
        static readonly string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../src/bin/Debug/net48/CheckDocTrackRevisions.exe"));

        static int Run(params string[] args)
        {
            var start = new ProcessStartInfo("mono") { UseShellExecute = false };
            // ArgumentList passes each entry as one argument, so temp paths containing spaces stay
            // intact.
            start.ArgumentList.Add(exe);
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        static string WriteDocx(string body)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            using (ZipArchive package = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(package.CreateEntry("word/document.xml").Open()))
            {
                writer.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>"
                    + body + "</w:body></w:document>");
            }
            return path;
        }

        [Theory]
        [InlineData("<w:p><w:r><w:t>plain</w:t></w:r></w:p>", 0)]
        [InlineData("<w:p><w:ins w:id=\"1\" w:author=\"a\"><w:r><w:t>added</w:t></w:r></w:ins></w:p>", 1)]
        public void CheckDocument_ExitCodeTellsWhetherRevisionsAreTracked(string body, int expected)
        {
            Assert.Equal(expected, Run(WriteDocx(body)));
        }

        [Fact]
        public void Start_WithoutArgument_Returns9()
        {
            Assert.Equal(9, Run());
        }

        [Fact]
        public void CheckDocument_MissingFile_Returns3()
        {
            Assert.Equal(3, Run(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx")));
        }

        [Fact]
        public void CheckDocument_FileWordCannotOpen_Returns2()
        {
            string path = Path.GetTempFileName();
            // The file exists but is no zip package, so ZipFile.OpenRead fails inside
            // Documents.OpenNoRepairDialog, which rethrows it as COMException.
            File.WriteAllText(path, "not a Word document");
            Assert.Equal(2, Run(path));
        }
    }
}
