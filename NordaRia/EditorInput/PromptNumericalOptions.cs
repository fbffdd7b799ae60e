/*
 * Base for numeric prompts. It seals the zero, none, negative, default-value and arbitrary-input
 * overrides, so every numeric prompt reads and writes them the same way. Its constructors only
 * forward to PromptEditorOptions. Instances built from strings therefore start with flag word 1,
 * while pointer-built ones keep the caller's flags.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NordaRia.EditorInput
{
    public class PromptNumericalOptions : PromptEditorOptions
{
    protected PromptNumericalOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords)
    {
    }

    protected PromptNumericalOptions(string message) : base(message)
    {
    }

    unsafe protected PromptNumericalOptions(char* promptString, int initGetFlags, char* pKeywords, object defVal) : base(promptString, initGetFlags, pKeywords, defVal)
    {
    }

    unsafe protected PromptNumericalOptions(char* promptString, int initGetFlags, char* pKeywords) : base(promptString, initGetFlags, pKeywords)
    {
    }

    protected sealed override bool AllowZero
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return base.AllowZero;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            base.AllowZero = value;
        }
    }

    protected sealed override bool AllowNone
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return base.AllowNone;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            base.AllowNone = value;
        }
    }

    /// <summary>
    /// Bit 2 (value 4) of the flag word; it reads true while that bit is clear, so a new
    /// string-built instance allows negatives until this is set false.
    /// </summary>
    protected sealed override bool AllowNegative
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return base.AllowNegative;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            base.AllowNegative = value;
        }
    }

    /// <summary>
    /// Unlike the other flags this one does not use the flag word: PromptOptions reports true
    /// whenever a default value is stored.
    /// </summary>
    protected sealed override bool UseDefaultValue
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return base.UseDefaultValue;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            base.UseDefaultValue = value;
        }
    }

    protected sealed override bool AllowArbitraryInput
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return base.AllowArbitraryInput;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            base.AllowArbitraryInput = value;
        }
    }

    }
}
