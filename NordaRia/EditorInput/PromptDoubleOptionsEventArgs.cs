/*
 * Passes double prompt options to event handlers; only this assembly can create it, and the
 * options reference cannot be replaced.
 */
using System;

namespace NordaRia.EditorInput
{
    public sealed class PromptDoubleOptionsEventArgs : EventArgs
    {
        private PromptDoubleOptions mOptions;

        internal PromptDoubleOptionsEventArgs(PromptDoubleOptions options)
        {
          mOptions = options;
        }

        public PromptDoubleOptions Options
        {
          get
          {
            return mOptions;
          }
        }
    }
}
