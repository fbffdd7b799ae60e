/*
 * Passes distance prompt options to event handlers; it is constructed only inside this assembly
 * and exposes the options read-only.
 */
using System;

namespace NordaRia.EditorInput
{
    public sealed class PromptDistanceOptionsEventArgs : EventArgs
    {
        private PromptDistanceOptions mOptions;

        internal PromptDistanceOptionsEventArgs(PromptDistanceOptions options)
        {
          mOptions = options;
        }

        public PromptDistanceOptions Options
        {
          get
          {
            return mOptions;
          }
        }
    }
}
