/*
 * Starts the tray application at most once per user session: a named mutex gates startup, and a
 * second launch exits while the first runs the message loop.
 */
using System;
using System.Windows.Forms;

namespace OBBEMEX.Support
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            bool created;
            // The mutex stays held until Run returns, so the name is claimed for the tray's whole
            // lifetime; created is false when another process already owns it.
            using (new System.Threading.Mutex(true, "Local\\OBBEMEX.Support.Tray", out created))
            {
                if (!created) return;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                using (var context = new SupportContext())
                    Application.Run(context);
            }
        }
    }
}
