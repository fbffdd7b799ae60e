/*
 * Passes angle prompt options to event handlers; only this assembly can construct it, and the
 * reference cannot change.
 */
using System;

namespace NordaRia.EditorInput
{

    public sealed class PromptAngleOptionsEventArgs : EventArgs
{
    private PromptAngleOptions mOptions;

    internal PromptAngleOptionsEventArgs(PromptAngleOptions options)
    {
      mOptions = options;
    }

    public PromptAngleOptions Options
    {
      get
      {
        return mOptions;
      }
    }
}
}
