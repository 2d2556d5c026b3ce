using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
    /// <summary>
    /// DICOM wildcard matching (PS3.4 C.2.2.2.4): '*' matches any run of characters, the empty
    /// one included, '?' exactly one character; every other character matches itself, with case.
    /// A null pattern or value counts as empty.
    /// </summary>
    public class Match
    {
        private readonly string wildCardString;

        /// <summary>A matcher for the pattern.</summary>
        public Match(string wildCardString)
        {
            this.wildCardString = wildCardString;
        }

        /// <summary>The pattern as given.</summary>
        public string WildCardString
        {
            get { return wildCardString; }
        }

        /// <summary>Whether the whole value matches the pattern.</summary>
        public bool Matches(string value)
        {
            string pattern = wildCardString ?? string.Empty;
            string text = value ?? string.Empty;
            int p = 0, t = 0;
            // Position after the last '*' seen and the text position it was tried at, to back
            // up to when a later character fails.
            int star = -1, starText = 0;
            while (t < text.Length)
            {
                if (p < pattern.Length && (pattern[p] == '?' || (pattern[p] != '*' && pattern[p] == text[t])))
                {
                    p++;
                    t++;
                }
                else if (p < pattern.Length && pattern[p] == '*')
                {
                    star = ++p;
                    starText = t;
                }
                else if (star >= 0)
                {
                    p = star;
                    t = ++starText;
                }
                else
                {
                    return false;
                }
            }
            while (p < pattern.Length && pattern[p] == '*')
            {
                p++;
            }
            return p == pattern.Length;
        }
    }
}
