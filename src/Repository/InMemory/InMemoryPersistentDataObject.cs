/*
 * Implements a persistent data object whose bulk values live in memory. It keeps every
 * InMemoryBulkData it creates in a list so that Dispose can dispose them all, and a bulk can take
 * itself out of that list through RemoveBulk. CreateBulkData, Dispose and RemoveBulk all lock on
 * the instance, so creating, removing and disposing bulks cannot interleave. When the check flags
 * ask for it, SetBulkData and SetDataObject first verify that each supplied value is the in-memory
 * implementation, then pass the values to the base class.
 */
using System;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
	internal class InMemoryPersistentDataObject : PersistentDataObject, IBulkDataCluster, IDisposable
	{
		readonly Checks          check;
		States                   state;
		/// <summary>
		/// Bulks created by this object and not yet removed; null until the first CreateBulkData
		/// call and again after Dispose.
		/// </summary>
		List<InMemoryBulkData>   contextualBulks;

	    internal InMemoryPersistentDataObject(
			IDataDictionary             dictionary,
			string                      objectType,
			string                      roid,
			Checks                      check)
		{
	        this.check = check;

			Init(objectType, dictionary, roid);
		}

	    internal InMemoryPersistentDataObject(
			IDataDictionary				dictionary,
			string						objectType,
			Checks                      check)
		{
	        this.check = check;
			Init(objectType, dictionary);
		}

		internal States State
		{
			get		
			{ 
				return state;
			}
			set
			{
				state = value;
			}
		}

		#region IBulkDataCluster Members

		IBulkData IBulkDataCluster.CreateBulkData(long size)
		{
		    lock (this)
			{
				// The list is created lazily, so an object that never creates bulk data never
				// allocates it.
				if (contextualBulks == null)
				{
					contextualBulks = new List<InMemoryBulkData>(457);
				}
				InMemoryBulkData bulkData = new InMemoryBulkData(this, size);
				contextualBulks.Add(bulkData);

				return bulkData;
			}
		}

		void IBulkDataCluster.Extend(long size)
		{
		}

		void IBulkDataCluster.Truncate()
		{
		}

		#endregion

		#region IDisposable implementation

		public void Dispose()
		{
		    lock (this)
			{
				List<InMemoryBulkData>    bulks;

				// The list is detached before the loop, so any RemoveBulk call made while bulks
				// are being disposed finds null and leaves the list being enumerated untouched.
				bulks = contextualBulks;
				contextualBulks = null;

				if (bulks != null)
				{
					foreach (InMemoryBulkData bulk in bulks)
					{
						bulk.Dispose();
					}
				}
			}

		}
		/// <summary>
		/// Runs under the lock, and does nothing once Dispose has cleared the list.
		/// </summary>
		internal  void RemoveBulk(InMemoryBulkData inMemoryBulkData)
		{
			lock (this)
			{
				if (contextualBulks != null)
				{
					contextualBulks.Remove(inMemoryBulkData);
				}
			}
		}

		#endregion

		public override void SetBulkData(
			uint                        tag,
			int                         dorlelioRepresentation,
			int                         dicomRepresentation,
			IBulkData[]					values)
		{            
			// Validation runs only when the check flags enable bulk checks; a null values array is
			// passed on unchecked.
			if (Check.Bulk(check))
			{
				if (values != null)
				{
					foreach (IBulkData bulk in values)
					{
						if (!(bulk is InMemoryBulkData))
						{
							throw new FailException(
								"Invalid BulkData implementation, expected: 'InMemoryBulkData" +
								"', actual: '" + bulk.GetType().FullName + "'");
						}
					}
				}
			}

			// The base setter runs whether or not validation ran; a mismatching element has
			// already stopped the call by throwing.
			base.SetBulkData(tag, dorlelioRepresentation, dicomRepresentation, values);
		}

		public override void  SetDataObject(
			uint                        tag,
			int                         dorlelioRepresentation,
			int                         dicomRepresentation,
			IDataObject[]				values)
		{            
			// Mirrors SetBulkData, but each non-null element must be an InMemoryDataObject when
			// data-object checks are enabled.
			if (Check.DataObject(check))
			{
				if (values != null)
				{
					foreach (IDataObject dataObject in values)
					{
						if (!(dataObject is InMemoryDataObject))
						{
							throw new FailException(
                                "Invalid DataObject implementation, expected: 'InMemoryDataObject" +
								"', actual: '" + dataObject.GetType().FullName + "'");
						}
					}
				}
			}

			base.SetDataObject(tag, dorlelioRepresentation, dicomRepresentation, values);
		}
	}
}
