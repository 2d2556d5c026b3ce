#region Header
//==================================================================
//
// Purpose:
//   A special DataObject to feed the store with, which can be used to create
//   a new DataObject of a particular type, without having to POST this DataObject
//   on the repository.
//
//==================================================================
#endregion

using System.Collections;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging;
using System;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
	/// <summary>
	/// Hidden class, which will be used in combination with the <see cref="IRepositoryClientWriteAdapter"/>.
	/// </summary>
	internal class StoreCreateDataObject
		:
			MarshalByRefObject,
			IDataObjectLazyBulk,
			IHierarchicalDataObjectChildTypes,
			IPersistentDataObject,
			IDataObjectReadAccess,
			IDataObjectWriteAccess,
			IDataObjectModify,
			IDataObjectAttributeModify,
			IActiveDataObjectEvents,
			IUpdateTransaction,
			IGetDataDictionary,
			IDataObjectDictionaryAccess,
			IContextAccess,
			IContextEvents,
			IHierarchicalDataObjectModify,
			IHierarchicalDataObject,
			IDataObject
	{
		/// <summary>
		/// Shared by every instance and incremented atomically in the constructor, so each object
		/// created in this process gets a distinct number in its ROID, even when several threads
		/// construct objects at the same time.
		/// </summary>
		private	static long counter;

		/// <summary>
		/// Supplies the three dictionary id properties and is the fallback source for object type
		/// and attribute definitions when original does not implement IDataObjectDictionaryAccess
		/// itself; those members need it to be non-null.
		/// </summary>
		private readonly IDataDictionary dictionary;
		/// <summary>
		/// In-memory identity built once in the constructor and never changed afterwards; both ROID
		/// and ToString return it.
		/// </summary>
		private readonly string roid;
		/// <summary>
		/// Object that actually holds the attributes; every attribute read and write is delegated
		/// to it, while this wrapper adds its own identity, hierarchy, context objects and change
		/// notifications.
		/// </summary>
		private readonly IDataObject original;

		/// <summary>
		/// Casts of original taken once with 'as'. Each field is null when original lacks that
		/// interface, and any member that uses it then throws NullReferenceException, so original
		/// has to implement every interface the wrapper is used through.
		/// </summary>
		private readonly IDataObjectReadAccess readAccess;
		private readonly IDataObjectWriteAccess writeAccess;
		private readonly IDataObjectAttributeModify attributeModify;
		private readonly IDataObjectModify modify;

		/// <summary>
		/// Assigned through the Parent property, which AddChild on the parent side calls;
		/// ParentROID reads it back.
		/// </summary>
		private IHierarchicalDataObject parent;
		/// <summary>
		/// Created lazily by AddChild or AddChildren, so it stays null until the first child
		/// arrives; Children then returns null, while the count, filter and type members treat null
		/// as no children.
		/// </summary>
		private List<IHierarchicalDataObject> children;

		/// <summary>
		/// Backing field of the lazily created notifier. The Notify helpers, Leave and EndUpdate
		/// read this field directly and skip their work when it is null, whereas Enter, BeginUpdate
		/// and every event add accessor go through the property and create it on demand.
		/// </summary>
		private DataObjectNotifier dataObjectNotifier;
		/// <summary>
		/// Plain delegate fields for the context-object events; their add and remove accessors are
		/// synchronized on this instance, and the indexer and Remove invoke them directly.
		/// </summary>
		private ContextObjectEventHandler contextObjectAdded;
		private ContextObjectEventHandler contextObjectRemoved;
		private ContextObjectEventHandler contextObjectChanged;

		/// <summary>
		/// Created on the first indexer set with an initial capacity of 8; until then every context
		/// member reports an empty store without allocating anything.
		/// </summary>
		private UIntKeyDictionary<object> contextObjects;

		/// <summary>
		/// original must not be null, since its Type is read here to build the ROID. Example: if
		/// counter was 4 and original.Type is "T", the new object gets the ROID "InMemory-T-5".
		/// </summary>
		public StoreCreateDataObject(IDataObject original, IDataDictionary dictionary)
		{
			this.original = original;
			this.dictionary = dictionary;

			long l = System.Threading.Interlocked.Increment(ref counter);
			roid = "InMemory-" + original.Type + "-" + l;

			readAccess = original as IDataObjectReadAccess;
			writeAccess = original as IDataObjectWriteAccess;

			modify = original as IDataObjectModify;
			attributeModify = original as IDataObjectAttributeModify;
		}

		#region DataObjectNotifier
		/// <summary>
		/// The getter creates a notifier bound to this instance on first use. Setting null first
		/// removes every subscription from the existing notifier, so handlers are not left attached
		/// to a discarded object; the next get then builds a fresh notifier.
		/// </summary>
		private DataObjectNotifier DataObjectNotifier
		{
			get
			{
				if (dataObjectNotifier == null)
				{
					dataObjectNotifier = new DataObjectNotifier(this, false);
				}
				return dataObjectNotifier;
			}
			set
			{
				if (value == null && dataObjectNotifier != null)
				{
					dataObjectNotifier.RemoveAllSubscriptions();
				}
				dataObjectNotifier = value;
			}
		}
		#endregion DataObjectNotifier

		internal IDataObject Original
		{
			get { return original; }
		}

		/// <summary>
		/// Returns the generated ROID, so diagnostics and logs show the in-memory identity of this
		/// object.
		/// </summary>
		public override string ToString()
		{
			return roid;
		}

		#region ITransientState
		/// <summary>
		/// Enters the own notifier first, creating it if needed, then visits each non-null object
		/// nested under any attribute whose Dorlelio representation is 20 or 19. Each nested object
		/// must implement ITransientState, or the cast throws InvalidCastException part way through
		/// the loop.
		/// </summary>
		public virtual void Enter()
		{
			DataObjectNotifier.Enter();

			uint[] tags = AttributeTags;
			foreach (uint tag in tags)
			{
				int vr = GetDORLELIORepresentation(tag);
				if (vr == 20 || vr == 19)
				{
					IDataObject[] bos = GetDataObject(tag);
					if (bos != null)
					{
						for (int i = 0; i < bos.Length; i++)
						{
							if (bos[i] != null)
							{
								((ITransientState)bos[i]).Enter();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Runs in the reverse order of Enter: nested objects leave before the own notifier, so the
		/// nesting unwinds inside-out. The notifier is read from the field, so no notifier is
		/// created here.
		/// </summary>
		public virtual void Leave()
		{
			uint[] tags = AttributeTags;
			foreach (uint tag in tags)
			{
				int vr = GetDORLELIORepresentation(tag);
				if (vr == 20 || vr == 19)
				{
					IDataObject[] bos = GetDataObject(tag);
					if (bos != null)
					{
						for (int i = 0; i < bos.Length; i++)
						{
							if (bos[i] != null)
							{
								((ITransientState)bos[i]).Leave();
							}
						}
					}
				}
			}

			DataObjectNotifier dn = dataObjectNotifier;
			if (dn != null)
			{
				dn.Leave();
			}
		}
		#endregion ITransientState

		#region // dataObjectNotifier
		/// <summary>
		/// Reads the value now stored in original, so it has to be called after the write; without
		/// a notifier no value is read at all.
		/// </summary>
		private void NotifyAttributeChanged(uint tag)
		{
			DataObjectNotifier dn = dataObjectNotifier;
			if (dn == null)
			{
				return;
			}
			IDataAttributeValue dal = original.GetAttributeValue(tag);
			dn.AttributesChanged(new uint[] { tag }, new IDataAttributeValue[] { dal });
		}

		/// <summary>
		/// source is cast to IDataObjectReadAccess to fetch the just-added value; the callers pass
		/// writeAccess, which is original itself, so the event reports what original now holds.
		/// </summary>
		private void NotifyAttributeAdded(IDataObjectWriteAccess source, uint tag)
		{
			DataObjectNotifier dn = dataObjectNotifier;
			if (dn == null)
			{
				return;
			}
			IDataAttributeValue dal = ((IDataObjectReadAccess)source).GetAttributeValue(tag);
			dn.AttributesAdded(new uint[] { tag }, new IDataAttributeValue[] { dal });
		}

		/// <summary>
		/// Takes the value captured by the caller before removal, because original no longer holds
		/// the tag once it has been removed.
		/// </summary>
		private void NotifyAttributeRemoved(IDataAttributeValue attrValue, uint tag)
		{
			DataObjectNotifier dn = dataObjectNotifier;
			if (dn == null)
			{
				return;
			}
			dn.AttributesRemoved(new uint[] { tag }, new IDataAttributeValue[] { attrValue });
		}
		#endregion

		#region IDataObjectLazyBulk Members
		/// <summary>
		/// Does nothing when original does not support lazy bulk data.
		/// </summary>
		public void CloseLazyBulkData()
		{
			IDataObjectLazyBulk lazy = original as IDataObjectLazyBulk;
			if (lazy != null)
			{
				lazy.CloseLazyBulkData();
			}
		}
		#endregion

		#region IDataObject Members
		/// <summary>
		/// Forwards straight to original and raises no attribute notifications, even though the
		/// attribute set may change.
		/// </summary>
		public virtual void Init(string dataObjectType)
		{
			original.Init(dataObjectType);
		}

		public virtual void InitFrom(IDataObject dataObject)
		{
			original.InitFrom(dataObject);
		}

		public virtual bool IsKindOfType(string anObjectType)
		{
			return original.IsKindOfType(anObjectType);
		}

		public virtual int NumberOfAttributes
		{
			get { return original.NumberOfAttributes; }
		}

		public virtual string Type
		{
			get { return original.Type; }
		}

		public virtual IList Attributes
		{
			get { return original.Attributes; }
		}
		#endregion IDataObject Members

		#region IDataObjectReadAccess Members

		public virtual bool HasAttribute(uint tag)
		{
			return original.HasAttribute(tag);
		}

		/// <summary>
		/// The tag list that Enter, Leave, BeginUpdate and EndUpdate walk to find nested objects.
		/// </summary>
		public virtual uint[] AttributeTags
		{
			get
			{
				return original.AttributeTags;
			}
		}

		public virtual IDataAttribute GetAttribute(uint tag)
		{
			return original.GetAttribute(tag);
		}

		public virtual IDataAttributeValue GetAttributeValue(uint tag)
		{
			return original.GetAttributeValue(tag);
		}
		#endregion IDataObjectReadAccess Members

		#region IHierarchicalDataObject members
		/// <summary>
		/// The value is always stored. A non-null parent that is not IPersistentDataObject only
		/// produces a warning with the current stack trace, and only in test or vigilant mode; no
		/// exception is thrown.
		/// </summary>
		public virtual IHierarchicalDataObject Parent
		{
			get { return parent; }
			set
			{
				parent = value;
				if (parent != null &&
					!(parent is IPersistentDataObject))
				{
					if (SystemConstants.TestMode || SystemConstants.VigilantMode)
					{
						Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(
							LogEvent.StoreCreate,
							ExceptionHelper.GetStackTraceFromCurrentThread(
								"Incompatible Hierarchy: Parent of Persistable " +
								this.GetType().Name +
								"(" +
								Type +
								") set to a NON Persistable: " +
								parent.GetType().Name +
								"(" +
								parent.Type +
								")")
							);
					}
				}
			}
		}


		/// <summary>
		/// Returns 0 while no child has been added yet and the list is still null.
		/// </summary>
		public virtual int NumberOfChildren
		{
			get
			{
				if (children == null)
					return 0;
				else
					return children.Count;
			}
		}

		/// <summary>
		/// Counts each child whose IsKindOfType returns true for the given type; with children A,
		/// B, A and a query for A where only the two A children answer true, the result is 2.
		/// </summary>
		public virtual int GetNumberOfChildrenOfType(string dataObjectType)
		{
			int c = 0;

			if (children != null)
			{
				for (int i = 0; i < children.Count; i++)
				{
					IDataObject k = children[i];
					if (k.IsKindOfType(dataObjectType))
					{
						c++;
					}
				}
			}
			return c;
		}

		/// <summary>
		/// Returns the live internal list rather than a copy, and null before the first child is
		/// added; items added through it bypass AddChild, so their Parent is not set.
		/// </summary>
		public virtual IList Children
		{
			get { return children; }
		}

		/// <summary>
		/// Always returns a new list, empty rather than null when nothing matches; its capacity is
		/// preset to the total child count, which is an upper bound on the number of matches.
		/// </summary>
		public virtual IList GetChildrenOfType(string dataObjectType)
		{
			List<IDataObject> l = new List<IDataObject>(NumberOfChildren);
			if (children != null)
			{
				for (int i = 0; i < children.Count; i++)
				{
					IDataObject k = children[i];
					if (k.IsKindOfType(dataObjectType))
					{
						l.Add(k);
					}
				}
			}
			return l;
		}

		#endregion

		#region IPersistenteDataObject members
		/// <summary>
		/// The generated in-memory identity rather than one assigned by a repository.
		/// </summary>
		public virtual string ROID
		{
			get { return roid; }
		}

		/// <summary>
		/// Empty: the attributes live only in original, so calling Load, ForceLoad or Save fetches
		/// or stores nothing.
		/// </summary>
		public virtual void Load()
		{
		}

		public virtual void ForceLoad()
		{
		}

		public virtual void Save()
		{
		}

		/// <summary>
		/// Null when there is no parent or when the parent does not implement
		/// IPersistentDataObject.
		/// </summary>
		public virtual string ParentROID
		{
			get
			{
				IPersistentDataObject pdo = parent as IPersistentDataObject;
				if (pdo != null)
				{
					return pdo.ROID;
				}
				return null;
			}
		}
		#endregion

		#region IDataObjectReadAccess

		/// <summary>
		/// The typed getters pass the call unchanged to original through the cached read interface
		/// and raise no events.
		/// </summary>
		public virtual byte[] GetByte(uint tag)
		{
			return readAccess.GetByte(tag);
		}

		public virtual short[] GetInt16(uint tag)
		{
			return readAccess.GetInt16(tag);
		}

		public virtual ushort[] GetUInt16(uint tag)
		{
			return readAccess.GetUInt16(tag);
		}

		public virtual int[] GetInt32(uint tag)
		{
			return readAccess.GetInt32(tag);
		}

		public virtual uint[] GetUInt32(uint tag)
		{
			return readAccess.GetUInt32(tag);
		}

		public virtual long[] GetInt64(uint tag)
		{
			return readAccess.GetInt64(tag);
		}

		public virtual float[] GetSingle(uint tag)
		{
			return readAccess.GetSingle(tag);
		}

		public virtual double[] GetDouble(uint tag)
		{
			return readAccess.GetDouble(tag);
		}

		public virtual string[] GetString(uint tag)
		{
			return readAccess.GetString(tag);
		}

		public virtual string[] GetDataROID(uint tag)
		{
			return readAccess.GetDataROID(tag);
		}

		public virtual IDataObject[] GetDataObject(uint tag)
		{
			return readAccess.GetDataObject(tag);
		}

		public virtual IBulkData[] GetBulkData(uint tag)
		{
			return readAccess.GetBulkData(tag);
		}
		#endregion

		#region IDataObjectWriteAccess

		/// <summary>
		/// HasAttribute is checked before the write so the event describes the state before it: an
		/// existing tag raises a changed event, a new tag an added event. Every typed setter below
		/// follows the same pattern, and without a notifier no event is raised.
		/// </summary>
		public virtual void SetByte(uint tag, int dorlelioRepresentation, int dicomRepresentation, byte[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetByte(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetInt16(uint tag, int dorlelioRepresentation, int dicomRepresentation, short[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetInt16(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetUInt16(uint tag, int dorlelioRepresentation, int dicomRepresentation, ushort[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetUInt16(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetInt32(uint tag, int dorlelioRepresentation, int dicomRepresentation, int[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetInt32(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetUInt32(uint tag, int dorlelioRepresentation, int dicomRepresentation, uint[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetUInt32(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetInt64(uint tag, int dorlelioRepresentation, int dicomRepresentation, long[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetInt64(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetSingle(uint tag, int dorlelioRepresentation, int dicomRepresentation, float[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetSingle(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetDouble(uint tag, int dorlelioRepresentation, int dicomRepresentation, double[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetDouble(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetString(uint tag, int dorlelioRepresentation, int dicomRepresentation, string[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetString(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetDataROID(uint tag, int dorlelioRepresentation, int dicomRepresentation, string[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetDataROID(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		/// <summary>
		/// Objects stored here are the ones Enter, Leave, BeginUpdate and EndUpdate later visit,
		/// provided the stored Dorlelio representation of the tag is 20 or 19.
		/// </summary>
		public virtual void SetDataObject(uint tag, int dorlelioRepresentation, int dicomRepresentation, IDataObject[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetDataObject(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		public virtual void SetBulkData(uint tag, int dorlelioRepresentation, int dicomRepresentation, IBulkData[] values)
		{
			bool had = HasAttribute(tag);
			writeAccess.SetBulkData(tag, dorlelioRepresentation, dicomRepresentation, values);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		/// <summary>
		/// Does nothing and raises no event when the tag is absent; otherwise the value is captured
		/// before removal so the removed event can still carry it.
		/// </summary>
		public virtual void RemoveTag(uint tag)
		{
			if (HasAttribute(tag))
			{
				IDataAttributeValue dal = GetAttributeValue(tag);
				writeAccess.RemoveTag(tag);
				NotifyAttributeRemoved(dal, tag);
			}
		}
		#endregion IDataObjectWriteAccess

		#region IDataObjectModify Members

		/// <summary>
		/// Writes through attributeModify but reads the added value back through writeAccess, so
		/// original needs both interfaces for this to work.
		/// </summary>
		public virtual void SetAttributeValue(uint tag, int Representation, int dicomRepresentation, IDataAttributeValue val)
		{
			bool had = HasAttribute(tag);
			attributeModify.SetAttributeValue(tag, Representation, dicomRepresentation, val);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		/// <summary>
		/// Same before-and-after check as the typed setters; an added event carries whatever value
		/// original stores after setting the attribute without a value.
		/// </summary>
		public virtual void SetAttributeNoValue(uint tag, int representation, int dicomRepresentation)
		{
			bool had = HasAttribute(tag);
			attributeModify.SetAttributeNoValue(tag, representation, dicomRepresentation);
			if (had)
			{
				NotifyAttributeChanged(tag);
			}
			else
			{
				NotifyAttributeAdded(writeAccess, tag);
			}
		}

		/// <summary>
		/// Reads the new value back from original through the modify cast, so the added event
		/// carries the value stored for attribute.Tag.
		/// </summary>
		public virtual void AddAttribute(IDataAttribute attribute)
		{
			modify.AddAttribute(attribute);
			NotifyAttributeAdded(modify as IDataObject, attribute.Tag);
		}

		/// <summary>
		/// Mirrors RemoveTag: a missing tag is a no-op, and the value is captured before removal
		/// for the removed event.
		/// </summary>
		public virtual void RemoveAttribute(IDataAttribute attribute)
		{
			uint tag = attribute.Tag;
			if (HasAttribute(tag))
			{
				IDataAttributeValue dal = GetAttributeValue(tag);
				modify.RemoveAttribute(attribute);
				NotifyAttributeRemoved(dal, tag);
			}
		}
		#endregion

		#region IDataObjectDictionaryAccess
		/// <summary>
		/// The three dictionary id properties read straight from the dictionary given to the
		/// constructor, so they need it to be non-null.
		/// </summary>
		public virtual string DataDictionaryIdVersion
		{
			get
			{
				return dictionary.DataDictionaryIdVersion;
			}
		}

		public virtual string DataDictionaryIdIssuer
		{
			get
			{
				return dictionary.DataDictionaryIdIssuer;
			}
		}

		public virtual string DataDictionaryIdModality
		{
			get
			{
				return dictionary.DataDictionaryIdModality;
			}
		}

		public virtual IDataDictionary Dictionary
		{
			get { return dictionary; }
		}
		#endregion

		#region IUpdateTransaction Members
		/// <summary>
		/// Opens the own update first, creating the notifier if needed, then opens each non-null
		/// nested object under tags with representation 20 or 19; those objects must implement
		/// IUpdateTransaction or the cast throws.
		/// </summary>
		public virtual void BeginUpdate()
		{
			DataObjectNotifier dn = DataObjectNotifier;
			dn.BeginUpdate();

			uint[] tags = AttributeTags;
			foreach (uint tag in tags)
			{
				int vr = GetDORLELIORepresentation(tag);
				if (vr == 20 || vr == 19)
				{
					IDataObject[] bos = GetDataObject(tag);
					if (bos != null)
					{
						for (int i = 0; i < bos.Length; i++)
						{
							if (bos[i] != null)
							{
								((IUpdateTransaction)bos[i]).BeginUpdate();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Closes nested objects first and the own notifier last, the reverse of BeginUpdate, so
		/// calls are expected to come in matching Begin and End pairs.
		/// </summary>
		public virtual void EndUpdate()
		{
			uint[] tags = AttributeTags;
			foreach (uint tag in tags)
			{
				int vr = GetDORLELIORepresentation(tag);
				if (vr == 20 || vr == 19)
				{
					IDataObject[] bos = GetDataObject(tag);
					if (bos != null)
					{
						for (int i = 0; i < bos.Length; i++)
						{
							if (bos[i] != null)
							{
								((IUpdateTransaction)bos[i]).EndUpdate();
							}
						}
					}
				}
			}

			DataObjectNotifier dn = dataObjectNotifier;
			if (dn != null)
			{
				dn.EndUpdate();
			}
		}
		#endregion

		#region Notification
		/// <summary>
		/// Adding a handler creates the notifier on demand. Removing detaches the handler and, once
		/// the notifier reports it is no longer listening, drops it through the property setter,
		/// which clears any remaining subscriptions; removing before any add is a no-op. Every
		/// event below repeats this pattern.
		/// </summary>
		public event DataAttributeEventHandler DataAttributeAdded
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.DataAttributeAdded += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.DataAttributeAdded -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event DataAttributeEventHandler DataAttributeRemoved
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.DataAttributeRemoved += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.DataAttributeRemoved -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event DataAttributeEventHandler DataAttributeChanged
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.DataAttributeChanged += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.DataAttributeChanged -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event DataAttributeEventHandler DataAttributeTransientAdded
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.DataAttributeTransientAdded += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.DataAttributeTransientAdded -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event DataAttributeEventHandler DataAttributeTransientRemoved
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.DataAttributeTransientRemoved += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.DataAttributeTransientRemoved -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event DataAttributeEventHandler DataAttributeTransientChanged
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.DataAttributeTransientChanged += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.DataAttributeTransientChanged -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event NestedDataObjectEventHandler NestedDataObjectAdded
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.NestedDataObjectAdded += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.NestedDataObjectAdded -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event NestedDataObjectEventHandler NestedDataObjectRemoved
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.NestedDataObjectRemoved += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.NestedDataObjectRemoved -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event NestedDataObjectEventHandler NestedDataObjectChanged
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.NestedDataObjectChanged += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.NestedDataObjectChanged -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event NestedDataObjectEventHandler NestedDataObjectTransientAdded
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.NestedDataObjectTransientAdded += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.NestedDataObjectTransientAdded -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event NestedDataObjectEventHandler NestedDataObjectTransientRemoved
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.NestedDataObjectTransientRemoved += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.NestedDataObjectTransientRemoved -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}

		public event NestedDataObjectEventHandler NestedDataObjectTransientChanged
		{
			add
			{
				DataObjectNotifier dn = DataObjectNotifier;
				dn.NestedDataObjectTransientChanged += value;
			}
			remove
			{
				DataObjectNotifier dn = dataObjectNotifier;
				if (dn != null)
				{
					dn.NestedDataObjectTransientChanged -= value;
					if (!dn.Listening)
					{
						DataObjectNotifier = null;
					}
				}
			}
		}
		#endregion

		#region IDataObjectDictionaryAccess Members

		/// <summary>
		/// Lookup order: original's own definition if it offers dictionary access, else the
		/// dictionary entry for Type, else null when the dictionary is null.
		/// </summary>
		IDataObjectTypeDefinition IDataObjectDictionaryAccess.ObjectTypeDefinition
		{
			get
			{
				IDataObjectDictionaryAccess doda = original as IDataObjectDictionaryAccess;
				if (doda != null)
				{
					return doda.ObjectTypeDefinition;
				}
				if (dictionary != null)
				{
					return dictionary.GetObjectTypeDefinition(Type);
				}
				return null;
			}
		}

		/// <summary>
		/// Lookup order: original's own dictionary access if present, else the definition stored
		/// with the attribute, else the dictionary entry for the tag; the last step needs a
		/// non-null dictionary.
		/// </summary>
		public virtual IDataAttributeDefinition GetAttributeDefinition(uint tag)
		{
			IDataObjectDictionaryAccess doda = original as IDataObjectDictionaryAccess;
			if (doda != null)
			{
				return doda.GetAttributeDefinition(tag);
			}
			IDataAttributeDefinition ada = AttributeInfoUtil.GetStoredAttributeDefinition(original, tag) ??
										   dictionary.AttributeDefinition[tag];
			return ada;
		}

		/// <summary>
		/// Null when no definition is found by any step of the lookup in GetAttributeDefinition.
		/// </summary>
		public virtual string GetName(uint tag)
		{
			IDataAttributeDefinition ada = ((IDataObjectDictionaryAccess)this).GetAttributeDefinition(tag);
			return ada == null ? null : ada.Name;
		}

		/// <summary>
		/// The helper's return value is ignored and the result is whatever it writes to the out
		/// parameter; Enter, Leave, BeginUpdate and EndUpdate compare it with 20 and 19.
		/// </summary>
		public virtual int GetDORLELIORepresentation(uint tag)
		{
			int vr;
			AttributeInfoUtil.GetStoredDorlelioVR(original, tag, out vr);
			return vr;
		}

		public virtual int GetDICOMRepresentation(uint tag)
		{
			int vr;
			AttributeInfoUtil.GetStoredDicomVR(original, tag, out vr);
			return vr;
		}
		#endregion IDataObjectDictionaryAccess Members

		#region IContextAccess Members
		/// <summary>
		/// The getter returns null before any context object has been stored. The setter creates
		/// the store, notes whether the tag already existed, then stores the value; with changed
		/// handlers attached an existing tag raises ContextObjectChanged, otherwise
		/// ContextObjectAdded is raised if it has handlers.
		/// </summary>
		public virtual object this[uint tag]
		{
			get
			{
				if (contextObjects == null)
				{
					return null;
				}
				return contextObjects[tag];
			}
			set
			{
				if (contextObjects == null)
				{
					contextObjects = new UIntKeyDictionary<object>(8);
				}
				bool had = contextObjects.ContainsKey(tag);
				contextObjects[tag] = value;
				if (had && contextObjectChanged != null)
				{
					contextObjectChanged(this, new uint[] { tag }, new[] { value });
				}
				else if (contextObjectAdded != null)
				{
					contextObjectAdded(this, new uint[] { tag }, new[] { value });
				}
			}
		}

		/// <summary>
		/// Reads the value before removing it so the event can carry it; no event is raised when
		/// that value was null or nobody is subscribed.
		/// </summary>
		public virtual void Remove(uint tag)
		{
			if (contextObjects != null)
			{
				object o = contextObjects[tag];
				contextObjects.Remove(tag);
				if (o != null && contextObjectRemoved != null)
				{
					contextObjectRemoved(this, new uint[] { tag }, new[] { o });
				}
			}
		}

		/// <summary>
		/// Empties the store without raising any removed events and keeps the dictionary instance
		/// for later use.
		/// </summary>
		public virtual void Clear()
		{
			if (contextObjects != null)
			{
				contextObjects.Clear();
			}
		}

		public virtual int Count
		{
			get
			{
				if (contextObjects == null)
				{
					return 0;
				}
				return contextObjects.Count;
			}
		}

		/// <summary>
		/// Returns null rather than an empty array when nothing is stored; otherwise a fresh array
		/// the caller may keep or modify. Objects below behaves the same way.
		/// </summary>
		public virtual uint[] Tags
		{
			get
			{
				if (contextObjects == null || contextObjects.Count == 0)
				{
					return null;
				}
				int c = contextObjects.Count;
				uint[] r = new uint[c];
				contextObjects.CopyKeysTo(r, 0);
				return r;
			}
		}

		public virtual object[] Objects
		{
			get
			{
				if (contextObjects == null || contextObjects.Count == 0)
				{
					return null;
				}
				int c = contextObjects.Count;
				object[] r = new object[c];
				contextObjects.CopyValuesTo(r, 0);
				return r;
			}
		}

		/// <summary>
		/// False before the first indexer set, because the store does not exist yet.
		/// </summary>
		public virtual bool ContainsTag(uint tag)
		{
			if (contextObjects == null)
			{
				return false;
			}
			return contextObjects.ContainsKey(tag);
		}

		public virtual bool ContainsObject(object theObject)
		{
			if (contextObjects == null)
			{
				return false;
			}
			return contextObjects.ContainsValue(theObject);
		}

		/// <summary>
		/// Synchronized accessors lock this instance while the delegate is combined or removed, so
		/// concurrent subscriptions are not lost.
		/// </summary>
		public event ContextObjectEventHandler ContextObjectAdded
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { contextObjectAdded += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { contextObjectAdded -= value; }
		}

		public event ContextObjectEventHandler ContextObjectRemoved
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { contextObjectRemoved += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { contextObjectRemoved -= value; }
		}

		public event ContextObjectEventHandler ContextObjectChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { contextObjectChanged += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { contextObjectChanged -= value; }
		}
		#endregion IContextAccess Members

		#region IHierarchicalDataObjectChildTypes Members

		/// <summary>
		/// Maps each distinct child type to its dictionary definition, dropping types the
		/// dictionary does not know; a non-null dictionary is required here.
		/// </summary>
		public IList<IDataObjectTypeDefinition> GetChildObjectTypeDefinitions()
		{
			IList<string> strList = GetChildObjectTypes();
			if (strList != null)
			{
				List<IDataObjectTypeDefinition> list = new List<IDataObjectTypeDefinition>(strList.Count);
				foreach (string s in strList)
				{
					IDataObjectTypeDefinition tdef = dictionary.GetObjectTypeDefinition(s);
					if (tdef != null)
					{
						list.Add(tdef);
					}
				}
				return list;
			}
			return null;
		}

		/// <summary>
		/// The set drops duplicate types, so children of types A, B and A yield two entries; with
		/// no children the result is an empty list rather than null.
		/// </summary>
		public IList<string> GetChildObjectTypes()
		{
			GenericSet<string> test = new GenericSet<string>(9);
			if (children != null)
			{
				foreach (IHierarchicalDataObject child in children)
				{
					test.Add(child.Type);
				}
			}
			List<string> result = new List<string>(test.Count);
			test.CopyTo(result, 0);
			return result;
		}

		#endregion IHierarchicalDataObjectChildTypes Members

		/// <summary>
		/// The argument must be a StoreCreateDataObject, or the cast throws InvalidCastException
		/// before anything is added. Parent is set before the append, so a non-persistent-parent
		/// warning can be logged first; the same object can be added twice.
		/// </summary>
		public void AddChild(IDataObject dataObject)
		{
			if (children == null)
			{
				children = new List<IHierarchicalDataObject>(3);
			}
			StoreCreateDataObject h = (StoreCreateDataObject)dataObject;
			h.Parent = this;
			children.Add(h);
		}

		/// <summary>
		/// A null or empty list is a no-op; the capacity is preset only when no list exists yet,
		/// and each item goes through AddChild so its Parent is set.
		/// </summary>
		public void AddChildren(IList dataObjects)
		{
			if (dataObjects == null || dataObjects.Count == 0) return;
			if (children == null)
			{
				children = new List<IHierarchicalDataObject>(dataObjects.Count);
			}
			foreach (IDataObject dataObject in dataObjects)
			{
				AddChild(dataObject);
			}
		}

		/// <summary>
		/// Matches by reference identity and removes only the first occurrence; nothing happens
		/// when the object is not a child.
		/// </summary>
		public void RemoveChild(IDataObject dataObject)
		{
			if (children == null) return;
			for (int i = 0; i < children.Count; i++)
			{
				if (ReferenceEquals(children[i], dataObject))
				{
					children.RemoveAt(i);
					break;
				}
			}
		}

		#region IContextObjects Members
		/// <summary>
		/// Forwards to the public virtual indexer, so subclass overrides and context events also
		/// apply when called through the interface.
		/// </summary>
		object IContextAccess.this[uint tag]
		{
			get { return this[tag]; }
			set { this[tag] = value; }
		}
		#endregion
	}
}
