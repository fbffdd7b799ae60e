/*
 * Shows a small fixed dialog with a label and a bar as soon as it is constructed, with no close
 * box and no taskbar entry. Callers call Increment with relative steps. Each change rewrites the
 * label from Format with the percent of the bar filled, and calls Application.DoEvents so the
 * dialog repaints while the caller keeps the UI thread busy. CloseForm closes and disposes the
 * form, so a caller needs a new instance to show progress again.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalriTor.Common
{
    /// <summary>
    /// Modeless progress dialog. The label shows Format with {0} = percent done.
    /// </summary>
    public class ProgressForm : Form
    {
        private Label lblText;
        private ProgressBar progressBar;
        private string format;

        public ProgressForm(string format, int maximum, string title)
        {
            this.Text = title;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(360, 70);
            this.lblText = new Label { Location = new Point(12, 9), Size = new Size(336, 20) };
            this.progressBar = new ProgressBar { Location = new Point(12, 34), Size = new Size(336, 23), Minimum = 0 };
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.progressBar);
            this.SetMaximum(maximum);
            this.Format = format;
            this.Show();
            Application.DoEvents();
        }

        public string Format
        {
            get { return this.format; }
            set
            {
                this.format = value;
                this.UpdateText();
            }
        }

        public void SetMaximum(int maximum)
        {
            // A maximum of 0 or less becomes 1, so the division in UpdateText never divides by
            // zero. Setting Value back to 0 restarts progress.
            this.progressBar.Maximum = maximum > 0 ? maximum : 1;
            this.progressBar.Value = 0;
            this.UpdateText();
        }

        public void Increment(int step)
        {
            // Steps are relative: going from 30 to 45 percent is a step of 15. Any overshoot is
            // capped at Maximum.
            this.progressBar.Value = System.Math.Min(this.progressBar.Maximum, this.progressBar.Value + step);
            this.UpdateText();
            Application.DoEvents();
        }

        public void CloseForm()
        {
            this.Close();
            this.Dispose();
        }

        private void UpdateText()
        {
            try
            {
                // Integer division gives the percent: a Value of 45 with a Maximum of 200 shows
                // 22. A null format shows an empty label.
                this.lblText.Text = string.Format(this.format ?? string.Empty, this.progressBar.Value * 100 / this.progressBar.Maximum);
            }
            catch (System.FormatException)
            {
                // A format whose braces are not a valid placeholder is shown literally.
                this.lblText.Text = this.format;
            }
            this.lblText.Refresh();
        }
    }
}
