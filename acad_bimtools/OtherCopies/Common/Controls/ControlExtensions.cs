/*
 * Runs an action on a control's UI thread, either queueing it there or calling it directly.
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
                // BeginInvoke does not wait, so the action may run after this method returns.
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
