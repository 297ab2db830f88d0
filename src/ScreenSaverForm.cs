using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OledSafe
{
    /// <summary>
    /// The saver screen: a black field with the clock and date drifting about.
    /// Used full screen (fills the given bounds), or — on /p — as a child of the
    /// Windows screensaver preview box.
    /// </summary>
    class ScreenSaverForm : Form
    {
        const int GWL_STYLE = -16, WS_CHILD = 0x40000000;
        /// <summary>
        /// This holds the screen coordinates of the first cursor report, and int.MinValue in X
        /// means none yet. It is static so that the windows on all screens compare against one
        /// point.
        /// </summary>
        static Point mouseOrigin = new Point(int.MinValue, int.MinValue);

        readonly IntPtr previewParent;
        Timer parentWatch;

        /// <summary>Fires when the user asks to exit (mouse or key).</summary>
        public event EventHandler ExitRequested;

        /// <summary>Clears the saved mouse position, so the next screen to report
        /// the cursor counts as the first one rather than a move.</summary>
        public static void ResetMouseOrigin()
        {
            mouseOrigin = new Point(int.MinValue, int.MinValue);
        }

        public ScreenSaverForm(Rectangle bounds, Settings settings, bool showClock)
            : this(settings, showClock, IntPtr.Zero)
        {
            Bounds = bounds;
            TopMost = true;
        }

        public ScreenSaverForm(IntPtr parent, Settings settings) : this(settings, true, parent) { }

        ScreenSaverForm(Settings settings, bool showClock, IntPtr parent)
        {
            previewParent = parent;
            Text = "OLED Safe";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            KeyPreview = true;
            BackColor = Color.Black;

            // Mouse events go to the control under the cursor. With the clock shown that is the
            // view, which fills the form, so the handlers attach there.
            Control surface = this;
            if (showClock)
            {
                var view = new DriftView();
                view.Dock = DockStyle.Fill;
                // Blanking only runs full screen, not in the preview box.
                view.BlankingEnabled = parent == IntPtr.Zero;
                view.Settings = settings;
                // Only a genuine licence activation removes the watermark.
                view.Watermark = !License.IsLicensed;
                Controls.Add(view);
                surface = view;
            }

            // Outside the preview box the saver exits on the first real mouse
            // move, a mouse click or any key press.
            if (parent == IntPtr.Zero)
            {
                surface.MouseMove += OnMouseMoved;
                surface.MouseDown += (_, __) => RequestExit();
                // KeyPreview, set above, lets the form see keys even while the view holds focus.
                KeyDown += (_, __) => RequestExit();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (previewParent == IntPtr.Zero) return;

            // Re-parent into the preview box and fill it; the handle check
            // below closes this when the preview box goes away.
            SetParent(Handle, previewParent);
            // WS_CHILD makes the window a child of the preview box, so its location is relative to
            // the box's client area.
            SetWindowLong(Handle, GWL_STYLE, GetWindowLong(Handle, GWL_STYLE) | WS_CHILD);
            RECT rect;
            GetClientRect(previewParent, out rect);
            Location = Point.Empty;
            // GetClientRect gives a Left and Top of 0, so Right and Bottom are the size.
            Size = new Size(rect.Right - rect.Left, rect.Bottom - rect.Top);

            parentWatch = new Timer { Interval = 500 };
            // Closing the only form ends Application.Run in Main, which ends the process.
            parentWatch.Tick += (_, __) => { if (!IsWindow(previewParent)) Close(); };
            parentWatch.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && parentWatch != null) parentWatch.Dispose();
            base.Dispose(disposing);
        }

        void OnMouseMoved(object sender, MouseEventArgs e)
        {
            // Cursor.Position is in screen coordinates, unlike e.Location, so positions can be
            // compared across windows on different screens.
            var pos = Cursor.Position;
            // The first report only records the position.
            if (mouseOrigin.X == int.MinValue) { mouseOrigin = pos; return; }
            // Small jitter is ignored — wait for a real move.
            if (Math.Abs(pos.X - mouseOrigin.X) > MouseTolerance ||
                Math.Abs(pos.Y - mouseOrigin.Y) > MouseTolerance)
                RequestExit();
        }

        void RequestExit()
        {
            // The handler is copied to a local so that the null check and the call see the same
            // handler.
            var handler = ExitRequested;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The tolerance is a per-axis distance in pixels. From an origin of (100, 100), a move to
        /// (108, 100) is ignored and one to (109, 100) exits.
        /// </summary>
        const int MouseTolerance = 8;

        [StructLayout(LayoutKind.Sequential)]
        struct RECT { public int Left, Top, Right, Bottom; }

        [DllImport("user32.dll")] static extern IntPtr SetParent(IntPtr child, IntPtr parent);
        [DllImport("user32.dll")] static extern int GetWindowLong(IntPtr hWnd, int index);
        [DllImport("user32.dll")] static extern int SetWindowLong(IntPtr hWnd, int index, int value);
        [DllImport("user32.dll")] static extern bool GetClientRect(IntPtr hWnd, out RECT rect);
        [DllImport("user32.dll")] static extern bool IsWindow(IntPtr hWnd);
    }
}
