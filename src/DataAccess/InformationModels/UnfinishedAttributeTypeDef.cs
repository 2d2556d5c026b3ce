/*
 * Holds an attribute type definition whose attribute definition is still known only by name.
 * WrapUp resolves that name through the builder, stores the definition it finds and fixates the
 * type. After that, GetAttributeTypeDefinition hands out shared instances of the fixated type.
 */
using System;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
  public sealed class UnfinishedAttributeTypeDef
  {
    private DataAttributeTypeDefinition dataAttributeTypeDef;
    private string attributeDefinitionName;

    public UnfinishedAttributeTypeDef(
      DataAttributeTypeDefinition theDataAttributeTypeDef,
      string theAttributeDefinitionName
      )
    {
      dataAttributeTypeDef  = theDataAttributeTypeDef;
      attributeDefinitionName = theAttributeDefinitionName;
    }

    public void WrapUp(DataDictionaryBuilder builder)
    {
      IDataAttributeDefinition definition = builder.GetAttributeDefinition(attributeDefinitionName);
      // A missing attribute definition is logged and then thrown, both with the same message.
      if (definition == null)
      {
        string msg =
          "Attribute definition with name " + attributeDefinitionName +
          " does not exist in " + DictionaryUtil.GetIDString(builder.GetDictionary()) + ".";
        Log.LogNonRecoverableError(LogEvent.dataDictionaryConsistency, msg);
        throw new FailException(msg);
      }

      dataAttributeTypeDef.AttributeDefinition = definition;
      dataAttributeTypeDef.Fixate();
    }

    public IDataAttributeTypeDefinition GetAttributeTypeDefinition()
    {
      // Creates a new shared instance on every call; UnfinishedModuleDef calls this only after
      // this entry's WrapUp has succeeded.
      return dataAttributeTypeDef.CreateSharedInstance();
    }

    public string GetName()
    {
      IDataAttributeDefinition dataAttributeDefinition = dataAttributeTypeDef.AttributeDefinition;
      // While no attribute definition is set, the stored name is returned; once WrapUp has set
      // one, that definition's own Name is used.
      return dataAttributeDefinition == null ? attributeDefinitionName : dataAttributeDefinition.Name;
    }
  }
}
