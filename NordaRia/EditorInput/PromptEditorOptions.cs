/*
 * Keeps the input-control flags for editor prompts in one integer, mnInitGet, and exposes its bits
 * as boolean properties that subclasses seal or pass through. The pointer-based constructors keep
 * the caller's flag word. The string constructors start it at 1, which sets the bit that disallows
 * an empty response. ApplyDefaults turns an empty response into the stored default value or the
 * default keyword, and rewrites the return code to match.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NordaRia.EditorInput
{
    public abstract class PromptEditorOptions : PromptOptions
{
    /// <summary>
    /// Meaning of each set bit, as the properties read them: 1 disallows none, 2 disallows zero, 4
    /// disallows negatives, 8 turns limit checking off, 0x20 turns dashed line on, 0x40 means 2D
    /// only, 0x80 allows arbitrary input.
    /// </summary>
    private int mnInitGet;
    internal unsafe PromptEditorOptions(char* promptString, int initGetFlags, char* pKeywords, object defVal) : base(promptString, pKeywords, defVal)
    {
      this.mnInitGet = initGetFlags;
    }

    internal unsafe PromptEditorOptions(char* promptString, int initGetFlags, char* pKeywords) : base(promptString, pKeywords)
    {
      this.mnInitGet = initGetFlags;
    }

    protected internal PromptEditorOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords)
    {
        this.mnInitGet = 1;
    }


    protected internal PromptEditorOptions(string message) : base(message)
    {
        this.mnInitGet = 1;
    }

    /// <summary>
    /// Only a None return code is rewritten. If a default value is in use, the code becomes OK and
    /// the stored default is returned. Otherwise, if a default keyword exists, the code becomes
    /// Keyword and that keyword string is returned. With neither, value comes back and the code
    /// stays None. Any other code returns value untouched.
    /// </summary>
    unsafe protected object ApplyDefaults(int* retcode, string stringResult, object value)
    {
      object result;
      if (*retcode != (int)Gcad.PromptStatus.None)
      {
        result = value;
      }
      else if (base.UseDefaultValue)
      {
        *retcode = (int)Gcad.PromptStatus.OK;
        result = base.DefaultValueWorker;
      }
      else
      {
        result = value;
        if (base.HasDefaultKeyword)
        {
          string @default = base.Keywords.Default;
          *retcode = (int)Gcad.PromptStatus.Keyword;
          result = @default;
        }
      }
      return result;
    }

    unsafe protected void ApplyDefaults(int* retcode, string stringResult)
    {
      this.ApplyDefaults(retcode, stringResult, null);
    }

    protected virtual bool Only2d
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return ((this.mnInitGet >> 6) & 1) != 0;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (value)
            {
                this.mnInitGet |= 0x40;
            }
            else
            {
                // -65 equals ~0x40, so this clears only bit 6. The other clear masks follow the
                // same pattern: -3 is ~2, -2 is ~1, -5 is ~4, -9 is ~8, -33 is ~0x20 and -129 is
                // ~0x80.
                this.mnInitGet &= -65;
            }
        }
    }

    protected virtual bool AllowZero
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            // True while bit 1 is clear; for example, a flag word of 3 has bit 1 set, so zero is
            // not allowed.
            return ((this.mnInitGet >> 1) & 1) == 0;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (!value)
            {
                this.mnInitGet |= 2;
            }
            else
            {
                this.mnInitGet &= -3;
            }
        }
    }

    protected virtual bool AllowNone
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return (this.mnInitGet & 1) == 0;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (!value)
            {
                this.mnInitGet |= 1;
            }
            else
            {
                this.mnInitGet &= -2;
            }
        }
    }

    protected virtual bool AllowNegative
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return ((this.mnInitGet >> 2) & 1) == 0;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (!value)
            {
                this.mnInitGet |= 4;
            }
            else
            {
                this.mnInitGet &= -5;
            }
        }
    }

    protected virtual bool LimitsChecked
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return ((this.mnInitGet >> 3) & 1) == 0;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (!value)
            {
                this.mnInitGet |= 8;
            }
            else
            {
                this.mnInitGet &= -9;
            }
        }
    }

    protected virtual bool UseDashedLine
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return ((this.mnInitGet >> 5) & 1) != 0;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (value)
            {
                this.mnInitGet |= 0x20;
            }
            else
            {
                this.mnInitGet &= -33;
            }
        }
    }

    protected virtual bool AllowArbitraryInput
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return ((this.mnInitGet >> 7) & 1) != 0;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (value)
            {
                this.mnInitGet |= 0x80;
            }
            else
            {
                this.mnInitGet &= -129;
            }
        }
    }

    private int InitGetFlags
    {
      get
      {
        return this.mnInitGet;
      }
      set
      {
        this.mnInitGet = value;
      }
    }
}
}
