/*
 * Runs a notification-area icon whose menu opens web pages, mail and phone links, a bundled
 * remote-support executable, and a read-only details dialog. Link and program entries go through
 * Launch, which hands the target to the Windows shell and offers to copy it to the clipboard if
 * the shell fails. The dialog shows a text report built fresh each time from registry lookups, a
 * local account query and file checks, each reduced to a short status word. The context owns the
 * icon, menu and tray entry and releases them in Dispose, which the using block in Main triggers
 * after the message loop ends.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;

namespace OBBEMEX.Support
{
    internal sealed class SupportContext : ApplicationContext
    {
        private readonly NotifyIcon tray;
        private readonly Icon icon;
        private readonly ContextMenuStrip menu = new ContextMenuStrip();

        public SupportContext()
        {
            // Loaded once because the tray entry and every details dialog share this one instance;
            // Dispose releases it.
            icon = LoadIcon();
            // Disabled items serve as non-clickable header lines at the top of the menu.
            menu.Items.Add(new ToolStripMenuItem("OBBEMEX USA Inc · Support") { Enabled = false });
            menu.Items.Add(new ToolStripMenuItem("Office hours: 9 AM–5 PM MST") { Enabled = false });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("OBBEMEX Access", null, (o, e) => Launch("https://access.helpdesk.example"));
            menu.Items.Add("Remote Support (Code)", null, (o, e) => OpenSupport());
            // The doubled ampersand shows a literal & instead of marking a mnemonic key.
            menu.Items.Add("Support Details && Health Check…", null, (o, e) => ShowDetails());
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Email Support", null, (o, e) => Launch("mailto:support@helpdesk.example"));
            menu.Items.Add("Call (555) 555-0100", null, (o, e) => Launch("tel:+15555550100"));
            menu.Items.Add(new ToolStripSeparator());
            var websites = new ToolStripMenuItem("OBBEMEX Websites");
            websites.DropDownItems.Add("Visit OBBEMEX HQ", null, (o, e) => Launch("https://helpdesk.example"));
            websites.DropDownItems.Add("Visit OBBEMEX eStore", null, (o, e) => Launch("https://estore.helpdesk.example/"));
            websites.DropDownItems.Add("Visit OBBEMEX Status", null, (o, e) => Launch("https://status.helpdesk.example/"));
            websites.DropDownItems.Add("Visit OBBEMEX Tools", null, (o, e) => Launch("https://tools.helpdesk.example/"));
            menu.Items.Add(websites);

            tray = new NotifyIcon();
            tray.Icon = icon;
            tray.Text = "OBBEMEX Support";
            tray.ContextMenuStrip = menu;
            tray.Visible = true;
            tray.MouseClick += (sender, e) =>
            {
                // Only the left button is handled here because a right click already shows the
                // ContextMenuStrip assigned above.
                if (e.Button == MouseButtons.Left) menu.Show(Cursor.Position);
            };
        }

        /// <summary>
        /// Falls back in three steps: an .ico file beside the executable, the icon embedded in the
        /// executable, then a copy of the stock application icon. An unreadable or invalid icon
        /// file drops to the next step instead of stopping startup. Cloning gives the caller its
        /// own Icon, so Dispose can release it without touching the shared system icon.
        /// </summary>
        private static Icon LoadIcon()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "obbemex-eagle.ico");
            try
            {
                if (File.Exists(path)) return new Icon(path);
            }
            catch (ArgumentException) { }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            try
            {
                return Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch (ArgumentException) { }
            return (Icon)SystemIcons.Application.Clone();
        }

        /// <summary>
        /// Level 0 requests only the account name; the buffer the call fills must be released with
        /// NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetUserGetInfo(string servername, string username, int level, out IntPtr buffer);

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Queries the fixed account name on the local machine (null server name). The not-found
        /// code maps to Missing, success to Present, and any other code to Unable to read. The
        /// finally block frees the buffer on every return path once the call has filled it.
        /// </summary>
        private static string AccountPresence()
        {
            const int NERR_Success = 0;
            const int NERR_UserNotFound = 2221;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int result = NetUserGetInfo(null, "supportuser", 0, out buffer);
                if (result == NERR_UserNotFound) return "Missing";
                return result == NERR_Success ? "Present" : "Unable to read";
            }
            finally
            {
                if (buffer != IntPtr.Zero) NetApiBufferFree(buffer);
            }
        }

        /// <summary>
        /// Uses the 64-bit registry view so a 32-bit process reads the same HKLM keys as a 64-bit
        /// one rather than redirected ones. With a null valueName only the key must exist;
        /// otherwise the named value must also be set, so a Run key without that value yields
        /// Missing. Read failures become Unable to read, so one failed check cannot abort the
        /// report.
        /// </summary>
        private static string RegistryPresence(string path, string valueName)
        {
            try
            {
                using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = root.OpenSubKey(path))
                {
                    return key != null && (valueName == null || key.GetValue(valueName) != null)
                        ? "Present" : "Missing";
                }
            }
            catch (SecurityException) { return "Unable to read"; }
            catch (UnauthorizedAccessException) { return "Unable to read"; }
            catch (IOException) { return "Unable to read"; }
        }

        private static string WindowsBuild()
        {
            try
            {
                using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey version = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    // A missing key gives Unknown, while a key without CurrentBuildNumber falls to
                    // the default and gives build Unknown.
                    return version == null ? "Unknown" : "build " + Convert.ToString(version.GetValue("CurrentBuildNumber", "Unknown"));
                }
            }
            catch (SecurityException) { return "Unable to read"; }
            catch (UnauthorizedAccessException) { return "Unable to read"; }
            catch (IOException) { return "Unable to read"; }
        }

        /// <summary>
        /// Collects every check into one plain-text report; the same string is shown in the dialog
        /// and is what Copy Details puts on the clipboard. The tray line is fixed at Running
        /// because only this running process can build the report.
        /// </summary>
        private static string BuildReport()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string publicDesktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            var report = new StringBuilder();
            report.AppendLine("OBBEMEX Support");
            report.AppendLine("Device: " + Environment.MachineName);
            report.AppendLine("Windows: " + WindowsBuild());
            report.AppendLine();
            report.AppendLine("Local installation checks");
            report.AppendLine("OBBEMEX support account: " + AccountPresence());
            report.AppendLine("Splashtop service registration: " + RegistryPresence(@"SYSTEM\CurrentControlSet\Services\SplashtopRemoteService", null));
            // Same path that OpenSupport launches, so Missing here matches the unavailable message
            // shown from the menu.
            report.AppendLine("Remote Support (Code): " + (File.Exists(Path.Combine(baseDir, "Remote Support (Code).exe")) ? "Present" : "Missing"));
            report.AppendLine("Login startup configuration: " + RegistryPresence(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "OBBEMEX Support"));
            report.AppendLine("Tray app: Running");
            // An empty folder path is treated as Missing before any file lookup is attempted.
            report.AppendLine("Public desktop shortcut: " + (publicDesktop.Length > 0 && File.Exists(Path.Combine(publicDesktop, "OBBEMEX Access.url")) ? "Present" : "Missing"));
            report.AppendLine("Action1 service registration: " + RegistryPresence(@"SYSTEM\CurrentControlSet\Services\A1Agent", null));
            report.AppendLine();
            report.AppendLine("These checks confirm local presence only. They do not test administrator privileges, passwords, service health, remote connectivity, device enrollment, or startup after a restart.");
            report.AppendLine();
            report.AppendLine("Support: support@helpdesk.example · (555) 555-0100");
            report.AppendLine("Office hours: 9 AM–5 PM MST");
            return report.ToString();
        }

        /// <summary>
        /// Shows the dialog modally, so the menu handler blocks until it closes; the using blocks
        /// then dispose the font and every control. The report is built once before the form opens
        /// and is not refreshed while it stays open.
        /// </summary>
        private void ShowDetails()
        {
            string report = BuildReport();
            using (var font = new Font("Segoe UI", 10F))
            using (var form = new Form())
            using (var details = new TextBox())
            using (var footer = new FlowLayoutPanel())
            using (var done = new Button())
            using (var copy = new Button())
            {
                form.Text = "OBBEMEX Support Details";
                form.Icon = icon;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Size = new Size(630, 540);
                form.MinimumSize = new Size(460, 360);
                form.MaximizeBox = false;
                form.BackColor = Color.White;
                form.Padding = new Padding(18);

                details.Multiline = true;
                details.ReadOnly = true;
                details.ScrollBars = ScrollBars.Vertical;
                details.Dock = DockStyle.Fill;
                details.Text = report;
                details.BackColor = Color.White;
                details.Font = font;
                details.BorderStyle = BorderStyle.None;

                footer.Dock = DockStyle.Bottom;
                footer.Height = 48;
                // Right-to-left flow places the first added control, Done, at the far right with
                // Copy Details to its left.
                footer.FlowDirection = FlowDirection.RightToLeft;

                done.Text = "Done";
                done.DialogResult = DialogResult.OK;
                done.Size = new Size(100, 36);
                copy.Text = "Copy Details";
                copy.Size = new Size(120, 36);
                copy.Click += (o, e) =>
                {
                    try
                    {
                        // Another process can hold the clipboard, which raises ExternalException;
                        // the button text changes only after a successful copy.
                        Clipboard.SetText(report);
                        copy.Text = "Copied";
                    }
                    catch (ExternalException)
                    {
                        MessageBox.Show("The clipboard is busy. Please try again.", "OBBEMEX Support");
                    }
                };

                footer.Controls.Add(done);
                footer.Controls.Add(copy);
                // Adding the Fill control before the Bottom one lets the footer claim its strip
                // first, so the text box fills only the remaining space rather than running under
                // the buttons.
                form.Controls.Add(details);
                form.Controls.Add(footer);
                form.AcceptButton = done;
                // Done serves as both accept and cancel button, so Enter and Escape both close the
                // dialog.
                form.CancelButton = done;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Checks for the executable first so a missing file gets a repair message rather than the
        /// generic prompt from ShowFailure.
        /// </summary>
        private static void OpenSupport()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Remote Support (Code).exe");
            if (!File.Exists(path))
            {
                MessageBox.Show("Please contact OBBEMEX through OBBEMEX Access to repair this installation.", "Remote Support is unavailable", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            Launch(path);
        }

        private static void Launch(string target)
        {
            try
            {
                // UseShellExecute lets the shell resolve URLs, mailto and tel targets through
                // their registered handlers as well as start executables; a missing handler or
                // failed start lands in the catch blocks.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true });
            }
            catch (Win32Exception) { ShowFailure(target); }
            catch (InvalidOperationException) { ShowFailure(target); }
        }

        private static void ShowFailure(string target)
        {
            // Offers the target itself on the clipboard, so the user can still open it by hand.
            if (MessageBox.Show("Windows could not open this item:\r\n" + target + "\r\n\r\nCopy the link or path?", "OBBEMEX Support", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                try { Clipboard.SetText(target); }
                catch (ExternalException) { MessageBox.Show("The clipboard is busy. Please try again.", "OBBEMEX Support"); }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Hiding before disposing removes the icon from the notification area at once; the
                // shared icon is released last, after the tray and menu no longer use it.
                tray.Visible = false;
                tray.Dispose();
                menu.Dispose();
                icon.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
