/*
 * Parses two text formats into one shared DataDictionaryBuilder. One stream holds attribute
 * definitions, each turned into an UnfinishedAttributeDef. The other holds object type and module
 * blocks, registered through the builder's find-or-create methods. Both public readers wrap the
 * raw stream in an ITextStreamable, keep numbers as strings, and loop until tokens run out.
 * Malformed attribute entries are logged and returned as null, which the caller turns into an
 * InitializationException; object type and module errors raise FailException through FatalDotd,
 * which the outer catch logs and rewraps.
 */
using System;
using System.IO;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Interfaces.Stream;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
  /// <summary>
  /// Keeps no parsing state of its own besides the builder; token position and line numbers live in
  /// the ITextStreamable made for each read.
  /// </summary>
  public class DataDictionaryApfReader
  {
    /* Instance variable declarations */
    private DataDictionaryBuilder dictionaryBuilder;

    public DataDictionaryApfReader (DataDictionaryBuilder theDictionaryBuilder)
    {
      dictionaryBuilder = theDictionaryBuilder;
    }

    public virtual void ReadDataAttributeDefinitions (System.IO.Stream stream)
    {
      ITextStreamable its = DictionaryUtil.GetITextStreamableWrapper(stream);
      its.SetWordChars(42, 42);
      // Numbers stay strings so hex pairs such as 0008,0010 and ranges such as 1-n reach the entry
      // parser as text.
      its.ParseNumberAsString(true);
      while(its.MoreTokens())
      {
        // Each pass consumes one whole entry; a null result throws, so one bad entry aborts the
        // rest of the stream rather than being skipped.
        UnfinishedAttributeDef dd = UnfinishedAttributeDefFromStream(its);
        if(dd == null)
        {
          ThrowInitializationException("Error getting DataAttributeDefinition  at line " + its.LineNumber + ".", null);
        }
        // Entries are added in stream order, and nested type names stay as unresolved strings
        // here.
        dictionaryBuilder.AddUnfinishedAttributeDef(dd);
      }
    }

    /// <summary>
    /// Appends the current line number when a stream is given, so each logged parse error points to
    /// its place in the input.
    /// </summary>
    private void LogErrorAt(ITextStreamable stream, string s)
    {
      Log.LogNonRecoverableError(LogEvent.dataDictionary, s + (stream != null ? " at Line " + stream.LineNumber : ""));
    }

    /// <summary>
    /// Returns null after logging when an entry is malformed. The entry shape is: name {
    /// group,element [dicomVR = x] [dorlelioVR = y] dicomVM = m[-n] [nestedType = { ... }] }.
    /// </summary>
    private UnfinishedAttributeDef UnfinishedAttributeDefFromStream(ITextStreamable stream)
    {
      // Interning lets equal names repeated across many definitions share one string instance.
      string name = Intern(stream.StringValue);
      if(name == null)
      {
        LogErrorAt(stream, "Expecting Attribute name");
        return null;
      }
      if(!stream.AcceptDelimiter((int)'{'))
      {
        LogErrorAt(stream, "Expecting '{'");
        return null;
      }
      string groupElement = stream.StringValue;
      if(groupElement == null)
      {
        LogErrorAt(stream, "Expecting Group,Element");
        return null;
      }
      string group = null;
      string element = null;
      // Splits at the first comma: "0008,0010" gives group "0008" and element "0010". Text without
      // a comma leaves both null and is rejected below.
      int t = groupElement.IndexOf(",");
      if(t >= 0)
      {
        group = groupElement.Substring(0,t);
        element = groupElement.Substring(t + 1);
      }
      if(group == null || element == null)
      {
        LogErrorAt(stream, "Illegal format: group and element");
        return null;
      }
      // Both halves are read as hexadecimal, so "0008" is 8 and "0010" is 16, and the tag is
      // combined from them before the range checks.
      uint g = Convert.ToUInt32(group, 16);
      uint e = Convert.ToUInt32(element, 16);
      uint tag = Tag.GetTag(g, e);
      if( g < 0x0000 || g > 0xFFFF)
      {
        LogErrorAt(stream, "(0x0000 > group) || (group > 0xFFFF)");
        return null;
      }
      if(e < 0x0000 || e > 0xFFFF)
      {
        LogErrorAt(stream, "(0x0000 > group) || (group > 0xFFFF)");
        return null;
      }
      bool dicomRepSeen = false;
      int dicomVR = -1;
      string dicomRepresentationStr;
      // The dicomVR clause is optional. When present it must read "= value"; a lookup result of -2
      // marks an unknown VR, while -1 stays the value for "not given".
      if(stream.AcceptString("dicomVR"))
      {
        if(!stream.AcceptDelimiter((int)'='))
        {
          LogErrorAt(stream, "Illegal format: no = present after DICOM VR");
          return null;
        }
        dicomRepresentationStr = stream.StringValue;
        if(dicomRepresentationStr != null)
        {
          // This list spelling is reordered before lookup, so "OW;US;SS" and "US;SS;OW" resolve to
          // the same result.
          if(dicomRepresentationStr.Equals("OW;US;SS"))
            dicomRepresentationStr = "US;SS;OW";
          dicomVR = DictionaryUtil.LookupDicomVROrList(dicomRepresentationStr);
          if(dicomVR == -2)
          {
            LogErrorAt(stream, "Illegal format for DICOM VR");
            return null;
          }
          else
          {
            dicomRepSeen = true;
          }
        }
        else
        {
          LogErrorAt(stream, "Illegal format: no DICOM VR present");
          return null;
        }
      }
      bool dorlelioRepSeen = false;
      int dorlelioVR = -1;
      string dorlelioRepresentationStr;
      // Same pattern as dicomVR. Clauses are accepted in this fixed order, so when both appear
      // dorlelioVR must come after dicomVR.
      if(stream.AcceptString("dorlelioVR"))
      {
        if(!stream.AcceptDelimiter((int)'='))
        {
          LogErrorAt(stream, "Illegal format: no = present after dorlelioVR: ");
          return null;
        }
        dorlelioRepresentationStr = stream.StringValue;
        if(dorlelioRepresentationStr != null)
        {
          dorlelioVR = DictionaryUtil.LookupDorlelioVROrList(dorlelioRepresentationStr);
          if(dorlelioVR == -2)
          {
            LogErrorAt(stream, "Illegal format for DORLELIO representation:");
            return null;
          }
          else
          {
            dorlelioRepSeen = true;
          }
        }
        else
        {
          LogErrorAt(stream, "Illegal format: no DORLELIO VR present: ");
          return null;
        }
      }
      // Unlike the two VR clauses, dicomVM is required in every entry.
      if(!stream.AcceptString("dicomVM"))
      {
        LogErrorAt(stream, "Illegal format: no  DICOM VM present: Line ");
        return null;
      }
      if(!stream.AcceptDelimiter((int)'='))
      {
        LogErrorAt(stream, "Illegal format: no = sign present after dicomVM: ");
        return null;
      }
      string multiplicityStr = stream.StringValue;
      if(multiplicityStr == null)
      {
        LogErrorAt(stream, "Illegal format: Min and Max Value Multiplicity: ");
        return null;
      }
      // Multiplicity is "min" or "min-max". "1-3" gives min 1 and max 3, "2" gives min and max 2,
      // and "1-n" gives max -1, meaning unbounded.
      int m = multiplicityStr.IndexOf('-');
      string minVal;
      string maxVal = null;
      if(m != -1)
      {
        minVal = multiplicityStr.Substring(0,m);
        maxVal = multiplicityStr.Substring(m + 1);
      }
      else
      {
        minVal = multiplicityStr;
      }
      if(minVal == null)
      {
        LogErrorAt(stream, "Illegal format: min max multiplicity: ");
        return null;
      }
      int minMultiplicity;
      // Text containing "0x" is parsed as hexadecimal. Unlike the maximum below, a malformed
      // minimum is not caught here, so its exception propagates to the caller.
      if(minVal.IndexOf("0x") >= 0)
        minMultiplicity = Convert.ToInt32(minVal, 16);
      else
        minMultiplicity = Convert.ToInt32(minVal);

      if(minMultiplicity < 0 || minMultiplicity > int.MaxValue)
      {
        LogErrorAt(stream, "(0 > minMultiplicity) || (minMultiplicity > int.MAX_VALUE)");
        return null;
      }

      int maxMultiplicity;
      if(maxVal != null)
      {
        // Only the last character is checked, so any maximum ending in n or N counts as unbounded.
        if(maxVal.EndsWith("n") || maxVal.EndsWith("N"))
        {
          maxMultiplicity = -1;
        }
        else
        {
          try                   
          {
            if(maxVal.IndexOf("0x") >= 0)
              maxMultiplicity = Convert.ToInt32(maxVal, 16);
            else
              maxMultiplicity = Convert.ToInt32(maxVal);
          }
          catch(FormatException)
          {
            LogErrorAt(stream, "Illegal format: max multiplicity");
            return null;
          }
        }
      }
      else
      {
        // Without a dash, the maximum equals the minimum.
        maxMultiplicity = minMultiplicity;
      }
      // The order check is skipped for an unbounded maximum, so "3-n" passes while "3-2" is
      // rejected.
      if(maxMultiplicity != -1 && minMultiplicity > maxMultiplicity)
      {
        LogErrorAt(stream, "Illegal format: min multiplicity > max multiplicity");
        return null;
      }
      if(maxMultiplicity > int.MaxValue)
      {
        LogErrorAt(stream, ")maxMultiplicity > Integer.MAX_VALUE"
        );
        return null;
      }
      OrderedCollection nestedTypes = null;
      string nextWord;
      // Optional "nestedType = { A B ... }" clause. The do-while reads a name before each check
      // for the closing brace, so the list holds one or more names.
      if(stream.AcceptString("nestedType"))
      {
        if(!stream.AcceptDelimiter((int)'='))
        {
          LogErrorAt(stream, "Illegal format delimiter: =");
          return null;
        }
        if(!stream.AcceptDelimiter((int)'{'))
        {
          LogErrorAt(stream, "Illegal format delimiter: }");
          return null;
        }
        nestedTypes = new OrderedCollection();
        do
        {
          nextWord = Intern(stream.StringValue);
          if(nextWord == null)
          {
            LogErrorAt(stream, "Illegal format, Nested ObjectType");
            return null;
          }
          nestedTypes.Add(nextWord);
        }
        while(!stream.AcceptDelimiter((int)'}'));  // found closing brace
      };
      // This brace closes the whole entry, after any nested list's own brace.
      if(!stream.AcceptDelimiter((int)'}'))
      {
        LogErrorAt(stream, "Illegal format delimiter: }");
        return null;
      }
      // At least one of the two VR clauses must have appeared.
      if(!dicomRepSeen && !dorlelioRepSeen)
      {
        LogErrorAt(stream, "No dicomVR and no dorlelioVR found");
        return null;
      }
      // When only the DICOM VR is given, the DORLELIO VR is derived from it. The flag passes whether
      // the attribute is single-valued (max == 1).
      if(dicomRepSeen && !dorlelioRepSeen)
      {
        dorlelioVR = DictionaryUtil.DefaultDORLELIORepresentation(dicomVR, maxMultiplicity == 1);
      }
      // Representation holds the dorlelio VR and DICOMRepresentation the DICOM one. When only
      // dorlelioVR was given, DICOMRepresentation stays -1.
      DataAttributeDefinition def = new DataAttributeDefinition();
      def.Tag = tag;
      def.Name = name;
      def.Representation = dorlelioVR;
      def.DICOMRepresentation = dicomVR;
      def.MinMultiplicity = minMultiplicity;
      def.MaxMultiplicity = maxMultiplicity;
      // nestedTypes is null when the entry had no nestedType clause.
      UnfinishedAttributeDef dd = new UnfinishedAttributeDef(def, nestedTypes);
      return dd;
    }

    /// <summary>
    /// Reads one "name { ... }" block of super, parent, modules and objectTypes clauses in any
    /// order. It writes them into the builder's object type entry, found or created by that name.
    /// </summary>
    private void AddUnfinishedDotdFromStream(DataDictionaryBuilder builder, ITextStreamable stream)
    {
      string oTypeName = Intern(stream.StringValue);
      if(oTypeName == null)
      {
        FatalDotd("Expecting ObjectType name");
      }
      Eat(stream, '{');
      UnfinishedObjectTypeDef typeBuilder = builder.FindOrCreateUnfinishedObjectTypeDef(oTypeName);
      DataObjectTypeDefinition definion = (DataObjectTypeDefinition) typeBuilder.GetObjectTypeDefinition();
      bool error = false;
      // Keyword clauses repeat until the block's closing delimiter is accepted; any other word
      // throws InitializationException.
      while(!stream.AcceptDelimiter(125))
      {
        if(error)
        {
          throw new InitializationException("Illegal format object type definition: expected '}'");
        }
        string nextWord = stream.StringValue;
        if(nextWord == null)
        {
          error = true;
        }
        if(nextWord.Equals("super"))
        {
          Eat(stream, '=');
          string superName = Intern(stream.StringValue);
          typeBuilder.SetSuperName(superName);
        }
        else if(nextWord.Equals("parent"))
        {
          Eat(stream, '=');
          string parentName = Intern(stream.StringValue);
          // With IgnoreHierarchy set, the parent name is still consumed, keeping later tokens in
          // step, but it is not recorded.
          if(!builder.IgnoreHierarchy)
          {
            typeBuilder.SetParentName(parentName);
          }
        }
        else if(nextWord.Equals("modules"))
        {
          Eat(stream, '{');
          // Tokens come in pairs, a module name and its usage spec, until the closing delimiter. A
          // missing second token is fatal.
          while(!stream.AcceptDelimiter(125))
          {
            string modName = Intern(stream.StringValue);
            string spec = Intern(stream.StringValue);
            if(modName != null && spec != null)
            {
              typeBuilder.AddModule(modName, spec);
            }
            else
            {
              FatalDotd("Expecting module name and usage spec");
            }
          }
        }
        else if(nextWord.Equals("objectTypes"))
        {
          // Same pairing as modules, registering aggregated object types with their usage specs.
          Eat(stream, '{');
          while(!stream.AcceptDelimiter(125))
          {
            string otName = Intern(stream.StringValue);
            string spec = Intern(stream.StringValue);
            if(otName != null && spec != null)
            {
              typeBuilder.AddAggregatedObjectType(otName, spec);
            }
            else
            {
              FatalDotd("Expecting objectType name and usage spec");
            }
          }
        }
        else
        {
          throw new InitializationException("Illegal format object type definition: "
           + "expected one of: super, parent, modules, objectTypes");
        }
      }
    }

    /// <summary>
    /// Consumes a required delimiter, or fails through FatalDotd with the expected character in the
    /// message.
    /// </summary>
    private void Eat(ITextStreamable stream, char d)
    {
      if(!stream.AcceptDelimiter((int)d))
      {
        FatalDotd("Expecting '" + d + "'");
      }
    }

    /// <summary>
    /// Reads "name { mandatoriness queryable }" for one attribute type inside a module block.
    /// </summary>
    private UnfinishedAttributeTypeDef UnfinishedAttrTypeDefFromStream(ITextStreamable stream)
    {
      string attrTypeName = Intern(stream.StringValue);
      if(attrTypeName == null)
      {
        FatalDotd("Expecting AttributeName");
      }
      Eat(stream, '{');
      string mandatorinessStr = stream.StringValue;
      if(mandatorinessStr == null)
      {
        FatalDotd("Expecting mandatoriness spec");
      }
      // The text is matched against MandatorinessStrings.dataTypeStrings by value, and the
      // matching index becomes the mandatoriness. Text that matches nothing leaves 0, the same as
      // the first entry.
      int mandatoriness = 0;
      for (int i = 0, n = MandatorinessStrings.dataTypeStrings.Length; i < n; i++)
      {
        if(mandatorinessStr == MandatorinessStrings.dataTypeStrings[i])
        {
          mandatoriness = i;
          break;
        }
      }
      // Queryable must be the token "0" or "1". Because numbers are kept as strings, the digit is
      // matched as text.
      bool queryable = false;
      if(!stream.AcceptString("0"))
      {
        if(stream.AcceptString("1"))
        {
          queryable = true;
        }
        else
        {
          FatalDotd("Expecting 0 or 1 for queryable");
        }
      }
      Eat(stream, '}');
      DataAttributeTypeDefinition def = new DataAttributeTypeDefinition();
      def.Mandatoriness = mandatoriness;
      def.Queryable = queryable;
      UnfinishedAttributeTypeDef dd = new UnfinishedAttributeTypeDef(def, attrTypeName);
      return dd;
    }

    /// <summary>
    /// Top-level entries are either "module name { attribute type entries }" or object type blocks.
    /// Anything not starting with the word module is read as an object type name.
    /// </summary>
    public virtual void ReadDataObjectTypeDefinition(System.IO.Stream stream)
    {
      ITextStreamable its = DictionaryUtil.GetITextStreamableWrapper(stream);
      its.ParseNumberAsString(true);
     try
      {
        while(its.MoreTokens())
        {
          if(!its.AcceptString("module"))
          {
            AddUnfinishedDotdFromStream(dictionaryBuilder, its);
          }
          else
          {
            string moduleName = its.StringValue;
            if(moduleName == null)
            {
              FatalDotd("Expecting module name");
            }
            Eat(its, '{');
            UnfinishedModuleDef moduleBuilder = dictionaryBuilder.FindOrCreateUnfinishedModuleDef(moduleName);
            DataModuleDefinition definition = (DataModuleDefinition) moduleBuilder.GetModuleDefinition();
            // Attribute type entries repeat until the module's closing delimiter.
            while(!its.AcceptDelimiter(125))
            {
              UnfinishedAttributeTypeDef attribTypeBuilder = UnfinishedAttrTypeDefFromStream(its);
              if(attribTypeBuilder == null)
              {
                throw new InitializationException("DataAttributeTypeDefinition can not be streamed for module " + moduleName);
              }
              moduleBuilder.AddUnfinishedAttributeTypeDef(attribTypeBuilder);
            }
          }
        }
      }
      catch(Exception e)
      {
        ThrowInitializationException(LogFormat.ClassName(this) + " at line " + its.LineNumber, e);
      }
    }

    /// <summary>
    /// Logs before throwing, so the failure is recorded even if a caller catches and discards the
    /// exception.
    /// </summary>
    private void ThrowInitializationException(string message, Exception e)
    {
      Log.LogNonRecoverableError(LogEvent.dataDictionary, message, e);
      throw new InitializationException(message, e);
    }

    /// <summary>
    /// Throws without logging; all its callers run under ReadDataObjectTypeDefinition, whose catch
    /// does the logging.
    /// </summary>
    private void FatalDotd(string s)
    {
      throw new FailException(
        ".dotd parsing problem: " + s
        );
    }

    /// <summary>
    /// Passes null through, so callers can still test for a missing token after interning.
    /// </summary>
    private string Intern(string value)
    {
      if (value != null)
      {
        return String.Intern(value);
      }
      return null;
    }
  }
}
