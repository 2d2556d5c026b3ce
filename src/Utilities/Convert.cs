using System.Globalization;
using System.Text;

namespace Zentevik.EvvaVex.Private.Base.Utilities
{
    /// <summary>
    /// Number-to-text conversions of the platform's text and XML formats.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// The value in upper-case hex, padded with zeros to at least digits digits, "0x" first
        /// when withPrefix.
        /// </summary>
        public static string ToHexString(int value, int digits, bool withPrefix = false)
        {
            string hex = value.ToString("X" + digits, CultureInfo.InvariantCulture);
            return withPrefix ? "0x" + hex : hex;
        }

        /// <summary>Appends the byte as "0x" and two hex digits, or in decimal.</summary>
        public static void ByteToString(byte value, bool hex, StringBuilder sb)
        {
            sb.Append(hex ? "0x" + value.ToString("X2", CultureInfo.InvariantCulture) : value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
