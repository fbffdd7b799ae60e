/*
 * Settings for a prompt that reads a floating-point number, with inherited numeric flags and a
 * double default.
 */
using System.Runtime.CompilerServices;

namespace NordaRia.EditorInput
{
    public sealed class PromptDoubleOptions : PromptNumericalOptions
{
    /// <summary>
    /// dfault is dereferenced at once, so it must point to a valid double; the value is copied into
    /// the stored default.
    /// </summary>
    unsafe internal PromptDoubleOptions(double* dfault, char* promptString, int initGetFlags, char* pKeywords) : base(promptString, initGetFlags, pKeywords)
    {
      this.DefaultValueWorker = *dfault;
    }

    public PromptDoubleOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords)
    {
    }

    public PromptDoubleOptions(string message) : base(message)
    {
    }

    public double DefaultValue
    {
      get
      {
        return (double) this.DefaultValueWorker;
      }
      set
      {
        this.DefaultValueWorker = value;
      }
    }
}
}
