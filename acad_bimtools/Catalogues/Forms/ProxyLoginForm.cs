/*
 * Builds, in code, a fixed-size modal dialog that shows an address and collects a user name, a
 * password and a remember choice. The constructor places every control at absolute pixel positions
 * inside a 360 by 170 client area. The OK and Cancel buttons carry DialogResult values, and
 * AcceptButton and CancelButton map Enter and Escape to them. The three read-only properties
 * return the live control values, so callers read them after ShowDialog returns. All label texts
 * except OK come from LocalizationManager.
 */
using System.Drawing;
using System.Windows.Forms;
using MelroBex;

namespace Catalogues.Forms
{
    /// <summary>
    /// Asks for the user name and password of the given (proxy) address; OK or Cancel.
    /// </summary>
    public class ProxyLoginForm : Form
    {
        private TextBox txtUsername;
        private TextBox txtPassword;
        private CheckBox chbRemember;

        public ProxyLoginForm(string address)
        {
            this.Text = "SolveRia Tools | " + address;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(360, 170);

            Label lblAddress = new Label { Location = new Point(12, 12), Size = new Size(336, 20), Text = address };
            Label lblUsername = new Label { Location = new Point(12, 42), Size = new Size(100, 20), Text = LocalizationManager.GetString("Username") };
            Label lblPassword = new Label { Location = new Point(12, 72), Size = new Size(100, 20), Text = LocalizationManager.GetString("Password") };
            this.txtUsername = new TextBox { Name = "txtUsername", Location = new Point(120, 40), Size = new Size(228, 20) };
            // UseSystemPasswordChar only masks the characters on screen, and Password still
            // returns the typed text unchanged.
            this.txtPassword = new TextBox { Name = "txtPassword", Location = new Point(120, 70), Size = new Size(228, 20), UseSystemPasswordChar = true };
            this.chbRemember = new CheckBox { Name = "chbRemember", Location = new Point(120, 98), Size = new Size(228, 20), Text = LocalizationManager.GetString("Remember") };
            // A button with a DialogResult closes a modal dialog with that result when clicked, so
            // no click handler is needed.
            Button btnOk = new Button { Location = new Point(192, 130), Size = new Size(75, 28), Text = "OK", DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Location = new Point(273, 130), Size = new Size(75, 28), Text = LocalizationManager.GetString("BtnCancel"), DialogResult = DialogResult.Cancel };
            this.Controls.AddRange(new Control[] { lblAddress, lblUsername, lblPassword, this.txtUsername, this.txtPassword, this.chbRemember, btnOk, btnCancel });
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        public string Username
        {
            get { return this.txtUsername.Text; }
        }

        public string Password
        {
            get { return this.txtPassword.Text; }
        }

        /// <summary>
        /// Reads the check box at the moment of the call, and the form keeps no separate copy of
        /// the choice.
        /// </summary>
        public bool Rememeber
        {
            get { return this.chbRemember.Checked; }
        }
    }
}
