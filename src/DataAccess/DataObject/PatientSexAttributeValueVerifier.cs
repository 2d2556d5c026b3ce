/*
 * Checks whether an attribute value is an accepted patient sex. Null is accepted, and an IString
 * passes when its text is M, F or O in either case, or is null or empty. Any other value fails.
 * Each VerifyValue call resets LastErrorMessage first, so the message always describes only the
 * latest call.
 */
using System;
using System.Globalization;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
   /// <summary>
   /// Allows verification of data objects with an 'patient sex' as data attributes: 
   /// all strings with values m|M|f|F|o|O are valid; empty strings are valid; all other string values are invalid.
   /// </summary>
   public class PatientSexAttributeValueVerifier: IDataAttributeVerifier
   {
      #region Constants

      private const string NOT_A_STRING_MSG = "Patient sex attribute value not of type 'IString'";
      private const string INVALID_PATIENT_SEX_MSG = "Invalid patient sex value: ";
      private const string MALE_SEX = "M";
      private const string FEMALE_SEX = "F";
      private const string OTHER_SEX = "O";

      #endregion Constants

      #region Attributes

      /// <summary>
      /// Stays null after a passing check and is set only when VerifyValue returns false.
      /// </summary>
      private string lastErrorMessage;

      #endregion Attributes

      #region IDataAttributeVerifier Members

      public virtual bool VerifyValue(IDataAttributeValue attributeValue)
      {
         bool result = false;

         lastErrorMessage = null;
         if (attributeValue == null)
         {
            result = true; // we don't verify null values
         }
         else if (attributeValue is IString)
         {
            string v = ((IString) attributeValue).Value;
            // The comparison ignores case under the invariant culture and matches whole strings,
            // so "f" passes but "female" fails; for v "x" the result is false and the message ends
            // in "x".
            result = (String.Compare(v, MALE_SEX, true, CultureInfo.InvariantCulture) == 0
                      || String.Compare(v, FEMALE_SEX, true, CultureInfo.InvariantCulture) == 0
                      || String.Compare(v, OTHER_SEX, true, CultureInfo.InvariantCulture) == 0
                      || String.IsNullOrEmpty(v));
            if (!result)
            {
               lastErrorMessage = INVALID_PATIENT_SEX_MSG + v;
            }
         }
         else
         {
            // A value that is not an IString fails here, because result keeps its initial false.
            lastErrorMessage = NOT_A_STRING_MSG;
         }
         return result;
      }

      public string LastErrorMessage
      {
         get
         {
            return lastErrorMessage;
         }
      }

      #endregion IDataAttributeVerifier Members
   }
}
