namespace Zentevik.EvvaVex.Private.Interfaces.Stream
{
    /// <summary>
    /// A tokenizer over a text stream: whitespace-separated words, numbers, quoted strings and
    /// single-character delimiters, read with look-ahead.
    /// </summary>
    public interface ITextStreamable
    {
        /// <summary>Starts tokenizing the stream.</summary>
        void Init(System.IO.Stream stream);

        /// <summary>Whether another token follows; does not consume it.</summary>
        bool MoreTokens();

        /// <summary>Consumes the next token if it is the delimiter character; returns whether it was.</summary>
        bool AcceptDelimiter(int delimiter);

        /// <summary>Consumes the next token if it is the word or string; returns whether it was.</summary>
        bool AcceptString(string value);

        /// <summary>Consumes and returns the next word, number or quoted string, or null at a delimiter or the end.</summary>
        string StringValue { get; }

        /// <summary>The current line number, from 1.</summary>
        int LineNumber { get; }

        /// <summary>Makes the characters from low to high word characters rather than delimiters.</summary>
        void SetWordChars(int low, int high);

        /// <summary>When true, numbers are returned as their text, exactly as written.</summary>
        void ParseNumberAsString(bool asString);

        /// <summary>Closes the underlying stream.</summary>
        void Close();
    }
}
