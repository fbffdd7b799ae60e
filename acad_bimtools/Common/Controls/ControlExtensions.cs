/*
 * Runs an action on the control's UI thread: when called from another thread it is queued with
 * BeginInvoke without waiting, otherwise it runs at once.
 */
namespace acad_bimtools.Common.Controls
{
    using System;

    public static class ControlExtensions
    {
        public static void InvokeOnUiThreadIfRequired(this System.Windows.Forms.Control control, Action action)
        {
            if (control.InvokeRequired)
                control.BeginInvoke(action);
            else
                action();
        }
    }
}
