/*
 * Holds what every prompt needs before it is shown: the message, the keyword collection, an
 * optional boxed default, whether keywords are appended to the message, and a read-only switch. A
 * message with a bracketed keyword list goes to PromptParser, which splits it into plain text and
 * a KeywordCollection. The pointer-based constructors first rebuild such a message from raw
 * character data. FormatPrompt then combines message, keyword display text and default into the
 * line shown to the user.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NordaRia.EditorInput
{
    public abstract class PromptOptions
    {
        /// <summary>
        /// When true, SetMessageAndKeywords, DefaultValueWorker's setter and UseDefaultValue's
        /// setter throw FormatException; Message and AppendKeywordsToMessage do not check it.
        /// </summary>
        private bool mbReadonly = false;
        private bool mbAppendKwords = true;
        private string mStringMsg;
        private object mDefaultValue = null;
        private KeywordCollection mCollKwords;
        internal unsafe PromptOptions(char* promptString, char* pKeywords, object defVal)
        {
            this.mbAppendKwords = true;
            this.mDefaultValue = defVal;
            // The keyword string is split at its first underscore: the part before it is the local
            // list placed in brackets, and the part after it holds the global names. With no
            // underscore, both lists are the whole string. For example, prompt "Pick" with
            // keywords "Yes No_Y N" gives message "Pick[Yes No]" and global names "Y N", which the
            // parser pairs in order.
            if ((pKeywords != null) && (pKeywords[0] != '\0'))
            {
                string messageAndKeywords = new string(promptString);
                string globalKeywords = new string(pKeywords);
                string localKeywords = new string(pKeywords);
                int index = globalKeywords.IndexOf('_');
                if (index != -1)
                {
                    localKeywords = globalKeywords.Substring(0, index);
                    globalKeywords = globalKeywords.Substring(index + 1);
                }
                globalKeywords = globalKeywords.Trim();
                localKeywords = localKeywords.Trim();
                messageAndKeywords = messageAndKeywords + "[";
                messageAndKeywords = messageAndKeywords + localKeywords;
                messageAndKeywords = messageAndKeywords + "]";
                this.SetMessageAndKeywords(messageAndKeywords, globalKeywords);
            }
            else
            {
                // A null or empty keyword pointer skips parsing and leaves an empty collection.
                this.mStringMsg = new string(promptString);
                this.mCollKwords = new KeywordCollection();
            }
            this.mDefaultValue = defVal;
        }

        internal unsafe PromptOptions(char* promptString, char* pKeywords)
        {
            this.mbAppendKwords = true;
            this.mDefaultValue = null;
            if ((pKeywords != null) && (pKeywords[0] != '\0'))
            {
                string messageAndKeywords = new string(promptString);
                string globalKeywords = new string(pKeywords);
                string localKeywords = new string(pKeywords);
                int index = globalKeywords.IndexOf('_');
                if (index != -1)
                {
                    localKeywords = globalKeywords.Substring(0, index);
                    globalKeywords = globalKeywords.Substring(index + 1);
                }
                globalKeywords = globalKeywords.Trim();
                localKeywords = localKeywords.Trim();
                messageAndKeywords = messageAndKeywords + "[";
                messageAndKeywords = messageAndKeywords + localKeywords;
                messageAndKeywords = messageAndKeywords + "]";
                this.SetMessageAndKeywords(messageAndKeywords, globalKeywords);
            }
            else
            {
                this.mStringMsg = new string(promptString);
                this.mCollKwords = new KeywordCollection();
            }
        }

        /// <summary>
        /// The parser throws ArgumentException when the message has no bracketed list, the list is
        /// empty, or the local and global counts differ.
        /// </summary>
        protected internal PromptOptions(string messageAndKeywords, string globalKeywords)
        {
            this.mbAppendKwords = true;
            this.mStringMsg = null;
            this.mDefaultValue = null;
            this.SetMessageAndKeywords(messageAndKeywords, globalKeywords);
        }

        protected internal PromptOptions(string message)
        {
            this.mbAppendKwords = true;
            this.mStringMsg = message;
            this.mDefaultValue = null;
            this.mCollKwords = new KeywordCollection();
        }

        /// <summary>
        /// Trailing spaces and colons are stripped before a single ": " is appended, so "Length :"
        /// and "Length" come out alike. Keyword text is added only when AppendKeywordsToMessage is
        /// on and the collection returns non-null text. A stored default appears in angle brackets:
        /// "Length" with default 3 and no keyword text gives "Length &lt;3&gt;: ". Message must not
        /// be null, or TrimEnd throws.
        /// </summary>
        protected internal string FormatPrompt()
        {
            string prompt;
            string message = this.mStringMsg.TrimEnd(new char[] { ' ', ':' });
            bool useDefaultValue = this.UseDefaultValue;
            // Creates an empty collection on demand, so the display call never runs on null.
            if (this.mCollKwords == null)
            {
                this.mCollKwords = new KeywordCollection();
            }
            string displayString = this.mCollKwords.GetDisplayString(useDefaultValue);
            if (this.mbAppendKwords && (displayString != null))
            {
                prompt = string.Format("{0} {1}", message, displayString);
            }
            else
            {
                prompt = message;
            }
            if (this.mDefaultValue != null)
            {
                prompt = prompt + string.Format(" <{0}>", this.GetDefaultValueString());
            }
            prompt = prompt + ": ";
            char[] trimChars = new char[] { ' ' };
            // Drops the leading space left by an empty message, so empty text with display text D
            // gives "D: " rather than " D: ".
            prompt = prompt.TrimStart(trimChars);
            return prompt;
        }

        /// <summary>
        /// Virtual so a subclass can format its default differently. The base version uses ToString
        /// and throws when no default is stored, which FormatPrompt avoids by checking first.
        /// </summary>
        protected internal virtual string GetDefaultValueString()
        {
            if (this.mDefaultValue == null)
            {
                throw new NullReferenceException("DefaultValue is not set.");
            }
            return this.mDefaultValue.ToString();
        }

        /// <summary>
        /// The base type has no prompt of its own to issue and returns null.
        /// </summary>
        protected internal virtual PromptResult DoIt()
        {
            return null;
        }

        /// <summary>
        /// Both fields are assigned only after Parse returns, so a parse error propagates and
        /// leaves the old message and keywords in place.
        /// </summary>
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            if (this.mbReadonly)
            {
                throw new FormatException("The Object is Read only");
            }
            PromptParser parser = new PromptParser();
            parser.Parse(messageAndKeywords, globalKeywords);
            this.mStringMsg = parser.Prompt;
            this.mCollKwords = parser.Keywords;
        }

        internal static string TrimTrailingCharacters(string message)
        {
            return message;
        }

        public bool IsReadOnly
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.mbReadonly;
            }
        }

        public KeywordCollection Keywords
        {
            get
            {
                return this.mCollKwords;
            }
        }

        /// <summary>
        /// Internal route to the protected UseDefaultValue, so other classes in this assembly see
        /// any subclass override.
        /// </summary>
        internal virtual bool InternalUseDefaultValue
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.UseDefaultValue;
            }
        }

        protected virtual bool UseDefaultValue
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.mDefaultValue != null);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (this.mbReadonly)
                {
                    throw new FormatException("The Object is Read only");
                }
                if (!value)
                {
                    this.mDefaultValue = null;
                }
            }
        }

        public bool AppendKeywordsToMessage
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.mbAppendKwords;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.mbAppendKwords = value;
            }
        }

        /// <summary>
        /// Every constructor leaves a collection in place, so this reads Default without a null
        /// check.
        /// </summary>
        protected virtual bool HasDefaultKeyword
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.mCollKwords.Default != null);
            }
        }

        /// <summary>
        /// Boxed storage behind the typed DefaultValue properties of subclasses. Reading throws
        /// NullReferenceException until a value is set, and writing throws FormatException once the
        /// options are read-only. Assigning null has the same effect as setting UseDefaultValue to
        /// false.
        /// </summary>
        protected object DefaultValueWorker
        {
            get
            {
                if (this.mDefaultValue == null)
                {
                    throw new NullReferenceException("DefaultValue is not set.");
                }
                return this.mDefaultValue;
            }
            set
            {
                if (this.mbReadonly)
                {
                    throw new FormatException("The Object is Read only");
                }
                this.mDefaultValue = value;
            }
        }

        public string Message
        {
            get
            {
                return this.mStringMsg;
            }
            set
            {
                this.mStringMsg = value;
            }
        }

        protected void throwIfReadOnly()
        {
            if (this.mbReadonly)
            {
                throw new FormatException("The Object is Read only");
            }
        }
    }
}
