using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the registry and WinForms, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OledSafe.Tests
{
    public class DriftViewTests
    {
        [Fact]
        public void SaverScreenDrawsTheTimeInTheSetColourWithAWatermark()
        {
            var settings = new Settings { TextColor = Color.Red, BrightnessPercent = 100, SizePercent = 60 };
            using (var form = new ScreenSaverForm(new Rectangle(0, 0, 400, 300), settings, true))
            {
                form.Show();
                var view = form.Controls.OfType<DriftView>().Single();
                using (var bitmap = new Bitmap(view.Width, view.Height))
                {
                    view.DrawToBitmap(bitmap, view.ClientRectangle);
                    int red = 0;
                    for (int x = 0; x < bitmap.Width; x++)
                        for (int y = 0; y < bitmap.Height; y++)
                        {
                            Color c = bitmap.GetPixel(x, y);
                            if (c.R > 200 && c.G < 60 && c.B < 60) red++;
                        }
                    Assert.True(red > 500, red + " red pixels");
                }
                Assert.True(view.Watermark);
            }
        }

        [Fact]
        public void TimeAndDateTextFollowTheOptions()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            var at = new DateTime(2026, 12, 13, 14, 5, 9);
            Assert.Equal("14:05:09", DriftView.TimeText(new Settings { Use24Hour = true, ShowSeconds = true, ShowAmPm = true }, at));
            Assert.Equal("2:05 PM", DriftView.TimeText(new Settings { ShowAmPm = true }, at));
            Assert.Equal("2:05", DriftView.TimeText(new Settings(), at));
            Assert.Equal("Sunday 13 December 2026", DriftView.DateText(new Settings { ShowYear = true }, at));
            Assert.Equal("Sunday 13 December", DriftView.DateText(new Settings(), at));
        }

        [Fact]
        public void BlanksOnlyWhenEnabledAfterTheSetMinutes()
        {
            using (var view = new DriftView { Settings = new Settings { BlankAfterMinutes = 10 }, BlankingEnabled = true })
            {
                Assert.False(view.IsBlank(DateTime.Now.AddMinutes(9)));
                Assert.True(view.IsBlank(DateTime.Now.AddMinutes(11)));
                view.Settings.BlankAfterMinutes = 0;
                Assert.False(view.IsBlank(DateTime.Now.AddDays(1)));
                view.Settings.BlankAfterMinutes = 10;
                view.BlankingEnabled = false;
                Assert.False(view.IsBlank(DateTime.Now.AddDays(1)));
            }
        }

        [Fact]
        public void DriftTurnsBackAtEitherEdge()
        {
            float direction = 1;
            Assert.Equal(7f, DriftView.Bounce(5, ref direction, 2, 10));
            Assert.Equal(10f, DriftView.Bounce(9, ref direction, 2, 10));
            Assert.Equal(-1f, direction);
            Assert.Equal(0f, DriftView.Bounce(1, ref direction, 2, 10));
            Assert.Equal(1f, direction);
        }

        [Fact]
        public void PreviewBoxTakesTheWindowSizeAndClosesWithIt()
        {
            var box = new Form { ClientSize = new Size(320, 200) };
            box.Show();
            using (var preview = new ScreenSaverForm(box.Handle, new Settings()))
            {
                preview.Show();
                // Under Mono a form's handle is its outer X window, the size of the whole form.
                Assert.Equal(box.Size, preview.Size);
                box.Dispose();
                for (int i = 0; i < 40 && !preview.IsDisposed; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
                Assert.True(preview.IsDisposed);
            }
        }
    }
}
