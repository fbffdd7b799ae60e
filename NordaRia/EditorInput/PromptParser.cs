/*
 * Splits a message such as "Choose [Red/Green] <Red>" into the prompt "Choose" and a
 * KeywordCollection. Each local name from the last square-bracketed list is paired with the global
 * name at the same position. An optional angle-bracketed entry names the default; it is matched
 * against the local names and stored as the matching global name, here the first. Parse must run
 * before Prompt and Keywords are read, since both are null until then.
 */
using System;

namespace NordaRia.EditorInput
{
    class PromptParser
    {

    protected string mPrompt;
    protected KeywordCollection mKeywords;
    public PromptParser()
    {
      
    }

    internal void Parse(string promptAndKeywords, string globalKeywords)
    {
      char[] seps = new char[]{' '};
      promptAndKeywords = promptAndKeywords.Trim(seps);
      globalKeywords = globalKeywords.Trim();
      int bracketIndex = promptAndKeywords.LastIndexOf('[');
      // A bracket at index 0 gives an empty prompt. With no bracket at all, the prompt is also
      // empty, but the keyword-list check below then throws.
      if (bracketIndex > 0)
      {
        this.mPrompt = promptAndKeywords.Substring(0, bracketIndex).Trim(seps);
      }
      else
      {
        this.mPrompt = "";
      }
      // 91/93, 60/62 and 40/41 are the character codes of [ and ], < and >, and ( and ).
      string keywordList = EditorInput.PromptParser.LastBracketedString(promptAndKeywords, (sbyte) 91, (sbyte) 93);
      string defaultKeyword = EditorInput.PromptParser.LastBracketedString(promptAndKeywords, (sbyte) 60, (sbyte) 62);
      if (keywordList == null || keywordList.Length == 0)
        throw new ArgumentException("No bracketed keyword list");
      string[] globalNames = EditorInput.PromptParser.SplitByWhitespace(globalKeywords);
      string[] displayNames = EditorInput.PromptParser.ParseLocalKeyword(keywordList);
      int length = displayNames.Length;
      if (length <= 0)
        throw new ArgumentException("Bracketed keyword list is empty");
      if (globalNames.Length != length)
        throw new ArgumentException("Mismatched number of global and local keywords");
      this.mKeywords = new KeywordCollection();
      for (int index = 0; index < displayNames.Length; ++index)
      {
        // A display name may mark its local name in parentheses; for example "e(X)it" gives local
        // "X" and display "e(X)it", while a name without parentheses serves as both.
        string local = EditorInput.PromptParser.LastBracketedString(displayNames[index], (sbyte) 40, (sbyte) 41);
        if (local == null)
          local = displayNames[index];
        this.mKeywords.Add(globalNames[index], local, displayNames[index], true, true);
      }
      if (defaultKeyword == null)
        return;
      for (int index = 0; index < displayNames.Length; ++index)
      {
        string local = EditorInput.PromptParser.LastBracketedString(displayNames[index], (sbyte) 40, (sbyte) 41);
        if (local == null)
          local = displayNames[index];
        if (defaultKeyword.Equals(local))
        {
          if (index >= 0)
          {
            this.mKeywords.Default = globalNames[index];
            break;
          }
          break;
        }
      }
    }

    internal string Prompt
    {
      get
      {
        return this.mPrompt;
      }
    }

    internal KeywordCollection Keywords
    {
      get
      {
        return this.mKeywords;
      }
    }

    protected static string[] SplitByWhitespace(string text)
    {
      text = text.Trim();
       return text.Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Scans from the end: the first closing character found fixes endIndex, and the first opening
    /// character before it fixes startIndex. It returns the text between them, or null when either
    /// is missing or they are adjacent, so "[]" yields null rather than an empty string.
    /// </summary>
    protected static string LastBracketedString(string text, sbyte startChar, sbyte endChar)
    {
      int startIndex = -1;
      int endIndex = -1;
      for (int index = text.Length - 1; index >= 0; --index)
      {
        if ((int) text[index] == (int) endChar)
          endIndex = endIndex == -1 ? index : endIndex;
        if ((int) text[index] == (int) startChar && startIndex == -1 && endIndex != -1)
          startIndex = index < endIndex ? index : startIndex;
      }
      if (startIndex != -1 && endIndex != -1)
      {
        int length = endIndex - startIndex;
        if (length >= 2)
          return text.Substring(startIndex + 1, length - 1);
      }
      return null;
    }

    /// <summary>
    /// Splits on slashes and spaces and drops empty parts, so "Red/ Green" and "Red Green" both
    /// give two names.
    /// </summary>
    protected static string[] ParseLocalKeyword(string displayKeyword)
    {
      char[] seps = new char[2]{ '/', ' '};
      return displayKeyword.Split(seps, StringSplitOptions.RemoveEmptyEntries);
    }
  }
}
