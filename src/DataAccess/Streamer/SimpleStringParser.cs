/*
 * Parses one configuration-style text value into typed scalars or arrays. The constructor trims
 * the input once and caches its length, and every getter reads that fixed string. Scalar getters
 * read the whole string. Numeric array getters first cut it into tokens separated by any mix of
 * whitespace, commas and quotes. Integers take decimal or a 0x hexadecimal prefix, and unsigned
 * getters also accept negative values and wrap them. Floating values fall back to nan/inf
 * spellings. String getters strip or collect quoted text, pass results through StringCache.Cache,
 * and report an unclosed quote through a logged FailException.
 */
using System;
using System.Text;
using System.Globalization;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Caching;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;



namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
    ///<summary>
    ///	This lexer is designed particularly for the DataAccess Streaming.
    ///	It differeces from the general StringTokenzer in that the general one assumes the delimiter is
    ///	essential. However in this class, the delimiter doesn't matter. For example, the string is either
    ///	"1,2,344" or "1 2 344", to this parser, it is the same that the result list of strings are ["1","2","344"]
    ///
    ///	This parser is a bit simpler than the general StringTokenizer because this STokenizer can find enough clues
    ///	to automatically figure out the types of arguments based on the grammar, and user expectation, for example
    ///	the client methods as getByteArray probably definitly result in a byte array.
    ///</summary>
    public sealed class SimpleStringParser
    {
        ///<exclude/>
        public SimpleStringParser(string input)
        {
            // Trimming happens only when the first or last character is whitespace, so most inputs
            // keep the caller's instance. An empty input becomes string.Empty, and a null input
            // throws on the Length access.
            if (input.Length > 0)
            {
                if (Char.IsWhiteSpace(input, 0) || Char.IsWhiteSpace(input, input.Length - 1))
                {
                    stringVal = input.Trim();
                }
                else
                {
                    stringVal = input;
                }
            }
            else
            {
                stringVal = string.Empty;
            }

            // Every scanning loop is bounded by this cached length, which is consistent only
            // because stringVal is assigned nowhere but here.
            length = this.stringVal.Length;

        }

        ///<exclude/>
        public int Length()
        {
            return this.length;
        }

        ///<exclude/>
        public byte GetByte()
        {
            try
            {
                // The whole string is one byte in decimal or 0x hex, so "0x1F" gives 31. Only
                // FormatException is rewrapped with the text, so "256" escapes as Byte.Parse's
                // OverflowException.
                return DecodeByte(this.stringVal);
            }
            catch (FormatException t)
            {
                throw new FormatException("Illegal byte string [" + this.stringVal + "] ",
                    t);
            }
        }

        ///<exclude/>
        public byte[] GetByteArray()
        {
            // Each token is decoded on its own, so "1, 0x10 7" gives [1, 16, 7]. An empty input
            // yields no tokens and an empty array.
            string[] strings = GetSplittedArray();

            int length = strings.Length;
            byte[] bytes = new byte[length];

            for (int i = 0; i < length; i++)
            {
                try
                {
                    bytes[i] = DecodeByte(strings[i]);
                }
                catch (FormatException t)
                {
                    throw new FormatException("Illegal byte string [" + strings[i] + "] ",
                        t);
                }
            }
            return bytes;
        }

        ///<exclude/>
        public byte[] GetBulkByteArray()
        {
            // A leading 'x' marks packed hex pairs read from index 1, so "x0A1b" gives [10, 27].
            // Any other first character falls back to token parsing. An empty string throws here
            // on stringVal[0].
            if (this.stringVal[0] == 'x')
            {
                // With the 'x' taking one character, length/2 is enough slots for every pair. For
                // "x0A1b" that is 5/2 = 2.
                int arrayLength = length/2;
                byte[] wval = new byte[arrayLength];

                int count = 0;
                for (int i = 1; i < length; i += 2)
                {
                    // Whitespace between pairs is skipped before each pair is read, so "x0A 1b"
                    // also gives [10, 27], with i jumping from 3 to 4.
                    SkipWhitespace(ref i);
                    wval[count++] = DecodeByte(stringVal[i], stringVal[i + 1]);
                }

                // Skipped whitespace leaves unused slots in wval, so only the count slots actually
                // filled are copied out.
                byte[] result = new byte[count];

                System.Array.Copy(wval, 0, result, 0, count);
                return result;
            }
            else
            {
                return GetByteArray();
            }
        }

        ///<exclude/>
        private void SkipWhitespace(ref int i)
        {
            // Every character at or below the space code counts as whitespace here, control
            // characters included.
            while (i < length && stringVal[i] <= ' ')
            {
                i++;
            }
        }

        ///<exclude/>
        private static byte DecodeByte(char c, char d)
        {
            // The first character is the high nibble: 'A','3' gives (10 << 4) + 3 = 163.
            return (byte)((DecodeNibble(c) << 4) + DecodeNibble(d));
        }

        ///<exclude/>
        private static int DecodeNibble(char c)
        {
            // Hex digits are matched in either case, and any other character raises
            // FormatException, which GetBulkByteArray does not catch.
            if (c >= 'a' && c <= 'f')
            {
                return (c - 'a' + 10);
            }
            else if (c >= 'A' && c <= 'F')
            {
                return (c - 'A' + 10);
            }
            else if (c >= '0' && c <= '9')
            {
                return (c - '0');
            }
            else
            {
                throw new FormatException("Illegal char for byte: '" + c + "'");
            }
        }

        private float DecodeInvalidFloat(string stringVal)
        {
            // Reached only after TryParse rejected the text. Prefixes are tested in order, so
            // "nan..." is NaN, "inf..." or "+inf..." is positive infinity, "-inf..." is negative
            // infinity, and anything else throws.
            if (stringVal.StartsWith("nan"))
            {
                return Single.NaN;
            }

            if (stringVal.StartsWith("+inf") || stringVal.StartsWith("inf"))
            {
                return Single.PositiveInfinity;
            }

            if (stringVal.StartsWith("-inf"))
            {
                return Single.NegativeInfinity;
            }
            throw new FormatException("Illegal float string [" + stringVal + "]");
        }

        /// <summary>
        /// Double counterpart of DecodeInvalidFloat, with the same prefix order and the same throw
        /// for unmatched text.
        /// </summary>
        private double DecodeInvalidDouble(string stringVal)
        {
            if (stringVal.StartsWith("nan"))
            {
                return Double.NaN;
            }

            if (stringVal.StartsWith("+inf") || stringVal.StartsWith("inf"))
            {
                return Double.PositiveInfinity;
            }

            if (stringVal.StartsWith("-inf"))
            {
                return Double.NegativeInfinity;
            }

            throw new FormatException("Illegal double string [" + stringVal + "]");
        }

        ///<exclude/>
        public short GetInt16()
        {
            try
            {
                // A 0x prefix selects base 16, where Convert reads the digits as a 16-bit pattern,
                // so "0xFFFF" gives -1. Only FormatException is rewrapped, so a decimal overflow
                // escapes as OverflowException.
                if (IsHexadecimal(stringVal))
                {
#pragma warning disable 618
                    return Convert.ToInt16(stringVal, 16);
#pragma warning restore 618
                }

                return Convert.ToInt16(stringVal, NumberFormatInfo.InvariantInfo);
            }
            catch (FormatException t)
            {
                throw new FormatException("Illegal short string [" + stringVal + "] ",
                    t);
            }
        }

        ///<exclude/>
        public UInt16 GetUInt16()
        {
            // Accepts negative text too and wraps it; see TolerantParseUInt16.
            return TolerantParseUInt16(stringVal);
        }

        ///<exclude/>
        public short[] GetInt16Array()
        {
            // Each token follows the same hex-or-decimal rule as GetInt16, and a failure names the
            // offending token rather than the whole input.
            string[] strings = GetSplittedArray();

            int length = strings.Length;
            short[] values = new short[length];

            for (int i = 0; i < length; i++)
            {
                try
                {
                    if (IsHexadecimal(strings[i]))
                    {
#pragma warning disable 618
                        values[i] = Convert.ToInt16(strings[i], 16);
#pragma warning restore 618
                    }
                    else
                    {
                        values[i] = Convert.ToInt16(strings[i], NumberFormatInfo.InvariantInfo);
                    }
                }
                catch (FormatException t)
                {
                    throw new FormatException("Illegal short string [" + strings[i] + "]",
                        t);
                }
            }

            return values;
        }

        ///<exclude/>
        public UInt16[] GetUInt16Array()
        {
            // Every token goes through the same tolerant range check as GetUInt16, so "-1 2" gives
            // [65535, 2].
            string[] strings = GetSplittedArray();

            int length = strings.Length;
            UInt16[] values = new UInt16[length];

            for (int i = 0; i < length; i++)
            {
                values[i] = TolerantParseUInt16(strings[i]);
            }

            return values;
        }

        ///<exclude/>
        public int GetInt32()
        {
            try
            {
                // Same rule as GetInt16 at 32 bits, so "0xFFFFFFFF" gives -1.
                if (IsHexadecimal(stringVal))
                {
#pragma warning disable 618
                    return Convert.ToInt32(stringVal, 16);
#pragma warning restore 618
                }

                return Convert.ToInt32(stringVal, NumberFormatInfo.InvariantInfo);
            }
            catch (FormatException t)
            {
                throw new FormatException("Illegal int string [" + stringVal + "]",
                    t);
            }
        }

        ///<exclude/>
        public UInt32 GetUInt32()
        {
            // Accepts negative text and wraps it; see TolerantParseUInt32.
            return TolerantParseUInt32(stringVal);
        }

        ///<exclude/>
        public int[] GetInt32Array()
        {
            string[] strings = GetSplittedArray();

            int length = strings.Length;
            int[] values = new int[length];

            for (int i = 0; i < length; i++)
            {
                try
                {
                    if (IsHexadecimal(strings[i]))
                    {
#pragma warning disable 618
                        values[i] = Convert.ToInt32(strings[i], 16);
#pragma warning restore 618
                    }
                    else
                    {
                        values[i] = Convert.ToInt32(strings[i], NumberFormatInfo.InvariantInfo);
                    }
                }
                catch (FormatException t)
                {
                    throw new FormatException("Illegal int string [" + strings[i] + "]",
                        t);
                }
            }

            return values;
        }

        ///<exclude/>
        public UInt32[] GetUInt32Array()
        {
            string[] strings = GetSplittedArray();

            int length = strings.Length;
            UInt32[] values = new UInt32[length];

            for (int i = 0; i < length; i++)
            {
                values[i] = TolerantParseUInt32(strings[i]);
            }

            return values;
        }

        ///<exclude/>
        public long GetInt64()
        {
            try
            {
                // Same hex-or-decimal rule as GetInt16, applied at 64 bits.
                if (IsHexadecimal(stringVal))
                {
#pragma warning disable 618
                    return Convert.ToInt64(stringVal, 16);
#pragma warning restore 618
                }

                return Convert.ToInt64(stringVal, NumberFormatInfo.InvariantInfo);
            }
            catch (FormatException t)
            {
                throw new FormatException("Illegal long string [" + stringVal + "] ",
                    t);
            }
        }

        ///<exclude/>
        public long[] GetInt64Array()
        {
            string[] strings = GetSplittedArray();

            int length = strings.Length;
            long[] values = new long[length];

            for (int i = 0; i < length; i++)
            {
                try
                {
                    if (IsHexadecimal(strings[i]))
                    {
#pragma warning disable 618
                        values[i] = Convert.ToInt64(strings[i], 16);
#pragma warning restore 618
                    }
                    else
                    {
                        values[i] = Convert.ToInt64(strings[i], NumberFormatInfo.InvariantInfo);
                    }
                }
                catch (FormatException t)
                {
                    throw new FormatException("Illegal long string [" + strings[i] + "]",
                        t);
                }
            }

            return values;
        }

        ///<exclude/>
        private float GetSingleFromString(string value)
        {
            float floatValue;

            // AllowThousands lets GetSingle read "1,000.5" as 1000.5. In the array getters commas
            // already split tokens, so the same text gives [1, 0.5].
            bool success = Single.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatValue);
            if (!success) //value is out of range of float
            {
                floatValue = DecodeInvalidFloat(value); //try parsing infinity and NaN type of value as most probably value has one of those type.
            }
            return floatValue;
        }

        ///<exclude/>
        public float GetSingle()
        {
            // A text that neither parses nor starts with a nan/inf spelling ends in
            // FormatException.
            return GetSingleFromString(stringVal);
        }

        ///<exclude/>
        public float[] GetSingleArray()
        {
            string[] strings = GetSplittedArray();

            int length = strings.Length;
            float[] values = new float[length];

            for (int i = 0; i < length; i++)
            {
                values[i] = GetSingleFromString(strings[i]);
            }

            return values;
        }

        ///<exclude/>
        private double GetDoubleFromString(string value)
        {
            double floatValue;
            // Same styles and culture as GetSingleFromString, so thousands separators behave
            // identically.
            bool success = Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatValue);
            if (!success) //value is out of range of float
            {
                floatValue = DecodeInvalidDouble(value); //try parsing infinity and NaN type of value as most probably value has one of those type.
            }
            return floatValue;
        }

        ///<exclude/>
        public double GetDouble()
        {
            return GetDoubleFromString(stringVal);
        }

        ///<exclude/>
        public double[] GetDoubleArray()
        {
            string[] strings = GetSplittedArray();

            int length = strings.Length;
            double[] values = new double[length];

            for (int i = 0; i < length; i++)
            {
                values[i] = GetDoubleFromString(strings[i]);
            }

            return values;
        }

        ///<exclude/>
        public string GetString()
        {
            // A quote of either kind is stripped at each end independently, without checking that
            // they match, so "'abc\"" gives abc. A lone quote character makes end fall below pos
            // and returns empty. An empty input throws on stringVal[0].
            int pos = 0;
            int end = this.stringVal.Length - 1;
            bool isQuotes = false;

            if (stringVal[pos] == '"' || stringVal[pos] == '\'')
            {
                pos++;
                isQuotes = true;
            }

            if (stringVal[end] == '"' || stringVal[end] == '\'')
            {
                end--;
                isQuotes = true;
            }

            if (end < pos)
            {
                return String.Empty;
            }

            if (isQuotes)
            {
                return StringCache.Cache(stringVal.Substring(pos, end - pos + 1));
            }
            else
            {
                // Unquoted text is returned whole, inner spaces and quotes included.
                return StringCache.Cache(stringVal);
            }
        }

        ///<exclude/>
        public string[] GetStringArray()
        {
            return GetStringArray(false);
        }

        ///<exclude/>
        public string[] GetStringArray(bool suppressSingleQuote)
        {
            // Only text between quote pairs is collected, so "\"a b\", \"c\"" gives ["a b", "c"].
            // Unless suppressSingleQuote is true, an apostrophe opens or closes an element just as
            // a double quote does, and the two kinds need not match.
            if (this.length == 0)
            {
                // An empty input returns this instance's shared empty array instead of allocating
                // a new one.
                return EmptyStringArray;
            }
            int index = 0;
            // Start offsets and lengths are kept in arrays that begin at 16 entries and double
            // when full. Substrings are cut only once, after the scan.
            int[] pos = new int[16];
            int[] len = new int[16];
            int posit = 0;
            int start;
            int end;
            bool whiteSpaceMet = false;

            while (posit < this.length)
            {
                start = -1;
                end = -1;

                for (int pos1 = posit; pos1 < this.length; pos1++)
                {
                    char c = stringVal[pos1];

                    if (c == '\"' || (!suppressSingleQuote && c == '\''))
                    {
                        start = pos1 + 1;
                        break;
                    }

                    // Commas count as non-whitespace, so a comma-separated list logs this info
                    // message. It is logged at most once per call.
                    if (!whiteSpaceMet && !Char.IsWhiteSpace(c))
                    {
                        whiteSpaceMet = true;
                        Log.LogInfoAlways(LogEvent.parser, "NON white space character outside string array element in " + stringVal);
                    }
                }

                // With no opening quote left, any trailing unquoted text is dropped.
                if (start == -1)
                {
                    posit = this.length;
                    break;
                }

                for (int pos2 = start; pos2 < this.length; pos2++)
                {
                    if (stringVal[pos2] == '\"' || (!suppressSingleQuote && stringVal[pos2] == '\''))
                    {
                        posit = pos2 + 1;
                        end = pos2 - 1;
                        break;
                    }
                }

                // An opening quote with no closer after it logs a warning through Warn and throws
                // FailException.
                if (end == -1)
                {
                    throw this.Warn("Could not find end double quotes", null);
                }

                if (index == pos.Length)
                {
                    int[] newpos = new int[pos.Length * 2];
                    System.Array.Copy(pos, 0, newpos, 0, pos.Length);
                    pos = newpos;

                    int[] newlen = new int[len.Length * 2];
                    System.Array.Copy(len, 0, newlen, 0, len.Length);
                    len = newlen;
                }

                pos[index] = start;
                len[index] = (end - start + 1);
                index++;
            }


            string[] strings = new string[index];

            for (int i = 0; i < index; i++)
            {
                strings[i] = StringCache.Cache(stringVal.Substring(pos[i], len[i]));
            }

            return strings;
        }

        #region Internal stuff
        ///<exclude/>
        private string[] GetSplittedArray()
        {
            // Tokens are maximal runs of characters above the space code, excluding commas and
            // both quote kinds. Any mix of separators is skipped, so "1,,2" gives ["1", "2"] and
            // "'a' b" gives ["a", "b"]. Empty or separator-only input gives an empty array.
            int index = 0;
            int[] pos = new int[16];
            int[] len = new int[16];
            int posit = 0;
            int start;
            int end;
            int token;

            while (posit < this.length)
            {
                start = -1;
                end = -1;

                for (int pos1 = posit; pos1 < this.length; pos1++)
                {
                    token = stringVal[pos1];

                    if (token > ' ' && token != ',' && token != '\"' && token != '\'')
                    {
                        start = pos1;
                        break;
                    }
                }

                if (start == -1)
                {
                    posit = this.length;
                    break;
                }

                // This default covers a token that runs to the end of the string with no separator
                // after it.
                end = length - 1;

                for (int pos3 = start; pos3 < length; pos3++)
                {
                    token = stringVal[pos3];

                    if (token <= ' ' || token == ',' || token == '\"' || token == '\'')
                    {
                        end = pos3 - 1;
                        break;
                    }
                }

                if (index == pos.Length)
                {
                    int[] newpos = new int[pos.Length * 2];
                    System.Array.Copy(pos, 0, newpos, 0, pos.Length);
                    pos = newpos;

                    int[] newlen = new int[len.Length * 2];
                    System.Array.Copy(len, 0, newlen, 0, len.Length);
                    len = newlen;
                }

                pos[index] = start;
                len[index] = (end - start + 1);
                // The next scan resumes at the separator that ended this token.
                posit = (end + 1);

                index++;
            }

            string[] strings = new string[index];

            for (int i = 0; i < index; i++)
            {
                // Unlike the string getters, these tokens do not go through StringCache.
                strings[i] = stringVal.Substring(pos[i], len[i]);
            }

            return strings;
        }

        /// <summary>
        /// Hex text drops the "0x" before parsing with HexNumber, so "0xff" gives 255. Decimal text
        /// such as "-1" or "300" raises OverflowException from Byte.Parse.
        /// </summary>
        private static byte DecodeByte(string number)
        {
            byte itemByte;
            if (IsHexadecimal(number))
            {
                itemByte = Byte.Parse(number.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            else
            {
                itemByte = Byte.Parse(number, CultureInfo.InvariantCulture);
            }

            return itemByte;
        }

        ///<exclude/>
        private FailException Warn(string msg, Exception t)
        {
            // The message is built from msg, then the inner exception's message, then the input
            // text. The stack trace is added only when the parser event is on. The warning is
            // logged, and the exception is returned for the caller to throw.
            StringBuilder sb = new StringBuilder(msg);

            if (t != null)
            {
                sb.Append(SystemConstants.eol);
                sb.Append(t.Message);
            }

            if (stringVal.Length > 0)
            {
                sb.Append(SystemConstants.eol);
                sb.Append(stringVal);
            }

            if (LogEvent.parser.isOn && t != null)
            {
                sb.Append(SystemConstants.eol);
                sb.Append(t.StackTrace);
            }

            msg = sb.ToString();

            Log.LogWarning(LogEvent.parser, msg);

            return new FailException(msg, t);
        }

        private static bool IsHexadecimal(string numberStr)
        {
            bool isHex = false;
            // Hex needs a "0x" or "0X" prefix plus at least one digit. "0x" alone, or a signed
            // form like "-0x3F", goes to decimal parsing and fails there.
            if (numberStr.Length > 2 && numberStr[0] == '0')
            {
                if (numberStr[1] == 'x' || numberStr[1] == 'X')
                {
                    isHex = true;
                }
            }

            return isHex;
        }

        private static UInt16 TolerantParseUInt16(string number)
        {
            // Parsing goes through Int32, so signed text is accepted. A decimal value beyond Int32
            // escapes as OverflowException from Convert.
            int intValue;
            try
            {
                if (IsHexadecimal(number))
                {
#pragma warning disable 618
                    intValue = Convert.ToInt32(number, 16);
#pragma warning restore 618
                }
                else
                {
                    intValue = Convert.ToInt32(number, NumberFormatInfo.InvariantInfo);
                }
            }
            catch (FormatException e)
            {
                throw new FormatException("Illegal unsigned short string [" + number + "]", e);
            }

            if (intValue < -32768 || intValue > ushort.MaxValue) //-32768 is intentionally as it may come like -16383 aka -0x3FFF
            {
                throw new OverflowException("Illegal unsigned short string [" + number + "]");
            }

            // The cast wraps negatives modulo 65536, so "-1" gives 65535 and "-32768" gives 32768.
            // "65536" was rejected just above.
            return (UInt16)intValue;
        }

        private static UInt32 TolerantParseUInt32(string number)
        {
            // Parsing goes through Int64 with an accepted range of -2147483648 to 4294967295. The
            // final cast wraps, so "-1" gives 4294967295.
            long longValue;
            try
            {
                if (IsHexadecimal(number))
                {
#pragma warning disable 618
                    longValue = Convert.ToInt64(number, 16);
#pragma warning restore 618
                }
                else
                {
                    longValue = Convert.ToInt64(number, NumberFormatInfo.InvariantInfo);
                }
            }
            catch (FormatException e)
            {
                throw new FormatException("Illegal unsigned short string [" + number + "]", e);
            }

            if (longValue < -2147483648 || longValue > uint.MaxValue) //-2147483648 is intentionally as it may come like -16383 aka -0x3FFF
            {
                throw new OverflowException("Illegal unsigned int string [" + number + "]");
            }

            return (uint)longValue;
        }

        #endregion Internal stuff

        #region private member variables
        /// <summary>
        /// Returned by GetStringArray for empty input, so repeated calls on one instance share this
        /// array.
        /// </summary>
        private readonly string[] EmptyStringArray = new string[0];
        private int length; // the length of stringVal.
        private string stringVal; // the string which needs parsing
        #endregion
    }
}
