/*
 * Runs the packaged launcher under mono against a fresh temp copy of out/, so each test can alter
 * or delete files without touching the build. CopyPackage makes the copy, Start launches a process
 * with stderr redirected and the working directory at stubs/Windows, and RunLauncher returns the
 * exit code. The tests cover /verify clearing a Zone.Identifier entry, /silent refusing an altered
 * or absent Contents folder, and the script naming a deleted payload.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace OBBEMEX.Tests
{
    /// <summary>
    /// Runs "Installer (Click).exe" under Mono on a copy of the package built in out/, from
    /// stubs/Windows so that its PowerShell path reaches the stand-in. Modes that open a dialog
    /// are not driven.
    /// </summary>
    public class LauncherTests
    {
        /// <summary>
        /// Climbs four folders from the test binary folder to reach the repository root; every path
        /// below is built from this.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        private static readonly string PowerShell = Path.Combine(Root, "stubs/Windows/System32/WindowsPowerShell/v1.0/powershell.exe");

        private static string CopyPackage()
        {
            string package = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string built = Path.Combine(Root, "out");
            foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                // Keeps the path relative to out/, so out/Contents/Install.ps1 becomes the same
                // path under the temp folder.
                string copy = package + file.Substring(built.Length);
                // File.Copy does not create folders, so each parent is made first.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return package;
        }

        private static Process Start(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true };
            info.WorkingDirectory = Path.Combine(Root, "stubs", "Windows");
            return Process.Start(info);
        }

        private static int RunLauncher(string package, string option)
        {
            using (Process launcher = Start("mono", "\"" + Path.Combine(package, "Installer (Click).exe") + "\" " + option))
            {
                // Draining stderr before WaitForExit keeps a full pipe from stalling the child and
                // the wait.
                launcher.StandardError.ReadToEnd();
                launcher.WaitForExit();
                return launcher.ExitCode;
            }
        }

        [Fact]
        public void VerifyUnblocksAndRunsTheScriptOnACompletePackage()
        {
            string package = CopyPackage();
            // The test passes only if the launcher removes this entry and exits 0.
            string zone = Path.Combine(package, "Contents", "Install.ps1:Zone.Identifier");
            File.WriteAllText(zone, "[ZoneTransfer]");
            Assert.Equal(0, RunLauncher(package, "/verify"));
            Assert.False(File.Exists(zone));
        }

        [Fact]
        public void SilentFailsWithoutRunningAnUnverifiedScript()
        {
            string package = CopyPackage();
            // A script that would succeed if it ran: the integrity check must refuse it.
            File.WriteAllText(Path.Combine(package, "Contents", "Install.ps1"), "exit 0");
            Assert.Equal(1, RunLauncher(package, "/silent"));
            Directory.Delete(Path.Combine(package, "Contents"), true);
            // A second run shows that a missing Contents folder also gives exit code 1.
            Assert.Equal(1, RunLauncher(package, "/silent"));
        }

        [Fact]
        public void ScriptNamesAMissingPayloadAndFails()
        {
            string contents = Path.Combine(CopyPackage(), "Contents");
            File.Delete(Path.Combine(contents, "obbemex-eagle.ico"));
            using (Process script = Start(PowerShell, "-NoProfile -STA -File \"" + Path.Combine(contents, "Install.ps1") + "\" -ValidatePayloads"))
            {
                // Stderr is read to the end before waiting, for the same pipe reason as in
                // RunLauncher.
                Assert.Contains("obbemex-eagle.ico", script.StandardError.ReadToEnd());
                script.WaitForExit();
                Assert.Equal(1, script.ExitCode);
            }
        }
    }
}
