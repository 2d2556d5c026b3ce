/*
 * Holds one module definition together with the unfinished attribute type definitions registered
 * for it, keyed by name. WrapUp completes each entry against the builder and adds the resulting
 * shared attribute type definition to the module. Failures are collected, so every entry is tried
 * before a single FailException is thrown.
 */
using System;
using System.Collections.Generic;

using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
  public sealed class UnfinishedModuleDef
  {
    IDataModuleDefinition moduleDefinition;
    /// <summary>
    /// Keys come from UnfinishedAttributeTypeDef.GetName at the time each entry is added.
    /// </summary>
    Dictionary<string, UnfinishedAttributeTypeDef> nameToUnfinishedAttrTypeDefTable;

    public UnfinishedModuleDef(IDataModuleDefinition theModuleDefinition)
    {
      moduleDefinition = theModuleDefinition;
      nameToUnfinishedAttrTypeDefTable = new Dictionary<string, UnfinishedAttributeTypeDef>();
    }

    public IDataModuleDefinition GetModuleDefinition()
    {
      return moduleDefinition;
    }

    public IOrderedCollection GetUnfinishedAttributeTypes()
    {
      // Returns a new collection on each call, so callers can change it without touching the
      // table.
      OrderedCollection result = new OrderedCollection();
      result.AddAll(nameToUnfinishedAttrTypeDefTable.Values);
      return result;
    }

    public void AddUnfinishedAttributeTypeDef(UnfinishedAttributeTypeDef unfinishedAttributeTypeDef)
    {
      String typeName = unfinishedAttributeTypeDef.GetName();
      // A second entry with the same name replaces the first one; the clash is only logged at info
      // level, and only when the consistency event is on.
      if (nameToUnfinishedAttrTypeDefTable.ContainsKey(typeName) &&
        LogEvent.dataDictionaryConsistency.IsOn)
      {
        String msg =
          "Attribute type definition with name " + typeName +
          " already exists in moduleDefinition " + moduleDefinition.Name + ".";
        Log.LogInfo(LogEvent.dataDictionaryConsistency, msg);
      }
      nameToUnfinishedAttrTypeDefTable[typeName] = unfinishedAttributeTypeDef;
    }

    public void WrapUp(DataDictionaryBuilder builder)
    {
      bool hasErrors = false;
      IEnumerator<UnfinishedAttributeTypeDef> edu =
        nameToUnfinishedAttrTypeDefTable.Values.GetEnumerator();
      while (edu.MoveNext())
      {
        UnfinishedAttributeTypeDef unfinishedFto = edu.Current;
        // Only FailException is caught, so one failing attribute type does not stop the others. A
        // type is added to the module only after its own WrapUp has succeeded.
        try
        {
          unfinishedFto.WrapUp(builder);
          moduleDefinition.AddAttributeTypeDefinition(unfinishedFto.GetAttributeTypeDefinition());
        }
        catch (FailException)
        {
          hasErrors = true;
        }
      }

      if (hasErrors)
      {
        string msg =
          "Failed wrap up of moduleDefinition with name " +
          moduleDefinition.Name + " in " + DictionaryUtil.GetIDString(builder.GetDictionary()) + ".";
        Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, msg);
        throw new FailException(msg);
      }
    }
  }
}
