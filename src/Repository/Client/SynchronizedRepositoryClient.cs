#region Using Directives
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels; 
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels; 
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;

using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Repository;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;
#endregion

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{

    /// <summary>A synchronized repository (client) that adds events and tracks its own creator and
    /// references to the repository, the GetByRoid method to locks to cache.</summary>
    /// <remarks>
    /// <para>See RepositoryClient for explanation (why a client).</para>
    /// <list type="bullet">
    ///   <listheader>
    ///     <term>Locking</term>
    ///     <description>The client provides a locking mechanism and will close the repository until
    ///     all locks are released. This prevents that repositories are closed at inappropriate times,
    ///     such as when a graphical item is still linked to a repository data via a random query,
    ///     externally provided Roids or data as a result of a local creation before it is saved.
    ///     This will also mean that (currently) no events can be offered.
    ///     </description>
    ///   </listheader>
    ///   <item>
    ///     <term>Sticky</term>
    ///     <description>(currently not implemented) The client should provide an indication that a client to
    ///     a repository only has eventing availability and will keep the repository open
    ///     until all sticky references disappear. This could be achieved by extending locks
    ///     or by having sticky locks. Impliciation could be that a generic random query with
    ///     eventing is done on a large data set will load the repository of all the
    ///     data it needs to provide the events, preventing the repository to close. This
    ///     would not be intentional when the purpose was merely tracking the composition
    ///     of a knowledge tree leading up to a reconstructed object.
    ///     </description>
    ///   </item>
    /// </list>
    /// </remarks>
    public class SynchronizedRepositoryClient : RepositoryClient, ISynchronizedRepositoryClient
    {
        #region Member Variables

        private const int InitialSize = 3;

        private bool eventingSupported = false;

        // cannot use normal events since we need to support remove before add and possibly with less
        // parameters than supplied via the method, therefore the delegates of the methods are obtained
        private AddOrRemoveEventHandler AddCreated;

        private AddOrRemoveEventHandler RemoveCreated;

        private AddOrRemoveEventHandler AddUpdated; 

        private AddOrRemoveEventHandler RemoveUpdated; 

        private AddOrRemoveEventHandler AddDeleted; 

        private AddOrRemoveEventHandler RemoveDeleted; 

        private AddOrRemoveEventHandler AddAnnotated;

        private AddOrRemoveEventHandler RemoveAnnotated;

        private AddOrRemoveEventHandler AddDeannotated;

        private AddOrRemoveEventHandler RemoveDeannotated;

        private int refCount;

        /// <summary>Count of locks put on cache objects obtained via this client.</summary>
        private int implicitRefCount;

        /// <summary>EventIs raised the moment there was a dispose or garbage collection
        /// on an object.</summary>
        private StorableObjectEventHandler objectDisposing;

        /// <summary>
        /// One dictionary per event kind maps an object type to its adapter. The keys are compared
        /// with the repository's object type comparer, so types that compare equal share one
        /// adapter.
        /// </summary>
        private readonly Dictionary<string, RepositoryEventAdapter> created =
            new Dictionary<string, RepositoryEventAdapter>(InitialSize, RepositoryUtil.ObjectTypeComparer);

        private readonly Dictionary<string, RepositoryEventAdapter> updated =
            new Dictionary<string, RepositoryEventAdapter>(InitialSize, RepositoryUtil.ObjectTypeComparer);

        private readonly Dictionary<string, RepositoryEventAdapter> deleted =
            new Dictionary<string, RepositoryEventAdapter>(InitialSize, RepositoryUtil.ObjectTypeComparer);

        private readonly Dictionary<string, RepositoryEventAdapter> annotated =
            new Dictionary<string, RepositoryEventAdapter>(InitialSize, RepositoryUtil.ObjectTypeComparer);

        private readonly Dictionary<string, RepositoryEventAdapter> deannotated =
            new Dictionary<string, RepositoryEventAdapter>(InitialSize, RepositoryUtil.ObjectTypeComparer);

        // the following two objects are separated because a repository client needs to wait for the
        // objects to be released only, while the locking mechanism for opening & closing
        // a repository might be easily interrupted with scoped events for the repository

        private object openCloseGuard = new object();

        private readonly object subscribeUnsubscribeGuard = new object();

        /// <summary>
        /// This single event thread is static and shared by every client in the process, so events
        /// from all repositories are queued on it in the order they are posted.
        /// </summary>
        internal static InvokeOnThread EventThread = new InvokeOnThread("RepositoryClientEvents");

        private static bool eventingGenerallyEnabled = true;
        private const string Root_ObjectType = "Root";

        #endregion

        public SynchronizedRepositoryClient(IRepositoryDefinition theRepositoryDefinition)
            : base(theRepositoryDefinition)
        {
        }

        public SynchronizedRepositoryClient(IDataRepositoryConnection theConnection)
            : base(theConnection)
        {
        }

        public override IRepositoryCache RepositoryCache
        {
            get
            {
                // The cache is created lazily on first access. The cache checks in this class use
                // the field directly, so they skip their work until this property has been read.
                if (cache == null)
                {
                    cache = new SynchronizedRepositoryCache(this);
                }
                return cache;
            }
        }

        public override void Close()
        {
            lock(openCloseGuard)
            {
                // Close is ignored while any explicit reference or cache lock is held. This keeps
                // objects locked in the cache backed by an open repository; the caller is not
                // told, apart from a warning in the log.
                if ((implicitRefCount != 0) || (refCount != 0)) 
                { 
                    if (LogEvent.repositoryClient.isOn) Log.LogWarning(LogEvent.repositoryCache, "Close() is ignored as there is a non zero reference count on repository client");
                    return; 
                }

                base.Close();
            }
        }

        public override bool Open()
        {
            bool result;
            lock(openCloseGuard)
            {
                result = base.Open();
            }
            return result;
        }

        protected override void PreRaiseOpened()
        {
            // Eventing is used only when it is enabled for the session and the connection
            // implements the object type event interface; otherwise eventConnection stays null and
            // no Add or Remove delegate is set.
            IDataRepositoryObjectTypeEvents eventConnection = eventingGenerallyEnabled ? connection as IDataRepositoryObjectTypeEvents : null;
                                                                               
            DataRepositoryObjectTypeEventHandler dummy;
            if (eventConnection != null)
            {
                dummy = delegate(string type, string[] roids) { return; };

                // A throwaway handler is added and removed on the root object type to find out
                // whether subscribing works on this connection, before any real subscriber depends
                // on it. A failure here turns eventing off for this client instead of failing
                // Open.
                try
                {
                    eventConnection.AddDataObjectTypeCreatedEventHandler(Root_ObjectType, dummy);
                    eventConnection.RemoveDataObjectTypeCreatedEventHandler(Root_ObjectType, dummy);
                    eventingSupported = true;
                }
                catch (Exception exception)
                {
                    Log.LogUserRecoverableError(LogEvent.notification, "Subscribe on repository '" + (RepositoryID ?? "<undefined>") + " failed, manual refresh required.", exception);
                    eventConnection = null;
                    eventingSupported = false;
                    // The static flag, once cleared, stays off for every client in the process, so
                    // later opens skip the probe.
                    if (SystemConstants.TestMode && Debugger.IsAttached)
                    {
                        // will not work, while this is debugged, thus disable eventing generally for
                        // the lifetime of the session
                        eventingGenerallyEnabled = false;
                    }
                }
            }
            else
            {
                eventingSupported = false;
            }

            IHierarchicalDataObject root = Root;
            if (LogEvent.details.IsOn && root != null) Log.LogInfo(LogEvent.details, "Accessed root " + ((IPersistentDataObject)root).ROID);

            // create the event subscribers if the connection supports it
            if (eventConnection != null)
            {
                AddCreated = eventConnection.AddDataObjectTypeCreatedEventHandler;
                RemoveCreated = eventConnection.RemoveDataObjectTypeCreatedEventHandler;
                AddUpdated = eventConnection.AddDataObjectTypeUpdatedEventHandler;
                RemoveUpdated = eventConnection.RemoveDataObjectTypeUpdatedEventHandler;
                AddDeleted = eventConnection.AddDataObjectTypeDeletedEventHandler;
                RemoveDeleted = eventConnection.RemoveDataObjectTypeDeletedEventHandler;
            }
            else
            {
                AddCreated = null;
                RemoveCreated = null;
                AddUpdated = null;
                RemoveUpdated = null;
                AddDeleted = null;
                RemoveDeleted = null;
            }

            // Annotation events depend on eventingSupported, so a connection that failed the probe
            // gets neither kind of event even if it implements the annotated interface.
            IDataRepositoryObjectTypeAnnotatedEvents eventAnnotatedConnection = eventingSupported && (object)connection is IDataRepositoryObjectTypeAnnotatedEvents ? (IDataRepositoryObjectTypeAnnotatedEvents)connection : null;
            if (eventAnnotatedConnection != null)
            {
                AddAnnotated = eventAnnotatedConnection.AddDataObjectTypeAnnotatedEventHandler;
                RemoveAnnotated = eventAnnotatedConnection.RemoveDataObjectTypeAnnotatedEventHandler;
                AddDeannotated = eventAnnotatedConnection.AddDataObjectTypeDeannotatedEventHandler;
                RemoveDeannotated = eventAnnotatedConnection.RemoveDataObjectTypeDeannotatedEventHandler;
            }
            else
            {
                AddAnnotated = null;
                RemoveAnnotated = null;
                AddDeannotated = null;
                RemoveDeannotated = null;
            }
        }

        protected override void PostRaiseClosing()
        {
            //release all event handlers that were put onto the connection (i.e. internal framework 
            //eventing to connections and facility), if any were kept by the SRFC on original dictionaries
            //and never removed. This is to be practically sure that there was no recursion of event 
            //subscriptions anymore and definitely only on connection level from now on.

            // This takes the same guard as Subscribe and Unsubscribe, so no subscription can be
            // added while the adapters are being detached. Once the delegates are nulled, later
            // Subscribe and Unsubscribe calls return at once until the next open sets them again.
            lock (subscribeUnsubscribeGuard)
            {
                // Clear calls the Remove delegate directly, so it must not be null while its
                // dictionary holds entries. Entries are only added when the matching Add delegate
                // was set, and Add and Remove are always assigned together.
                Clear(created, RemoveCreated);
                Clear(updated, RemoveUpdated);
                Clear(deleted, RemoveDeleted);
                Clear(annotated, RemoveAnnotated);
                Clear(deannotated, RemoveDeannotated);
                AddCreated      = null;
                RemoveCreated   = null;
                AddUpdated      = null;
                RemoveUpdated   = null;
                AddDeleted      = null;
                RemoveDeleted   = null;
                AddAnnotated    = null;
                RemoveAnnotated = null;
                AddDeannotated  = null;
                RemoveDeannotated = null;                
            } 

        }

        public event StorableObjectEventHandler ObjectDisposing
        {
            // Synchronized accessors lock on the instance, the same monitor as the lock(this)
            // members below.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { objectDisposing += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { objectDisposing -= value; }
        }

        public bool EventingSupported
        {
            get
            {
                return eventingSupported;
            }
        }

        public void AddDataObjectTypeCreatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Subscribe(created, objectType, AddCreated, eventHandler);
        }

        public void RemoveDataObjectTypeCreatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Unsubscribe(created, objectType, RemoveCreated, eventHandler);
        }

        public void AddDataObjectTypeUpdatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Subscribe(updated, objectType, AddUpdated, eventHandler);            
        }

        public void RemoveDataObjectTypeUpdatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Unsubscribe(updated, objectType, RemoveUpdated, eventHandler);
        }

        public void AddDataObjectTypeDeletedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Subscribe(deleted, objectType, AddDeleted, eventHandler);            
        }

        public void RemoveDataObjectTypeDeletedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Unsubscribe(deleted, objectType, RemoveDeleted, eventHandler);            
        }

        public void AddDataObjectTypeAnnotatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Subscribe(annotated, objectType, AddAnnotated, eventHandler);
        }

        public void RemoveDataObjectTypeAnnotatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Unsubscribe(annotated, objectType, RemoveAnnotated, eventHandler);
        }

        public void AddDataObjectTypeDeannotatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Subscribe(deannotated, objectType, AddDeannotated, eventHandler);
        }

        public void RemoveDataObjectTypeDeannotatedEventHandler(string objectType, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            Unsubscribe(deannotated, objectType, RemoveDeannotated, eventHandler);
        }

        /// <summary>We notify interested clients about this event via this method only when the object is disposed by another client, 
        /// to avoid becoming aware of this during the lock (mechanism) of the dispose scope in cache.OnStorableObjectDispose.</summary>
        internal void RaiseObjectDisposing(IStorableObject storableObject)
        {
            if (objectDisposing != null)
            {
                // This cast assumes every object that is raised here is an IPersistentDataObject;
                // it is only evaluated when notification logging is on.
                if (LogEvent.notification.isOn) Log.LogInfo(LogEvent.notification, "Disposing: " + ((IPersistentDataObject) storableObject).ROID);
                objectDisposing(storableObject);
            }
        }

        public int CloseByReferenceCount()
        {
            int result;
            lock (openCloseGuard)
            {
                // A client that has no connection reports -1, which keeps it apart from a count
                // that has fallen to 0.
                if (connection == null)
                {
                    return -1;
                }

                // The count never drops below zero, so an extra close call is harmless. Close is
                // still tried when the count is already zero, and Close itself checks the cache
                // locks again.
                if (refCount > 0)
                {
                    refCount--;
                }

                if (refCount == 0
                    && implicitRefCount == 0
                    )
                {
                    Close();
                }

                result = refCount;
            }
            return result;
        }

        public int OpenByReferenceCount()
        {
            int result;
            string errorMessage;
            lock (openCloseGuard)
            {
                // Open is called on every reference, not only the first, and the count only goes
                // up when it succeeds. If Open fails, NoConnectionException is thrown and the
                // count stays the same.
                if (Open())
                {
                    refCount++;
                }
                else
                {
                    errorMessage = "Could not get underlying connection for repository ID: " + RepositoryID;
                    throw new NoConnectionException(errorMessage);
                }

                result = refCount;
            }
            return result;
        }

        public void LockRoidInCache(string roid)
        {
            // The lock count goes up only when the cache reports that the lock took effect, so
            // calls for a roid the cache did not lock do not keep the repository open. This
            // counter is changed inside openCloseGuard.
            lock (openCloseGuard)
            {
                if (cache != null && cache.LockROID(roid)) implicitRefCount++;
            }
        }

        public void UnlockRoidInCache(string roid)
        {
            lock (openCloseGuard)
            {
                if (cache != null && cache.UnlockROID(roid)) 
                {
                    // The lock count is kept from going negative if unlocks come in without matching
                    // locks.
                    if (implicitRefCount > 0)
                        implicitRefCount--;
                }
            }
        }

        /// <summary>Mark a roid that is not locked by this client locally as deleted and
        /// detach event handlers.</summary>
        public void MarkDeleted(string roid)
        {
            if (cache != null) cache.MarkDeleted(roid);
        }

        public void SetViewModeForHierarchy(IStorableObject current, bool viewMode)
        {
            if (cache != null && current != null)
            {
                cache.SetViewModeForHierarchy(current, viewMode);
            }
        }

        public override int Count 
        {
            get
            {
                int result;
                // These members lock on the client instance. That is a separate lock from
                // openCloseGuard and subscribeUnsubscribeGuard, so tag access does not wait for
                // open, close or subscription changes.
                lock (this)
                {
                    result = base.Count;
                }
                return result;
            }
        }

        public override object[] Objects
        {
            get
            {
                object[] result;
                lock (this)
                {
                    result = base.Objects;
                }
                return result;
            }
        }

        public override uint[] Tags
        {
            get
            {
                uint[] result;
                lock (this)
                {
                    result = base.Tags;
                }
                return result;
            }
        }

        public override object this[uint tag]
        {
            get
            {
                object result;
                lock (this)
                {
                    result = base[tag];
                }
                return result;
            }
            set
            {
                lock (this)
                {
                    base[tag] = value;
                }
            }
        }

        public override void Clear()
        {
            lock (this)
            {
                base.Clear();
            }
        }

        public override bool ContainsObject(object theObject)
        {
            bool result;
            lock (this)
            {
                result = base.ContainsObject(theObject);
            }
            return result;
        }

        public override bool ContainsTag(uint tag)
        {
            bool result;
            lock (this)
            {
                result = base.ContainsTag(tag);
            }
            return result;
        }

        public override void Remove(uint tag)
        {
            lock (this)
            {
                base.Remove(tag);
            }
        }

        #region Private Helper Methods

        private void Clear(Dictionary<string, RepositoryEventAdapter> handlers, AddOrRemoveEventHandler Remove)
        {
            foreach (KeyValuePair<string, RepositoryEventAdapter> doomed in handlers)
            {
                Remove(doomed.Key, doomed.Value.OnEvent);
            }
            handlers.Clear();
        }

        private void Subscribe(Dictionary<string, RepositoryEventAdapter> handlers, string objectType, AddOrRemoveEventHandler Add, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            // A null delegate means the connection has no eventing for this kind of event. The
            // subscriber is then dropped without a log entry and will never be called.
            if (Add == null) return; // fact that it is null implies no adding (and removing) of the objectTypes are supported - no logging here to be generic in the method
            RepositoryEventAdapter adapter;
            lock (subscribeUnsubscribeGuard)
            {
                // Each object type gets one adapter on the connection, and every subscriber for
                // that type is attached to that adapter. Only the first subscriber for a type
                // reaches the connection. For example, three handlers for one type give one
                // connection subscription and three invocation entries on the adapter.
                if (!handlers.TryGetValue(objectType, out adapter))
                {
                    adapter = new RepositoryEventAdapter(this);
                    try
                    {
                        Add(objectType, adapter.OnEvent);
                    }
                    catch (Exception exception)
                    {
                        // A failed subscription on the connection is only logged. The adapter is
                        // still stored, so later subscribers for that type attach to an adapter
                        // the connection never calls, and Unsubscribe and Clear will still try to
                        // remove it.
                        Log.LogUserRecoverableError(LogEvent.notification, "Subscribe on repository '" + (RepositoryID ?? "<undefined>") + " for objectType '" + objectType + " failed, manual refresh required.", exception);
                    }
                    handlers.Add(objectType, adapter);
                }
                adapter.Event += eventHandler;
            }
        }

        // the attempt to remove something that was not added before, will not raise any error
        // and has no effect whatsoever, which is what we would expect
        // NOTE the path of least resistance attempts to use a generic dictionary to maintain event notification tables
        // where eventually the interested subscribers per objecttype will end up (when not disposed):
        // 1) a dictionary per event type (created, updated, execute, etc) per repository
        // 2) a dictionary per object type of repository
        // 3) a dictionary per id of a repository
        // as if a multicast delegate broken up in subcollections based on events, type etc
        // to maintain this structure (and especially its removal) without any leaks is intricate
        // instead unsubscribe should always be able to remove the type of subscription
        private void Unsubscribe(Dictionary<string, RepositoryEventAdapter> handlers, string objectType, AddOrRemoveEventHandler Remove, RepositoryClientObjectTypeEventHandler eventHandler)
        {
            if (Remove == null) return; // fact that it is null implies no removing (and adding) of the objectTypes are supported (often move in no-op in Close when repository is disposed) 
            RepositoryEventAdapter adapter;
            lock (subscribeUnsubscribeGuard)
            {
                // If the type has no adapter, or the handler was never added, nothing happens and
                // no error is raised.
                if (handlers.TryGetValue(objectType, out adapter))
                {
                    adapter.Event -= eventHandler;
                    // The connection subscription is taken off only when the last subscriber for
                    // the type has gone. The dictionary entry is removed even if that removal
                    // fails, so a later Subscribe creates a fresh adapter.
                    if (adapter.EventIsNull)
                    {
                        try
                        {
                            Remove(objectType, adapter.OnEvent);
                        }
                        catch (Exception exception)
                        {
                            Log.LogUserRecoverableError(LogEvent.notification, "Unsubscribe on repository '" + (RepositoryID ?? "<undefined>") + " for objectType '" + objectType + " failed.", exception);
                        }
                        handlers.Remove(objectType);
                    }
                }
            }
        }

        /// <summary>Local eventing class to support thread marshalling and full (hence removable)
        /// event definition and invocation.</summary>
        public sealed class RepositoryEventAdapter : MarshalByRefObject
        {
            private RepositoryClientObjectTypeEventHandler objectTypeEvent;
            private readonly ISynchronizedRepositoryClient client;

            internal event RepositoryClientObjectTypeEventHandler Event
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add { objectTypeEvent += value; }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove { objectTypeEvent -= value; }
            }

            internal RepositoryEventAdapter(ISynchronizedRepositoryClient client)
            {
                this.client = client;
            }

            internal bool EventIsNull
            {
                get { return objectTypeEvent == null; }
            }

            /// <summary>
            /// Forwards the eventing from TCP or whatever to the monitor thread or otherwise the event consumer's thread.
            /// </summary>
            /// <remarks>NOTE. The event is public only when requested on the client and its type property will be to the client, instead of to the connection or such.</remarks>
            public void OnEvent(string objectType, string[] roidCltn)
            {
                // The delegate field is read without the synchronized accessor lock, so a
                // subscriber removed just now may still get one more queued event.
                if (objectTypeEvent != null)
                {
                    // Handlers run asynchronously on the shared event thread, not on the thread
                    // the connection raises from, so a slow subscriber does not hold up the
                    // connection. The client, not the connection, is passed as the sender.
                    EventThread.BeginInvoke(objectTypeEvent, new object[] { client, objectType, roidCltn });
                }  
            }
        }

        /// <summary>Delegate used to add or remove eventhandlers.</summary>
        private delegate void AddOrRemoveEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
        #endregion
    }
}
