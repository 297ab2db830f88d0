/*
 * Modal dialog that takes a licence key and passes it to License.Activate on a thread-pool thread,
 * closing with DialogResult.OK when that call returns null. While the call runs, the text box and
 * the Activate button are disabled and a wait cursor is shown. A non-null result is shown in red
 * under the box and the controls are re-enabled for another try. Cancel or Escape closes the
 * dialog with DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace OledSafe
{
    // Asks for and checks the Lemon Squeezy licence key. It stays open while the
    // key is being verified.
    class LicenseForm : Form
    {
        readonly TextBox txtKey;
        /// <summary>
        /// Shows progress in grey and errors in red; the colour is set again on each use because
        /// the same label serves both.
        /// </summary>
        readonly Label lblStatus;
        readonly Button btnActivate, btnCancel;

        public LicenseForm()
        {
            // Layout stays suspended until ResumeLayout(true) below, so the auto-sized form
            // measures itself once with every control in place.
            SuspendLayout();
            AutoScaleDimensions = new SizeF(7f, 15f);
            Text = "Enter licence key";
            AutoScaleMode = AutoScaleMode.Font;
            Font = new Font("Segoe UI", 9f);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            var intro = new Label {
                Text = "Paste the licence key from your Lemon Squeezy receipt email.",
                AutoSize = true, Margin = new Padding(3, 3, 3, 8)
            };
            // Same width as the status label's MaximumSize, so long error text wraps under the box
            // instead of widening the dialog.
            txtKey = new TextBox { Width = 380, Margin = new Padding(3, 0, 3, 6) };
            lblStatus = new Label {
                AutoSize = true, MaximumSize = new Size(380, 0),
                ForeColor = Color.Firebrick, Margin = new Padding(3, 0, 3, 6)
            };
            btnActivate = new Button { Text = "Activate", AutoSize = true, MinimumSize = new Size(88, 0) };
            // Only Cancel carries a DialogResult; Activate has none, so clicking it never closes
            // the form by itself.
            btnCancel = new Button { Text = "Cancel", AutoSize = true, MinimumSize = new Size(88, 0),
                                     DialogResult = DialogResult.Cancel };
            AcceptButton = btnActivate;
            CancelButton = btnCancel;

            var buttons = new FlowLayoutPanel {
                FlowDirection = FlowDirection.RightToLeft, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill, Margin = new Padding(0, 4, 0, 0)
            };
            // Right-to-left flow puts the first control added at the far right, so Cancel ends up
            // to the right of Activate.
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnActivate);

            Controls.Add(new FlowLayoutPanel {
                FlowDirection = FlowDirection.TopDown, WrapContents = false,
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Controls = { intro, txtKey, lblStatus, buttons }
            });
            ResumeLayout(true);

            btnActivate.Click += (_, __) => ActivateKey();
        }

        // Validation can block for several seconds, so it runs on a worker thread; the
        // shared state is only ever touched back on the UI thread via BeginInvoke.
        void ActivateKey()
        {
            // Read on the UI thread before queuing, since the worker must not touch controls.
            var key = txtKey.Text;
            SetBusy(true);
            lblStatus.ForeColor = SystemColors.GrayText;
            lblStatus.Text = "Activating…";
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string error = License.Activate(key);
                // The dialog may have been closed while activation ran.
                if (IsDisposed) return;
                try
                {
                    // BeginInvoke throws InvalidOperationException if the window handle is gone by
                    // now; the catch below drops the result in that case.
                    BeginInvoke((MethodInvoker)(() =>
                    {
                        if (error == null)
                        {
                            // Setting DialogResult closes the modal form, so the busy state is
                            // left as it is.
                            DialogResult = DialogResult.OK;
                            return;
                        }
                        SetBusy(false);
                        lblStatus.ForeColor = Color.Firebrick;
                        lblStatus.Text = error;
                        txtKey.Focus();
                    }));
                }
                catch (InvalidOperationException) { }
            });
        }

        void SetBusy(bool busy)
        {
            txtKey.Enabled = !busy;
            btnActivate.Enabled = !busy;
            UseWaitCursor = busy;
        }
    }
}
