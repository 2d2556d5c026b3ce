using System;
using System.Globalization;
using System.IO;
using System.Text;
using Zentevik.EvvaVex.Private.Interfaces.Stream;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Stream
{
    /// <summary>
    /// The text tokenizer behind Broker "DEFAULT" "TextStream", used by the dictionary readers.
    /// Tokens are separated by whitespace. A word is a run of word characters: letters, digits and
    /// '.', ',', '-', '+', '_', ';' (so "0010,0010", "1-n", "1C" and "US;SS;OW" are one token), plus
    /// whatever SetWordChars adds. A double-quoted string is one token without its quotes. Any
    /// other character is a single-character delimiter token ('{', '}', '=', ...).
    /// </summary>
    public class TextStream : ITextStreamable
    {
        private enum Kind { None, Word, Quoted, Delimiter }

        private string text = "";
        private int position;
        private int line = 1;
        private readonly bool[] extraWordChars = new bool[128];
        private bool numberAsString;
        private System.IO.Stream stream;

        // The peeked token, valid while peeked is true.
        private bool peeked;
        private Kind kind;
        private string token;
        private int tokenEnd;
        private int tokenLine;
        private int lineAfterToken;

        /// <summary>Reads the whole stream (UTF-8, a byte-order mark is honoured) and starts at its first token.</summary>
        public void Init(System.IO.Stream stream)
        {
            this.stream = stream;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                text = reader.ReadToEnd();
            }
            position = 0;
            line = 1;
            peeked = false;
        }

        public bool MoreTokens()
        {
            return Peek() != Kind.None;
        }

        public bool AcceptDelimiter(int delimiter)
        {
            if (Peek() == Kind.Delimiter && token[0] == delimiter)
            {
                Consume();
                return true;
            }
            return false;
        }

        public bool AcceptString(string value)
        {
            Kind k = Peek();
            if ((k == Kind.Word || k == Kind.Quoted) && String.Equals(token, value, StringComparison.Ordinal))
            {
                Consume();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Consumes and returns the next word or quoted string; null (nothing consumed) at a
        /// delimiter or the end. Unless ParseNumberAsString(true), a word that is a number comes
        /// back in its plain invariant form ("007" gives "7").
        /// </summary>
        public string StringValue
        {
            get
            {
                Kind k = Peek();
                if (k != Kind.Word && k != Kind.Quoted)
                {
                    return null;
                }
                string result = token;
                Consume();
                double number;
                if (k == Kind.Word && !numberAsString && IsNumberStart(result[0])
                    && Double.TryParse(result, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    result = number.ToString("R", CultureInfo.InvariantCulture);
                }
                return result;
            }
        }

        /// <summary>The line of the token last read or looked at, else of the current position.</summary>
        public int LineNumber
        {
            get { return peeked ? tokenLine : line; }
        }

        public void SetWordChars(int low, int high)
        {
            for (int c = Math.Max(low, 0); c <= high && c < extraWordChars.Length; c++)
            {
                extraWordChars[c] = true;
            }
            // A token already looked at is split again under the new rules.
            peeked = false;
        }

        public void ParseNumberAsString(bool asString)
        {
            numberAsString = asString;
        }

        public void Close()
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
        }

        private static bool IsNumberStart(char c)
        {
            return Char.IsDigit(c) || c == '-' || c == '+' || c == '.';
        }

        private bool IsWordChar(char c)
        {
            if (Char.IsLetterOrDigit(c))
            {
                return true;
            }
            switch (c)
            {
                case '.':
                case ',':
                case '-':
                case '+':
                case '_':
                case ';':
                    return true;
            }
            return c < extraWordChars.Length && extraWordChars[c];
        }

        private void Consume()
        {
            position = tokenEnd;
            line = lineAfterToken;
            peeked = false;
        }

        private Kind Peek()
        {
            if (peeked)
            {
                return kind;
            }
            int p = position;
            int l = line;
            while (p < text.Length && Char.IsWhiteSpace(text[p]))
            {
                if (text[p] == '\n')
                {
                    l++;
                }
                p++;
            }
            tokenLine = l;
            if (p >= text.Length)
            {
                kind = Kind.None;
                token = null;
            }
            else if (text[p] == '"')
            {
                int end = text.IndexOf('"', p + 1);
                if (end < 0)
                {
                    end = text.Length;
                }
                token = text.Substring(p + 1, end - p - 1);
                for (int i = p; i < end; i++)
                {
                    if (text[i] == '\n')
                    {
                        l++;
                    }
                }
                p = Math.Min(end + 1, text.Length);
                kind = Kind.Quoted;
            }
            else if (IsWordChar(text[p]))
            {
                int start = p;
                while (p < text.Length && IsWordChar(text[p]))
                {
                    p++;
                }
                token = text.Substring(start, p - start);
                kind = Kind.Word;
            }
            else
            {
                token = text.Substring(p, 1);
                p++;
                kind = Kind.Delimiter;
            }
            tokenEnd = p;
            lineAfterToken = l;
            peeked = true;
            return kind;
        }
    }
}
