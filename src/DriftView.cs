using System;
using System.Drawing;
using System.Windows.Forms;

namespace OledSafe
{
    /// <summary>
    /// Draws the time and date over black and moves them slowly about, bouncing at the edges,
    /// so that no pixel stays lit in one place for long.
    /// </summary>
    class DriftView : Control
    {
        // Pixels per second for Slow, Medium and Fast, in DriftSpeed order.
        static readonly float[] Speeds = { 4f, 12f, 30f };
        // The date's height as a share of the clock's, in DateSize order.
        static readonly float[] DateScales = { 0.25f, 0.35f, 0.5f };
        const int TickMs = 50;

        public Settings Settings;
        public bool BlankingEnabled;
        public bool Watermark;

        readonly Timer timer = new Timer { Interval = TickMs };
        readonly DateTime started = DateTime.Now;
        PointF position = new PointF(40, 40);
        float directionX = 0.8f, directionY = 0.6f;
        SizeF block;

        public DriftView()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Black;
            timer.Tick += (_, __) => Step();
            timer.Start();
        }

        void Step()
        {
            float step = Speeds[(int)Settings.Speed] * TickMs / 1000f;
            position.X = Bounce(position.X, ref directionX, step, Width - block.Width);
            position.Y = Bounce(position.Y, ref directionY, step, Height - block.Height);
            Invalidate();
        }

        /// <summary>Moves one axis by a step and turns back at either edge of 0..max.</summary>
        internal static float Bounce(float at, ref float direction, float step, float max)
        {
            at += direction * step;
            if (at < 0 || at > max)
            {
                direction = -direction;
                at = Math.Max(0, Math.Min(at, max));
            }
            return at;
        }

        internal static string TimeText(Settings s, DateTime now)
        {
            string format = s.Use24Hour ? "HH:mm" : "h:mm";
            if (s.ShowSeconds) format += ":ss";
            if (!s.Use24Hour && s.ShowAmPm) format += " tt";
            return now.ToString(format);
        }

        internal static string DateText(Settings s, DateTime now)
        {
            return now.ToString(s.ShowYear ? "dddd d MMMM yyyy" : "dddd d MMMM");
        }

        /// <summary>True once BlankAfterMinutes have passed since the view started, when
        /// blanking is enabled and the setting is not 0 (never).</summary>
        internal bool IsBlank(DateTime now)
        {
            return BlankingEnabled && Settings.BlankAfterMinutes > 0 &&
                   now - started >= TimeSpan.FromMinutes(Settings.BlankAfterMinutes);
        }

        internal Color TextColour(DateTime now)
        {
            int b = Settings.BrightnessPercent;
            if (!Settings.CycleColours)
            {
                Color c = Settings.TextColor;
                return Color.FromArgb(c.R * b / 100, c.G * b / 100, c.B * b / 100);
            }
            // The hue turns one degree a second at full saturation, and the value is the brightness.
            double hue = (now - started).TotalSeconds % 360 / 60;
            int top = 255 * b / 100, rise = (int)(top * (1 - Math.Abs(hue % 2 - 1)));
            switch ((int)hue)
            {
                case 0: return Color.FromArgb(top, rise, 0);
                case 1: return Color.FromArgb(rise, top, 0);
                case 2: return Color.FromArgb(0, top, rise);
                case 3: return Color.FromArgb(0, rise, top);
                case 4: return Color.FromArgb(rise, 0, top);
                default: return Color.FromArgb(top, 0, rise);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DateTime now = DateTime.Now;
            if (IsBlank(now) || Width <= 0 || Height <= 0) return;
            var g = e.Graphics;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            bool showTime = Settings.Content != DisplayContent.DateOnly;
            bool showDate = Settings.Content != DisplayContent.ClockOnly;
            string time = showTime ? TimeText(Settings, now) : "";
            string date = showDate ? DateText(Settings, now) : "";
            float clockHeight = Height * Settings.SizePercent / 100f;
            float dateScale = DateScales[(int)Settings.DateSize];
            using (var font = new Font(Settings.FontName, clockHeight, GraphicsUnit.Pixel))
            {
                // Text wider than the view is made smaller, so that all of it stays in view.
                float widest = Math.Max(g.MeasureString(time, font).Width, g.MeasureString(date, font).Width * dateScale);
                if (widest > Width) clockHeight *= Width / widest;
            }
            using (var clockFont = new Font(Settings.FontName, clockHeight, GraphicsUnit.Pixel))
            using (var dateFont = new Font(Settings.FontName, clockHeight * dateScale, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(TextColour(now)))
            {
                SizeF timeSize = showTime ? g.MeasureString(time, clockFont) : SizeF.Empty;
                SizeF dateSize = showDate ? g.MeasureString(date, dateFont) : SizeF.Empty;
                block = new SizeF(Math.Max(timeSize.Width, dateSize.Width), timeSize.Height + dateSize.Height);

                // Both lines are centred in the block.
                g.DrawString(time, clockFont, brush, position.X + (block.Width - timeSize.Width) / 2, position.Y);
                g.DrawString(date, dateFont, brush, position.X + (block.Width - dateSize.Width) / 2,
                             position.Y + timeSize.Height);
            }

            if (Watermark)
                using (var font = new Font(Font.FontFamily, 9f))
                using (var brush = new SolidBrush(Color.FromArgb(70, 70, 70)))
                {
                    const string note = "Unlicensed copy";
                    SizeF size = g.MeasureString(note, font);
                    g.DrawString(note, font, brush, Width - size.Width - 8, Height - size.Height - 8);
                }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
