/*
 * Builds a data dictionary from an index file. The index's three header values fill the
 * dictionary's issuer, modality and version IDs where they are still unset. Each listed file is
 * then read into the builder according to its ending, and .apf entries recurse into
 * BuildDictionary as nested indexes. When a base dictionary is given, its recorded file locations
 * are re-read first, so later definitions count as new. File names and definitions come from lazy
 * iterators that share the index's text stream, so they must be fully enumerated before that
 * stream is closed. The resulting locations, base first, are stored on the dictionary so a later
 * extension can replay them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Zentevik.EvvaVex.Private.Base.Utilities.Stream;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Stream;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Utilities.Base.Native;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    /// <summary>
    /// Reads and adds definitions in a datadictionary to a DataDictionaryBuilder. 
    /// </summary>
    public class DataDictionaryReader
    {
        /// <summary>
        /// Fills the builder's dictionary from the index file, which is found through searchDir or
        /// the fallback assembly. An InitializationException raised while reading is logged with
        /// the dictionary's ID string and rethrown as a new InitializationException that carries
        /// only the combined message. Once the index stream has been opened, it is closed on both
        /// the success and the failure path.
        /// </summary>
        public static void BuildDictionary(DataDictionaryBuilder dictionaryBuilder, IDataDictionary baseDictionary, string searchDir, string dictionaryIndexFileName, Assembly fallback)
        {
            bool fail = false;
            string failMessage = null;

            // The builder's dictionary must support IDataDictionaryModify here and be a
            // DataDictionary further down; either cast throws otherwise.
            IDataDictionaryModify dictionary = (IDataDictionaryModify)dictionaryBuilder.GetDictionary();

            ResourceBaseLocation indexfileLocation;
            ITextStreamable textStream = DictionaryUtil.GetTextStream(searchDir, dictionaryIndexFileName, fallback, out indexfileLocation);

            try
            {
                // One-element arrays serve as output slots for ReadVersionFromStream. The model
                // version becomes the dictionary's version ID, ProductGroup becomes its issuer and
                // ProductModelVersion becomes its modality.
                string[] pmsversion = new string[1];
                string[] issuer = new string[1];
                string[] modalityversion = new string[1];
                ReadVersionFromStream(textStream, pmsversion, issuer, modalityversion);
                // Each ID is filled only while it is still null, so a nested .apf index read
                // through ReadAndCloseStream keeps the IDs already set by the outermost index.
                if (dictionary.DataDictionaryIdIssuer == null)
                {
                    dictionary.DataDictionaryIdIssuer = issuer[0];
                }
                if (dictionary.DataDictionaryIdModality == null)
                {
                    dictionary.DataDictionaryIdModality = modalityversion[0];
                }
                if (dictionary.DataDictionaryIdVersion == null)
                {
                    dictionary.DataDictionaryIdVersion = pmsversion[0];
                }
                // Static context shared with the definition readers; a nested .apf index
                // overwrites it, and it is not restored afterwards.
                DataAttributeDefinition.CurrentIndexFile = dictionaryIndexFileName;

                ResourceLocation[] baselocations = null;
                if (baseDictionary != null)
                {
                    // This is thrown inside the try, so the catch below logs it and rethrows it
                    // prefixed with this dictionary's ID.
                    if (!(baseDictionary is DataDictionary))
                    {
                        throw new InitializationException("The Base Dictionary is not a .NET accessible MCS implementation. Therefore no extension possible.");
                    }
                    DataDictionary basedictionary = (DataDictionary)baseDictionary;
                    baselocations = basedictionary.FileLocations;
                    // copy all definitions into builder
                    ReadBaseDefinitions(dictionaryBuilder, baselocations);
                }

                // from this point any definitions made will be seen as new definitions and will not extend
                string filesearchPath = null;
                // Search paths are joined with ';'. For example, searchDir "C:\dicts" and the
                // absolute index "D:\idx\main.apf" give "C:\dicts;D:\idx;" and filesearchPath
                // "D:\idx". With a null searchDir and a relative index name, both stay empty or
                // null, and wildcards resolve against the install directory.
                string filesearchpaths = ";";
                string searchdir = "";
                if (searchDir != null && searchDir.Length > 0)
                {
                    searchdir = searchDir + filesearchpaths;
                }
                if (ResourceUtil.IsAbsolute(dictionaryIndexFileName))
                {
                    filesearchPath = Path.GetDirectoryName(dictionaryIndexFileName);
                    searchdir = searchdir + filesearchPath +
                        filesearchpaths;
                }
                // Continues tokenizing the same stream just past the header entries. Nothing is
                // read yet, because this, the wildcard expansion and ReadDefinitions are all lazy.
                // Reading happens only when ToArray enumerates them below, which must stay inside
                // this try so the stream is still open.
                IEnumerable<string> dictionaryFileNames = ReadFileNamesFromStream(textStream);
                // expanded the dictionaryfilenames with *
                IEnumerable<string> expandedDictionaryFileNames = ExpandFileNameWildCards(filesearchPath, dictionaryFileNames);
                IEnumerable<ResourceLocation> resourceLocationToAdd = ReadDefinitions(dictionaryBuilder, searchdir, expandedDictionaryFileNames, fallback);

                DataDictionary resultDictionary = (DataDictionary)dictionary;

                if (baselocations != null)
                {
                    // Base locations come first, then the new locations, so a dictionary built on
                    // top of this one re-reads base files before the new ones in this order.
                    resultDictionary.FileLocations = baselocations.Concat(resourceLocationToAdd).ToArray();
                }
                else
                {
                    resultDictionary.FileLocations = resourceLocationToAdd.ToArray();
                }
            }
            catch (InitializationException ex)
            {
                // The failure is remembered and thrown after the finally block; the original
                // exception is passed only to the log.
                fail = true;
                failMessage = "Failed initializing " + DictionaryUtil.GetIDString(dictionary) + ". Original exception: " + ex.Message;
                Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, failMessage, ex);
            }
            finally
            {
                textStream.Close();
            }

            if (fail)
            {
                throw new InitializationException(failMessage);
            }
        }

        /// <summary>
        /// Lazily reads each listed file into the builder in list order and yields its location
        /// only after the file has been fully read. A caller that stops enumerating early leaves
        /// later files unread and never logs the timing. Names that are empty or start with "//"
        /// are skipped.
        /// </summary>
        public static IEnumerable<ResourceLocation> ReadDefinitions(DataDictionaryBuilder dictionaryBuilder, string searchPaths, IEnumerable<string> dictionaryFileNames, Assembly fallback)
        {
            HighPerformanceTimer timing = null;
            StartTiming(ref timing);
            string dictionaryID = DictionaryUtil.GetIDString(dictionaryBuilder.GetDictionary());

            foreach (string fileName in dictionaryFileNames)
            {
                if (string.IsNullOrEmpty(fileName) || fileName.StartsWith("//"))
                {
                    continue;
                }
                if (fileName.StartsWith("@"))
                {
                    if (fileName == "@OverrideModeOn")
                    {
                        dictionaryBuilder.OverrideMode = true;
                    }
                    else if (fileName == "@OverrideModeOff")
                    {
                        dictionaryBuilder.OverrideMode = false;
                    }
                    else if (fileName == "@IgnoreHierarchyOn")
                    {
                        dictionaryBuilder.IgnoreHierarchy = true;
                    }
                    else if (fileName == "@IgnoreHierarchyOff")
                    {
                        dictionaryBuilder.IgnoreHierarchy = false;
                    }
                    else if (fileName == "@ReuseAttributeDefOn")
                    {
                        dictionaryBuilder.ReuseAttributeDef = true;
                    }
                    else if (fileName == "@ReuseAttributeDefOff")
                    {
                        dictionaryBuilder.ReuseAttributeDef = false;
                    }
                    else
                    {
                        Log.LogWarning(LogEvent.dataDictionaryFiles, "Ignoring unknown @ pragma  " + fileName + " while reading dictionary :" + dictionaryID);
                    }
                }
                else
                {
                    if (LogEvent.dataDictionaryFiles.isOn)
                    {
                        Log.LogInfo(LogEvent.dataDictionaryFiles, "Start reading dictionary definitions from " + fileName + " for " + dictionaryID);
                    }
                    // Static context for the definition readers, set before the file's stream is
                    // opened.
                    DataAttributeDefinition.CurrentDataFile = fileName;
                    Stream stream;
                    ResourceLocation resourceLocationToAdd;

                    try
                    {
                        ResourceBaseLocation resourceBaseLocation;
                        // The base location where the file was found is recorded together with the
                        // name as given, so ReadBaseDefinitions can later reopen the same file.
                        stream = DictionaryUtil.GetStream(searchPaths, fileName, fallback, out resourceBaseLocation);
                        resourceLocationToAdd = new ResourceLocation(resourceBaseLocation, fileName);
                    }
                    catch (InitializationException ex)
                    {
                        string logMessage = "Failed opening file, file name: " + fileName + ".";
                        Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, logMessage, ex);
                        // The failure is logged here and rethrown as a FailException with the
                        // original as its inner exception.
                        throw new FailException(logMessage, ex);
                    }

                    // This runs before the yield, so by the time a caller sees a location, that
                    // file's definitions are already in the builder.
                    ReadAndCloseStream(dictionaryBuilder, stream, fileName, searchPaths, fallback);
                    yield return resourceLocationToAdd;
                }
            }

            StopTiming(ref timing, "ReadDefinitions() takes ");
        }

        /// <summary>
        /// Base files are read again with no fallback assembly, so each location has to open its
        /// own stream.
        /// </summary>
        public static void ReadBaseDefinitions(DataDictionaryBuilder dictionaryBuilder, ResourceLocation[] fileLocations)
        {
            HighPerformanceTimer timing = null;
            StartTiming(ref timing);
            string dictionaryID = DictionaryUtil.GetIDString(dictionaryBuilder.GetDictionary());

            // Replays the base dictionary's files in their recorded order, which puts its own
            // base's files first. The builder thus holds the base dictionary's definitions before
            // any new files are added.
            for (int i = 0, count = fileLocations.Length; i < count; i++)
            {
                ResourceLocation resourceLocation = fileLocations[i];
                string fileName = resourceLocation.FileName;
                if (LogEvent.dataDictionaryFiles.isOn)
                {
                    Log.LogInfo(LogEvent.dataDictionaryFiles, "Start reading base dictionary definitions from " + fileName + " for " + dictionaryID);
                }

                Stream stream;
                try
                {
                    // Each recorded location opens its own stream; a failure is logged and
                    // rethrown as a FailException naming the file.
                    stream = fileLocations[i].ResourceAsStream;
                }
                catch (InitializationException ex)
                {
                    string logMessage = "Failed opening file from base dictionary, file name: " + fileName + ".";
                    Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, logMessage, ex);
                    throw new FailException(logMessage, ex);
                }

                // A nested .apf here is searched for, with its own files, where it was found.
                ReadAndCloseStream(dictionaryBuilder, stream, fileName, resourceLocation.SearchPath, null);
            }

            StopTiming(ref timing, "ReadBaseDefinitions() takes ");
        }


        // takes care of Data Dictionary WildCard
        // use the path and filename pattern to match the list of files to process
        private static IEnumerable<string> ExpandFileNameWildCards(string indexFilePath, IEnumerable<string> dictionaryFileNames)
        {

            // Names without '*' pass through unchanged. For a name with '*', the directory part is
            // resolved against the index file's directory, or against the install directory when
            // the index path was relative, and the file-name part becomes the search pattern. An
            // absolute directory part is used as is, since Path.Combine returns a rooted second
            // argument unchanged. For example, "defs\*.dad" with index directory "D:\idx" lists
            // D:\idx\defs and yields full paths such as "D:\idx\defs\a.dad".
            foreach (string cur in dictionaryFileNames)
            {
                if (!cur.Contains('*'))
                {
                    yield return cur;
                }
                else
                {
                    // a wildcard exist for this file name
                    string path = Path.GetDirectoryName(cur);

                    if (indexFilePath == null)
                    {
                        //Relative Path
                        path = Path.Combine(NativeConfiguration.InstallDir, path);
                    }
                    else
                    {
                        path = Path.Combine(indexFilePath, path);
                    }
                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    // A missing directory yields nothing, with no error and no log entry.
                    if (dirInfo.Exists)
                    {
                        var fileName = Path.GetFileName(cur);
                        foreach (var fileInfo in dirInfo.GetFiles(fileName))
                        {
                            yield return fileInfo.FullName;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Picks the reader by file ending; a name with none of the four endings reads nothing but
        /// is still logged as completed. Every exception, including one from a nested index, is
        /// logged and wrapped in an InitializationException naming the file, so nested failures
        /// arrive with one wrapper per level. The stream is closed in every case.
        /// </summary>
        private static void ReadAndCloseStream(DataDictionaryBuilder dictionaryBuilder, Stream stream, string fileName, string searchPaths, Assembly fallback)
        {
            try
            {
                // One file  
                if (fileName.EndsWith(".dad"))
                {
                    DataDictionaryApfReader reader = new DataDictionaryApfReader(dictionaryBuilder);
                    reader.ReadDataAttributeDefinitions(stream);
                }
                else if (fileName.EndsWith(".dotd"))
                {
                    DataDictionaryApfReader reader = new DataDictionaryApfReader(dictionaryBuilder);
                    reader.ReadDataObjectTypeDefinition(stream);
                }
                else if (fileName.EndsWith(".xml"))
                {
                    DataDictionaryXmlReader.Read(dictionaryBuilder, stream);
                }
                else if (fileName.EndsWith(".apf"))
                {
                    // A nested index is reopened by name through searchPaths and fallback; the
                    // passed stream is only closed. The nested index shares this builder and
                    // dictionary, and its FileLocations assignment is overwritten by the outer
                    // BuildDictionary. The outer list holds this .apf itself, so replaying that
                    // list re-reads the nested files.
                    BuildDictionary(dictionaryBuilder, null, searchPaths, fileName, fallback);
                }
                if (LogEvent.dataDictionaryFiles.isOn)
                {
                    Log.LogInfo(LogEvent.dataDictionaryFiles, "Completed reading " + fileName + "...");
                }
            }
            catch (Exception ex)
            {
                string logMessage = "Error in file " + fileName + ": ";
                Log.LogNonRecoverableError(LogEvent.dataDictionary, logMessage, ex);
                throw new InitializationException(logMessage, ex);
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// The timer exists only while timing details are logged; ref hands it back to the caller's
        /// local so StopTiming can use it.
        /// </summary>
        private static void StartTiming(ref HighPerformanceTimer timing)
        {
            if (LogEvent.dataDictionaryTimingDetails.isOn)
            {
                timing = new HighPerformanceTimer();
                timing.Start();
            }
        }

        private static void StopTiming(ref HighPerformanceTimer timing, string message)
        {
            if (LogEvent.dataDictionaryTimingDetails.isOn)
            {
                timing.Stop();
                Log.LogInfo(LogEvent.dataDictionaryTimingDetails, message + timing.ElapsedMilliStr);
            }
        }

        /// <summary>
        /// Reads the three required header entries in this fixed order, each written as a name
        /// followed by '=' and a value. Numbers come back as strings, so a version value keeps its
        /// text, and ':' and '\\' count as word characters so drive-letter paths stay one token. A
        /// missing, misnamed or reordered entry throws FailException with the current line number.
        /// </summary>
        internal static void ReadVersionFromStream(ITextStreamable textStream, string[] dorlelioVersion, string[] issuer, string[] modalityVersion)
        {
            // Outputs are cleared first, so none keeps a value from an earlier call if parsing
            // throws.
            dorlelioVersion[0] = null;
            issuer[0] = null;
            modalityVersion[0] = null;

            textStream.ParseNumberAsString(true);
            textStream.SetWordChars((int)':', (int)':');
            textStream.SetWordChars((int)'\\', (int)'\\');
            if (textStream.AcceptString("DORLELIOModelVersion") && textStream.AcceptDelimiter((int)'='))
            {
                dorlelioVersion[0] = textStream.StringValue;
            }
            else
            {
                throw new FailException("Illegal format of data dictionary index file.  Missing 'DORLELIOModelVersion =' at Line " + textStream.LineNumber);
            }
            if (textStream.AcceptString("ProductGroup") && textStream.AcceptDelimiter((int)'='))
            {
                issuer[0] = textStream.StringValue;
            }
            else
            {
                throw new FailException("Illegal format of data dictionary index file.  Missing 'ProductGroup =' at Line " + textStream.LineNumber);
            }
            if (textStream.AcceptString("ProductModelVersion") && textStream.AcceptDelimiter((int)'='))
            {
                modalityVersion[0] = textStream.StringValue;
            }
            else
            {
                throw new FailException("Illegal format of data dictionary index file.  Missing 'ProductModelVersion =' at Line " + textStream.LineNumber);
            }
        }

        private static IEnumerable<string> ReadFileNamesFromStream(ITextStreamable textStream)
        {
            textStream.ParseNumberAsString(true);
            textStream.SetWordChars((int)':', (int)':');
            textStream.SetWordChars((int)'\\', (int)'\\');
            textStream.SetWordChars((int)'/', (int)'/');
            textStream.SetWordChars((int)'*', (int)'*');
            textStream.SetWordChars((int)'@', (int)'@');
            while (textStream.MoreTokens())
            {
                string stringValue = textStream.StringValue;
                try
                {
                    if (stringValue == null)
                    {
                        throw new FailException("Illegal format of data dictionary index file. File name not retrieved at : Line " + textStream.LineNumber);
                    }
                    else
                        if (!stringValue.EndsWith(".dad") && !stringValue.EndsWith(".dotd") && !stringValue.EndsWith(".xml") && !stringValue.EndsWith(".apf") && !stringValue.StartsWith("@"))
                    {
                        throw new FailException("Unknown type for file \"" + stringValue + "\" from data dictionary index file at : Line " + textStream.LineNumber);
                    }
                }
                catch (FormatException fe)
                {
                    throw new FailException("Illegal format of data dictionary index file at : Line " + textStream.LineNumber, fe);
                }
                // Names are yielded one at a time, so a bad token fails only when enumeration
                // reaches it, after all earlier files have already been read into the builder.
                yield return stringValue;
            }
        }
    }
}
