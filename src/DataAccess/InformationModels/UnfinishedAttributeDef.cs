/*
 * Collects the names of object types that may be nested in one attribute definition. WrapUp first
 * widens that list with every type derived from those names, using the builder's
 * objectsToDerivedMap. It then links each resolved type into the attribute definition. Names must
 * be added before WrapUp runs. Each missing type is logged on its own, and one FailException is
 * thrown only after all names have been tried.
 */
using System.Collections.Generic;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
  public sealed class UnfinishedAttributeDef
  {
    private DataAttributeDefinition dataAttributeDefinition;
    /// <summary>
    /// Holds nested object type names as strings, and grows during WrapUp as derived type names are
    /// appended.
    /// </summary>
    private OrderedCollection nestedObjectTypeDefinitions = null;

    public UnfinishedAttributeDef(DataAttributeDefinition attributeDefinition, OrderedCollection theNestedObjectTypeDefinitions)
    {
      dataAttributeDefinition = attributeDefinition;
      // A null collection becomes an empty one, so AddNestedObjectType and WrapUp never need to
      // test for null.
      nestedObjectTypeDefinitions =
        theNestedObjectTypeDefinitions != null ?
          theNestedObjectTypeDefinitions : new OrderedCollection();
    }

    public void SetAttributeDefinition(DataAttributeDefinition value)
    {
      dataAttributeDefinition = value;
    }

    public UnfinishedAttributeDef(DataAttributeDefinition attributeDefinition)
      : this(attributeDefinition, null)
    {}

    public void AddNestedObjectType(string nestedObjectTypeName)
    {
      nestedObjectTypeDefinitions.Add(nestedObjectTypeName);
    }

    public void WrapUp(DataDictionaryBuilder dictionaryBuilder)
    {
      bool hasErrors = false;

      // The count is taken once, so this loop expands only the names that callers added; names
      // appended by UpdateNestedObjectTypeDefs are already expanded by its own recursion. For
      // example, with names [A] and a map A→[B], B→[C], the list ends as [A, B, C].
      int cnt = nestedObjectTypeDefinitions.Count;

      // add the derived classes of any nested object classes
      for (int i = 0; i < cnt; i++)
      {
        string name = (string)nestedObjectTypeDefinitions[i];
        UpdateNestedObjectTypeDefs(
          name,
          dictionaryBuilder,
          dictionaryBuilder.objectsToDerivedMap,
          nestedObjectTypeDefinitions
          );
      }

      // The count is read again so the linking pass also covers the derived names appended above.
      cnt = nestedObjectTypeDefinitions.Count;
      for (int i = 0; i < cnt; i++)
      {
        string unfinishedDotdName = (string)nestedObjectTypeDefinitions[i];
        UnfinishedObjectTypeDef nestedUnfinishedObjectTypeDef =
          dictionaryBuilder.GetUnfinishedObjectTypeDef(unfinishedDotdName);
        if (nestedUnfinishedObjectTypeDef != null)
        {
          dictionaryBuilder.MarkUnfinishedDotdToBeNested(nestedUnfinishedObjectTypeDef);
          dataAttributeDefinition.AddNestedObjectTypeDefinition(
            nestedUnfinishedObjectTypeDef.GetObjectTypeDefinition());
        }
        else
        {
          Log.LogNonRecoverableError(
            LogEvent.dataDictionaryConsistency,
            "Nested object type '" + unfinishedDotdName +
            "' in " + DictionaryUtil.GetIDString(dataAttributeDefinition) +
            " does not exist in " + 
            DictionaryUtil.GetIDString(dictionaryBuilder.GetDictionary()) +
            ".");
          // The loop keeps going so each missing name gets its own log entry before the single
          // exception below.
          hasErrors = true;
        }
      }
      if (hasErrors)
      {
        throw new FailException(
          "Failed wrapping up nested object types of " +
           DictionaryUtil.GetIDString(dataAttributeDefinition) +
           " in " + DictionaryUtil.GetIDString(dictionaryBuilder.GetDictionary()) + ".");
      }
    }

    private void UpdateNestedObjectTypeDefs(
      string objectTypeName,
      DataDictionaryBuilder builder,
      Dictionary<string, List<string>>  objectToDerviedMap,
      OrderedCollection nestedObjectTypeDefinitions
      )
    {
      List<string> derived;
      // A name that is not in the map leaves derived null, which ends the recursion along that
      // branch.
      objectToDerviedMap.TryGetValue(objectTypeName, out derived);

       if (derived != null)
      {
        foreach (string name in derived)
        {
          // AddUnique keeps a type reachable along two derivation paths from being listed twice,
          // but the recursive call below still walks that type's subtypes each time.
          nestedObjectTypeDefinitions.AddUnique(name);
          UpdateNestedObjectTypeDefs(name, builder, objectToDerviedMap, nestedObjectTypeDefinitions);
        }
      }
    }

    public IDataAttributeDefinition GetAttributeDefinition()
    {
      return dataAttributeDefinition;
    }

    public IOrderedCollection GetNestedObjectTypeDefinitionNames()
    {
      return nestedObjectTypeDefinitions;
    }
  }
}
