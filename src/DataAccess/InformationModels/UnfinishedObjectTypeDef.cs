/*
 * Collects, by name, the super type, parent type, modules and aggregated object types of one
 * object type definition, and resolves them all through the DataDictionaryBuilder in WrapUp.
 * WrapUp first wraps up the super type and any aggregated types, so the completion order follows
 * the dependency graph. A type reached again while its own WrapUp is still running is reported as
 * a loop. Lookup and duplicate errors are logged as they occur, and one FailException is thrown at
 * the end. Only after a call without errors is the entry marked as wrapped up.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;


namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
  public sealed class UnfinishedObjectTypeDef
  {
    private IPkgDataObjectTypeDefinition objectTypeDefinition;
    /// <summary>
    /// superName and parentName are resolved only in WrapUp, and either one may stay null.
    /// </summary>
    private string superName;
    private string parentName;
    /// <summary>
    /// Both tables map a name to a usage string; adding the same name again replaces the earlier
    /// usage.
    /// </summary>
    private Dictionary<string, string> moduleNameToUsageTable;
    private Dictionary<string, string> aggregatedObjectTypeNameToUsageTable;
    private OrderedCollection subUnfinishedDotds = null;
    /// <summary>
    /// wrappedUp makes a repeated WrapUp return at once; wrapUpBusy is set for the length of a
    /// WrapUp call, so reaching the same entry again through a super or aggregated type counts as a
    /// dependency loop.
    /// </summary>
    private bool wrappedUp = false;
    private bool wrapUpBusy = false;
    private DataDictionaryBuilder dictionaryBuilder = null;

    public UnfinishedObjectTypeDef(
      IPkgDataObjectTypeDefinition theObjectTypeDefinition,
      string theSuperName,
      string theParentName,
      DataDictionaryBuilder theDictionaryBuilder
      )
    {
      objectTypeDefinition = theObjectTypeDefinition;
      superName = theSuperName;
      parentName = theParentName;
      dictionaryBuilder = theDictionaryBuilder;
      Init();
    }

    /// <summary>
    /// This constructor leaves superName and parentName null unless SetSuperName or SetParentName
    /// sets them later.
    /// </summary>
    public UnfinishedObjectTypeDef(
      IPkgDataObjectTypeDefinition theObjectTypeDefinition,
      DataDictionaryBuilder theDictionaryBuilder
      )
    {
      objectTypeDefinition = theObjectTypeDefinition;
      dictionaryBuilder = theDictionaryBuilder;
      Init();
    }

    private void Init()
    {
      moduleNameToUsageTable = new Dictionary<string, string>();
      aggregatedObjectTypeNameToUsageTable = new Dictionary<string, string>();
      subUnfinishedDotds = new OrderedCollection();
    }

    public string GetSuperName()
    {
      return superName;
    }

    public void SetSuperName(string value)
    {
      superName = value;
    }

    public string GetParentName()
    {
      return parentName;
    }

    public void SetParentName(string value)
    {
      parentName = value;
    }

    public bool IsWrappedUp()
    {
      return wrappedUp;
    }

    public IPkgDataObjectTypeDefinition GetObjectTypeDefinition()
    {
      return objectTypeDefinition;
    }

    public void AddSubUnfinishedObjectTypeDef(UnfinishedObjectTypeDef subUnfinishedObjectTypeDef)
    {
      subUnfinishedDotds.Add(subUnfinishedObjectTypeDef);
    }

    public IOrderedCollection GetSubUnfinishedObjectTypeDefs()
    {
      return subUnfinishedDotds;
    }

    /// <summary>
    /// Follows the Super links to the topmost definition and returns the builder's unfinished entry
    /// for that name. Because WrapUp assigns Super, calling this before the chain is wrapped up can
    /// stop at this definition itself.
    /// </summary>
    public UnfinishedObjectTypeDef GetSuperRoot()
    {
      IDataObjectTypeDefinition rootObjectType = objectTypeDefinition;
      IDataObjectTypeDefinition directSuperObjectType = objectTypeDefinition.Super;
      while (directSuperObjectType != null)
      {
        rootObjectType = directSuperObjectType;
        directSuperObjectType = rootObjectType.Super;
      }
      return dictionaryBuilder.GetUnfinishedObjectTypeDef(rootObjectType.Name);
    }

    public void AddModule(string moduleName, string usage)
    {
      // The duplicate is logged only at info level and only when the consistency event is on; the
      // later usage is kept in either case.
      if (moduleNameToUsageTable.ContainsKey(moduleName) &&
        LogEvent.dataDictionaryConsistency.IsOn)
      {
        string msg =
          "Module with name " + moduleName +
          " already present in object type " + objectTypeDefinition.Name + ".";
        Log.LogInfo(LogEvent.dataDictionaryConsistency, msg);
      }
      moduleNameToUsageTable[moduleName] = usage;
    }

    public void AddAggregatedObjectType(string objectTypeName, string usage)
    {
      if (aggregatedObjectTypeNameToUsageTable.ContainsKey(objectTypeName) &&
        LogEvent.dataDictionaryConsistency.IsOn)
      {
        string msg =
          "Object type with name " + objectTypeName +
          " already present in object type " + objectTypeDefinition.Name + ".";
        Log.LogInfo(LogEvent.dataDictionaryConsistency, msg);
      }
      aggregatedObjectTypeNameToUsageTable[objectTypeName] = usage;
    }

    public void WrapUp()
    {
      if (wrappedUp)
      {
        return;
      }

      // wrapUpBusy is only true while this method is busy. Unless there is a
      // loop in the object type dependency hierarchy everything should work fine...
      if (wrapUpBusy)
      {
        throw new FailException(
          "Loop in object type dependencies for object type: " + objectTypeDefinition.Name);
      }
      wrapUpBusy = true;
      bool hasErrors = false;

      // The super type is wrapped up first so its definition is complete before this one links to
      // it; a FailException raised there propagates out of this call.
      if (superName != null)
      {
        UnfinishedObjectTypeDef superUnfinishedObjectTypeDef =
          dictionaryBuilder.GetUnfinishedObjectTypeDef(superName);
        if (superUnfinishedObjectTypeDef == null)
        {
          string msg =
            "Super object type with name " + superName + " for object type " +
            "definition " + objectTypeDefinition.Name + " does not exists in " +
            DictionaryUtil.GetIDString(dictionaryBuilder.GetDictionary()) + ".";
          Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, msg);
          hasErrors = true;
        }
        else
        {
          // make sure the super object type is wrapped up (if it wasn't already)
          if (!superUnfinishedObjectTypeDef.IsWrappedUp())
          {
            superUnfinishedObjectTypeDef.WrapUp();
          }

          IDataObjectTypeDefinition superObjectTypeDefinition =
            superUnfinishedObjectTypeDef.GetObjectTypeDefinition();
          objectTypeDefinition.Super = superObjectTypeDefinition;
          // Registers this entry with its super, so the super's GetSubUnfinishedObjectTypeDefs
          // includes it.
          superUnfinishedObjectTypeDef.AddSubUnfinishedObjectTypeDef(this);
        }
      }

      if (parentName != null)
      {
        // The parent is looked up as a definition rather than as an unfinished entry, so it is
        // linked without being wrapped up.
        IPkgDataObjectTypeDefinition parentObjectTypeDefinition =
          dictionaryBuilder.GetObjectTypeDefinition(parentName);
        if (parentObjectTypeDefinition == null)
        {
          string msg =
            "Parent object type with name " + parentName + " for object type " +
            "definition " + objectTypeDefinition.Name + " does not exists in " +
            DictionaryUtil.GetIDString(dictionaryBuilder.GetDictionary()) + ".";
          Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, msg);
          hasErrors = true;
        }
        else
        {
          objectTypeDefinition.Parent = parentObjectTypeDefinition;
          parentObjectTypeDefinition.AddChild(objectTypeDefinition);
        }
      }

      // Each module is resolved by name. A missing module, or one the definition already holds, is
      // logged and flagged, and the loop goes on.
      IEnumerator<KeyValuePair<string, string>> enumeratorModules =
        moduleNameToUsageTable.GetEnumerator();
      while (enumeratorModules.MoveNext())
      {
        string name = enumeratorModules.Current.Key;
        IDataModuleDefinition moduleDefinition = dictionaryBuilder.GetModuleDefinition(name);
        if (moduleDefinition == null)
        {
          string msg =
            "Module with name " + name + " for object type definition " +
            objectTypeDefinition.Name + " does not exists in " +
            DictionaryUtil.GetIDString(dictionaryBuilder.GetDictionary()) + ".";
          Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, msg);
          hasErrors = true;
        }
        else
        {
          // get usage
          KeyValuePair<string, string> nameToUsage = enumeratorModules.Current;
          String usage = nameToUsage.Value;
          try
          {
            // add module
            ((IDataObjectTypeModule)objectTypeDefinition).AddModuleDefinition(
              moduleDefinition, usage);
          }
          catch (OutAlreadyPresentException exc)
          {
            Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, exc.Message, exc);
            hasErrors = true;
          }
        }
      }

      IEnumerator<KeyValuePair<string, string>> enumeratorAggregates =
        aggregatedObjectTypeNameToUsageTable.GetEnumerator();
      while (enumeratorAggregates.MoveNext())
      {
        string name = enumeratorAggregates.Current.Key;
        UnfinishedObjectTypeDef theUnfinishedObjectTypeDef =
          dictionaryBuilder.GetUnfinishedObjectTypeDef(name);
        if (theUnfinishedObjectTypeDef == null)
        {
          string msg =
            "Aggregated object type with name " + name + " for object type definition " +
            objectTypeDefinition.Name + " does not exists in " +
            DictionaryUtil.GetIDString(dictionaryBuilder.GetDictionary()) + ".";
          Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, msg);
          hasErrors = true;
        }
        else
        {
          // The aggregated type is marked on the builder and wrapped up before it is added. A type
          // aggregated by two owners is therefore wrapped up only once, and a cycle of
          // aggregations reaches the loop check.
          dictionaryBuilder.MarkUnfinishedDotdToBeAggregated(theUnfinishedObjectTypeDef);

          IDataObjectTypeDefinition subObjectTypeDefinition = theUnfinishedObjectTypeDef.GetObjectTypeDefinition();
          if (!theUnfinishedObjectTypeDef.IsWrappedUp())
          {
            theUnfinishedObjectTypeDef.WrapUp();
          }

          // get usage
          string usage = enumeratorAggregates.Current.Value;
          try
          {
            ((IDataObjectTypeModule)objectTypeDefinition).AddAggregatedObjectType(
              subObjectTypeDefinition, usage);
          }
          catch (OutAlreadyPresentException exc)
          {
            Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, exc.Message, exc);
            hasErrors = true;
          }
        }
      }

      // All errors found above are reported together, and wrappedUp is set only when none
      // occurred.
      if (hasErrors)
      {
        string msg =
          "Wrap up object type definition " + objectTypeDefinition.Name + " failed in " +
          DictionaryUtil.GetIDString(dictionaryBuilder.GetDictionary()) + ".";
        Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, msg);
        throw new FailException(msg);
      }

      wrappedUp = true;
      wrapUpBusy = false;
    }
  }
}
