using System;
using System.Collections;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
	/// <summary>
	/// This class defines a module definition.
	/// </summary>
	/// <remarks>
	/// None.
	/// </remarks>
	public class DataModuleDefinition : System.MarshalByRefObject, IDataModuleDefinition 
	{
		readonly string name;
		readonly IOrderedCollection attributeTypeDefinitions;

		/// <summary>
		/// Once set by Fixate, no further attribute type definitions can be added. The flag is
		/// never cleared.
		/// </summary>
		bool fixated;

		/// <summary>
		/// Uses the given collection as-is and does not copy it, so later changes by the caller
		/// show up in this module.
		/// </summary>
		public DataModuleDefinition(string theName, IOrderedCollection theAttributeTypeDefinitions)
		{
			name = theName;
			attributeTypeDefinitions = theAttributeTypeDefinitions;
		}

		/// <summary>
		/// This constructor is used to create a new instance of this class.
		/// </summary>
		/// <remarks> 
		/// None.
		/// </remarks>
		/// <param name="theName">The module name.</param>
		public DataModuleDefinition(string theName)
		{
			name = theName;
			attributeTypeDefinitions = new OrderedCollection();
		}

		public virtual void AddAttributeTypeDefinition(IDataAttributeTypeDefinition attributeTypeDefinition)
		{
			if (fixated) 
			{
				throw new FailException("Adding attribute type definition illegal for fixated module definition " + name + ".");
			}
			attributeTypeDefinitions.Add(attributeTypeDefinition);
		}

		public string Name
		{
			get
			{
				return name;
			}
		}
		/// <summary>
		/// Returns all attribute type definition. of this module. 
		/// The return value is guaranteed to be not null and contains IDataAttributeTypeDefinition only.
		/// </summary>
		public IList AttributeTypeDefinitions
		{
			get
			{
				// Returns the live internal collection. Adding through this list bypasses the
				// fixated check.
				return attributeTypeDefinitions;
			}
		}
		public virtual void Fixate() 
		{
			fixated = true;
		}

		/// <summary>
		/// This method returns a copy with new unique instances. 
		/// </summary>
		public virtual IDataModuleDefinition Copy()
		{
			// The copy starts unfixated, even when this module is fixated.
			IDataModuleDefinition newModuleDef = new DataModuleDefinition(Name);
			for ( int i = attributeTypeDefinitions.Count, j = 0; j < i; j++) 
			{
				IDataAttributeTypeDefinition oldAtd = (IDataAttributeTypeDefinition) attributeTypeDefinitions[j];
				// Each attribute type definition is copied with its own Queryable and
				// Mandatoriness, so the copy shares no instances with this module.
				IDataAttributeTypeDefinition newAtd = oldAtd.Copy(oldAtd.Queryable, oldAtd.Mandatoriness);
				newModuleDef.AddAttributeTypeDefinition(newAtd);
			}
			return newModuleDef;
		}

		/// <summary>
		/// This method is invoked at the end of Datadictionary build process.
		/// </summary>
		public virtual void RepairReferences(IDataDictionary dictionary) 
		{
			for ( int i = attributeTypeDefinitions.Count, j = 0; j < i; j++) 
			{
				IDataAttributeTypeDefinition atd = (IDataAttributeTypeDefinition) attributeTypeDefinitions[j];
				IDataAttributeDefinition ad = atd.AttributeDefinition;
				IDataAttributeDefinition newAd = dictionary.AttributeDefinition[ad.Tag];
				if (newAd != null) 
				{
					((IList) attributeTypeDefinitions)[j] = new DataAttributeTypeDefinition(newAd, atd.Mandatoriness, atd.Queryable).CreateSharedInstance();
				}
				else
				{
					throw new FailException("Error repairing reference of module " + name + " to attribute definition " + DictionaryUtil.GetIDString(ad) + " which is not present in " + DictionaryUtil.GetIDString(dictionary));
				}
			}
		}
	}
}
