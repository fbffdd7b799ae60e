/*
 * Runs an action on a WinForms control's UI thread, queuing it from other threads and running it
 * directly otherwise.
 */
using System;
using System.Windows.Forms;

namespace acad_bimtools.Common.Controls
{
    public static class ControlExtensions
    {
        public static void InvokeOnUiThreadIfRequired(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                // Returns without waiting, so the caller may continue before the action runs.
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
