using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace OledSafe.Tests
{
    public class SettingsFormTests
    {
        public SettingsFormTests() { Registry.CurrentUser.DeleteSubKeyTree(Settings.KeyPath, false); }

        static SettingsForm Edited()
        {
            var form = new SettingsForm();
            form.Show();
            form.chk24Hour.Checked = true;
            form.cboContent.SelectedIndex = 2;
            form.cboBlank.SelectedIndex = 0;
            form.numSize.Value = 42;
            return form;
        }

        [Fact]
        public void OkSavesTheChoicesAndCancelDropsThem()
        {
            using (var form = Edited())
                form.btnCancel.PerformClick();
            Assert.Null(Registry.CurrentUser.OpenSubKey(Settings.KeyPath));

            using (var form = Edited())
            {
                form.btnOk.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            var saved = Settings.Load();
            Assert.True(saved.Use24Hour);
            Assert.Equal(DisplayContent.DateOnly, saved.Content);
            Assert.Equal(0, saved.BlankAfterMinutes);
            Assert.Equal(42, saved.SizePercent);
        }

        [Fact]
        public void PreviewShowsTheUnsavedChoicesAndAKeyEndsIt()
        {
            using (var form = new SettingsForm())
            {
                form.Show();
                form.chkSeconds.Checked = true;
                form.btnPreview.PerformClick();
                var screens = Application.OpenForms.OfType<ScreenSaverForm>().ToList();
                Assert.NotEmpty(screens);
                Assert.True(screens[0].Controls.OfType<DriftView>().Single().Settings.ShowSeconds);
                Assert.Null(Registry.CurrentUser.OpenSubKey(Settings.KeyPath));

                // A key press on the saver window, as Windows Forms delivers it.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(screens[0], new object[] { new KeyEventArgs(Keys.Space) });
                Assert.All(screens, s => Assert.True(s.IsDisposed));
                Assert.False(form.IsDisposed);
            }
        }

        [Fact]
        public void LoadClampsOutOfRangeValuesAndFallsBackOnWrongTypes()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Settings.KeyPath))
            {
                key.SetValue("Content", 7, RegistryValueKind.DWord);
                key.SetValue("BlankAfterMinutes", 45, RegistryValueKind.DWord);
                key.SetValue("SizePercent", 75, RegistryValueKind.DWord);
                key.SetValue("BrightnessPercent", 5, RegistryValueKind.DWord);
                key.SetValue("Use24Hour", "1", RegistryValueKind.String);
                key.SetValue("TextColor", "Transparent", RegistryValueKind.String);
                key.SetValue("FontName", 3, RegistryValueKind.DWord);
            }
            var s = Settings.Load();
            Assert.Equal(DisplayContent.DateOnly, s.Content);
            Assert.Equal(30, s.BlankAfterMinutes);
            Assert.Equal(60, s.SizePercent);
            Assert.Equal(10, s.BrightnessPercent);
            Assert.False(s.Use24Hour);
            Assert.Equal(255, s.TextColor.A);
            Assert.Equal("Bahnschrift Light", s.FontName);
        }
    }
}
