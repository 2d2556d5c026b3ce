using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query {
   /// <summary>	Combining all Data Query functions. </summary>
   public class DataQueryUtil {
      private static readonly string eol = Environment.NewLine;

      /// <summary>	Filters the DataQueryExpression with a dataObject. </summary>
      /// <param name="dataQueryExpression">	Filter. </param>
      /// <param name="dataObject">			dataObject. </param>
      /// <param name="lowestLevel">			true on lowest level. </param>
      /// <returns>	DataObject. </returns>
      public static IHierarchicalDataObject Filter(IPkgDataQueryExpression dataQueryExpression, IHierarchicalDataObject dataObject, bool lowestLevel) {
         // A match returns the same object and a miss returns null, so callers can drop nulls to
         // filter.
         if (dataQueryExpression.Evaluate(dataObject, lowestLevel)) {
            // Nothing is logged while the unknown event is switched on, even when the query event
            // is on.
            if (lowestLevel && LogEvent.query.isOn && !LogEvent.unknown.isOn) {
               LogInfo("Found next lowest level result: " + dataObject);
            }
            return dataObject;
         } else {
            if (LogEvent.query.isOn && !LogEvent.unknown.isOn) {
               LogInfo("filter discarded: " + dataObject);
            }
            return null;
         }
      }

      /// <summary>	Sort based on sortAttributes. </summary>
      /// <param name="sortAttributes">	Base sorting on this attributes. </param>
      /// <param name="queryResult">		Query results. </param>
      /// <returns>	Sorted Collection. </returns>
      public static IList Sort(IList sortAttributes, IList queryResult) {
         // The input list is copied first, so the caller's list is never reordered. With no sort
         // attributes the copy keeps the input order.
         OrderedCollection tmp = new OrderedCollection();
         tmp.AddAll(queryResult);
         if (sortAttributes != null) {
            int size = sortAttributes.Count;
            if (size > 0) {
               DataQuerySort queryCompare = new DataQuerySort(sortAttributes);
               tmp.QuickSort(queryCompare);
            }
         }
         return tmp;
      }

      /// <summary>	Determine the string comparison case. </summary>
      /// <param name="vr">	VR value. </param>
      /// <param name="vrList">	VR List reflecting casing. </param>
      /// <returns>	true if case insensitive matching, false otherwise. </returns>
      public static bool IsCaseInsensitiveMatching(int vr, short[] vrList) {
         // A null or empty list means case-sensitive matching for every VR.
         if (vrList != null && vrList.Length > 0) {
            for (int i = 0; i < vrList.Length; i++) {
               if (vr == vrList[i]) {
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>	Get string result based on a set of column definitions. </summary>
      /// <param name="dictionary">			The dictionary. </param>
      /// <param name="columnDefinitions">	A collection of column definitions. </param>
      /// <param name="parents">				true to include parent data objects. </param>
      /// <param name="collection">			The data objects themselves. </param>
      /// <param name="maxColumnSize">		Maximum size of the column. </param>
      /// <returns>	The string result. </returns>
      public static string GetStringResult(IDataDictionary dictionary, IList columnDefinitions, bool parents, IList collection, int maxColumnSize) {
         return GetStringResult(dictionary, false, null, false, columnDefinitions, parents, collection, maxColumnSize);
      }

      /// <summary>	Get string result based on a set of column definitions. </summary>
      /// <param name="dictionary">			The dictionary. </param>
      /// <param name="distinct">				true to eliminate double occurrences. </param>
      /// <param name="columnDefinitions">	A collection of column definitions. </param>
      /// <param name="parents">				true to include parent data objects. </param>
      /// <param name="collection">			The data objects themselves. </param>
      /// <param name="maxColumnSize">		Size of the maximum column. </param>
      /// <returns>	The string result. </returns>
      public static string GetStringResult(IDataDictionary dictionary, bool distinct, IList columnDefinitions, bool parents, IList collection, int maxColumnSize) {
         return GetStringResult(dictionary, distinct, null, false, columnDefinitions, parents, collection, maxColumnSize);
      }

      /// <summary>	Get string result based on a set of column definitions. </summary>
      /// <param name="dictionary">			The dictionary. </param>
      /// <param name="distinct">				true to eliminate double occurrences. </param>
      /// <param name="annotateConnection">	The annotate connection. </param>
      /// <param name="showROID">				true to show root object identity. </param>
      /// <param name="columnDefinitions">	A collection of column definitions. </param>
      /// <param name="parents">				true to include parent data objects. </param>
      /// <param name="collection">			The data objects themselves. </param>
      /// <param name="maxColumnSize">		Maximum size of the column. </param>
      /// <returns>	The string result. </returns>
      public static string GetStringResult(IDataDictionary dictionary, bool distinct, IDataAnnotateConstruction annotateConnection, bool showROID, IList columnDefinitions, bool parents, IList collection, int maxColumnSize) {
         IList columns = null;
         // When no columns are given, the columns are built from every tag found in the objects.
         if (columnDefinitions == null || columnDefinitions.Count == 0) {
            columns = GetAllColumns(collection, parents, dictionary);
         } else {
            IOrderedCollection tmpList = Factory.CreateIOrderedCollection();
            tmpList.AddAll(columnDefinitions);
            columns = tmpList;
         }

         return CreateStringResult(dictionary, distinct, annotateConnection, showROID, columns, collection, maxColumnSize);
      }

      /// <summary>	Gets a complete string result based on a set of column definitions. </summary>
      /// <param name="dictionary">			The dictionary. </param>
      /// <param name="distinct">				true to eliminate double occurrences. </param>
      /// <param name="annotateConnection">	The annotate connection. </param>
      /// <param name="showROID">				true to show root object identity. </param>
      /// <param name="excludeDefinitions">	List of exclude definitions. </param>
      /// <param name="columnDefinitions">	A collection of column definitions. </param>
      /// <param name="parents">				true to include parent data objects. </param>
      /// <param name="collection">			The data objects themselves. </param>
      /// <param name="maxColumnSize">		Maximum size of the column. </param>
      /// <returns>	The string result. </returns>
      public static string GetCompleteStringResult(IDataDictionary dictionary, bool distinct, IDataAnnotateConstruction annotateConnection, bool showROID, IList excludeDefinitions, IList columnDefinitions, bool parents, IList collection, int maxColumnSize) {
         IList columns = null;
         if (columnDefinitions == null || columnDefinitions.Count == 0) {
            columns = GetAllColumns(collection, parents, dictionary);
         } else {
            OrderedCollection tmpList = new OrderedCollection();
            tmpList.AddAll(columnDefinitions);
            columns = tmpList;
         }
         if (excludeDefinitions != null) {
            int size = excludeDefinitions.Count;
            for (int i = 0; i < size; i++) {
               // Each exclude entry removes at most one equal entry, and entries that are not
               // present are ignored.
               columns.Remove(excludeDefinitions[i]);
            }
         }

         return CreateStringResult(dictionary, distinct, annotateConnection, showROID, columns, collection, maxColumnSize);
      }

      /// <summary>	Combine uint from tags and from original into a new uint array. </summary>
      /// <param name="tags">		The tags. </param>
      /// <param name="original">	The original. </param>
      /// <returns>	uint[]. </returns>
      private static uint[] Combine(uint[] tags, uint[] original) {
         uint[] combine = null;
         if (original != null) {
            // The tags come first and original follows. When original is null, the tags array
            // itself is returned, not a copy.
            combine = new uint[tags.Length + original.Length];
            System.Array.Copy(tags, 0, combine, 0, tags.Length);
            System.Array.Copy(original, 0, combine, tags.Length, original.Length);
         } else {
            return tags;
         }
         return combine;
      }

      /// <summary>	Type ancestors to tags. </summary>
      /// <param name="dictionary">	The dictionary. </param>
      /// <returns>	IDictionary. </returns>
      private static IDictionary TypeAncestorsToTags(IDataDictionary dictionary) {
         if (dictionary == null) {
            return null;
         }

         IList typeDefs = dictionary.AllObjectTypeDefinitions;
         IDictionary typeTagsDict = new Hashtable(typeDefs.Count);
         IList attrDefs = null;
         for (int i = 0; i < typeDefs.Count; i++) {
            IDataObjectTypeDefinition typeDef = (IDataObjectTypeDefinition)typeDefs[i];
            attrDefs = typeDef.AttributeDefinitions;
            uint[] attrTags = new uint[attrDefs.Count];
            for (int j = 0; j < attrDefs.Count; j++) {
               attrTags[j] = ((IDataAttributeDefinition)attrDefs[j]).Tag;
            }
            IDataObjectTypeDefinition topType = DAIDictionaryUtil.GetTopSuperObjectTypeDef(typeDef);
            // Attribute tags of every type are merged under its top super type, so all subtypes
            // share one tag list.
            uint[] tags = Combine(attrTags, (uint[])typeTagsDict[topType]);
            typeTagsDict[topType] = tags;
         }

         // Create a new Case insensitive hash table
         IDictionary insensitiveHashtable = new Dictionary<string, uint[]>(typeTagsDict.Count, StringComparer.InvariantCultureIgnoreCase);
         ICollection keys = typeTagsDict.Keys;
         foreach (IDataObjectTypeDefinition type in keys) {
            uint[] tags = new uint[0];
            string name = type.Name;
            // same tags for all subobjecttypedefs of topObjectTypeDef
            for (IDataObjectTypeDefinition upTheHierarchy = DAIDictionaryUtil.GetTopSuperObjectTypeDef(type.Parent); upTheHierarchy != null; upTheHierarchy = DAIDictionaryUtil.GetTopSuperObjectTypeDef(upTheHierarchy.Parent)) {
               tags = Combine((uint[])typeTagsDict[upTheHierarchy], tags);
            }
            Array.Sort(tags);

            // In Isite 3.0 there where  sometimes no name because update to composite objectts
            if (!(string.IsNullOrEmpty(name))) {
               insensitiveHashtable[name] = tags;
            }
         }

         return insensitiveHashtable;
      }

      /// <summary>	Creates a string result. </summary>
      /// <param name="dictionary">			The dictionary. </param>
      /// <param name="distinct">				true to eliminate double occurrences. </param>
      /// <param name="annotateConnection">	The annotate connection. </param>
      /// <param name="showROID">				true to show root object identity. </param>
      /// <param name="columnDefinitions">	A collection of column definitions. </param>
      /// <param name="collection">			The data objects themselves. </param>
      /// <param name="maxColumnSize">		Maximum size of the column. </param>
      /// <returns>	The string result. </returns>
      private static string CreateStringResult(IDataDictionary dictionary, bool distinct, IDataAnnotateConstruction annotateConnection, bool showROID, IList columnDefinitions, IList collection, int maxColumnSize) {
         bool isAnnotateConnectionSet = (annotateConnection != null);

         int columnDefSize = 0;
         if (columnDefinitions != null) {
            columnDefSize = columnDefinitions.Count;
         }
         // When there are no columns, a fixed message is returned instead of a table.
         if (columnDefSize == 0) {
            return "No Attributes to Display";
         }

         int size = 0;
         if (collection != null) {
            size = collection.Count;
         }

         //Create the new Hashtable
         IDictionary typeTags = DataQueryUtil.TypeAncestorsToTags(dictionary);

         int[] maxSize = new int[columnDefSize];
         for (int i = 0; i < columnDefSize; i++) {
            IDataAttributeDefinition[] dataAttributeDefinition = GetColumnDefinitions(columnDefinitions, i);

            // Determine column width
            StringBuilder nameStart = new StringBuilder();
            for (int j = 0; j < dataAttributeDefinition.Length; j++) {
               string name = dataAttributeDefinition[j].Name;
               if (j > 0) {
                  nameStart.Append(".");
               }
               nameStart.Append(DataQueryUtil.GetShortName(name));
            }
            int alignment = nameStart.Length;
            if (alignment > maxColumnSize) {
               alignment = maxColumnSize;
            } else if (alignment < 9) {
               alignment = 9;
            }
            maxSize[i] = alignment;

            IDataAttributeDefinition lastDataAttributeDefinition = GetLastColumnDefinition(columnDefinitions, i);
            int vr = lastDataAttributeDefinition.Representation;

            string vrStr = VRStringUtil.DorlelioVrDefinitionString(vr);
            alignment = vrStr.Length;
            if (alignment > maxColumnSize) {
               alignment = maxColumnSize;
            }
            // The column must also fit the VR text shown in the second header line, so the wider
            // of the name and VR widths is used.
            if (alignment > maxSize[i]) {
               maxSize[i] = alignment;
            }
         }

         // Build the visible array
         string[] columns = new string[size * columnDefSize];
         char[] isUnderConstruction = null;
         if (isAnnotateConnectionSet) {
            isUnderConstruction = new char[size];
         }

         // Build the array with ROIDs
         string[] ROIDs = null;
         int maxROIDSize = 0;
         if (showROID) {
            ROIDs = new string[size];
         }

         int x = 0;
         for (int i = 0; i < size; i++) {
            IDataObject dataObject = (IDataObject)collection[i];
            string roid = null;
            // The ROID is needed both for display and for the under-construction lookup, so it is
            // fetched when either option is on.
            if (showROID || isAnnotateConnectionSet) {
               roid = ((IPersistentDataObject)dataObject).ROID;
            }

            if (isAnnotateConnectionSet) {
               // The default is 'F'; it changes to 'T' only when the annotate connection reports
               // the object as under construction.
               isUnderConstruction[i] = 'F';
               try {
                  if (annotateConnection.IsUnderConstruction(roid)) {
                     isUnderConstruction[i] = 'T';
                  }
               } catch (InProtectedException ipe) {
                  throw new FailException("Error in isUnderConstruction: ", ipe);
               }
            }

            if (showROID) {
               string columnString = "\"" + roid + "\"";
               int columnSize = 0;
               // A null ROID still prints as two quotes, but it is given width 0 so it does not
               // widen the ROID column.
               if (roid != null) {
                  columnSize = columnString.Length;
               }
               if (columnSize > maxROIDSize) {
                  maxROIDSize = columnSize;
               }
               ROIDs[i] = columnString;
            }

            // go through all the defined columns
            for (int k = 0; k < columnDefSize; k++) {
               IDataAttributeDefinition[] dataAttributeDefinition = GetColumnDefinitions(columnDefinitions, k);

               IDataObject objectInHierarchy = dataObject;
               IDataAttributeValue attributeValueInHierarchy = null;
               IDataAttributeDefinition attributeDefinition = null;
               // A column can be a path of definitions. Each step looks up the tag on the current
               // object, and a data-object value becomes the object for the next step.
               for (int j = 0; j < dataAttributeDefinition.Length; j++) {
                  attributeDefinition = dataAttributeDefinition[j];
                  uint tag = attributeDefinition.Tag;
                  attributeValueInHierarchy = DAIUtil.GetAttributeValueInHierarchy(dictionary, typeTags, objectInHierarchy, tag);
                  if (attributeValueInHierarchy != null && j + 1 < dataAttributeDefinition.Length) {
                     //there are more levels in the hierarchy
                     if (attributeValueInHierarchy is IDataObject) {
                        objectInHierarchy = (IDataObject)attributeValueInHierarchy;
                     } else if (attributeValueInHierarchy is IDataObjectArray) {
                        IDataObjectArray doa = (IDataObjectArray)attributeValueInHierarchy;
                        int nrOfElements = 0;
                        if (doa != null) {
                           nrOfElements = doa.NrOfElements;
                        }
                        for (int ndx = 0; ndx < nrOfElements; ndx++) {
                           objectInHierarchy = doa[ndx];
                        }
                     }
                     // An intermediate value is cleared so that only the value at the last step of
                     // the path ends up in the cell.
                     attributeValueInHierarchy = null;
                  }
               }

               // The last definition in the path decides the VR; -1 is passed when the path is
               // empty.
               int vr = -1;
               if (attributeDefinition != null) {
                  vr = attributeDefinition.Representation;
               }
               string stringRepresentation = DAIUtil.GetStringRepresentationOfValue(vr, attributeValueInHierarchy);

               int length = stringRepresentation.Length;
               if (length > maxColumnSize) {
                  length = maxColumnSize;
                  // Once a value is longer than maxColumnSize, the recorded length is capped, so
                  // the column never widens past the cap because of data.
                  stringRepresentation = stringRepresentation.Substring(0, length + 1);
               }
               if (length > maxSize[k]) {
                  maxSize[k] = length;
               }
               columns[x++] = stringRepresentation;
            }
         }

         // The distinct-flag
         // false means, that the corresponding rule will not be outputed in the table
         bool[] distinctFlags = new bool[size];
         for (int i = 0; i < size; i++) {
            distinctFlags[i] = true;
         }

         if (distinct) {
            // Quadratic duplicate scan: each row is compared with every earlier row, so the first
            // occurrence always survives and only later copies are flagged.
            for (int i = 1; i < size; i++) {
               for (int j = 0; j < i; j++) {
                  int index1 = i * columnDefSize;
                  int index2 = j * columnDefSize;
                  bool diffRow = false;
                  for (int columnNumber = 0; columnNumber < columnDefSize; columnNumber++) {
                     // Cells are compared as their rendered strings, so two values that print the
                     // same count as duplicates even if the stored values differ.
                     if (CompareUtil.Compare(columns[index1++], columns[index2++]) != CompareResult.EQUAL) {
                        diffRow = true;
                        break;
                     }
                  }
                  if (!diffRow) {
                     // discard the other
                     distinctFlags[i] = false;
                     break;
                  }
               }
            }
         }

         // Compute the columns witdths of the columns

         // the width of the first coulumn
         string records = "" + size;
         int rowLength = records.Length;

         // The first column holds the row counter, so its width is the digit count of size. For
         // example, 250 rows give a width of 3.
         int maxColumnsWidth = eol.Length + rowLength + 1; // newline + column width of the first col + separator blank
         for (int i = 0; i < columnDefSize; i++) {
            maxColumnsWidth += maxSize[i] + 1; // 1 = blank between the columns
         }
         if (isAnnotateConnectionSet) {
            maxColumnsWidth += 1;
         }
         if (showROID) {
            maxColumnsWidth += maxROIDSize;
         }

         StringBuilder sb = null;
         // The capacity estimate covers the data rows plus four header lines (tag, VR, name,
         // dashes), with one spare character.
         int bufferSize = (size + 4) * maxColumnsWidth + 1;
         try {
            sb = new StringBuilder(bufferSize);
         } catch (OutOfMemoryException) {
            if (LogEvent.query.isOn) {
               Log.LogInfo(LogEvent.query, "Retrying to allocate StringBuffer of size: " + bufferSize);
            }

            // After the first failed allocation, one collection is forced and the same size is
            // tried again. If that also fails, the builder starts empty and grows on demand.
            GarbageCollector.DoGCImmediately();

            try {
               sb = new StringBuilder(bufferSize);
               if (LogEvent.query.isOn) {
                  Log.LogInfo(LogEvent.query, "Succeeded to allocate StringBuffer of size: " + bufferSize);
               }
            } catch (OutOfMemoryException oom) {
               if (LogEvent.query.isOn) {
                  Log.LogInfo(LogEvent.query, "Could not allocate StringBuffer of size: " + bufferSize, oom);
               }
               sb = new StringBuilder();
            }
         }
         sb.Append(eol);
         // for the counter
         DataQueryUtil.Align(sb, ' ', rowLength);
         for (int i = 0; i < columnDefSize; i++) {
            IDataAttributeDefinition lastDataAttributeDefinition = GetLastColumnDefinition(columnDefinitions, i);
            uint tag = lastDataAttributeDefinition.Tag;
            string strTag = Tag.ToString(tag, false, false, false);
            DataQueryUtil.Align(sb, strTag, maxSize[i]);
         }
         sb.Append(eol);
         // for the counter
         DataQueryUtil.Align(sb, ' ', rowLength);
         for (int i = 0; i < columnDefSize; i++) {
            IDataAttributeDefinition lastDataAttributeDefinition = GetLastColumnDefinition(columnDefinitions, i);
            int vr = lastDataAttributeDefinition.Representation;
            string str = VRStringUtil.DorlelioVrDefinitionString(vr);
            DataQueryUtil.Align(sb, str, maxSize[i]);
         }
         sb.Append(eol);

         // for the counter
         DataQueryUtil.Align(sb, '#', rowLength);
         for (int i = 0; i < columnDefSize; i++) {
            IDataAttributeDefinition[] dataAttributeDefinition = GetColumnDefinitions(columnDefinitions, i);
            StringBuilder nameStart = new StringBuilder();
            for (int j = 0; j < dataAttributeDefinition.Length; j++) {
               string name = dataAttributeDefinition[j].Name;
               if (j > 0) {
                  nameStart.Append(".");
               }
               nameStart.Append(DataQueryUtil.GetShortName(name));
            }
            DataQueryUtil.Align(sb, nameStart.ToString(), maxSize[i]);
         }
         sb.Append(eol);
         DataQueryUtil.Align(sb, '-', rowLength);
         for (int i = 0; i < columnDefSize; i++) {
            DataQueryUtil.Align(sb, '-', maxSize[i]);
         }
         sb.Append(eol);

         x = 0;
         int counter = 0;
         for (int i = 0; i < size; i++) {
            if (distinctFlags[i]) {
               // The counter numbers only the printed rows, so after duplicate removal the numbers
               // stay consecutive, e.g. 1, 2, 3 rather than 1, 3, 4.
               counter++;
               DataQueryUtil.Align(sb, "" + counter, rowLength);
               for (int j = 0; j < columnDefSize; j++) {
                  DataQueryUtil.Align(sb, columns[x++], maxSize[j]);
               }
               if (isAnnotateConnectionSet) {
                  sb.Append(isUnderConstruction[i]);
               }
               if (showROID) {
                  DataQueryUtil.Align(sb, ROIDs[i], maxROIDSize);
               }
               sb.Append(eol);
            } else {
               // when the record is a duplicate skip the columns
               x += columnDefSize;
            }
         }

         return sb.ToString();
      }

      /// <summary>	Composes the attribute definition into a new data attribute. </summary>
      /// <param name="tag">		Tag to look for. </param>
      /// <param name="dataObject">	The data object. </param>
      /// <param name="dictionary">	The dictionary. </param>
      /// <returns>	IDataAttributeDefinition. </returns>
      private static IDataAttributeDefinition ComposeAttributeDefinition(uint tag, IDataObject dataObject, IDataDictionary dictionary) {
         DataAttributeDefinition attributeDefinition = new DataAttributeDefinition();

         // tag
         attributeDefinition.Tag = tag;

         // Not found in DD, get information from DO
         IDataAttributeDefinition dictionaryAttributeDefinition = DAIDictionaryUtil.SearchAttributeDefinition(tag, dictionary);
         // When the tag is not in the dictionary, the name is the formatted tag and the VR is read
         // from the stored object. If that read throws, both representations stay -1.
         if (dictionaryAttributeDefinition == null) {
            // name
            int representation = -1;
            int dicomRepresentation = -1;
            try {
               AttributeInfoUtil.GetStoredVRInformation(dataObject, tag, out representation, out dicomRepresentation);
            } catch (Exception) {
               // Do not show the column when VR can not be determined
            }
            attributeDefinition.Name = Tag.ToString(tag);
            attributeDefinition.DICOMRepresentation = dicomRepresentation;
            attributeDefinition.Representation = representation;
         } else {
            attributeDefinition.Name = dictionaryAttributeDefinition.Name;
            attributeDefinition.DICOMRepresentation = dictionaryAttributeDefinition.DICOMRepresentation;
            attributeDefinition.Representation = dictionaryAttributeDefinition.Representation;
         }

         return attributeDefinition;
      }

      /// <summary>	Gets all columns. </summary>
      /// <param name="collection">	IList of dataObjects. </param>
      /// <param name="parents">		true to include the parents. </param>
      /// <param name="dictionary">	The dictionary. </param>
      /// <returns>	All columns. </returns>
      private static IList GetAllColumns(IList collection, bool parents, IDataDictionary dictionary) {
         try {
            int size = 0;
            if (collection != null) {
               size = collection.Count;
            }

            UIntKeyDictionary<IDataAttributeDefinition> ulHashMap = new UIntKeyDictionary<IDataAttributeDefinition>(30);

            for (int i = 0; i < size; i++) {
               IDataObject dataObject = (IDataObject)collection[i];
               // With parents set, the walk moves up through the parents and collects their tags
               // as well. A NotPresentException ends the walk for that object.
               while (dataObject != null) {
                  uint[] tags = dataObject.AttributeTags;
                  if (tags != null) {
                     foreach (uint tag in tags) {
                        // The first object carrying a tag decides its definition; later objects
                        // with the same tag are ignored.
                        if (!ulHashMap.ContainsKey(tag)) {
                           IDataAttributeDefinition attributeDefinition = ComposeAttributeDefinition(tag, dataObject, dictionary);
                           ulHashMap[tag] = attributeDefinition;
                        }
                     }
                  }
                  if (parents) {
                     try {
                        dataObject = ((IHierarchicalDataObject)dataObject).Parent;
                     } catch (NotPresentException) {
                        dataObject = null;
                     }
                  } else {
                     dataObject = null;
                  }
               }
            }

            uint[] tagsKeys = new uint[ulHashMap.Count];
            ulHashMap.GetKeys(tagsKeys);
            // Columns come out in ascending tag order, whatever the order in which they were
            // found.
            System.Array.Sort(tagsKeys);

            OrderedCollection allColumns = new OrderedCollection(tagsKeys.Length);
            foreach (uint tag in tagsKeys) {
               allColumns.Add(ulHashMap[tag]);
            }
            return allColumns;
         } catch (NotPresentException) {
            //Should not happen but program may hang if library packaging is not yet functional
         }
         // null is returned when a NotPresentException escapes, so callers get no columns in that
         // case.
         return null;
      }

      /// <summary>	Gets the last column definition. </summary>
      /// <param name="columnDefinitions">	The column definitions. </param>
      /// <param name="index">	Zero-based index of the requested column. </param>
      /// <returns>	the last column definition. </returns>
      private static IDataAttributeDefinition GetLastColumnDefinition(IList columnDefinitions, int index) {
         IDataAttributeDefinition[] columnDefinition = GetColumnDefinitions(columnDefinitions, index);
         if (columnDefinition != null && columnDefinition.Length > 0) {
            return columnDefinition[columnDefinition.Length - 1];
         }
         return null;
      }

      /// <summary>	Gets the column definitions. </summary>
      /// <param name="columnDefinitions">	The column definitions. </param>
      /// <param name="index">	Zero-based index of the requested column. </param>
      /// <returns>	Definitions of the columns. </returns>
      private static IDataAttributeDefinition[] GetColumnDefinitions(IList columnDefinitions, int index) {
         object o = columnDefinitions[index];
         IDataAttributeDefinition[] dataAttributeDefinition = null;
         if (o is IDataAttributeDefinition) {
            dataAttributeDefinition = new IDataAttributeDefinition[1];
            dataAttributeDefinition[0] = (IDataAttributeDefinition)o;
         } else {
            // An entry is either a single definition or an array of definitions forming a path;
            // any other type fails the cast.
            dataAttributeDefinition = (IDataAttributeDefinition[])o;
         }
         return dataAttributeDefinition;
      }

      /// <summary>	Gets the short name (first character of every word in upper case). </summary>
      /// <param name="name">	The name. </param>
      /// <returns>	The short name. </returns>
      public static string GetShortName(string name) {
         if (name == null) {
            return null;
         }

         string lcName = name.ToLower(CultureInfo.InvariantCulture);
         int offset = 0;
         // A leading "dicom" is dropped in any case. Names without '_' keep their own casing, e.g.
         // "DicomPatientName" gives "PatientName".
         if (lcName.StartsWith("dicom")) {
            offset = "dicom".Length;
         }

         if (name.IndexOf('_') < 0) {
            return name.Substring(offset);
         }

         // Names with '_' are lower-cased and each word is capitalised, e.g. "dicom_patient_name"
         // gives "PatientName".
         name = lcName;

         StringBuilder str = new StringBuilder();
         int length = name.Length;
         bool startChar = true;
         for (int i = offset; i < length; i++) {
            char ch = name[i];

            if (ch == '_') {
               startChar = true;
            } else {
               if (startChar) {
                  string t = "" + ch;
                  str.Append(t.ToUpper(CultureInfo.InvariantCulture));
               } else {
                  str.Append(ch);
               }
               startChar = false;
            }
         }
         return str.ToString();
      }

      /// <summary>	Align. </summary>
      /// <param name="sb">		The sb. </param>
      /// <param name="str">		The string. </param>
      /// <param name="maxSize">	Maximum size. </param>
      private static void Align(StringBuilder sb, string str, int maxSize) {
         int length = str.Length;
         // Every cell takes maxSize + 1 characters. A shorter text is padded with blanks; a longer
         // one is cut and marked with '>' instead of the separator blank.
         if (length < maxSize) {
            sb.Append(str);
            int diff = maxSize - length;
            for (int i = 0; i < diff; i++) {
               sb.Append(' ');
            }
            sb.Append(' ');
         } else {
            sb.Append(str.Substring(0, maxSize));
            if (length > maxSize) {
               sb.Append(">");
            } else {
               sb.Append(" ");
            }
         }
      }

      /// <summary>	Align. </summary>
      /// <param name="sb">		The StringBuilder. </param>
      /// <param name="ch">		The char. </param>
      /// <param name="maxSize">	Maximum size. </param>
      private static void Align(StringBuilder sb, char ch, int maxSize) {
         for (int i = 0; i < maxSize; i++) {
            sb.Append(ch);
         }
         sb.Append(' ');
      }

      /// <summary>	Converts the examination tag. </summary>
      /// <param name="tag">	uint tag. </param>
      /// <returns>	converted tag. </returns>
      public static uint ConvertExaminationTag(uint tag) {
         uint orgTag = tag;
         // The checks run in sequence on the updated value, so a tag is rewritten only if it
         // matches one of the listed source tags; any other tag comes back unchanged.
         if (tag == 0x00400253) {
            // 00400253 => 00200010
            tag = 0x00200010;
         }
         if (tag == 0x00400244) {
            // 00400244 => 00080020
            tag = 0x00080020;
         }
         if (tag == 0x00400245) {
            // 00400245 => 00080030
            tag = 0x00080030;
         }
         if (tag == 0x00400254) {
            // 00400254 => 00081030
            tag = 0x00081030;
         }
         if (tag == 0x2001116C) {
            // 2001116C => 0020000D
            tag = 0x0020000D;
         }
         // Only an actual rewrite is logged.
         if (LogEvent.query.isOn) {
            if (tag != orgTag) {
               DataQueryUtil.LogInfo("converted tag: " + DataQueryUtil.Name(orgTag) + " to " + DataQueryUtil.Name(tag));
            }
         }
         return tag;
      }

      /// <summary>	Gets the tag name from the dictionary. </summary>
      /// <param name="tag">	uint tag. </param>
      /// <returns>	tag name. </returns>
      private static string Name(uint tag) {
         return DAIDictionaryUtil.GetTagName(tag, null);
      }

      /// <summary>	Log router. </summary>
      /// <param name="str">	String. </param>
      private static void LogInfo(string str) {
         if (LogEvent.query.isOn) {
            StringBuilder procname = new StringBuilder("DataQueryUtil");
            procname.Append(":");
            procname.Append(str);
            Log.LogInfo(LogEvent.query, procname.ToString());
         }
      }
   }
}
