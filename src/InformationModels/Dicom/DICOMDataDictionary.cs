/*
 * Holds the DICOM data dictionary with support for private attributes. After the base dictionary
 * loads, InitDICOM reads recognition code definitions, first from text files and then from
 * configuration data objects, into a static table keyed by group and lower-cased recognition code.
 * GetReallocationElement maps a group and recognition code name to its reserved element block.
 * GetRecognitionCodeString maps a tag back to a code, trying the per-instance reservations
 * dictionary first and the shared table second. Because the table is static, every instance,
 * including those made by Copy, sees the same definitions, and InitDICOM is the only public
 * initialization path.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

using Zentevik.EvvaVex.Private.InformationModels;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Stream;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Dicom
{
    /// <summary>
    /// Implementation of IDICOMDataDictionary, a data dictionary used for storage of DICOM data as described in PS3.3.
    /// This data dictionary adds the possibility to store Private Data Elements (attributes).
    /// </summary>
		/// <remarks>Class has method names in the form of GetXXX, which may be properties or methods.</remarks>
    public class DICOMDataDictionary : DataDictionary, IDICOMDataDictionary, IDICOMDataDictionaryModify
    {

        #region private static fields

        /// <summary>
        /// Static, so all instances share it: maps a group number to a table of definitions keyed
        /// by the trimmed, invariant lower-cased recognition code. Entries are only ever added or
        /// overwritten here, never removed.
        /// </summary>
        private static UIntKeyDictionary<Dictionary<string,IDICOMRecognitionCodeDefinition>> recognitionCodeGroupTable = new UIntKeyDictionary<Dictionary<string,IDICOMRecognitionCodeDefinition>>(19);

        #endregion

        #region constructors

        /// <summary>
        /// Copies made by Copy first get the configured flag here and then have it replaced by the
        /// source's value in the private Init.
        /// </summary>
        public DICOMDataDictionary() : base()
        {
            // Reads the checkRecognitionCodes flag under DataDictionary, with false passed as the
            // fallback. When set, duplicate definitions are logged as warnings and odd-group
            // attributes are checked after init.
            checkConsistency = Wall.RootGetBoolean("DataDictionary", "checkRecognitionCodes", false);
        }

        #endregion
        #region private fields

        /// <summary>
        /// Maps an odd group to the recognition code string reserved for it. It may stay null, in
        /// which case reservation-based lookups return null.
        /// </summary>
        private IDictionary<int, string> recognitionCodeReservations;

        /// <summary>
        /// Governs duplicate warnings during reading and the post-init check over odd-group
        /// attributes.
        /// </summary>
        private bool checkConsistency;

        #endregion

        #region implementation of IDICOMDataDictionaryModify

        /// <inheritdoc cref="IDICOMDataDictionaryModify.Init(String,String,Boolean)"/>
        public virtual void Init(string searchDir, string indexFileName, bool fixateAfterInit)
        {
            // Always throws, so callers must use InitDICOM, which supplies the recognition code
            // inputs this class needs.
            throw new InitializationException("Use InitDICOM to initialize DICOMDataDictionary");
        }

        /// <inheritdoc cref="IDICOMDataDictionaryModify.InitDICOM(String,String,String[],IDictionary{int,string},IDataObject[])"/>
        public virtual void InitDICOM(string searchDir, string indexFileName, 
            string[] recognitionCodeDefinitionFiles, IDictionary<int, string> theRecognitionCodeReservations, IDataObject[] recognitionCodeDefinitionsFromConfig)
        {
            // The file list is required, although it may be empty. The configuration array and
            // reservations may be null.
            if (recognitionCodeDefinitionFiles == null)
            {
                throw new InitializationException("recognitionCodeDefinitionFiles may not be null.");
            }
            // A missing reservations dictionary is not an error. It is only logged, and
            // reservation lookups then give null.
            if (theRecognitionCodeReservations == null && LogEvent.dicomDataDictionaryProperties.isOn)
            {
                string logInfoParameters = "recognitionCodeReservations is null.";
                Log.LogInfo(LogEvent.dicomDataDictionaryProperties, logInfoParameters);
            }

            // Loads the attribute definitions without fixating. This must happen before
            // ConsistencyCheckForNotEvenGroups, which walks AllAttributeDefinitions.
            base.Init(searchDir, indexFileName, InfoModelResourceLocator.assembly, false);
            // Set before the dump and consistency check. Both read reservations, the check through
            // GetRecognitionCodeString.
            recognitionCodeReservations = theRecognitionCodeReservations;

            // Fills the shared static table. Definitions already added by another instance stay in
            // place, and file entries with the same code do not replace them.
            ReadRecognitionCodeDefinitions(recognitionCodeDefinitionFiles, recognitionCodeDefinitionsFromConfig);

            if (LogEvent.dicomDataDictionaryDetails.isOn)
            {
                // Lists every group's definitions in the shared table, not just those read by this
                // call.
                DumpRecognitionCodes();
            }
            if (checkConsistency)
            {
                // Runs last, so both the definitions and the reservations are in place for the
                // lookups it makes.
                ConsistencyCheckForNotEvenGroups();
            }

        }
        #endregion

        #region implementation of IDICOMDataDictionary

        #region implementation of IDICOMDataDictionaryReadOnly

        /// <inheritdoc cref="IDICOMDataDictionaryReadOnly.RecognitionCodeReservations"/>
        public IDictionary<int, string> RecognitionCodeReservations
        {
            // Returns the same dictionary object that was stored, not a copy.
            get { return recognitionCodeReservations; }
            // Replacing this after init changes what GetRecognitionCodeString and the dump report.
            // The static definition table is not affected.
            set { recognitionCodeReservations = value; }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Used only by Copy. Only the flag and the reservations reference are taken over, since
        /// the recognition code table is static and already shared.
        /// </summary>
        private void Init(DICOMDataDictionary sourceDictionary, bool fixateAfterInit)
        {
            base.Init(sourceDictionary, fixateAfterInit);
            checkConsistency = sourceDictionary.checkConsistency;
            // The copy refers to the same reservations dictionary object as the source.
            recognitionCodeReservations = sourceDictionary.RecognitionCodeReservations;
        }

        /// <summary>
        /// File definitions come first: for duplicates the first one read wins. Configuration
        /// definitions follow and overwrite any existing entry with the same group and code.
        /// </summary>
        private void ReadRecognitionCodeDefinitions(
            string[] recognitionCodeDefinitionFiles, IDataObject[] recognitionCodeDefinitionsFromConfig)
        {
            int length = recognitionCodeDefinitionFiles.Length;
            Dictionary<string, IDICOMRecognitionCodeDefinition> tmpRecognitionCodeTable = null;
            string newRecognitionCode = null;
            IDICOMRecognitionCodeDefinition def = null;
            for (int i = 0; i < length; i++)
            {
                string file = recognitionCodeDefinitionFiles[i];
                if (LogEvent.dataDictionaryFiles.isOn)
                {
                    Log.LogInfo(LogEvent.dataDictionaryFiles, ToString() + "Start reading " + file + "...");
                }
                // Each file is resolved through DictionaryUtil against this assembly's resources
                // and then parsed as a sequence of definitions until the tokens run out.
                ITextStreamable stream = DictionaryUtil.GetTextStream(file, InfoModelResourceLocator.assembly);
                try
                {
                    while (stream.MoreTokens())
                    {
                        def = new DICOMRecognitionCodeDefinition();
                        // One malformed definition aborts the whole initialization. FromStream has
                        // already logged the exact reason and line.
                        if (!((ITextStreamParseable)def).FromStream(stream))
                        {
                            string reason = "IDICOMRecognitionCodeDefinition can not be streamed.";
                            Log.LogUserRecoverableError(LogEvent.dicomDatadictionary, reason);
                            throw new InitializationException(reason);
                        }
                        // Keys by the group the definition parsed. FromStream only accepts odd
                        // groups other than 0x0001.
                        tmpRecognitionCodeTable = GetRecognitionCodeTable(def.Group);
                        // Codes are compared case-insensitively. The lookup in
                        // GetReallocationElement lower-cases the same way, after trimming.
                        newRecognitionCode = def.RecognitionCode.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        if (!tmpRecognitionCodeTable.ContainsKey(newRecognitionCode))
                        {
                            // Add new definition
                            tmpRecognitionCodeTable[newRecognitionCode] = def;
                        }
                        else
                        {
                            // A later duplicate from a file is dropped. It is only reported when
                            // consistency checking is on.
                            if (checkConsistency)
                            {
                                LogWarning(tmpRecognitionCodeTable, def);
                            }
                        }
                    }

                    if (LogEvent.dataDictionaryFiles.isOn)
                    {
                        Log.LogInfo(LogEvent.dataDictionaryFiles, LogFormat.ClassName(this) + "Completed reading " + file + "...");
                    }
                }
                finally
                {
                    //Ensure the file handle is cleaned up.
                    stream.Close();
                }
            }

            // Config override and additions.
            if (recognitionCodeDefinitionsFromConfig != null)
            {
                // Each configuration object is optional, and any entry lacking a non-empty code,
                // an odd group or a reservation is skipped without a message.
                int configSize = recognitionCodeDefinitionsFromConfig.Length;
                IDataObject defineCodesFromConfig = null;
                string[] recCode = null;
                for (int i = 0; i < configSize; i++)
                {
                    def = new DICOMRecognitionCodeDefinition();
                    defineCodesFromConfig = recognitionCodeDefinitionsFromConfig[i];
                    if (defineCodesFromConfig != null)
                    {
                        // The first string value of this tag becomes the recognition code. The two
                        // following tags supply the group and the reservation.
                        recCode = defineCodesFromConfig.GetString(805377156u);
                        if (recCode != null && recCode[0].CompareTo("") != 0)
                        {
                            def.RecognitionCode = recCode[0];
                            ushort[] newGroup = defineCodesFromConfig.GetUInt16(805377157u);
                            // Even groups are skipped silently here. An odd group of 0x0001 passes
                            // this test, but the Group setter then throws FailException.
                            if (newGroup != null && ((int)newGroup[0]) % 2 == 1)
                            {
                                def.Group = (uint)newGroup[0];
                                ushort[] newReservation = defineCodesFromConfig.GetUInt16(805377158u);
                                if (newReservation != null)
                                {
                                    // The setter throws FailException for values outside 0x10 to
                                    // 0xFF, ending the read.
                                    def.Reservation = (uint)newReservation[0];
                                    tmpRecognitionCodeTable = GetRecognitionCodeTable(newGroup[0]);
                                    newRecognitionCode = recCode[0].ToLower(System.Globalization.CultureInfo.InvariantCulture);
                                    if (tmpRecognitionCodeTable.ContainsKey(newRecognitionCode) && checkConsistency)
                                    {
                                        LogWarning(tmpRecognitionCodeTable, def);
                                    }
                                    // Assigned unconditionally, so a configuration entry replaces
                                    // any file or earlier definition with the same group and code.
                                    tmpRecognitionCodeTable[newRecognitionCode] = def;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Passes an empty file list, so only the configuration path runs. Given entries therefore
        /// override existing ones in the shared table.
        /// </summary>
        internal void AddAdditionalRecognitionCodes(IDataObject[] addiCodes)
        {
            ReadRecognitionCodeDefinitions(new string[0], addiCodes);
        }

        /// <summary>
        /// Get reallocation element based on the attribute group, element and recognition code.
        /// </summary>
        /// <param name="group">Group in attribute tag</param>
        /// <param name="element">Element in attribute tag (may not be correct)</param>
        /// <param name="recognitionCodeName">Recognition code associated with the arrtibute tag</param>
        /// <returns>Reallocation element if found, -1 otherwise</returns>
		/// <remarks>If more than one recognition code definitions exist, the last one is returned.
		/// Only first response of the core dictionary is taken into account.</remarks>
        public virtual int GetReallocationElement(int group, int element, string recognitionCodeName)
        {
            // Stays -1 when the group is known but the code is not. In that case the
            // reservation-based fallback is not tried.
            int reallocationElement = -1;

            Dictionary<string, IDICOMRecognitionCodeDefinition> tmpRecognitionCodeTable;
            if (!recognitionCodeGroupTable.TryGetValue((uint)group, out tmpRecognitionCodeTable))
            {
                // Groups without any definition fall back to deriving the element from the code
                // text itself.
                reallocationElement = GetReallocationElementFromReservation(recognitionCodeName, group, element);
            }
            else 
            {
                IDICOMRecognitionCodeDefinition def;
                // Trims and lower-cases to match how keys were stored. The result is the
                // reservation, a value from 0x10 to 0xFF.
                if (tmpRecognitionCodeTable.TryGetValue(recognitionCodeName.Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture), out def))
                {
                    reallocationElement = (int)def.Reservation;
                }
            }

            // Log if the group was not found or the recognitionCodeName in an existing group was not found.
            if (reallocationElement == -1 && LogEvent.dicomDataDictionaryDetails.isOn)
            {
                string message;
                StringBuilder sb = new StringBuilder("No element definition present in group: ");
                lock (sb)
                {
                    sb.Append(Zentevik.EvvaVex.Private.Base.Utilities.Convert.ToHexString(group, 4, true));
                    sb.Append(" with recognition code: ");
                    sb.Append(recognitionCodeName);
                    message = sb.ToString();
                }
                Log.LogInfo(LogEvent.dicomDataDictionaryDetails, message);
            }
            return reallocationElement;
        }
        /// <summary>
        /// Get the recognition code string (as opposed to recognition code name) based on tag.
        /// </summary>
        /// <param name="tag">The tag that contains group and element for attribute identification.</param>
        /// <returns>Recognition code string.</returns>
		/// <remarks>If more than one recognition code definition with the same reservation exist, the last one is returned.</remarks>
        public virtual string GetRecognitionCodeString(uint tag)
        {
            // The group and element are kept as ints so they can be compared with the reservations
            // dictionary keys and the definitions' reservations.
            int group = (int)GetGroup(tag);
            int element = (int) GetElement(tag);
            // Reservation-derived strings take precedence over the definition table.
            string recogCodeStr = GetRecognitionCodeFromReservation(group, element);
            if (recogCodeStr != null)
            {
                return recogCodeStr;
            }
            Dictionary<string, IDICOMRecognitionCodeDefinition> tmpRecognitionCodeTable;

            if (recognitionCodeGroupTable.TryGetValue((uint)group, out tmpRecognitionCodeTable))
            {
                // Compares the raw element with each reservation (0x10 to 0xFF) and returns the
                // first enumerated match. A full element such as 0x1010 matches nothing here.
                foreach (IDICOMRecognitionCodeDefinition def in tmpRecognitionCodeTable.Values)
                {
                    uint reservation = def.Reservation;
                    if (element == reservation)
                    {
                        return def.RecognitionCode;
                    }
                }
            }

            if (LogEvent.dicomDataDictionaryDetails.isOn)
            {
                StringBuilder details = new StringBuilder();
                details.Append("No recognition code string defined for the tag: ");
                details.Append(Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag));
                Log.LogInfo(LogEvent.dicomDataDictionaryDetails, details.ToString());
            }
            return null;
        }
        #endregion

        #region private/protected methods
        /// <summary>
        /// Creates and registers an empty table on first use of a group. Merely asking therefore
        /// adds the group to the shared table.
        /// </summary>
        private Dictionary<string, IDICOMRecognitionCodeDefinition> GetRecognitionCodeTable(uint group)
        {
            Dictionary<string, IDICOMRecognitionCodeDefinition> tmpRecognitionCodeTable;

            if (!recognitionCodeGroupTable.TryGetValue(group, out tmpRecognitionCodeTable))
            {
                tmpRecognitionCodeTable = new Dictionary<string, IDICOMRecognitionCodeDefinition>(1);
                recognitionCodeGroupTable[group] = tmpRecognitionCodeTable;
            }
            return tmpRecognitionCodeTable;
        }

        /// <summary>
        /// Builds a code string for slots 0x10 to 0x9F of an odd group above 1, numbering them from
        /// 001 by subtracting 15. For example, slot 0x20 (32) gives 17, padded to "017", so the
        /// result is the reserved string plus " DD 017".
        /// </summary>
        private string GetRecognitionCodeFromReservation(int group, int slot)
        {
            if (recognitionCodeReservations == null)
            {
                return null;
            }
            // Any even group, groups 0 and 1, and slots outside 16 to 159 give null, and the table
            // lookup in the caller is then tried.
            if (group <= 1 || group%2 == 0 || slot < 16 || slot >159)
            {
                return null;
            }
            string recogCodeStr = null;
            string tmpRecCodeStr;
			if (recognitionCodeReservations.TryGetValue(group, out tmpRecCodeStr))
			{
				string elementString = "000" + (slot - 15);
				elementString = elementString.Substring(elementString.Length - 3);
				recogCodeStr = tmpRecCodeStr + " DD " + elementString;
			}
            return recogCodeStr;
        }

		/// <summary>
		/// Applies the inverse of GetRecognitionCodeFromReservation to a code string. A code that
		/// starts with one of the tested letters but neither tested name returns the passed element
		/// unchanged.
		/// </summary>
		private int GetReallocationElementFromReservation(string recognitionCodeString, int group, int element)
		{
			// A code whose first letter starts neither name tested below gives -1.
			if (recognitionCodeString.Length < 3)
			{
				return -1;
			}
			char first = recognitionCodeString[0];
			if (first != 'z' && first != 'Z' && first != 'd' && first != 'D')
			{
				return -1;
			}
			string recognitionCodeLow = recognitionCodeString.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			// Both prefixes are compared after lower-casing, so the match is case-insensitive.
			if (recognitionCodeLow.StartsWith("zentevik") || recognitionCodeLow.StartsWith("dorlelio"))
			{
				string ddStrStartTag = "imaging dd ";
				int pos = recognitionCodeLow.IndexOf(ddStrStartTag);
				// The marker must come after the start of the string. The number after it is a
				// decimal slot: "... imaging dd 017" becomes 17 + 15 = 0x20.
				if (pos > 0) 
				{
					// Group 0x7053 is handled only by the branch below, so a standard marker in
					// that group gives -1.
					if (group == 0x7053)
					{
						return -1;
					}
					// Found standard imaging dd tag
					pos += ddStrStartTag.Length;
					// Yields -1 when the text after the marker is not a number or falls outside
					// 0x10 to 0x9F.
					element = ParseElement(recognitionCodeLow.Substring(pos));
				}
				else if (group == 0x7053 && recognitionCodeLow.IndexOf("pet private group") > 0)
				{
					// Found pet imaging dd tag
					pos = recognitionCodeLow.IndexOf("dd");
					if (pos > 0)
					{
						// Skips "dd" plus one character and parses the rest as a decimal slot.
						element = ParseElement(recognitionCodeLow.Substring(pos + 3));
					}
					else if (element < 0x0010 || element > 0x009f)
					{
						// Without a "dd" marker, the passed element is kept only if it lies in the
						// 0x10 to 0x9F block.
						element = -1;
					}
				}
				else
				{
					// Codes with one of the tested names but neither marker give -1.
					element = -1;
				}
			}
			return element;
		}

		/// <summary>
		/// Turns a 1-based decimal slot into an element. For example, "1" gives 0x10, "144" gives
		/// 0x9F, and "145" or non-numeric text gives -1.
		/// </summary>
		private int ParseElement(string elementString)
		{
			int element = -1;
			try
			{
				// Trailing text after the number makes the parse fail, and the catch then returns
				// -1.
				element = int.Parse(elementString, System.Globalization.CultureInfo.InvariantCulture);
				element += 0x000f;
				if (element < 0x0010 || element > 0x009f)
				{
					element = -1;
				}
			}
			catch (Exception)
			{
				element = -1;
			}
			return element;
		}

		/// <summary>
		/// Warns for each attribute in an odd group other than 0x0001 whose element block has no
		/// recognition code. Element 0 is skipped. It only logs and never throws.
		/// </summary>
		private void ConsistencyCheckForNotEvenGroups()
		{
			System.Collections.IList allAttributeDefinitions = AllAttributeDefinitions;
			int count = allAttributeDefinitions.Count;
			for (int i = 0; i < count; i++)
			{
				IDataAttributeDefinition def = (IDataAttributeDefinition)allAttributeDefinitions[i];
				uint tag = def.Tag;
				uint group = GetGroup(tag);
				uint element = GetElement(tag);
				if (group != 0x0001 && (group % 2) != 0 && element != 0)
				{
					
					if ( element > 0xff)
					{
						// Reduces a full private element to its block: 0x1023 becomes 0x10. This
						// is the form that GetRecognitionCodeString compares with reservations.
						element = ((element & 0xff00) >> 8);
					}
					uint newTag = Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag.GetTag(group, element);
					// A null result means neither the reservations nor the shared table cover this
					// block.
					if (GetRecognitionCodeString(newTag) == null)
					{
						if (LogEvent.dicomDataDictionaryConsistency.isOn)
						{
							Log.LogWarning(LogEvent.dicomDataDictionaryConsistency, "No recognition code string defined for the tag: " + Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag));
						}
					}
				}
			}
		}

        /// <inheritdoc cref="IDataDictionaryModify.Copy()"/>
        public override IDataDictionaryModify Copy()
		{
			// The constructor reads the flag from configuration first. Init then replaces it with
			// this instance's value and shares the reservations object.
			DICOMDataDictionary copy = new DICOMDataDictionary();
			copy.Init(this, false);
			return copy;

		}

        #region debug
        private void DumpRecognitionCodes()
        {
            Log.LogInfo(LogEvent.dicomDataDictionaryDetails,"Start dump of all recognition codes ------------------------");
            // Walks the static table, so definitions added by any instance are listed.
            IEnumerator<KeyValuePair<uint, Dictionary<string, IDICOMRecognitionCodeDefinition>>> iter = recognitionCodeGroupTable.GetEnumerator();
            {
                while (iter.MoveNext())
                {
                    Dictionary<string, IDICOMRecognitionCodeDefinition> rcdt = iter.Current.Value;
                    System.Collections.IEnumerator enumerator = rcdt.Values.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        DICOMRecognitionCodeDefinition def = (DICOMRecognitionCodeDefinition)enumerator.Current;
                        Log.LogInfo(LogEvent.dicomDataDictionaryDetails, def.ToString());
                    }
                }
            }

            Log.LogInfo(LogEvent.dicomDataDictionaryDetails, "End dump of all recognition codes --------------------------");
            if (recognitionCodeReservations != null)
            {
                Log.LogInfo(LogEvent.dicomDataDictionaryDetails, "Start dump of all recognition code reservations ------------");
                System.Collections.IEnumerator enumerator = recognitionCodeReservations.Keys.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // Groups are logged in lowercase hexadecimal without padding.
                    int group = (int)enumerator.Current;
                    string recognitionCode = recognitionCodeReservations[group];
                    Log.LogInfo(LogEvent.dicomDataDictionaryDetails, "Group: " + System.Convert.ToString(group, 16) + " recognition code string: " + recognitionCode);
                }
                Log.LogInfo(LogEvent.dicomDataDictionaryDetails, "End dump of all recognition code reservations --------------");
            }
            else {
                Log.LogInfo(LogEvent.dicomDataDictionaryDetails, "No recognition code reservations available for dumping--------------");
            }
        }

        /// <summary>
        /// Expects an entry for the definition's lower-cased code to exist in the table. Both
        /// callers check this before calling.
        /// </summary>
        private void LogWarning(Dictionary<string, IDICOMRecognitionCodeDefinition> tmpRecognitionCodeTable, IDICOMRecognitionCodeDefinition definition)
        {
            // The message is built even when the consistency event is off. It shows the new
            // definition first and the stored one second.
            string message = "Recognition code already defined: " + definition.ToString()
                + "current definition: " + tmpRecognitionCodeTable[definition.RecognitionCode.ToLower(System.Globalization.CultureInfo.InvariantCulture)].ToString();
            if (LogEvent.dicomDataDictionaryConsistency.isOn)
            {
                Log.LogWarning(LogEvent.dicomDataDictionaryConsistency, message);
            }
        }
        #endregion


        #endregion
	}
}
