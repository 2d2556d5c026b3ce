#region using

using System;
using System.IO;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;

#endregion

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
	/// \ingroup DataAccess
	/// <summary>
	/// 	Streams the data objects to XML or text. The data objects are not changed.
	///     This class is added for performance improvement.
	/// </summary>
	public class BufferedWriterOutputStreamer
	{
		/// <summary>
		/// Caches shrink back to this length on Reset, and the char pool starts at this length.
		/// </summary>
		private const int DefaultSize = 2048;

		/// <summary>
		/// Constructor to set the internal buffer (byte array) size.
		/// </summary>
		/// <param name="size">Define your own initial chunk size</param>
		public BufferedWriterOutputStreamer(int size) : this(size, true)
		{
		}

		/// <summary>
		/// Constructor to set the internal buffer (byte array) size and to
		/// give the initial string to be appended.
		/// </summary>
		/// <param name="str">Set the initial value</param>
		public BufferedWriterOutputStreamer(string str) : this(str.Length, true)
		{
			// The buffer is sized to the string, so this first append fits without a flush.
			Append(str);
		}

        /// <summary>
        /// Both flags start true, so until an output is chosen every append fills both caches.
        /// </summary>
        private bool writeByteArray = true;
        private bool writeCharArray = true;

        /// <summary>
        /// The static escape-sequence instances pass false, so they never own a char pool; they are
        /// only ever appended whole through Append(BufferedWriterOutputStreamer).
        /// </summary>
        internal BufferedWriterOutputStreamer(int size, bool createCharPool)
        {
            if (createCharPool)
            {
                charArrayPool = new char[DefaultSize];
            }
            // Both caches get the requested size whatever the output, so either can be chosen
            // later without reallocating.
            bCache = new byte[size];
            cCache = new char[size];
        }

        internal BufferedWriterOutputStreamer(string str, bool createCharPool)
            : this(str.Length, createCharPool)
        {
            Append(str);
        }


        /// <summary>
        /// Picking a byte output drops any text writer and stops filling the char cache, so only
        /// one destination is ever active.
        /// </summary>
        public virtual IByteOutputStream ByteOutputStream
        {
            set
            {
                bOut = value;
                cOut = null;
                writeByteArray = true;
                writeCharArray = false;
            }
        }

        /// <summary>
        /// This mirrors the ByteOutputStream setter: the byte output is cleared and only the char
        /// cache is filled from now on.
        /// </summary>
        public virtual void SetTextWriter(System.IO.TextWriter writer)
        {
            cOut = writer;
            bOut = null;
            writeByteArray = false;
            writeCharArray = true;
        }

		/// <summary>
		/// Flush both the physical instance and the memory buffer.
		/// </summary>
		public void Flush()
		{
			// Writes first and then resets, so data buffered in an oversized cache is written out
			// before that cache is replaced by a smaller one.
			FlushWithoutReset();
			Reset();
		}

		/// <summary>
		/// Flush the memory buffer only.
		/// </summary>
		public void FlushWithoutReset()
		{
			try 
			{
                // Only one of the two outputs is set at a time, so the early returns below skip
                // nothing that could still be written.
                if (bOut != null) 
                {
                    if (bLen == 0) 
                    {
                        return;
                    }
                    bOut.WriteBytes(bLen, 0, bCache);
                    // The length is zeroed only after a successful write; if the write throws, the
                    // buffered data is kept.
                    bLen = 0;
                }	

                if (cOut != null) 
                {
                    if (cLen == 0) 
                    {
                        return;
                    }
                    cOut.Write(cCache, 0, cLen);
                    cLen = 0;
                }
			} 
			catch (IOException e) 
			{
				// IO failures from either output reach callers wrapped in FailException.
				throw new FailException("Error in flushWithoutReset", e);
			}
		}

		/// <summary>
		/// Reset the position index so that now all the data will be
		/// appended from the first index of the byte array.
		///
		/// It will also reset the caches and the charArrayPool by
		/// resetting them to a new object if they are too large
		/// </summary>
		public void Reset()
		{
            bLen = 0;
            cLen = 0;
            // A cache grown for one very long value is replaced, so its memory is not held after a
            // flush.
            if (bCache.Length > DefaultSize) 
            {
                bCache = new byte[DefaultSize];
            }
            if (cCache.Length > DefaultSize) 
            {
                cCache = new char[DefaultSize];
            }
            if (charArrayPool != null && charArrayPool.Length > DefaultSize) 
            {
                charArrayPool = new char[DefaultSize];
            }				
		}

		/// <summary>
		/// Append one byte.
		/// </summary>
		/// <param name="b">Single byte</param>
		public void Append(byte b)
		{
			// Any flush this needs happens before the write, so the index below is always in
			// range.
			CheckCacheSize(1);
            if (writeByteArray) 
            {
                bCache[bLen++] = b;
            }
            if (writeCharArray) 
            {
                cCache[cLen++] = (char)b;
            }
		}

		/// <summary>
		/// Append one char.
		/// </summary>
		/// <param name="c">Char</param>
		public void Append(char c)
		{
			CheckCacheSize(1);
            if (writeByteArray) 
            {
                // The byte cache keeps only the low 8 bits of each char, so chars above 255 lose
                // their high bits in byte output.
                bCache[bLen++] = (byte)c;
            }
            if (writeCharArray) 
            {
                cCache[cLen++] = c;
            }
		}

		/// <summary>
		/// Append one short value.
		/// </summary>
		/// <param name="s">Short value to be appended</param>
		public void Append(short s)
		{
			// Numbers are written as their ToString text, using the current culture.
			Append(s.ToString());
		}

		/// <summary>
		/// Append one unsigned short value.
		/// </summary>
		/// <param name="us">Unsigned short value to be appended</param>
		public void Append(ushort us)
		{
			Append(us.ToString());
		}

		/// <summary>
		/// Append one integer value.
		/// </summary>
		/// <param name="i">Integer value to be appended</param>
		public void Append(int i)
		{
			Append(i.ToString());
		}

		/// <summary>
		/// Append one unsigned integer value.
		/// </summary>
		/// <param name="ui">Unsigned integer value to be appended</param>
		public void Append(uint ui)
		{
			Append(ui.ToString());
		}

		/// <summary>
		/// Append one long value.
		/// </summary>
		/// <param name="l">Long value to be appended</param>
		public void Append(long l)
		{
			Append(l.ToString());
		}

		/// <summary>
		/// Append one unsigned long value.
		/// </summary>
		/// <param name="ul">Unsigned long value to be appended</param>
		public void Append(ulong ul)
		{
			Append(ul.ToString());
		}

		/// <summary>
		/// Append one float value. We use DAIToString to convert the float to
		/// string.
		/// </summary>
		/// <param name="f">Float value</param>
		public void Append(float f)
		{
			// Floats and doubles go through DAIToString, not ToString, so their text format is set
			// in one place.
			Append(DAIToString.ComposeSingleToString(f));
		}

		/// <summary>
		/// Append one double value. We use DAIToString to convert the double
		/// to string.
		/// </summary>
		/// <param name="d">double value</param>
		public void Append(double d)
		{
			Append(DAIToString.ComposeDoubleToString(d));
		}

		/// <summary>
		/// Append one BufferedWriterOutputStreamer object. The cached data
		/// from the other streamer will be appended to this object.
        /// </summary>
		public void Append(BufferedWriterOutputStreamer streamer)
		{	
			// The other streamer is read but not changed; it must hold data in the cache this one
			// writes to. The escape constants fill both caches, so they work with either output.
			if (writeByteArray) 
			{
                int len = streamer.bLen;
                // If the other buffer is larger than this cache, the cache is flushed and then
                // grown to that length before the copy.
                CheckCacheSize(len);
                byte[] b = streamer.bCache;
                Array.Copy(b, 0, bCache, bLen, len);
                bLen += len;
			}

			if (writeCharArray) 
			{
                int len = streamer.cLen;
                CheckCacheSize(len);
                char[] c = streamer.cCache;
                Array.Copy(c, 0, cCache, cLen, len);
                cLen += len;
			}
		}

		/// <summary>
		/// Append one string value.
		/// </summary>
		/// <param name="str">String value</param>
		public void Append(string str)
		{
			int len = str.Length;
			// One size check covers the whole string; a string longer than the cache flushes it
			// and then replaces it with one of exactly that length.
			CheckCacheSize(len);
            int i;
			if (writeByteArray) 
			{
				for (i = 0; i < len; i++) 
				{
					// Chars above 255 keep only their low byte here; escaped output never sends
					// such chars down this path.
					bCache[bLen++] = (byte)str[i];
				}
			}
			if (writeCharArray) 
			{
				int j = 0;
				int index = cLen;
				while (j < len) 
				{
					cCache[index] = str[j];
					j++;
					index++;
				}
				cLen += len;
			}
		}

		/// <summary>
		/// Append one string value, escaping the characters for XML or text
		/// output.
		/// </summary>
		public void AppendByteString(string str, bool xml)
		{
			// A null string writes nothing, while an empty one still runs the size check.
			if (str == null) 
			{
				return;
			}
			int size = str.Length;
			// This reserves room only for the unescaped length; each escape sequence below does
			// its own check through Append.
			CheckCacheSize(size);
			char[] chars = GetCharArray(str, size);
            if (xml) 
            {
                AppendXml(chars, size);
            } 
            else 
            {
                AppendText(chars, size);
            }
		}

		/// <summary>
		/// Printable ASCII passes through except the five XML special characters; everything else
		/// becomes a hex character reference. Example: a tab (9) is written as "&amp;#x9;".
		/// </summary>
		private void AppendXml(char[] chars, int size)
		{
			char value;
			for (int i = 0; i < size; i++) 
			{
				value = chars[i];
				// This range includes 127, so DEL is written as it is.
				if (value >= 32 && value <= 127) 
				{
					switch (value) 
					{
						case '\"':
							Append(xmlQuot);
							break;
						case '\'':
							Append(xmlApos);
							break;
						case '<':
							Append(xmlLt);
							break;
						case '>':
							Append(xmlGt);
							break;
						case '&':
							Append(xmlAmp);
							break;
						default:
							Append(value);
							break;
					}
				} 
				else 
				{
					Append(xmlHexRef);
					Append(Convert.ToString(value, 16));
					Append(semicolon);
				}
			}
		}

		private void AppendText(char[] chars, int size)
		{
			char value;
			string s;
			for (int i = 0; i < size; i++) 
			{
				value = chars[i];
				if (value >= 32 && value <= 127) 
				{
					switch (value) 
					{
						case '\\':
                            // A backslash followed by b, f, n, r or t is treated as an escape
                            // already present and copied with its letter. Any other backslash,
                            // including one at the end, is doubled.
                            int j = i + 1;
                            if (j < size) 
                            {
							    value = chars[j];
							    switch (value) 
							    {
								    // Only the first of two backslashes is doubled here, and i is
								    // not advanced, so the second one is handled on the next pass.
								    case '\\':
									    Append(backslash);
									    Append(backslash);
									    break;
								    case 'b':
								    case 'f':
								    case 'n':
								    case 'r':
								    case 't':
									    Append(backslash);
									    Append(value);
									    // Skips the letter just written so it is not output a
									    // second time.
									    i++;
									    break;
								    default:
									    Append(backslash);
									    Append(backslash);
									    break;
							    }
							} 
							else 
							{
								Append(backslash);
                                Append(backslash);
							}
							break;
						default:
							Append(value);
							break;
					}
				} 
				else if (value > 255) 
				{
					s = Convert.ToString(value, 16);
					int len = s.Length;
					if (len == 1) 
					{
						Append(u000);
						Append(s);
					} 
					else if (len == 2) 
					{
						Append(u00);
						Append(s);
					} 
					else if (len == 3) 
					{
						Append(u0);
						Append(s);
					} 
					else 
					{
						Append(u);
						Append(s);
					}
				} 
				else 
				{
					switch (value) 
					{
						case '\b':
							Append(backslash);
							Append('b');
							break;
						case '\t':
							Append(backslash);
							Append('t');
							break;
						case '\n':
							Append(backslash);
							Append('n');
							break;
						case '\f':
							Append(backslash);
							Append('f');
							break;
						case '\r':
							Append(backslash);
							Append('r');
							break;
						default:
							// Other control chars and 128 to 255 are written in octal, with a
							// prefix chosen by the digit count. Example: 200 gives "310", three
							// digits, so it is written as "\310".
							s = Convert.ToString(value, 8);
							int len = s.Length;
							if (len == 1) 
							{
								Append(o00);
								Append(s);
							} 
							else if (len == 2) 
							{
								Append(o0);
								Append(s);
							} 
							else 
							{
								Append(backslash);
								Append(s);
							}
							break;
					}
				}		
			}
		}

		/// <summary>
		/// Copies the string into the shared pool so that the escape loops read from an array. The
		/// pool only grows here, and Reset shrinks it again.
		/// </summary>
		private char[] GetCharArray(string str, int size)
		{
			// A pool that is already big enough is reused, so its end may still hold old chars.
			// Callers read only the first size entries.
			if (charArrayPool != null && charArrayPool.Length < size) 
			{
				charArrayPool = new char[size];
			}

			int i = 0;
			int j = 0;
			while (i < size) 
			{
				charArrayPool[j] = str[i];
				i++;
				j++;
			}
            return charArrayPool;
		}

		private void CheckCacheSize(int size)
		{
            if (writeByteArray) 
            {
                // Flushing first means data already buffered keeps its order before the new data.
                if (bLen + size > bCache.Length) 
                {
                    FlushWithoutReset();
                }
                // Growing happens only after the flush has emptied the cache, so a new array never
                // drops unwritten data.
                if (size > bCache.Length) 
                {
                    bCache = new byte[size];
                }
            }

            if (writeCharArray) 
            {
                if (cLen + size > cCache.Length) 
                {
                    FlushWithoutReset();
                }
                if (size > cCache.Length) 
                {
                    cCache = new char[size];
                }
            }
		}

		/// <summary>
		/// These shared sequences are built once and only appended from. Nothing writes into them,
		/// so they have no output set.
		/// </summary>
		private static BufferedWriterOutputStreamer backslash = new BufferedWriterOutputStreamer("\\", false);
		private static BufferedWriterOutputStreamer u000 = new BufferedWriterOutputStreamer("\\u000", false);
		private static BufferedWriterOutputStreamer u00 = new BufferedWriterOutputStreamer("\\u00", false);
		private static BufferedWriterOutputStreamer u0 = new BufferedWriterOutputStreamer("\\u0", false);
		private static BufferedWriterOutputStreamer u = new BufferedWriterOutputStreamer("\\u", false);
		private static BufferedWriterOutputStreamer o00 = new BufferedWriterOutputStreamer("\\00", false);
		private static BufferedWriterOutputStreamer o0 = new BufferedWriterOutputStreamer("\\0", false);

		/// <summary>
		/// These are the entity forms for the five characters XML reserves.
		/// </summary>
		private static BufferedWriterOutputStreamer xmlAmp = new BufferedWriterOutputStreamer("&amp;", false);
		private static BufferedWriterOutputStreamer xmlLt = new BufferedWriterOutputStreamer("&lt;", false);
		private static BufferedWriterOutputStreamer xmlGt = new BufferedWriterOutputStreamer("&gt;", false);
		private static BufferedWriterOutputStreamer xmlApos = new BufferedWriterOutputStreamer("&apos;", false);
		private static BufferedWriterOutputStreamer xmlQuot = new BufferedWriterOutputStreamer("&quot;", false);
		private static BufferedWriterOutputStreamer xmlHexRef = new BufferedWriterOutputStreamer("&#x", false);
		private static BufferedWriterOutputStreamer semicolon = new BufferedWriterOutputStreamer(";", false);

        int bLen;
        int cLen;
        byte[] bCache;
        char[] cCache;
        char[] charArrayPool;
        IByteOutputStream bOut;
        TextWriter cOut;

    }
}
