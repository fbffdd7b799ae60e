using TalriTor.Common;

namespace TalriTor.Addon
{
    /// <summary>
    /// Shows the catalogue's download progress in a ProgressForm, created on the first report
    /// (in percent; a download of unknown size shows its text only).
    /// </summary>
    internal class ProgressWindow : MelroBex.ProgressWindow
    {
        private int percent;

        public ProgressForm ProgressForm { get; private set; }

        public override void ShowProgress(string aText, long aDone, long aTotal)
        {
            if (ProgressForm == null || ProgressForm.IsDisposed)
            {
                ProgressForm = new ProgressForm(aText, 100, acad_bimtools.App.pluginName);
                percent = 0;
            }

            ProgressForm.Format = aTotal > 0 ? aText + " {0} %" : aText;
            int now = aTotal > 0 ? (int)(aDone * 100 / aTotal) : 0;
            ProgressForm.Increment(now - percent);
            percent = now;
        }

        public override void CloseProgress()
        {
            if (ProgressForm != null && !ProgressForm.IsDisposed)
            {
                ProgressForm.CloseForm();
            }
        }
    }
}
