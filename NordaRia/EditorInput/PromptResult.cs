/*
 * Base result of a prompt: a managed status plus the text of the user's response. It can be built
 * from a managed status, a raw integer code, or a native status with a character pointer. Integer
 * and native codes go through EditorUtilities, so codes without a managed counterpart become
 * Other. SetValue is an empty hook that typed results such as PromptDoubleResult override to store
 * their value.
 */
using System;
using System.Runtime.CompilerServices;

namespace NordaRia.EditorInput
{
    public class PromptResult
    {
        private PromptStatus mStatus;
        
        private string mStringResult;
        internal PromptResult(PromptStatus status, string result)
        {
            mStatus = status;
            mStringResult = result;
        }

        internal PromptResult(int retcode, string stringResult)
        {
            mStatus = EditorUtilities.translateReturnCode(retcode);
            mStringResult = stringResult;
        }

        internal unsafe PromptResult(Gcad.PromptStatus retcode, char* stringResult)
        {
            mStatus = EditorUtilities.translateGrxPromptStatus(retcode);
            // Copies the null-terminated native text; a null pointer gives an empty string.
            mStringResult = new string(stringResult);
        }

        public virtual string ToString(IFormatProvider provider)
        {
            object[] args = new object[] { this.mStatus, this.mStringResult };
            // Gives text like (OK,abc); a null provider uses the current culture.
            return string.Format(provider, "({0},{1})", args);
        }

        public override string ToString()
        {
            return this.ToString(null);
        }

        public string StringResult
        {
            get
            {
                return this.mStringResult;
            }
            set
            {
                this.mStringResult = value;
            }
        }

        public PromptStatus Status
        {
            get
            {
                return this.mStatus;
            }
            set
            {
                this.mStatus = value;
            }
        }

        internal void SetStatus(PromptStatus val)
        {
             this.mStatus = val;
        }

        internal void SetStringResult(string val)
        {
            this.mStringResult=  val;
        }
        internal virtual void SetValue(object val)
        {
        }
    }
}
