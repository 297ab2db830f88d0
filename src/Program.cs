/*
 * Entry point that reads the screen saver command line into a mode letter and an optional window
 * handle. It then shows the saver on every monitor, draws a preview inside the given window, or
 * opens the settings dialog. Saver modes ask for per-monitor DPI awareness, falling back to system
 * awareness; the dialog only asks for system awareness. ShowOnAllScreens is public and hands back
 * the forms it created, with one shared flag making its exit callback fire at most once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OledSafe
{
    static class Program
    {
        // DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 — see UsePerMonitorDpi().
        static readonly IntPtr PerMonitorAwareV2 = new IntPtr(-4);

        [DllImport("user32.dll")] static extern bool SetProcessDPIAware();
        [DllImport("user32.dll")] static extern bool SetProcessDpiAwarenessContext(IntPtr value);

        /// <summary>
        /// The mode is read loosely: "/s", "-p 1234" or "/c:1234", with the
        /// window handle either after a colon or as the next argument.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With no arguments these defaults open the settings dialog without an owner.
            string mode = "c";
            IntPtr parent = IntPtr.Zero;
            if (args.Length > 0)
            {
                string arg = args[0].Trim().ToLowerInvariant();
                string handleText = null;
                if (arg.Length >= 2 && (arg[0] == '/' || arg[0] == '-'))
                {
                    // Only the letter after the switch is kept: "/c:1234" gives mode "c" and
                    // handle text "1234", while "-p 1234" is too short for the colon form and
                    // takes the handle from args[1].
                    mode = arg.Substring(1, 1);
                    if (arg.Length > 3 && arg[2] == ':')
                        handleText = arg.Substring(3);
                }
                if (handleText == null && args.Length > 1) handleText = args[1];
                long handle;
                // A missing or unparseable handle leaves parent at zero.
                if (handleText != null && long.TryParse(handleText, out handle))
                    parent = new IntPtr(handle);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            switch (mode)
            {
                case "s":
                    UsePerMonitorDpi();
                    RunScreenSaver();
                    break;
                case "p":
                    // Preview without a usable parent window exits without showing anything.
                    if (parent == IntPtr.Zero) break;
                    UsePerMonitorDpi();
                    Application.Run(new ScreenSaverForm(parent, Settings.Load()));
                    break;
                default:
                    // "c", or a bare double-click: settings dialog.
                    SetProcessDPIAware();
                    using (var form = new SettingsForm())
                    {
                        // With a parent handle the dialog is owned by that window.
                        if (parent != IntPtr.Zero)
                            form.ShowDialog(new OwnerWindow(parent));
                        else
                            form.ShowDialog();
                    }
                    break;
            }
        }

        static void UsePerMonitorDpi()
        {
            try
            {
                // A false result falls through to the older call; the catch covers systems where
                // this export does not exist.
                if (SetProcessDpiAwarenessContext(PerMonitorAwareV2)) return;
            }
            catch (EntryPointNotFoundException) { }   // pre-1703 Windows 10
            SetProcessDPIAware();
        }

        static void RunScreenSaver()
        {
            ShowOnAllScreens(Settings.Load(), () => Application.Exit());
            // No main form is given, so the loop runs until the onExit callback calls
            // Application.Exit.
            Application.Run();
        }

        /// <summary>
        /// Shows the screensaver on every screen. onExit is called once, however
        /// many windows report an exit request — one per screen.
        /// </summary>
        public static List<ScreenSaverForm> ShowOnAllScreens(Settings settings, Action onExit)
        {
            // Reset first so the first cursor position any of the new windows reports becomes the
            // baseline for detecting a move.
            ScreenSaverForm.ResetMouseOrigin();
            var forms = new List<ScreenSaverForm>();
            bool exited = false;
            foreach (var screen in Screen.AllScreens)
            {
                // Screens without the clock still get a black window that exits on input, since
                // that constructor path attaches the same handlers.
                var form = new ScreenSaverForm(screen.Bounds, settings, settings.AllDisplays || screen.Primary);
                form.ExitRequested += (_, __) =>
                {
                    if (exited) return;
                    exited = true;
                    // Undoes the Cursor.Hide below before handing over to the caller.
                    Cursor.Show();
                    onExit();
                };
                forms.Add(form);
                form.Show();
            }
            Cursor.Hide();
            // Activating one window gives it keyboard focus so a key press can reach its KeyDown
            // handler.
            if (forms.Count > 0) forms[0].Activate();
            return forms;
        }

        /// <summary>Owner wrapper for a raw window handle.</summary>
        class OwnerWindow : IWin32Window
        {
            readonly IntPtr handle;
            public OwnerWindow(IntPtr handle) { this.handle = handle; }
            public IntPtr Handle { get { return handle; } }
        }
    }
}
