#if !PocketPC
using System;
#endif
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
    public class DataObjectNotifier : MarshalByRefObject, ITransientState, IActiveDataObjectEvents, IUpdateTransaction
    {
        internal const int InitialAttributeDictionarySize = 7;

        public DataObjectNotifier(IDataObject dataObject, bool lazy)
        {
            this.dataObject = dataObject;
            this.lazy = lazy;
            tagToDataObjects = new UIntKeyDictionary<GenericSet<IDataObject>>();
            dataObjectToTag = new Dictionary<IDataObject, uint>();
            if (lazy)
            {
                lazyInitDone = new GenericSet<uint>(InitialAttributeDictionarySize);
            }
            else
            {
                InitializeNestedDataObjects();
            }
        }
        
        #region lazy initialization
        public void AttributeAccessed(uint tag)
        {
            if (lazy)
            {
                if (!lazyInitDone.Contains(tag))
                {
                    lock (lazyInitDone)
                    {
                        if (!lazyInitDone.Contains(tag))
                        {
						   lazyInitDone.Add(tag);
						   if (IsNestedObjectTag(tag))
						   {
							   InitializeNestedValue(dataObject.GetAttributeValue(tag), tag);
						   }  
					    }  
                    }
                }
            }
        }


        public void AttributesAccessed(uint[] tags)
        {
            if (lazy)
            {
                InitializeNestedDataObjects(tags);
            }
        }
        #endregion
               
                
        public void AttributeForceLoaded(IDataAttributeValue attribute, uint tag)
        {
            if (attribute == null)
            {
                return;
            }


            GenericSet<IDataObject> subDataObjects;
            tagToDataObjects.TryGetValue(tag, out subDataObjects);

            int count = attribute.NrOfElements;
            if (count == 0)
            {
                //object removed 
                if (subDataObjects != null)
                {
                    tagToDataObjects.Remove(tag);
                    UnsubscribeAll(subDataObjects);
                }
                return;
            }

            //get all DataObjects
            GenericSet<IDataObject> removed = null;
            if (subDataObjects != null)
            {
                removed = new GenericSet<IDataObject>(subDataObjects.Count);
                removed.AddAll(subDataObjects);
            }

            
            IDataObject[] allNew = null;
            if (attribute is IDataObjectArray)
            {
                allNew = (attribute as IDataObjectArray).GetElementsRange(0, count - 1);
            }
            else
            {
                allNew = new[] {(attribute as IDataObject)};
            }
            count = allNew.Length;
            
            for (int i = 0; i < count; i++)
            {
                //Interested in new elements...
                IDataObject d = allNew[i];

                if (d != null)
                {
                    //add the new one
                    if (subDataObjects == null)
                    {
                        subDataObjects = new GenericSet<IDataObject>(count);
                        tagToDataObjects.Add(tag, subDataObjects);
                    }

                    if (!subDataObjects.Contains(d))
                    {
                        //new added
                        subDataObjects.Add(d);
                        Subscribe(tag, d);
                    }
                    else
                    {
                        //exists
                        if (removed != null)
                        {
                            removed.Remove(d);
                        }
                    }
                }
            }

            //remove old ones not present
            if (removed != null)
            {
                if (subDataObjects != null)
                {
                    subDataObjects.RemoveAll(removed);
                }

                UnsubscribeAll(removed);
            }
        }


        public void AttributesChanged(uint[] tags, IDataAttributeValue[] attributeValues)
        {
            AddNestedDataObjects(tags, attributeValues);
            ProcessAttributesModified(ModifyCategory.Change, tags, attributeValues);
        }
        
        
        public void AttributesAdded(uint[] tags, IDataAttributeValue[] attributeValues)
        {
            AddNestedDataObjects(tags, attributeValues);
            ProcessAttributesModified(ModifyCategory.Add, tags, attributeValues);
        }
        
        
        public void AttributesRemoved(uint[] tags, IDataAttributeValue[] attributeValues)
        {
            RemoveNestedDataObjects(tags, attributeValues);
            ProcessAttributesModified(ModifyCategory.Remove, tags, attributeValues);
        }


        public bool Listening
        {
            get
            {
                listening = dataAttributeAddedHandlers != null || 
                            dataAttributeRemovedHandlers != null || 
                            dataAttributeChangedHandlers != null ||
                            dataAttributeTransientAddedHandlers != null || 
                            dataAttributeTransientRemovedHandlers != null || 
                            dataAttributeTransientChangedHandlers != null ||
                            nestedDataObjectAddedHandlers != null || 
                            nestedDataObjectRemovedHandlers != null || 
                            nestedDataObjectChangedHandlers != null ||
                            nestedDataObjectTransientAddedHandlers != null ||
                            nestedDataObjectTransientRemovedHandlers != null ||
                            nestedDataObjectTransientChangedHandlers != null ||
                            transactionCounter > 0 ||
                            transientCount > 0;
                return listening;
            }
        }


        public void Enter()
        {
            transientCount++;
        }


        public bool SupressTransient
        {
            get { return supressTransient; }
            set { supressTransient = value; }
        }
        public void Leave()
        {
            if (transientCount <= 0)
            {
                return;
            }
         
            transientCount--;
            
            //If we are out of Transient we need to send out all updates. return if more to come	
            if (transientCount > 0)
            {
                return;
            }

            ProcessNestedDataObjects();
            ProcessAttributes();
        }
        
        
        public void OnDataAttributeChanged(IDataObject nestedDataObject, uint[] tag, IDataAttributeValue[] longValue)
        {
            //find nested in longValue ==> waste of time, we need atomicity and order for tag and longValue
            //all we need is to find the containing DataObject
            bool nested = false;
            for (int i = 0; i < longValue.Length && !nested; nested = IsNestedObjectValue(longValue[i]), i++) {}
            if (!nested)
            {
                NestedDataObjectChangedCallback(nestedDataObject);
            }
        }

        
        public void OnDataAttributeAdded(IDataObject nestedDataObject, uint[] tag, IDataAttributeValue[] longValue)
        {
            //find nested in longValue ==> waste of time, we need atomicity and order for tag and longValue
            //all we need is to find the containing DataObject
            bool nested = false;
            for (int i = 0; i < longValue.Length && !nested; nested = IsNestedObjectValue(longValue[i]), i++) {}
            if (!nested)
            {
                NestedDataObjectChangedCallback(nestedDataObject);
            }
        }
        
        
        public void OnDataAttributeRemoved(IDataObject nestedDataObject, uint[] tag, IDataAttributeValue[] longValue)
        {
            //find nested in longValue ==> waste of time, we need atomicity and order for tag and longValue
            //all we need is to find the containing DataObject
            bool nested = false;
            for (int i = 0; i < longValue.Length && !nested; nested = IsNestedObjectValue(longValue[i]), i++) {}
            if (!nested)
            {
                NestedDataObjectChangedCallback(nestedDataObject);
            }
        }

        
        public void OnDataAttributeTransientChanged(IDataObject nestedDataObject, uint[] tag, IDataAttributeValue[] longValue)
        {
            //find nested in longValue ==> waste of time, we need atomicity and order for tag and longValue
            //all we need is to find the containing DataObject
            bool nested = false;
            for (int i = 0; i < longValue.Length && !nested; nested = IsNestedObjectValue(longValue[i]), i++) {}
            if (!nested)
            {
                NestedDataObjectTransientChangedCallback(nestedDataObject);
            }
        }

        
        public void OnDataAttributeTransientAdded(IDataObject nestedDataObject, uint[] tag, IDataAttributeValue[] longValue)
        {
            //find nested in longValue ==> waste of time, we need atomicity and order for tag and longValue
            //all we need is to find the containing DataObject
            bool nested = false;
            for (int i = 0; i < longValue.Length && !nested; nested = IsNestedObjectValue(longValue[i]), i++) {}
            if (!nested)
            {
                NestedDataObjectTransientChangedCallback(nestedDataObject);
            }
        }

        
        public void OnDataAttributeTransientRemoved(IDataObject nestedDataObject, uint[] tag, IDataAttributeValue[] longValue)
        {
            //find nested in longValue ==> waste of time, we need atomicity and order for tag and longValue
            //all we need is to find the containing DataObject
            bool nested = false;
            for (int i = 0; i < longValue.Length && !nested; nested = IsNestedObjectValue(longValue[i]), i++) {}
            if (!nested)
            {
                NestedDataObjectTransientChangedCallback(nestedDataObject);
            }
        }
        
        public void OnNestedDataObjectAdded(IDataObject outer, uint[] tag, IDataObject[][] inner)
        {
            NestedDataObjectChangedCallback(outer);
        }

        
        public void OnNestedDataObjectRemoved(IDataObject outer, uint[] tag, IDataObject[][] inner)
        {
            NestedDataObjectChangedCallback(outer);
        }


        public void OnNestedDataObjectChanged(IDataObject outer, uint[] tag, IDataObject[][] inner)
        {
            NestedDataObjectChangedCallback(outer);
        }
        
        
        public void OnNestedDataObjectTransientAdded(IDataObject outer, uint[] tag, IDataObject[][] inner)
        {
            NestedDataObjectTransientChangedCallback(outer);
        }
        
        
        public void OnNestedDataObjectTransientRemoved(IDataObject outer, uint[] tag, IDataObject[][] inner)
        {
            NestedDataObjectTransientChangedCallback(outer);
        }


        public void OnNestedDataObjectTransientChanged(IDataObject outer, uint[] tag, IDataObject[][] inner)
        {
            NestedDataObjectTransientChangedCallback(outer);
        }


        public void BeginUpdate()
        {
            transactionCounter++;
        }
        
        
        public void EndUpdate()
        {
            if (transactionCounter <= 0)
            {
                return;
            }
         
            transactionCounter--;
            
            //If we are out of Transaction we need to send out all updates. return if more to come	
            if (transactionCounter == 0)
            {
                NotifyNestedDO();
                NotifyNestedDOTransient();
                NotifyAttributes();
                NotifyAttributesTransient();
            }
        }
        
        
        private void NotifyAttributes()
        {
            foreach (ModifyCategory cat in ModifyCategories)
            {
                UIntKeyDictionary<IDataAttributeValue> table = transactionAttributes[cat];
                if (table != null)
                {
                    if (table.Count > 0)
                    {
                        //get the keys/values
                        uint[] tags = TableUtils.GetTags(table);
                        IDataAttributeValue[] values = TableUtils.GetAttributeValues(table);
                        table.Clear();
                        DataAttributeModified(cat, tags, values);
                    }
                }
            }
        }


        private void NotifyAttributesTransient()
        {	
            foreach (ModifyCategory cat in ModifyCategories)
            {
                UIntKeyDictionary<IDataAttributeValue> table = transactionAttributesTransient[cat];
                if (table != null)
                {	
                    if (table.Count > 0)
                    {
                        //get the keys/values
                        uint[] tags = TableUtils.GetTags(table);
                        IDataAttributeValue[] values = TableUtils.GetAttributeValues(table);
                        table.Clear();
                        DataAttributeTransientModified(cat, tags, values);
                    }
                }
            }
        }


        private void NotifyNestedDO()
        {
            foreach (ModifyCategory cat in ModifyCategories)
            {
                UIntKeyDictionary<List<IDataObject>> table = transactionNestedDO[cat];
                if (table != null)
                {
                    if (table.Count > 0)
                    {
                        //get the keys/values
                        uint[] tags = TableUtils.GetTags(table);
                        IDataObject[][] nestedDO = TableUtils.GetNestedObjects(table);
                        table.Clear();
                        NotifyNestedDOModified(cat, tags, nestedDO);
                    }
                }
            }
        }


        private void NotifyNestedDOTransient()
        {	
            foreach (ModifyCategory cat in ModifyCategories)
            {
                UIntKeyDictionary<List<IDataObject>> table = transactionNestedDOTransient[cat];
                if (table != null)
                {
                    if (table.Count > 0)
                    {
                        //get the keys/values
                        uint[] tags = TableUtils.GetTags(table);
                        IDataObject[][] nestedDO = TableUtils.GetNestedObjects(table);
                        table.Clear();
                        NotifyNestedDOTransientModified(cat, tags, nestedDO);
                    }
                }
            }
        }


        private void NotifyNestedDOModified(ModifyCategory cat, uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            NestedDataObjectModified(cat, tags, nestedObjectArrays);
        }
        

        private void NotifyNestedDOTransientModified(ModifyCategory cat, uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            NestedDataObjectTransientModified(cat, tags, nestedObjectArrays);
        }


        private void DataAttributeModified(ModifyCategory cat, uint[] tags, IDataAttributeValue[] attributeValues)
        {
            IDataObject sender = dataObject;
            DataAttributeEventHandler handler = null;
            if (cat == ModifyCategory.Change)
            {
                handler = dataAttributeChangedHandlers;
            }
            else if (cat == ModifyCategory.Remove)
            {
                handler = dataAttributeRemovedHandlers;
            }
            else if (cat == ModifyCategory.Add)
            {
                handler = dataAttributeAddedHandlers;
            }
            if (handler != null)
            {
                handler(sender, tags, attributeValues);
            }
        }

        
        private void DataAttributeTransientModified(ModifyCategory cat, uint[] tags, IDataAttributeValue[] attributeValues)
        {
            IDataObject sender = dataObject;
            DataAttributeEventHandler handler = null;
            if (cat == ModifyCategory.Change)
            {
                handler = dataAttributeTransientChangedHandlers;
            }
            else if (cat == ModifyCategory.Remove)
            {
                handler = dataAttributeTransientRemovedHandlers;
            }
            else if (cat == ModifyCategory.Add)
            {
                handler = dataAttributeTransientAddedHandlers;
            }
            if (handler != null)
            {
                handler(sender, tags, attributeValues);
            }
        }

        
        private void NestedDataObjectModified(ModifyCategory cat, uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            IDataObject sender = dataObject;
            NestedDataObjectEventHandler handler = null;
            if (cat == ModifyCategory.Change)
            {
                handler = nestedDataObjectChangedHandlers;
            }
            else if (cat == ModifyCategory.Remove)
            {
                handler = nestedDataObjectRemovedHandlers;
            }
            else if (cat == ModifyCategory.Add)
            {
                handler = nestedDataObjectAddedHandlers;
            }
            if (handler != null)
            {
                handler(sender, tags, nestedObjectArrays);
            }
        }


        private void NestedDataObjectTransientModified(ModifyCategory cat, uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            //This should be ignored when SupressTransient is true
            if (!SupressTransient)
            {
                IDataObject sender = dataObject;
                NestedDataObjectEventHandler handler = null;
                if (cat == ModifyCategory.Change)
                {
                    handler = nestedDataObjectTransientChangedHandlers;
                }
                else if (cat == ModifyCategory.Remove)
                {
                    handler = nestedDataObjectTransientRemovedHandlers;
                }
                else if (cat == ModifyCategory.Add)
                {
                    handler = nestedDataObjectTransientAddedHandlers;
                }
                if (handler != null)
                {
                    handler(sender, tags, nestedObjectArrays);
                }
            }
        }


        internal static void IllegalModifyCategory()
        {
            throw new ArgumentOutOfRangeException("Illegal ModifyCategory");
        }


        #region IDataObjectEvents Members

        private event DataAttributeEventHandler dataAttributeAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dataAttributeAddedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    dataAttributeAddedHandlers -= value;
            }
        }

        
        private event DataAttributeEventHandler dataAttributeRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dataAttributeRemovedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    dataAttributeRemovedHandlers -= value;
            }
        }

        
        private event DataAttributeEventHandler dataAttributeChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dataAttributeChangedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    dataAttributeChangedHandlers -= value;
            }
        }

        
        private event DataAttributeEventHandler dataAttributeTransientAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dataAttributeTransientAddedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    dataAttributeTransientAddedHandlers -= value;
            }
        }

        
        private event DataAttributeEventHandler dataAttributeTransientRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dataAttributeTransientRemovedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    dataAttributeTransientRemovedHandlers -= value;
            }
        }

        
        private event DataAttributeEventHandler dataAttributeTransientChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dataAttributeTransientChangedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    dataAttributeTransientChangedHandlers -= value;
            }
        }

        
        private event NestedDataObjectEventHandler nestedDataObjectAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                nestedDataObjectAddedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    nestedDataObjectAddedHandlers -= value;
            }
        }

        
        private event NestedDataObjectEventHandler nestedDataObjectRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                nestedDataObjectRemovedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    nestedDataObjectRemovedHandlers -= value;
            }
        }

        
        private event NestedDataObjectEventHandler nestedDataObjectChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                nestedDataObjectChangedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    nestedDataObjectChangedHandlers -= value;
            }
        }

        
        private event NestedDataObjectEventHandler nestedDataObjectTransientAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                nestedDataObjectTransientAddedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    nestedDataObjectTransientAddedHandlers -= value;
            }
        }

        
        private event NestedDataObjectEventHandler nestedDataObjectTransientRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                nestedDataObjectTransientRemovedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    nestedDataObjectTransientRemovedHandlers -= value;
            }
        }

        
        private event NestedDataObjectEventHandler nestedDataObjectTransientChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                nestedDataObjectTransientChangedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    nestedDataObjectTransientChangedHandlers -= value;
            }
        }

        
        public Delegate GetLocalEventHandler(Delegate[] list, Delegate value)
        {
            object o = value.Target;
            if (false) // was RemotingServices.IsTransparentProxy(o): .NET 10 has no transparent proxies
            {
                System.Reflection.MethodInfo methodValue = value.Method;
                foreach (Delegate entry in list)
                {
                    if (entry.Target.Equals(o) && entry.Method.Equals(methodValue))
                    {
                        return entry;
                    }
                }
                return null;
            }
            return value;
        }

        
        public event DataAttributeEventHandler DataAttributeAdded
        {
            add { dataAttributeAddedHandlers += value; }
            remove
            {
                try
                {
                    if (dataAttributeAddedHandlers != null)
                    {
                        DataAttributeEventHandler handler = GetLocalEventHandler(dataAttributeAddedHandlers.GetInvocationList(), value) as DataAttributeEventHandler;
                        if (handler != null)
                        {
                            dataAttributeAddedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

        
        public event DataAttributeEventHandler DataAttributeRemoved
        {
            add { dataAttributeRemovedHandlers += value; }
            remove
            {
                try
                {
                    if (dataAttributeRemovedHandlers != null)
                    {
                        DataAttributeEventHandler handler = GetLocalEventHandler(dataAttributeRemovedHandlers.GetInvocationList(), value) as DataAttributeEventHandler;
                        if (handler != null)
                        {
                            dataAttributeRemovedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

        
        public event DataAttributeEventHandler DataAttributeChanged
        {
            add { dataAttributeChangedHandlers += value; }
            remove
            {
                try
                {
                    if (dataAttributeChangedHandlers != null)
                    {
                        DataAttributeEventHandler handler = GetLocalEventHandler(dataAttributeChangedHandlers.GetInvocationList(), value) as DataAttributeEventHandler;
                        if (handler != null)
                        {
                            dataAttributeChangedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

        
        public event DataAttributeEventHandler DataAttributeTransientAdded
        {
            add { dataAttributeTransientAddedHandlers += value; }
            remove
            {
                try
                {
                    if (dataAttributeTransientAddedHandlers != null)
                    {
                        DataAttributeEventHandler handler = GetLocalEventHandler(dataAttributeTransientAddedHandlers.GetInvocationList(), value) as DataAttributeEventHandler;
                        if (handler != null)
                        {
                            dataAttributeTransientAddedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

        
        public event DataAttributeEventHandler DataAttributeTransientRemoved
        {
            add { dataAttributeTransientRemovedHandlers += value; }
            remove
            {
                try
                {
                    if (dataAttributeTransientRemovedHandlers != null)
                    {
                        DataAttributeEventHandler handler  = GetLocalEventHandler(dataAttributeTransientRemovedHandlers.GetInvocationList(), value) as DataAttributeEventHandler;
                        if (handler != null)
                        {
                            dataAttributeTransientRemovedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

     
        public event DataAttributeEventHandler DataAttributeTransientChanged
        {
            add { dataAttributeTransientChangedHandlers += value; }
            remove
            {
                try
                {
                    if (dataAttributeTransientChangedHandlers != null)
                    {
                        DataAttributeEventHandler handler = GetLocalEventHandler(dataAttributeTransientChangedHandlers.GetInvocationList(), value) as DataAttributeEventHandler;
                        if (handler != null)
                        {
                            dataAttributeTransientChangedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

        
        public event NestedDataObjectEventHandler NestedDataObjectAdded
        {
            add { nestedDataObjectAddedHandlers += value; }
            remove
            {
                try
                {
                    if (nestedDataObjectAddedHandlers != null)
                    {
                        NestedDataObjectEventHandler handler  = GetLocalEventHandler(nestedDataObjectAddedHandlers.GetInvocationList(), value) as NestedDataObjectEventHandler;
                        if (handler != null)
                        {
                            nestedDataObjectAddedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

      
        public event NestedDataObjectEventHandler NestedDataObjectRemoved
        {
            add { nestedDataObjectRemovedHandlers += value; }
            remove
            {
                try
                {
                    if (nestedDataObjectRemovedHandlers != null)
                    {
                        NestedDataObjectEventHandler handler  = GetLocalEventHandler(nestedDataObjectRemovedHandlers.GetInvocationList(), value) as NestedDataObjectEventHandler;
                        if (handler != null)
                        {
                            nestedDataObjectRemovedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

        
        public event NestedDataObjectEventHandler NestedDataObjectChanged
        {
            add { nestedDataObjectChangedHandlers += value; }
            remove
            {
                try
                {
                    if (nestedDataObjectChangedHandlers != null)
                    {
                        NestedDataObjectEventHandler handler = GetLocalEventHandler(nestedDataObjectChangedHandlers.GetInvocationList(), value) as NestedDataObjectEventHandler;
                        if (handler != null)
                        {
                            nestedDataObjectChangedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

        
        public event NestedDataObjectEventHandler NestedDataObjectTransientAdded
        {
            add { nestedDataObjectTransientAddedHandlers += value; }
            remove
            {
                try
                {
                    if (nestedDataObjectTransientAddedHandlers != null)
                    {
                        NestedDataObjectEventHandler handler  = GetLocalEventHandler(nestedDataObjectTransientAddedHandlers.GetInvocationList(), value) as NestedDataObjectEventHandler;
                        if (handler != null)
                        {
                            nestedDataObjectTransientAddedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

        
        public event NestedDataObjectEventHandler NestedDataObjectTransientRemoved
        {
            add { nestedDataObjectTransientRemovedHandlers += value; }
            remove
            {
                try
                {
                    if (nestedDataObjectTransientRemovedHandlers != null)
                    {
                        NestedDataObjectEventHandler handler  = GetLocalEventHandler(nestedDataObjectTransientRemovedHandlers.GetInvocationList(), value) as NestedDataObjectEventHandler;
                        if (handler != null)
                        {
                            nestedDataObjectTransientRemovedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }

        
        public event NestedDataObjectEventHandler NestedDataObjectTransientChanged
        {
            add { nestedDataObjectTransientChangedHandlers += value; }
            remove
            {
                try
                {
                    if (nestedDataObjectTransientChangedHandlers != null)
                    {
                        NestedDataObjectEventHandler handler  = GetLocalEventHandler(nestedDataObjectTransientChangedHandlers.GetInvocationList(), value) as NestedDataObjectEventHandler;
                        if (handler != null)
                        {
                            nestedDataObjectTransientChangedHandlers -= handler;
                        }
                    }
                }
                catch {}
            }
        }
        
        #endregion


        private void InitializeNestedDataObjects()
        {
            InitializeNestedDataObjects(dataObject.AttributeTags);
        }
        
        
        private void InitializeNestedDataObjects(uint[] tags)
        {
            if (tags == null || tags.Length == 0)
            {
                return;
            }
            
            for (int i = 0; i < tags.Length; i++)
            {
                uint tag = tags[i];
                
                if (lazy)
                {
                    #region lazy initialization
                    if (!lazyInitDone.Contains(tag))
                    {
                        lock (lazyInitDone)
                        {
                            if (lazyInitDone.Contains(tag))
                            {
                                break;
                            }
                            else
                            {
                                lazyInitDone.Add(tag);
                            }
                        }
                    }
                    #endregion
                }
                
                if (IsNestedObjectTag(tag))
                {
                    IDataAttributeValue value = dataObject.GetAttributeValue(tag);
                    InitializeNestedValue(value, tag);
                }
            }
        }
        
        
        public void RemoveAllSubscriptions()
        {
            if (dataObject != null)
            {
                try
                {
                    List<IDataObject> dataObjectsList;
                    lock (dataObjectToTag)
                    {
                        dataObjectsList = new List<IDataObject>(dataObjectToTag.Keys);

                        foreach (IDataObject d in dataObjectsList)
                        {
                            Unsubscribe(d as IActiveDataObjectEvents);
                        }
                    }
                }
                catch (FailException)
                {
                    // Automatic stop/disconnect/close of storage and/or datasets (beta release 1)
                }
                catch (NoConnectionException)
                {
                    // Automatic stop/disconnect/close of storage and/or datasets (beta release 1)
                }
                catch (NotPresentException)
                {
                    // Clean up database when deleting a study
                }
            }
        }
        
        private static readonly UIntKeyDictionary<bool> isDataObjectTag = 
            new UIntKeyDictionary<bool>(1003);
        
        private bool IsNestedObjectTag(uint tag)
        {
            bool isDataObject;
            lock (isDataObjectTag)
            {
                if (isDataObjectTag.TryGetValue(tag, out isDataObject))
                {
                    return isDataObject;
                }
                
                bool ok;
                IGetDataDictionary getDictionary = dataObject as IGetDataDictionary;
                if (getDictionary != null)
                {
                    isDataObject = IsNestedObjectTag(tag, getDictionary, out ok);
                    if (ok)
                    {
                        isDataObjectTag[tag] = isDataObject;
                        return isDataObject;
                    }
                }
                
                IDataObjectDictionaryAccess dictionaryAccess = dataObject as IDataObjectDictionaryAccess;
                if (dictionaryAccess != null)
                {
                    isDataObject = IsNestedObjectTag(tag, dictionaryAccess, out ok);
                    if (ok)
                    {
                        isDataObjectTag[tag] = isDataObject;
                        return isDataObject;
                    }
                }

                isDataObject = IsNestedObjectTagCompleteDictionary(tag, out ok);
                if (ok)
                {
                    isDataObjectTag[tag] = isDataObject;
                    return isDataObject;
                }

                isDataObject = IsNestedObjectTagViaValue(tag, out ok);
                if (ok)
                {
                    isDataObjectTag[tag] = isDataObject;
                    return isDataObject;
                }
                
                isDataObject = false;
                isDataObjectTag[tag] = isDataObject;
                return isDataObject;
            }
        }
        
        
        private bool IsNestedObjectTag(uint tag, IDataObjectDictionaryAccess dictionaryAccess, out bool ok)
        {
            int rep = dictionaryAccess.GetDORLELIORepresentation(tag);
            ok = (rep != -1
                      && rep != -2
                      && rep != 23);
            return (rep == 19
                    || rep == 20);
        }
        
        
        private bool IsNestedObjectTag(uint tag, IGetDataDictionary getDictionary, out bool ok)
        {
            IDataDictionary dictionary = getDictionary.Dictionary;
            return IsNestedObjectTag(tag, dictionary, out ok);
        }
        
        
        private bool IsNestedObjectTagCompleteDictionary(uint tag, out bool ok)
        {
            IDataDictionary dictionary = Dictionary.CompleteMultiDictionary;
            return IsNestedObjectTag(tag, dictionary, out ok);
        }
        
        private bool IsNestedObjectTag(uint tag, IDataDictionary dictionary, out bool ok)
        {
            if (dictionary != null)
            {
                IDataAttributeDefinition def = dictionary.get_AttributeDefinition(tag);
                if (def != null)
                {
                    int rep = def.Representation;
                    ok = true;
                    return (rep == 19
                            || rep == 20);
                }
            }
            
            ok = false;
            return false;
        }
        
        
        private bool IsNestedObjectTagViaValue(uint tag, out bool ok)
        {
            IDataAttributeValue value = dataObject.GetAttributeValue(tag);
            if (value != null)
            {
                ok = true;
                return IsNestedObjectValue(value);
            }

            ok = false;
            return false;
        }


        private bool IsNestedObjectValue(IDataAttributeValue value)
        {
            return (value is IDataObject || value is IDataObjectArray);
        }


        private void InitializeNestedValue(IDataAttributeValue attribute, uint tag)
        {
            // Ignore if attribute == null
            if (attribute == null)
                return;

            // Ignore if already in table
            GenericSet<IDataObject> subDataObjects;
            if (tagToDataObjects.TryGetValue(tag, out subDataObjects))
                return;

            // Ignore if empty
            int count = attribute.NrOfElements;
            if (count == 0)
                return;

            IDataObject[] list;
            if (attribute is IDataObjectArray)
            {
                list = (attribute as IDataObjectArray).GetElementsRange(0, count - 1);
            }
            else
            {
                list = new[] { (attribute as IDataObject) };
            }

            subDataObjects = new GenericSet<IDataObject>(list.Length);
            tagToDataObjects.Add(tag, subDataObjects);

            //Subscibe if one of interest
            for (int i = 0; i < list.Length; i++)
            {
                IDataObject d = list[i];
                if (d != null && !subDataObjects.Contains(d))
                {
                    subDataObjects.Add(d);
                    Subscribe(tag, d);
                }
            }
        }

        private void AddNestedDataObjects(IDataAttributeValue attribute, uint tag)
        {
            if (attribute == null)
            {
                return;
            }

            GenericSet<IDataObject> subDataObjects;
            tagToDataObjects.TryGetValue(tag, out subDataObjects);

            int count = attribute.NrOfElements;
            if (count == 0)
            {
                //object removed 
                if (subDataObjects != null)
                {
                    tagToDataObjects.Remove(tag);
                    UnsubscribeAll(subDataObjects);
                    ProcessNestedDataObjectRemovedAll(tag, subDataObjects);
                }
                return;
            }


            //get all DataObjects
            GenericSet<IDataObject> removed = null;
            if (subDataObjects != null)
            {
                removed = new GenericSet<IDataObject>(subDataObjects.Count);
                removed.AddAll(subDataObjects);
            }
            

            IDataObject[] allNew;
            if (attribute is IDataObjectArray)
            {
                allNew = (attribute as IDataObjectArray).GetElementsRange(0, count - 1);
            }
            else
            {
                allNew = new[] { (attribute as IDataObject) };
            }
            count = allNew.Length;
           
            GenericSet<IDataObject> added = new GenericSet<IDataObject>(count);
            GenericSet<IDataObject> changed = new GenericSet<IDataObject>(count);
            
            for (int i = 0; i < count; i++)
            {
                IDataObject d = allNew[i];
                if (d != null)
                {
                    //add the new one
                    if (subDataObjects == null)
                    {
                        subDataObjects = new GenericSet<IDataObject>(count);
                        tagToDataObjects.Add(tag, subDataObjects);
                    }

                    if (!subDataObjects.Contains(d))
                    {
                        //new added
                        subDataObjects.Add(d);
                        Subscribe(tag, d);
                        added.Add(d);
                    }
                    else
                    {
                        //exists
                        if (removed != null)
                        {
                            removed.Remove(d);
                            changed.Add(d);
                        }

                    }
                }
            }

            if (added.Count > 0)
            {
                IDataObject[][] all = new[] { ConvertToDataObjectArray(added) };
                ProcessNestedDataObjectsModified(ModifyCategory.Add, new[] { tag }, all);
            }

            if (changed.Count > 0)
            {
                IDataObject[][] all = new[] { ConvertToDataObjectArray(changed) };
                ProcessNestedDataObjectsModified(ModifyCategory.Change, new[] { tag }, all);
            }

           //remove old ones not present
            if (removed != null)
            {
                if (subDataObjects != null)
                {
                    subDataObjects.RemoveAll(removed);
                }

                UnsubscribeAll(removed);
                ProcessNestedDataObjectRemovedAll(tag, removed);
            }
        }


        private void AddNestedDataObjects(uint[] tags, IDataAttributeValue[] attributeValues)
        {
            for (int i = 0; i < tags.Length; i++)
            {
                IDataAttributeValue value = attributeValues[i];
                if (IsNestedObjectValue(value))
                {
                    AddNestedDataObjects(value, tags[i]);
                }
            }
        }


        private void RemoveNestedDataObjects(uint tag)
        {
            GenericSet<IDataObject> subDataObjects;
            if (tagToDataObjects.TryGetValue(tag, out subDataObjects))
            {
                tagToDataObjects.Remove(tag);
                UnsubscribeAll(subDataObjects);
                ProcessNestedDataObjectRemovedAll(tag, subDataObjects);
            }
        }
        
        
        private void RemoveNestedDataObjects(uint[] tags, IDataAttributeValue[] attributeValues)
        {
            for (int i = 0; i < tags.Length; i++)
            {                
                if (attributeValues[i] is IDataObject || attributeValues[i] is IDataObjectArray)
                {
                    uint tag = tags[i];
                    RemoveNestedDataObjects(tag);
                }
            }
        }
        

        private void Subscribe(uint tag, IDataObject nestedDataObject)
        {
            if (nestedDataObject == null)
            {
                return;
            }

            IActiveDataObjectEvents subscriber = nestedDataObject as IActiveDataObjectEvents;
            if (subscriber != null)
            {
                subscriber.DataAttributeAdded += OnDataAttributeAdded;
                subscriber.DataAttributeChanged += OnDataAttributeChanged;
                subscriber.DataAttributeRemoved += OnDataAttributeRemoved;

                subscriber.DataAttributeTransientAdded += OnDataAttributeTransientAdded;
                subscriber.DataAttributeTransientChanged += OnDataAttributeTransientChanged;
                subscriber.DataAttributeTransientRemoved += OnDataAttributeTransientRemoved;

                subscriber.NestedDataObjectAdded += OnNestedDataObjectAdded;
                subscriber.NestedDataObjectChanged += OnNestedDataObjectChanged;
                subscriber.NestedDataObjectRemoved += OnNestedDataObjectRemoved;

                subscriber.NestedDataObjectTransientAdded += OnNestedDataObjectTransientAdded;
                subscriber.NestedDataObjectTransientChanged += OnNestedDataObjectTransientChanged;
                subscriber.NestedDataObjectTransientRemoved += OnNestedDataObjectTransientRemoved;
            }

            lock (dataObjectToTag)
            {
                dataObjectToTag.Add(nestedDataObject, tag);
            }
        }

        
        private void UnsubscribeAll(GenericSet<IDataObject> dataObjects)
        {
            if (dataObjects != null)
            {
                foreach (IDataObject d in dataObjects)
                {
                    IActiveDataObjectEvents subscriber = d as IActiveDataObjectEvents;
                    if (subscriber != null)
                    {
                        Unsubscribe(subscriber);
                    }
                }
            }
        }
        
        
        private void Unsubscribe(IActiveDataObjectEvents subscriber)
        {
            if (subscriber != null)
            {
                subscriber.DataAttributeAdded -= OnDataAttributeAdded;
                subscriber.DataAttributeChanged -= OnDataAttributeChanged;
                subscriber.DataAttributeRemoved -= OnDataAttributeRemoved;

                subscriber.DataAttributeTransientAdded -= OnDataAttributeTransientAdded;
                subscriber.DataAttributeTransientChanged -= OnDataAttributeTransientChanged;
                subscriber.DataAttributeTransientRemoved -= OnDataAttributeTransientRemoved;

                subscriber.NestedDataObjectAdded -= OnNestedDataObjectAdded;
                subscriber.NestedDataObjectChanged -= OnNestedDataObjectChanged;
                subscriber.NestedDataObjectRemoved -= OnNestedDataObjectRemoved;

                subscriber.NestedDataObjectTransientAdded -= OnNestedDataObjectTransientAdded;
                subscriber.NestedDataObjectTransientChanged -= OnNestedDataObjectTransientChanged;
                subscriber.NestedDataObjectTransientRemoved -= OnNestedDataObjectTransientRemoved;

                lock (dataObjectToTag)
                {
                    dataObjectToTag.Remove((IDataObject)subscriber);
                }
            }
        }


        private void NestedDataObjectChangedCallback(IDataObject nestedDataObject)
        {
            if (dataObject == null)
            {
                return;
            }

            uint tag;
            bool known;
            lock (dataObjectToTag)
            {
                known = dataObjectToTag.TryGetValue(nestedDataObject, out tag);
            }
            if (known)
            {
                //Load if it is container
                dataObject.GetAttributeValue(tag);
                ProcessNestedDataObjectModified(ModifyCategory.Change, tag, nestedDataObject);
            }
        }

        private void NestedDataObjectTransientChangedCallback(IDataObject nestedDataObject)
        {
            if (dataObject == null)
            {
                return;
            }

            uint tag;
            bool known;
            lock (dataObjectToTag)
            {
                known = dataObjectToTag.TryGetValue(nestedDataObject, out tag);
            }
            if (known)
            {
                ProcessNestedDataObjectTransientModified(ModifyCategory.Change, tag, nestedDataObject);
            }
        }


        private void ProcessAttributes()
        {
            foreach (ModifyCategory cat in ModifyCategories)
            {
                UIntKeyDictionary<IDataAttributeValue> table = transientAttributes[cat];
                if (table != null)
                {
                    if (table.Count > 0)
                    {
                        uint[] tags = TableUtils.GetTags(table);
                        IDataAttributeValue[] values = TableUtils.GetAttributeValues(table);
                        ProcessAttributesModified(cat, tags, values);
                        table.Clear();
                    }
                }
            }
        }


        private void ProcessNestedDataObjects()
        {
            foreach (ModifyCategory cat in ModifyCategories)
            {
                UIntKeyDictionary<List<IDataObject>> table = transientNestedDO[cat];
                if (table != null)
                {
                    if (table.Count > 0)
                    {
                        uint[] tags = TableUtils.GetTags(table);
                        IDataObject[][] nestedDO = TableUtils.GetNestedObjects(table);
                        ProcessNestedDataObjectsModified(cat, tags, nestedDO);
                        table.Clear();
                    }
                }
            }
        }

        private IDataObject[] ConvertToDataObjectArray(GenericSet<IDataObject> setIn)
        {
            if (setIn == null || setIn.Count == 0)
            {
                return null;
            }

            IDataObject[] array = new IDataObject[setIn.Count];
            setIn.CopyTo(array, 0);

            return array;
        }

        private void ProcessNestedDataObjectRemovedAll(uint tag, GenericSet<IDataObject> dataObjects)
        {
            if (dataObjects == null || dataObjects.Count == 0)
            {
                return;
            }

            IDataObject[][] all = new[] { ConvertToDataObjectArray(dataObjects) };
            ProcessNestedDataObjectsModified(ModifyCategory.Remove, new[] { tag }, all);
        }

        /// <summary>
        /// Sends out or stores attribute changes, depending on the presence of a transaction
        /// </summary>
        private void ProcessAttributesModified(ModifyCategory cat, uint[] tags, IDataAttributeValue[] attributeValues)
        {
            if (attributeValues == null)
            {
                return;
            }

            if (transientCount > 0)
            {
                ProcessAttributesTransientModified(cat, tags, attributeValues);
                return;
            }
            if (transactionCounter == 0)
            {
                DataAttributeModified(cat, tags, attributeValues);
            }
            else
            {
                transactionAttributes.Compose(cat, tags, attributeValues);
            }
        }


        /// <summary>
        /// Sends out or stores transient attribute changes, depending on the presence of a transaction
        /// </summary>
        private void ProcessAttributesTransientModified(ModifyCategory cat, uint[] tags, IDataAttributeValue[] attributeValues)
        {
            if (attributeValues == null)
            {
                return;
            }

            if (transactionCounter == 0)
            {	
                transientAttributes.Compose(cat, tags, attributeValues);	// used for sending updates
                DataAttributeTransientModified(cat, tags, attributeValues);
            }
            else
            {	
                transactionAttributesTransient.Compose(cat, tags, attributeValues);
                transientAttributes.Compose(cat, tags, attributeValues);
            }
        }


        private void ProcessNestedDataObjectModified(ModifyCategory cat, uint tag, IDataObject nestedDataObject)
        {
            if (nestedDataObject == null)
            {
                return;
            }

            IDataObject[][] all = new IDataObject[1][];
            all[0] = new[] { nestedDataObject };
            ProcessNestedDataObjectsModified(cat, new[] { tag }, all);
        }


        private void ProcessNestedDataObjectsModified(ModifyCategory cat, uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            if (nestedObjectArrays == null)
            {
                return;
            }

            if (transientCount > 0)
            {
                ProcessNestedDataObjectsTransientModified(cat, tags, nestedObjectArrays);
                return;
            }
            if (transactionCounter == 0)
            {
                NotifyNestedDOModified(cat, tags, nestedObjectArrays);
            }
            else
            {
                transactionNestedDO.Compose(cat, tags, nestedObjectArrays);
            }
        }


        private void ProcessNestedDataObjectTransientModified(ModifyCategory cat, uint tag, IDataObject nestedDataObject)
        {
            if (nestedDataObject == null)
            {
                return;
            }

            IDataObject[][] all = new IDataObject[1][];
            all[0] = new[] { nestedDataObject };
            ProcessNestedDataObjectsTransientModified(cat, new[] { tag }, all);
        }


        private void ProcessNestedDataObjectsTransientModified(ModifyCategory cat, uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            if (nestedObjectArrays == null)
            {
                return;
            }

            if (transactionCounter == 0)
            {
                transientNestedDO.Compose(cat, tags, nestedObjectArrays);
                NotifyNestedDOTransientModified(cat, tags, nestedObjectArrays);
            }
            else
            {
                transactionNestedDOTransient.Compose(cat, tags, nestedObjectArrays);
                transientNestedDO.Compose(cat, tags, nestedObjectArrays);
            }
        }


        private AttributesDelta transientAttributes = new AttributesDelta();
        private AttributesDelta transactionAttributes = new AttributesDelta();
        private AttributesDelta transactionAttributesTransient = new AttributesDelta();
        private NestedDataObjectDelta transientNestedDO = new NestedDataObjectDelta();

        private NestedDataObjectDelta transactionNestedDO = new NestedDataObjectDelta();
        private NestedDataObjectDelta transactionNestedDOTransient = new NestedDataObjectDelta();
        private static readonly ModifyCategory[] ModifyCategories = (ModifyCategory[]) Enum.GetValues(typeof (ModifyCategory));
        
        private readonly IDataObject dataObject;

        private int transientCount;
        private int transactionCounter;

        private UIntKeyDictionary<GenericSet<IDataObject>> tagToDataObjects;
        private Dictionary<IDataObject, uint> dataObjectToTag;

        private bool listening;
        private readonly bool lazy;
        private GenericSet<uint> lazyInitDone;
        
        private bool supressTransient;
        
        private DataAttributeEventHandler dataAttributeAddedHandlers;
        private DataAttributeEventHandler dataAttributeRemovedHandlers;
        private DataAttributeEventHandler dataAttributeChangedHandlers;
        private DataAttributeEventHandler dataAttributeTransientAddedHandlers;
        private DataAttributeEventHandler dataAttributeTransientRemovedHandlers;
        private DataAttributeEventHandler dataAttributeTransientChangedHandlers;
        private NestedDataObjectEventHandler nestedDataObjectAddedHandlers;
        private NestedDataObjectEventHandler nestedDataObjectRemovedHandlers;
        private NestedDataObjectEventHandler nestedDataObjectChangedHandlers;
        private NestedDataObjectEventHandler nestedDataObjectTransientAddedHandlers;
        private NestedDataObjectEventHandler nestedDataObjectTransientRemovedHandlers;
        private NestedDataObjectEventHandler nestedDataObjectTransientChangedHandlers;
    }
}
