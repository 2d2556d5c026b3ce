/*
 * Represents one private recognition code definition: an odd group other than 0x0001, a
 * reservation from 0x10 to 0xFF, and a trimmed recognition code string. FromStream reads the text
 * form "group = hex { reservation = hex recognition = text }" token by token, logging and
 * returning false at the first mismatch. The property setters enforce the same ranges as the
 * parser, resetting the field to 0 and throwing FailException on a bad value. ToString writes the
 * same layout back out, and the dictionary uses that text in dumps and duplicate warnings.
 */
using System.Text;


using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.Stream;

using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Dicom
{
    /// <summary>
    /// Provide the DICOM recognition code when given the group code. 
    /// Allow the reallocation of a DICOM element. 
    /// </summary>
    public class DICOMRecognitionCodeDefinition : ITextStreamParseable, IDICOMRecognitionCodeDefinition
    {

        #region implementation of ITextStreamParseable

        /// <inheritdoc cref="ITextStreamParseable.FromStream" />
        public virtual bool FromStream(ITextStreamable stream)
        {
            // Changes the stream's tokenizing for everything read afterwards, not just for this
            // definition.
            stream.SetWordChars('/', '/'); // ignore '/' to be able to parse a 'group=4283/0x10CB' token
            // Values are taken as strings so they can be converted as hexadecimal below, letters
            // included.
            stream.ParseNumberAsString(true);

            if (!stream.AcceptString("group"))
            {
                LogError("no 'group' present", stream);
                return false;
            }
            if (!stream.AcceptDelimiter('='))
            {
                LogError("no '=' present after 'group'", stream);
                return false;
            }

            var strGroup = stream.StringValue;
            // The group is parsed as hex. For a token like "4283/0x10CB" the hex part after '/' is used.
            if (strGroup != null)
                strGroup = strGroup.Substring(strGroup.IndexOf('/') + 1);
            // A null group string converts to 0, which is even and is rejected below. Text that is
            // not hexadecimal throws from Convert rather than returning false.
            group = System.Convert.ToUInt32(strGroup, 16);
            // not an even group?
            if (!IsRecognitionCodeGroup)
            {
                // Group 0x0001 and every even group are refused, so only odd groups reach the
                // dictionary.
                LogError("recognition group not in allowed range (group not equal to 0001) And (group must be not even)", stream);
                return false;
            }

            if (!stream.AcceptDelimiter('{'))
            {
                LogError("no '{' present to open definition", stream);
                return false;
            }
            if (!stream.AcceptString("reservation"))
            {
                LogError("no 'reservation' present", stream);
                return false;
            }
            if (!stream.AcceptDelimiter('='))
            {
                LogError("no '=' present", stream);
                return false;
            }

            var strReservation = stream.StringValue;
            // Also hexadecimal: "10" gives 16 and is accepted, while "100" gives 256 and is
            // refused.
            reservation = System.Convert.ToUInt32(strReservation, 16);
            if (!IsReservation())
            {
                LogError("recognition reservation not in allowed range (10 <= reservation <= FF)", stream);
                return false;
            }
            if (!stream.AcceptString("recognition"))
            {
                LogError("no 'recognition' present", stream);
                return false;
            }
            if (!stream.AcceptDelimiter('='))
            {
                LogError("no '=' present", stream);
                return false;
            }
            // A null value ends parsing with false. Otherwise the text is trimmed, so surrounding
            // spaces never become part of the lookup key.
            recognitionCodeName = stream.StringValue;
            if (recognitionCodeName == null)
            {
                LogError("no recognition string not present present", stream);
                return false;
            }
            //We do the trim because the end of the set after the line merge becomes 022 instead of 02
            //Seems to work and to be sufficient
            recognitionCodeName = recognitionCodeName.Trim();

            if (!stream.AcceptDelimiter('}'))
            {
                LogError("no '}' present to close definition", stream);
                return false;
            }
            // True only after the closing brace, which leaves the stream at the start of the next
            // definition.
            return true;
        }

        #endregion

        #region implementation of IDICOMRecognitionCodeDefinition

        /// <inheritdoc cref="IDICOMRecognitionCodeDefinition.RecognitionCode" />
        public virtual string RecognitionCode
        {
            get { return recognitionCodeName; }
            // Trims just as FromStream does, so codes from configuration and from files produce
            // matching keys.
            set { recognitionCodeName = value.Trim(); }
        }

        /// <inheritdoc cref="IDICOMRecognitionCodeDefinition.Group" />
        public virtual uint Group
        {
            get { return group; }
            set 
            { 
                // Assigned before validation, and on failure reset to 0, so a rejected value never
                // remains in the field.
                group = value;
                if (!IsRecognitionCodeGroup)
                {
                    string reason = "Group: " + Convert.ToHexString((int)group, 4) + " is not in the allowed range: (group != 0x0001) && ((group % 2) != 0)";
                    group = 0;
                    throw new FailException(reason);
                }
            }
        }


        /// <inheritdoc cref="IDICOMRecognitionCodeDefinition.Reservation" />
        public virtual uint Reservation
        {
            get { return reservation; }
            set 
            { 
                // Reset to 0 on failure, just like Group.
                reservation = value;
                if (!IsReservation())
                {
                    string reason = "Reservation: " + Convert.ToHexString((int)reservation, 4) + " is not in the allowed range: 0x0010 <= <reservation> <= 0x00FF";
                    reservation = 0;
                    throw new FailException(reason);
                }
            }
        }

        #endregion


        #region private fields

		private uint group;
		private uint reservation;
		private string recognitionCodeName;

        #endregion

        #region private methods

        /// <summary>
        /// A property, unlike IsReservation, but it applies the same kind of range test. For
        /// example, 0x10CB passes, while 0x0001 and 0x0010 fail.
        /// </summary>
        private bool IsRecognitionCodeGroup
        {
            get { return ((group != 0x0001) && ((group % 2) != 0)); }
        }

        private bool IsReservation()
        {
            // The bounds are inclusive, so both 0x10 and 0xFF are valid.
            return ((0x0010 <= reservation) && (reservation <= 0x00FF));
        }

        private void LogError(string reason, ITextStreamable stream)
        {
            // Uses the stream's current line number, so the report points at where parsing
            // stopped.
            Log.LogNonRecoverableError(LogEvent.dicomDatadictionary, "Illegal format: " + reason +
                " Line: " + stream.LineNumber);
        }

        /// <inheritdoc cref="object.ToString()"/>
        public override string ToString()
        {
            // Groups and reservations are written as four hex digits in the same key order that
            // FromStream expects.
            string EOL = SystemConstants.eol;
            string INDENT = "    ";
            StringBuilder sb = new StringBuilder("group = ");
            sb.Append(Convert.ToHexString((int)group, 4) + " {" + EOL);
            sb.Append(INDENT + "reservation = ");
            sb.Append(Convert.ToHexString((int)reservation, 4) + EOL);
            sb.Append(INDENT + "recognition = ");
            sb.Append(recognitionCodeName + EOL);
            sb.Append("}" +  EOL);
            return sb.ToString(); 
        }
        #endregion
    }
}
