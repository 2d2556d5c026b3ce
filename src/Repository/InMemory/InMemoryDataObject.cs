/*
 * A data object for the in-memory repository that checks the type of incoming values before
 * storing them. Depending on its check flags, it refuses bulk data or child objects not made by
 * the in-memory implementation and only then hands the values to the base class.
 */
#region using

using System;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

#endregion

namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
    internal class InMemoryDataObject : DataObject
    {
        private readonly Checks check;

        internal InMemoryDataObject(IDataDictionary dictionary, String objectType, Checks check)
        {
            this.check = check;
            base.Init(objectType, dictionary);
        }

        public override void SetBulkData(uint tag, int dorlelioRepresentation, int dicomRepresentation, IBulkData[] values)
        {
            // Type validation runs only when the flags enable bulk checking and an array is given.
            // Every element must be InMemoryBulkData. The first element that is not throws before
            // base.SetBulkData runs, so nothing from the array is stored.
            if (Check.Bulk(check) && values != null)
            {
                foreach (IBulkData value in values)
                {
                    if (!(value is InMemoryBulkData))
                    {
                        throw new FailException("Invalid BulkData implementation, expected: 'InMemoryBulkData'" +
                                                ", actual: '" + value.GetType().FullName + "'");
                    }
                }
            }
            base.SetBulkData(tag, dorlelioRepresentation, dicomRepresentation, values);
        }

        public override void SetDataObject(uint tag, int dorlelioRepresentation, int dicomRepresentation, IDataObject[] values)
        {
            // Child objects follow the same rule. With object checking on, each element must
            // itself be an InMemoryDataObject; otherwise FailException is thrown and the base
            // setter is never reached.
            if (Check.DataObject(check) && values != null)
            {
                foreach (IDataObject value in values)
                {
                    if (!(value is InMemoryDataObject))
                    {
                        throw new FailException("Invalid DataObject implementation, expected: 'InMemoryDataObject'" + 
                                                ", actual: '" + value.GetType().FullName + "'");
                    }
                }
            }
            base.SetDataObject(tag, dorlelioRepresentation, dicomRepresentation, values);
        }
    }
}
