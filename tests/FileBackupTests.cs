/*
 * Runs the backup program against a temporary folder made for each test. A "service" subfolder
 * holds the files that the records point to through file URLs. The current directory moves to an
 * "installed" subfolder, so installed components land there. Each test starts with error.log
 * deleted, so it sees only its own errors. Record builds one entry of the service listing, and
 * Update runs BackupRuntime.UpdateComponents for the named components, staging downloads under
 * "staging".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using RestSharp;
using Xunit;

namespace FileBackup.Tests
{
    public class FileBackupTests : IDisposable
    {
        /// <summary>
        /// A random name keeps each test instance's files apart from those of other runs.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// This is the path ErrorLogger appends to, so the tests read back what it wrote.
        /// </summary>
        private readonly string errorLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log");

        public FileBackupTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "service"));
            Directory.CreateDirectory(Path.Combine(folder, "installed"));
            Environment.CurrentDirectory = Path.Combine(folder, "installed");
            File.Delete(errorLog);
        }

        public void Dispose()
        {
            // Leaving folder first means the directory about to be deleted is not the current one.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(folder, true);
        }

        // A record as the service lists it, served from a file URL.
        private Dictionary<string, dynamic> Record(string path, string content, string size = null)
        {
            var source = Path.Combine(folder, "service", path);
            File.WriteAllText(source, content);
            // The size defaults to the content length, so passing another size lets a test make a
            // record that does not match its file.
            return new Dictionary<string, dynamic>
            {
                { StringResolver.de(9603), path },
                { StringResolver.de(9843), size ?? content.Length.ToString() },
                { StringResolver.de(9803), new Uri(source).AbsoluteUri },
                { StringResolver.de(9285), path },
            };
        }

        private string Update(List<Dictionary<string, dynamic>> files, params string[] names)
        {
            // Only Path is set on each manifest; every other field keeps its default.
            var components = names.Select(name => new ComponentManifest { Path = name });
            return BackupRuntime.UpdateComponents(components, files, Path.Combine(folder, "staging"));
        }

        [Fact]
        public void ServiceCallGivesNullAndLogsItsSourceAndMethod()
        {
            // The request is expected to fail, giving null and exactly one error line that names
            // its source and method.
            Assert.Null(RestHelper.GetRequest("components", null, Method.GET));
            var line = Assert.Single(File.ReadAllLines(errorLog));
            Assert.Contains(StringResolver.de(341) + "." + StringResolver.de(763), line);
        }

        [Fact]
        public void UpdateReplacesAnOlderCopyAndInstallsANewOneOfTheNamedComponents()
        {
            File.WriteAllText("A.dll", "old");
            var files = new List<Dictionary<string, dynamic>> { Record("A.dll", "new A"), Record("B.dll", "new B"), Record("C.dll", "new C") };

            // Only A.dll and B.dll are named, so C.dll is neither staged nor installed although
            // the service lists it. The log gets one entry for each installed component.
            var log = Update(files, "A.dll", "B.dll");

            Assert.Equal("new A", File.ReadAllText("A.dll"));
            Assert.Equal("new B", File.ReadAllText("B.dll"));
            Assert.False(File.Exists(Path.Combine(folder, "staging", "C.dll")));
            Assert.False(File.Exists("C.dll"));
            Assert.Equal(StringResolver.de(9854) + StringResolver.de(9854), log);
        }

        [Fact]
        public void RecordThatNeverVerifiesEndsKeepingItsCopyAndTheNextOneIsInstalledEvenWhenEmpty()
        {
            File.WriteAllText("A.dll", "old");
            // A's record claims 999 characters for a one-character file, so the installed A.dll
            // stays "old". B's empty file still installs and gives the single log entry.
            var files = new List<Dictionary<string, dynamic>> { Record("A.dll", "A", "999"), Record("B.dll", "") };

            var log = Update(files, "A.dll", "B.dll");

            Assert.Equal("old", File.ReadAllText("A.dll"));
            Assert.Equal("", File.ReadAllText("B.dll"));
            Assert.Equal(StringResolver.de(9854), log);
        }

        [Fact]
        public void FailedFetchOrInstallIsLoggedAndNotReported()
        {
            Directory.CreateDirectory(Path.Combine(folder, "service", "lib"));
            var files = new List<Dictionary<string, dynamic>> { Record("A.dll", "A"), Record("lib/B.dll", "B") };
            // Removing the source makes SetTarget's fetch of A.dll fail.
            File.Delete(Path.Combine(folder, "service", "A.dll"));

            // lib/ is not in the installed folder, so the copy of B.dll fails.
            Assert.Null(Update(files, "A.dll", "lib/B.dll"));

            // With nothing staged, no A.dll is installed, and both failures reach the error log
            // while Update returns null.
            Assert.False(File.Exists("A.dll"));
            var errors = File.ReadAllText(errorLog);
            Assert.Contains("FileHelper.SetTarget", errors);
            Assert.Contains("BackupRuntime.CopyWithRetry", errors);
        }

        [Fact]
        public void LogoIsThePlaceholderBitmap()
        {
            Assert.Equal(new Size(16, 16), Resources2.Logo.Size);
        }

        [Fact]
        public void ProgramRunsAloneInAFolderWithItsDependenciesFromItsResources()
        {
            var exe = typeof(RestHelper).Assembly.Location;
            // Only the executable and its config are copied, so every dependency has to load from
            // its embedded resources.
            File.Copy(exe, Path.Combine(folder, "FileBackup.exe"));
            File.Copy(exe + ".config", Path.Combine(folder, "FileBackup.exe.config"));
            var start = new ProcessStartInfo("mono", "FileBackup.exe A.dll") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };

            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                // No service answers here, so the program is expected to print this line and exit
                // with 0.
                Assert.Equal("The service did not answer; nothing was changed.", output.Trim());
            }
        }
    }
}
