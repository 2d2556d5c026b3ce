namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using System.Collections;
using System.Collections.Generic;

	/// <summary>
	/// Data object with one parent and an ordered list of children. Every member throws
	/// FailException until the base data object is initialized.
	/// </summary>
	public class HierarchicalDataObject : DataObject, IHierarchicalDataObject, IHierarchicalDataObjectModify
	{
		/*
		 * the parent of this data object
		 */
		protected IHierarchicalDataObject parent;

		/*
		* get the parent this data object
		* @return parent
		* throws FailException
		*     -  not initialized
		*/
		public virtual IHierarchicalDataObject Parent
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Object is not yet initialized");
				}

				return parent;
			}

			/*
			* set the parent this data object
			* @param parent
			* throws FailException
			*     -  not initialized
			*/
			set
			{
				if (!initialized)
				{
					throw new FailException("Object is not yet initialized");
				}

				// Only this side of the link is set; the new parent's children are not updated.
				parent = value;
			}

		}

		/*
		* get the number of children of this data object
		* @return numberOfChildren
		* throws FailException
		*     -  not initialized
		*/
		public virtual int NumberOfChildren
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Object is not yet initialized");
				}

				return children.Count;
			}
		}

		/*
		* get the children of this data object
		* @return children
		* throws FailException
		*     -  not initialized
		*/
		public virtual IList Children
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Object is not yet initialized");
				}

				// Returns the live collection rather than a copy, so changes made through it
				// bypass the initialization checks.
				return children;
			}
		}

		/*
		* get the number of children of the given data object type
		* @return numberOfChildren
		* throws FailException
		*     -  not initialized
		*/
		public virtual int GetNumberOfChildrenOfType(string dataObjectType)
		{
			if (!initialized)
			{
				throw new FailException("Object is not yet initialized");
			}

			int nrOfElements = children.Count;

			int numberOfChildren = 0;

			for (int index = 0; index < nrOfElements; index++)
			{
				// Each child must implement IDataObject or the cast throws. Matching uses
				// IsKindOfType, so children of derived types are counted too.
				IDataObject dataObject = (IDataObject)children[index];
				if (dataObject.IsKindOfType(dataObjectType))
				{
					numberOfChildren++;
				}
			}
			return numberOfChildren;
		}

		/*
		* get the children of the given data object type
		* @return children
		* throws FailException
		*     -  not initialized
		*     -  default data dictionary not present
		*     -  passed data object type does not exist in repository
		*/
		public virtual IList GetChildrenOfType(string dataObjectType)
		{
			if (!initialized)
			{
				throw new FailException("Object is not yet initialized");
			}

			IDataDictionary dataDictionary = this.Dictionary;
			if (dataDictionary == null)
			{
				throw new FailException("Data Dictionary not present.");
			}

			// The type "FOREIGN" skips the dictionary lookup, but a dictionary must still be
			// present. Any other unknown type throws instead of returning an empty list.
			if (!dataObjectType.Equals("FOREIGN"))
			{
				if (!dataDictionary.HasObjectTypeDefinition(dataObjectType))
				{
					throw new FailException("Data object type '" + dataObjectType + "' not known in repository.");
				}
			}

			int nrOfElements = this.children.Count;
			// This local list shadows the field; the loop below reads the field through
			// this.children.
			IList children = new List<IDataObject>();


			for (int index = 0; index < nrOfElements; index++)
			{
				IDataObject dataObject = (IDataObject)this.children[index];
				if (dataObject.IsKindOfType(dataObjectType))
				{
					children.Add(dataObject);
				}
			}

			// A new list is returned, so callers may change it without affecting the children.
			return children;
		}

		/*
		* add a child to this data object
		* @param dataObject the data object to add
		* throws FailException
		*     -  not initialized
		*/
		public virtual void AddChild(IDataObject dataObject)
		{
			if (!initialized)
			{
				throw new FailException("Object is not yet initialized");
			}

			// No duplicate or null check is made, and the child's Parent is not set here.
			this.children.Add(dataObject);
		}

		/*
		* remove a child from this data object
		* @param dataObject the data object to remove
		* throws FailException
		*     -  not initialized
		*/
		public virtual void RemoveChild(IDataObject dataObject)
		{
			if (!initialized)
			{
				throw new FailException("Object is not yet initialized");
			}

			// Removing an object that is not a child has no effect and raises no error.
			this.children.Remove(dataObject);
		}

		/*
		* add children to this data object
		* @param dataObjects
		* throws FailException
		*     -  not initialized
		*/
		public virtual void AddChildren(IList dataObjects)
		{
			if (!initialized)
			{
				throw new FailException("Object is not yet initialized");
			}

			this.children.AddAll(dataObjects);
		}

		/*
		 * the children of this data object
		 */
		protected OrderedCollection children = new OrderedCollection();


	}

}
