/*
 * Passes a double prompt result to event handlers; only this assembly can create it, and the
 * result reference is read-only.
 */
using System;

namespace NordaRia.EditorInput
{
    public sealed class PromptDoubleResultEventArgs : EventArgs
    {
        private PromptDoubleResult mResult;

        internal PromptDoubleResultEventArgs(PromptDoubleResult result)
        {
          mResult = result;
        }

        public PromptDoubleResult Result
        {
          get
          {
            return mResult;
          }
        }
    }
}
