/*
 * Loads SupportContext from the "OBBEMEX Support" assembly and reaches its private BuildReport
 * method and menu field by reflection, so renaming either breaks these tests. Tool is a file
 * beside the test binaries that the tests create and delete, both to flip the report between
 * Present and Missing and to give the menu item a script to launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OBBEMEX.Tests
{
    /// <summary>
    /// Drives the tray program's own code in this process, whose folder holds "OBBEMEX Support.exe"
    /// and the Netapi32 stand-in. Paths that open a modal dialog are not driven.
    /// </summary>
    public class TrayTests
    {
        /// <summary>
        /// Passing true makes a missing type throw at type load instead of leaving Context null.
        /// </summary>
        private static readonly Type Context = Type.GetType("OBBEMEX.Support.SupportContext, OBBEMEX Support", true);
        private static readonly string Tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Remote Support (Code).exe");

        private static string Report()
        {
            // Static and parameterless, so both the target and the argument array are null.
            return (string)Context.GetMethod("BuildReport", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void ReportFollowsWhatIsOnTheMachine()
        {
            // An empty file is enough for the Present line.
            File.WriteAllText(Tool, "");
            Assert.Contains("Remote Support (Code): Present", Report());
            File.Delete(Tool);
            string report = Report();
            Assert.Contains("Remote Support (Code): Missing", report);
            // No "supportuser" account exists here, so the Netapi32 stand-in reports user-not-found.
            Assert.Contains("OBBEMEX support account: Missing", report);
            // Labels ending in ": " check only that the line exists, since their values depend on
            // the machine.
            foreach (string line in new[] { "Device: " + Environment.MachineName, "Windows: ", "Splashtop service registration: ", "Login startup configuration: Missing", "Tray app: Running", "Public desktop shortcut: Missing", "Action1 service registration: ", "Support: " })
                Assert.Contains(line, report);
        }

        [Fact]
        public void RemoteSupportItemStartsTheToolBesideTheExe()
        {
            string started = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(Tool, "#!/bin/sh\ntouch '" + started + "'\n");
            // Without the execute bit the script could not be started.
            Process.Start("chmod", "+x \"" + Tool + "\"").WaitForExit();
            try
            {
                using (var context = (ApplicationContext)Activator.CreateInstance(Context))
                {
                    var menu = (ContextMenuStrip)Context.GetField("menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
                    menu.Items.Cast<ToolStripItem>().Single(item => item.Text == "Remote Support (Code)").PerformClick();
                }
                // Launching is asynchronous, so this polls up to 100 times at 100 ms, about ten
                // seconds.
                for (int wait = 0; wait < 100 && !File.Exists(started); wait++) Thread.Sleep(100);
                Assert.True(File.Exists(started));
            }
            finally
            {
                // Removing Tool leaves later Report calls seeing it as Missing.
                File.Delete(Tool);
            }
        }
    }
}
