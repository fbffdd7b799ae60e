namespace MelroBex
{
    // Shows the progress of a package download; aTotal is -1 while the size is unknown.
    public abstract class ProgressWindow
    {
        public abstract void ShowProgress(string aText, long aDone, long aTotal);
        public abstract void CloseProgress();
    }
}
