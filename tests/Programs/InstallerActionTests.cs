/*
 * Runs two installer programs in this process by loading their assemblies and calling their entry
 * points, then checks the exit codes and what they left on disk. Each test works in fresh
 * temporary folders from NewFolder. The delete program removes a folder's R subfolder and the
 * unzip program expands R/MinimalR.zip into R; both return 1 when given no folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace Tests.Programs
{
    public class InstallerActionTests
    {
        /// <summary>
        /// Loads the assembly by name and invokes its entry point; args is wrapped in an object[]
        /// so it arrives as Main's single string[] parameter, and the result is cast to the int
        /// exit code.
        /// </summary>
        static int Run(string assembly, params string[] args) =>
            (int)Assembly.Load(assembly).EntryPoint.Invoke(null, new object[] { args });

        static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so every call gets a folder name
            // no other test uses.
            string dir = Path.Combine(Path.GetTempPath(), "inst_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void DeleteR_RemovesTheRFolderAndToleratesAMissingOne()
        {
            string setup = NewFolder();
            Directory.CreateDirectory(Path.Combine(setup, "R", "bin"));
            File.WriteAllText(Path.Combine(setup, "R", "bin", "x.txt"), "x");
            File.WriteAllText(Path.Combine(setup, "keep.txt"), "k");

            // R and the file nested in R/bin go, while keep.txt beside R stays.
            Assert.Equal(0, Run("CustomActions_DeleteR", setup));
            Assert.False(Directory.Exists(Path.Combine(setup, "R")));
            Assert.True(File.Exists(Path.Combine(setup, "keep.txt")));
            // A second run, with R already gone, still returns 0.
            Assert.Equal(0, Run("CustomActions_DeleteR", setup));
            Assert.Equal(1, Run("CustomActions_DeleteR"));
        }

        [Fact]
        public void UnzipR_ExtractsOnceThenFails()
        {
            string inst = NewFolder();
            string src = NewFolder();
            Directory.CreateDirectory(Path.Combine(src, "bin"));
            File.WriteAllText(Path.Combine(src, "bin", "Rscript.txt"), "hello");
            Directory.CreateDirectory(Path.Combine(inst, "R"));
            // Entries are stored relative to src, so bin/Rscript.txt extracts to
            // R/bin/Rscript.txt.
            ZipFile.CreateFromDirectory(src, Path.Combine(inst, "R", "MinimalR.zip"));

            Assert.Equal(0, Run("CustomActions_UnzipR", inst));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(inst, "R", "bin", "Rscript.txt")));
            // The same folder a second time returns 1 after the first extraction succeeded.
            Assert.Equal(1, Run("CustomActions_UnzipR", inst));
            Assert.Equal(1, Run("CustomActions_UnzipR"));
            // A fresh folder has no R/MinimalR.zip, which also gives 1.
            Assert.Equal(1, Run("CustomActions_UnzipR", NewFolder()));
        }
    }
}
