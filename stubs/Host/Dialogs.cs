// Stand-in for the CAD host (not rebuilt): the user's part in modal dialogs; one input line answers the open dialog.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NordaRia.Internal;

namespace NordaRiaHost
{
    /// <summary>
    /// A modal dialog prints its visible controls and reads one line: "Name=value;...;Button", where Button is a button's
    /// name or text (or OK / Cancel); an empty line cancels.
    /// </summary>
    internal static class Dialogs
    {
        private static readonly List<Form> answering = new List<Form>();

        /// <summary>A modal dialog open and not yet being answered, marked as being answered; null when none.</summary>
        internal static Form Next()
        {
            if (HostConsole.Reading > 0)
                return null;
            Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !answering.Contains(f));
            if (form != null)
                answering.Add(form);
            return form;
        }

        internal static void Answer(Form form)
        {
            try
            {
                HostConsole.Write(Describe(form));
                string line = HostConsole.ReadLine();
                if (string.IsNullOrWhiteSpace(line))
                {
                    form.DialogResult = DialogResult.Cancel;
                    return;
                }
                foreach (string item in line.Split(';').Select(i => i.Trim()).Where(i => i.Length > 0))
                {
                    int eq = item.IndexOf('=');
                    if (eq > 0)
                        SetValue(form, item.Substring(0, eq).Trim(), item.Substring(eq + 1));
                    else
                        Press(form, item);
                }
            }
            finally
            {
                answering.Remove(form);
            }
        }

        private static string Describe(Form form)
        {
            StringBuilder text = new StringBuilder("\nDialog \"" + form.Text + "\"");
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (message != null)
                text.Append(": " + message.GetValue(form));
            foreach (Control c in All(form).Where(c => c.Visible))
            {
                if (c is Button)
                    text.Append("\n  [" + (c.Name.Length > 0 ? c.Name : c.Text) + "] " + c.Text);
                else if (c.Name.Length > 0 && (c is TextBoxBase || c is ComboBox || c is ListBox || c is NumericUpDown))
                    text.Append("\n  " + c.Name + "=" + c.Text);
                else if (c.Name.Length > 0 && (c is CheckBox || c is RadioButton))
                    text.Append("\n  " + c.Name + "=" + (((c as CheckBox)?.Checked ?? ((RadioButton)c).Checked) ? "1" : "0") + "  (" + c.Text + ")");
            }
            return text.Append("\nAnswer (Name=value;...;Button): ").ToString();
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c))
                    yield return child;
            }
        }

        private static void SetValue(Form form, string name, string value)
        {
            Control c = form.Controls.Find(name, true).FirstOrDefault(f => f.Visible);
            bool on = value.Trim() == "1" || value.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
            if (c == null)
                HostConsole.Write("No control " + name + ".\n");
            else if (c is CheckBox)
                ((CheckBox)c).Checked = on;
            else if (c is RadioButton)
                ((RadioButton)c).Checked = on;
            else if (c is NumericUpDown)
                ((NumericUpDown)c).Value = decimal.Parse(value, CultureInfo.InvariantCulture);
            else if (c is ListControl && ((c as ComboBox)?.FindStringExact(value) ?? ((ListBox)c).FindStringExact(value)) >= 0)
                ((ListControl)c).SelectedIndex = (c as ComboBox)?.FindStringExact(value) ?? ((ListBox)c).FindStringExact(value);
            else
                c.Text = value;
        }

        private static void Press(Form form, string name)
        {
            Button button = All(form).OfType<Button>().FirstOrDefault(b => b.Visible && (b.Name == name || b.Text.Replace("&", "") == name));
            if (button != null)
                button.PerformClick();
            else if (name.Equals("OK", StringComparison.OrdinalIgnoreCase))
                form.DialogResult = DialogResult.OK;
            else if (name.Equals("Cancel", StringComparison.OrdinalIgnoreCase))
                form.DialogResult = DialogResult.Cancel;
            else
                HostConsole.Write("No button " + name + ".\n");
        }
    }
}
