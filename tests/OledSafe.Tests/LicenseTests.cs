using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OledSafe.Tests
{
    // These run against the licence stand-in that ./run.sh test starts (stubs/licence).
    public class LicenseTests
    {
        [Fact]
        public void RefusedKeyShowsTheServiceErrorAndTheDialogStays()
        {
            using (var form = new LicenseForm())
            {
                form.Show();
                var controls = form.Controls[0].Controls;
                controls.OfType<TextBox>().Single().Text = "ABCD-1234";
                var status = controls.OfType<Label>().Last();
                form.AcceptButton.PerformClick();
                for (int i = 0; i < 100 && status.Text == "Activating…"; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Application.DoEvents();
                Assert.Equal("license_key not found.", status.Text);
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.False(License.IsLicensed);
            }
        }

        [Fact]
        public void UnreachableServiceGivesTheFailureMessage()
        {
            const string variable = "OLEDSAFE_LICENSE_API";
            string api = Environment.GetEnvironmentVariable(variable);
            Environment.SetEnvironmentVariable(variable, "http://127.0.0.1:1/");
            try
            {
                Assert.False(string.IsNullOrEmpty(License.Activate("ABCD-1234")));
                Assert.False(License.IsLicensed);
            }
            finally { Environment.SetEnvironmentVariable(variable, api); }
        }
    }
}
