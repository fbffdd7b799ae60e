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
      int num = promptAndKeywords.LastIndexOf('[');
      if (num > 0)
      {
        this.mPrompt = promptAndKeywords.Substring(0, num).Trim(seps);
      }
      else
      {
        this.mPrompt = "";
      }
      string input = EditorInput.PromptParser.LastBracketedString(promptAndKeywords, (sbyte) 91, (sbyte) 93);
      string str1 = EditorInput.PromptParser.LastBracketedString(promptAndKeywords, (sbyte) 60, (sbyte) 62);
      if (input == null || input.Length == 0)
        throw new ArgumentException("No bracketed keyword list");
      string[] strArray1 = EditorInput.PromptParser.SplitByWhitespace(globalKeywords);
      string[] strArray2 = EditorInput.PromptParser.ParseLocalKeyword(input);
      int length = strArray2.Length;
      if (length <= 0)
        throw new ArgumentException("Bracketed keyword list is empty");
      if (strArray1.Length != length)
        throw new ArgumentException("Mismatched number of global and local keywords");
      this.mKeywords = new KeywordCollection();
      for (int index = 0; index < strArray2.Length; ++index)
      {
        string local = EditorInput.PromptParser.LastBracketedString(strArray2[index], (sbyte) 40, (sbyte) 41);
        if (local == null)
          local = strArray2[index];
        this.mKeywords.Add(strArray1[index], local, strArray2[index], true, true);
      }
      if (str1 == null)
        return;
      for (int index = 0; index < strArray2.Length; ++index)
      {
        string str2 = EditorInput.PromptParser.LastBracketedString(strArray2[index], (sbyte) 40, (sbyte) 41);
        if (str2 == null)
          str2 = strArray2[index];
        if (str1.Equals(str2))
        {
          if (index >= 0)
          {
            this.mKeywords.Default = strArray1[index];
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

    protected static string LastBracketedString(string text, sbyte startChar, sbyte endChar)
    {
      int num = -1;
      int startIndex = -1;
      for (int index = text.Length - 1; index >= 0; --index)
      {
        if ((int) text[index] == (int) endChar)
          startIndex = startIndex == -1 ? index : startIndex;
        if ((int) text[index] == (int) startChar && num == -1 && startIndex != -1)
          num = index < startIndex ? index : num;
      }
      if (num != -1 && startIndex != -1)
      {
        int length = startIndex - num;
        if (length >= 2)
          return text.Substring(num + 1, length - 1);
      }
      return (string) null;
    }

    protected static string[] ParseLocalKeyword(string displayKeyword)
    {
      char[] seps = new char[2]{ '/', ' '};
      return displayKeyword.Split(seps, StringSplitOptions.RemoveEmptyEntries);
    }
  }
}
