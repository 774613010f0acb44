/*
 * Runs a bundled PowerShell setup script only after checking it. Main accepts at most one switch
 * and finds Contents/Install.ps1 beside the executable. It compares the script's SHA-256 digest
 * with a fixed value and deletes the script's Zone.Identifier stream. It then starts the script in
 * the chosen mode and returns the script's exit code. Any exception returns 1 and shows a message
 * box unless running silently.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

internal class InstallerLauncher {
    private const string ExpectedScriptHash = "6894300edd8fc8c09c9338b46e16fb1727f21d4d7fa6c4d40d005a1f663540b4";

    [DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
    private static extern bool DeleteFile(string path);

    [STAThread]
    private static int Main(string[] args) {
        // Exactly one argument picks the mode: "/verify" passes -ValidatePayloads, "/silent"
        // passes -Silent, and no argument passes -Gui.
        bool validateOnly = args.Length == 1 && args[0] == "/verify";
        bool silent = args.Length == 1 && args[0] == "/silent";
        try {
            // Two arguments, or one unknown switch such as "/help", end here with exit code 1.
            if (args.Length > 0 && !validateOnly && !silent) throw new Exception("Supported options: /silent or /verify.");
            string root = AppDomain.CurrentDomain.BaseDirectory;
            string script = Path.Combine(root, "Contents", "Install.ps1");
            if (!File.Exists(script)) throw new Exception("Extract the entire ZIP first. Keep Installer (Click) beside the Contents folder.");
            string hash;
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(script))
                hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            if (!string.Equals(hash, ExpectedScriptHash, StringComparison.OrdinalIgnoreCase)) throw new Exception("An installer file failed integrity verification. Download a fresh copy from OBBEMEX Access.");

            if (!DeleteFile(script + ":Zone.Identifier")) {
                int lastError = Marshal.GetLastWin32Error();
                // Errors 2 (file not found) and 3 (path not found) mean there was no zone stream
                // to remove, so they are treated as success.
                if (lastError != 2 && lastError != 3) throw new Exception("Windows could not unblock the verified setup file. Error " + lastError + ".");
            }
            string powershell = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "WindowsPowerShell", "v1.0", "powershell.exe");
            var info = new ProcessStartInfo(powershell, "-NoProfile -STA -File \"" + script + "\" " + (validateOnly ? "-ValidatePayloads" : (silent ? "-Silent" : "-Gui")));
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WorkingDirectory = Path.GetDirectoryName(script);
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info)) {
                // Reading stderr to the end before WaitForExit keeps the child process from
                // stalling on a full pipe buffer.
                string stderr = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0 && !silent) MessageBox.Show("Setup could not finish.\n\n" + stderr + "\n\nOBBEMEX Support: (555) 010-0199", "OBBEMEX Support Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return process.ExitCode;
            }
        } catch (Exception ex) {
            // silent is set before the try block, so it is valid here even when the failure is a
            // bad argument.
            if (!silent) MessageBox.Show(ex.Message, "OBBEMEX Support Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }
}
