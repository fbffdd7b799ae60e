/*
 * Pairs the status and echoed text held in PromptResult with the double the user entered. The
 * value is set at construction or replaced through the internal SetValue. SetValue casts its
 * object argument, so a non-double argument throws InvalidCastException.
 */
using System;
using System.Runtime.CompilerServices;
namespace NordaRia.EditorInput
{
    public sealed class PromptDoubleResult : PromptResult
    {
        private double mValue;

        internal PromptDoubleResult(int retcode, string stringResult, double value) : base(EditorUtilities.translateReturnCode(retcode), stringResult)
        {
            this.mValue = value;
        }

        internal unsafe PromptDoubleResult(Gcad.PromptStatus retcode, double value, char* stringResult) : base(retcode, stringResult)
        {
            this.mValue = value;
        }

        internal PromptDoubleResult(PromptStatus status, string result, double value) : base(status, result)
        {
          this.mValue = value;
        }

        internal sealed override void SetValue(object value)
        {
          this.mValue = (double) value;
        }

        public sealed override string ToString(IFormatProvider provider)
        {
            object[] args = new object[] { base.Status, this.mValue };
            // Produces text such as ((OK,),2.5) from the status and the value. A null provider, as
            // passed by ToString(), uses the current culture.
            return string.Format(provider, "(({0},),{1})", args);
        }

        public sealed override string ToString()
        {
            return this.ToString(null);
        }

        public double Value
        {
            get
            {
                return this.mValue;
            }
        }
    }
}
