using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Text;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

using Zentevik.EvvaVex.Public.Exceptions;

using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;

using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{
    /// <summary>
    /// A QueryController provides the mechanism for evaluating a data query.
    /// One provides a connection to evaluate the query on.
    /// 
    /// Following methods are provided:
    /// - there is a syncrhonous method.
    /// - there are 3 asynchronous methods. One may specify to wait for a certain
    /// amount of time until a result is available. But one may also time-out.
    /// 
    /// Next to above methods there's also a factory method to create
    /// a DataQuery and one to create DataQueryExpressions (5 kinds, each
    /// denoted by an operator OPxxx)
    /// </summary>
    public class QueryController : MarshalByRefObject, IQueryController, IGetDataQueryExpressionFactory,
        IDataQueryEvaluate, IAsynchronousDataQueryEvaluate, IDataQueryItemsFactory
    {
        protected const int QUERY_IDLE = 0;
        protected const int QUERY_BUSY = 1;
        protected const int QUERY_PENDING = 2;
        protected const int QUERY_CANCEL_PENDING = 3;
        private static string[] QueryStatusString = new String[]{"QUERY_IDLE",
                                                              "QUERY_BUSY",
                                                              "QUERY_PENDING",
                                                              "QUERY_CANCEL_PENDING"};

        private IDataRepositoryConnection connection;
        protected internal IDataDictionary dictionary = null;
        protected internal IDataQueryEvaluate nativeQueryEvaluator = null;
        protected internal IDataQueryExpressionFactory nativeQueryExpressionFactory = null;
        protected internal IDataQueryItemsFactory nativeQueryItemsFactory = null;
        protected internal IIntermediateQueryResult intermediateQueryResult = null;

        /// <summary>
        /// Actual evaluater status.
        /// </summary>
        protected int status = QUERY_IDLE;

        /// <summary>
        /// Status of the QueryThread used in async query evaluations.
        /// </summary>
        private volatile bool queryThreadStarted = false;

        /// <summary>
        /// The result of the query thread.
        /// </summary>
        private IOrderedCollection threadQueryResult = null;

        /// <summary>
        /// Object used to provide exclusive access to the query results.
        /// </summary>
        private System.Object lockQueryResult = new System.Object();

        /// <summary>
        /// Data member used to count the number of query controllers.
        /// </summary>
        private static int noOfQueryControllers = 0;

        /// <summary>
        /// During Evaluate() queryObjectType is assigned.
        /// It is used in find() to decide when a result object is found.
        /// </summary>
        private string queryObjectType = null;

        /// <summary>
        /// dataQuery used by queryThread.
        /// </summary>
        private IDataQuery queryDataQuery = null;

        /// <summary>
        /// domain used by queryThread.
        /// </summary>
        private IList queryDomain = null;

        /// <summary>
        /// a run-time exception, if one occurred.
        /// </summary>
        private System.Exception runtimeException = null;

        /// <summary>
        /// Data Query Expression to use while checking filter
        /// </summary>
        private IPkgDataQueryExpression dataExpr = null;

        /// <summary>
        /// Sort attributes to order the result during evaluation
        /// </summary>
        private IList sortAttributes = null;

        /// <summary>
        /// Tags to sort on during evaluation
        /// </summary>
        private OrderedCollection requestedSortAttributes = null;


        /// <summary>
        /// Tags requested in expression during evaluation;
        /// to check when result can be done.
        /// </summary>
        private IList requestedTags = null;

        /// <summary>
        /// The Root object name as given in the data dictionary
        /// The parentToChildTable has the mapping for the root object as null
        /// The same is kept in this member to avoid multiple calls to the get type to get the root name
        /// </summary>
        private string rootName = null;

        /// <summary>
        /// Relations between a parent and child object are stored in this table
        /// For Example, in the hirerachy TOP -A - B - C - D
        /// The table keeps A-B, B-C,...   And the TOP is considered a top most parent object
        /// The root is defined as null mapped with the child TOP
        /// The table is populated for the first time using from the concrete object types
        /// From the second time assumption is made that  A has a child of type B and hence we can straight away use
        /// it to get all the B objects ommitting concrete object types. 
        /// And, the element with object type D is removed   -  To keep the hierarchy as TOP - A -B - C 
        /// </summary>
        Dictionary<string, string> parentToChildTable = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// allow query result refernece filtering, only used in Stubs
        /// </summary>
        private bool allowQueryResultFilter = true;

        #region Construction
        /// <summary>
        /// (Default) constructor.
        /// </summary>
        public QueryController()
        {
            if (LogEvent.query.isOn)
            {
                LogInfo("QueryController()");
            }
        }

        #endregion

        #region IQueryController members

        ///<summary>
        /// Create an empty instance of a DataQuery.
        /// Only the methods defined in the interface may be used!
        ///</summary>
        public virtual IDataQuery CreateDataQuery()
        {
            if (nativeQueryItemsFactory != null)
            {
                return nativeQueryItemsFactory.CreateDataQuery();
            }
            else
            {
                return (IDataQuery)Broker.GetBroker("DEFAULT").CreateInstance("IDataQuery");
            }
        }

        ///<summary>
        /// Create an DataSortAttribute for possible sort operation. 
        ///</summary>               
        public virtual IDataSortAttribute CreateDataSortAttribute()
        {
            if (nativeQueryItemsFactory != null)
            {
                return nativeQueryItemsFactory.CreateDataSortAttribute();
            }
            else
            {
                return (IDataSortAttribute)Broker.GetBroker("DEFAULT").CreateInstance("IDataSortAttribute");
            }
        }

        /// <summary>
        /// Initializes the query controller.
        /// </summary>
        /// <param name="theConnection">The connection to query</param>
        public virtual void Init(IDataRepositoryConnection theConnection)
        {
            Init(theConnection, false);
        }
        /// <summary>
        /// Initializes the query controller.
        /// </summary>
        /// <param name="theConnection"> the connection to query</param>
        /// <param name="doPreventRecursion"> if true, a native query evaluator is not used, to prevent
        ///        infinite recursion because the native data base
        ///        system calls this query controller as it is registered
        ///        as its query evaluator. </param>
        /// 
        public virtual void Init(IDataRepositoryConnection theConnection, bool doPreventRecursion)
        {
            if (LogEvent.query.isOn)
            {
                LogInfo("init(" + theConnection + ", " + doPreventRecursion + ")");
            }
            connection = theConnection;
            dictionary = null;
            nativeQueryEvaluator = null;
            nativeQueryExpressionFactory = null;
            nativeQueryItemsFactory = null;

            if (connection is IGetDataDictionary)
            {
                dictionary = ((IGetDataDictionary)connection).Dictionary;
            }

            // If query evaluator already registered itself as query evaluator,
            // calling this recursively must be avoided. For example, in the case
            // of an instance of Teraway, which also acts as a QueryEvaluator, because
            // in case of an evaluation Teraway is rebuilds a query controller.
            if (!doPreventRecursion)
            {
                // Don't call methods on nativeQueryEvaluator:
                // Must be preserved for interface methods.
                if (connection is IDataQueryEvaluate)
                {
                    nativeQueryEvaluator = (IDataQueryEvaluate)connection;
                }
                if (connection is IGetDataQueryExpressionFactory)
                {
                    IGetDataQueryExpressionFactory tmpRepository = (IGetDataQueryExpressionFactory)connection;

                    nativeQueryExpressionFactory = tmpRepository.DataQueryExpressionFactory;
                }
                if (connection is IDataQueryItemsFactory)
                {
                    nativeQueryItemsFactory = (IDataQueryItemsFactory)connection;
                }
                if (connection is IIntermediateQueryResult || connection is IComWrapper)
                {
                    intermediateQueryResult = (IIntermediateQueryResult)connection;
                    intermediateQueryResult.SetIntermediateQueryResultMode();
                }
            }
            rootName = connection.Root.Type;
        }

        public virtual void Init(IDataRepositoryConnection theConnection,
                        IDataDictionary theDataDictionary,
                        IDataQueryEvaluate theNativeQueryEvaluator,
                        IDataQueryExpressionFactory theNativeQueryExpressionFactory,
                        IDataQueryItemsFactory theNativeQueryItemsFactory,
                        IIntermediateQueryResult theIntermediateQueryResult)
        {
            connection = theConnection;

            dictionary = theDataDictionary;
            nativeQueryEvaluator = theNativeQueryEvaluator;
            nativeQueryExpressionFactory = theNativeQueryExpressionFactory;
            nativeQueryItemsFactory = theNativeQueryItemsFactory;
            if (theIntermediateQueryResult != null)
            {
                intermediateQueryResult = theIntermediateQueryResult;
                intermediateQueryResult.SetIntermediateQueryResultMode();
            }

            rootName = connection.Root.Type;
        }

        public void AllowQueryResultFiltering(bool allowFilter)
        {
            allowQueryResultFilter = allowFilter;
        }

        /// <summary>
        /// Query Expression Factory
        /// </summary>
        public virtual IDataQueryExpressionFactory DataQueryExpressionFactory
        {
            get
            {
                return new QueryExpressionFactory(dictionary, nativeQueryExpressionFactory, true);
            }
        }

        /// <summary>
        /// This method evaluates a data query and returns its result in an OrderedCollection.
        /// The queryController is on the lightweight list of IObjectPool and used during the
        /// evaluation.
        /// </summary>
        /// <param name="dataQuery"> the query to be evaluated </param>
        /// <returns> the query result
        /// </returns>
        public virtual IList Evaluate(IDataQuery dataQuery)
        {
            if (LogEvent.query.isOn && !LogEvent.unknown.isOn)
            {
                LogInfo("evaluate(" + dataQuery + ")");
            }
            return InternalEvaluateRestrictedDomain(dataQuery, null);
        }

        /// <summary>
        /// This method evaluates a data query in a restricted domain and returns its result in
        /// an OrderedCollection. The evaluation need not necessarily result in a
        /// query-restricted set of instances; some quantification may warrant an answer
        /// outside the restricted domain.
        /// </summary>
        /// <param name="dataQuery"> the query to be evaluated </param>
        /// <param name="domain"> the MacintoshCollection containing the restricted domain </param>
        /// <returns> the query result </returns>
        public virtual IList EvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
        {
            if (LogEvent.query.isOn && !LogEvent.unknown.isOn)
            {
                LogInfo("evaluateRestrictedDomain(" + dataQuery + "," + domain + ")");
            }
            return InternalEvaluateRestrictedDomain(dataQuery, domain);
        }

        private IList InternalEvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
        {
            lock (this)
            {
                // The sync path refuses to start in any non-idle state, CANCEL_PENDING included.
                // The async path below does accept CANCEL_PENDING and queues the new query behind
                // the one being cancelled.
                if (status != QUERY_IDLE)
                    throw new FailException("Another query evaluation is still busy/in progress; status = " + QueryStatusString[status]);
                else
                    status = QUERY_BUSY;
            }
            // The sync path makes its own result list because the worker thread is not involved.
            // AddQueryResult drops items while this field is null.
            threadQueryResult = Factory.CreateIOrderedCollection();
            IList result = null;

            try
            {
                InternalEvaluate(dataQuery, domain);
                result = GetQueryResult();
                lock (this)
                {
                    status = QUERY_IDLE;
                    Monitor.PulseAll(this);
                }
                ClearEvaluate();
            }
            catch (System.ApplicationException)
            {
                lock (this)
                {
                    status = QUERY_IDLE;
                    Monitor.PulseAll(this);
                }
                ClearEvaluate();
                throw;
            }
            catch (System.Exception e)
            {
                lock (this)
                {
                    status = QUERY_IDLE;
                    Monitor.PulseAll(this);
                }
                ClearEvaluate();
                throw new FailException(e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// This method starts evaluation of a data query (asynchronously), the result becomes available
        /// after executing a getTimedQueryResult.
        ///
        /// The queryController is on the lightweight list of IObjectPool and used during the
        /// evaluation.
        /// </summary>
        /// <param name="dataQuery"> the query to be evaluated </param>
        /// 
        /// <exception cref="NotEnoughResourcesException"> an other (asynchronous) data
        /// query is being evaluated. </exception>
        public virtual void StartEvaluate(IDataQuery dataQuery)
        {
            if (LogEvent.query.isOn && !LogEvent.unknown.isOn)
            {
                LogInfo("StartEvaluate(" + dataQuery + ")");
            }
            InternalStartEvaluateRestrictedDomain(dataQuery, null);
        }

        /// <summary>
        /// This method starts evaluation of a data query (asynchronously, in a restricted domain), 
        /// the result becomes available after having executed getTimedQueryResult.
        /// 
        /// The queryController is on the lightweight list of IObjectPool and used during the
        /// evaluation.
        /// </summary>
        /// <param name="dataQuery"> the query to be evaluated </param>
        /// <param name="domain"> the MacintoshCollection containing the restricted domain </param>
        /// <exception cref="NotEnoughResourcesException"> an other (asynchronous) data
        /// query is being evaluated. </exception>
        public virtual void StartEvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
        {
            if (LogEvent.query.isOn && !LogEvent.unknown.isOn)
            {
                LogInfo("StartEvaluateRestrictedDomain(" + dataQuery + "," + domain + ")");
            }
            InternalStartEvaluateRestrictedDomain(dataQuery, domain);
        }

        private void InternalStartEvaluateRestrictedDomain(IDataQuery dataQuery, IList domain)
        {
            lock (this)
            {
                // A start request that arrives while a cancel is pending is allowed. The new query
                // becomes PENDING, and the worker picks it up after the cancelled run has wound
                // down.
                if (status == (QUERY_BUSY) || status == (QUERY_PENDING))
                    throw new NotEnoughResourcesException("Another query evaluation is still busy" +
                                              "/in progress; status = " +
                                              QueryStatusString[status]);

                // The worker must be running and waiting on this monitor before the query fields
                // are set and the pulse below is sent. If it is not, the pulse could be lost.
                StartQueryThread();

                // Pending results are dropped here. AddQueryResult ignores adds until the worker
                // makes a new list, so stale results from an earlier run cannot leak in.
                threadQueryResult = null;

                runtimeException = null;
                queryDataQuery = dataQuery;
                queryDomain = domain;
                if (status == (QUERY_CANCEL_PENDING))
                {
                    status = (QUERY_PENDING);
                }
                else
                {
                    status = (QUERY_BUSY);
                }
                // notify query thread
                Monitor.PulseAll(this);
            }
        }

        ///<summary>
        /// This method cancels the evaluation of a data query.
        ///</summary>

        /// <exception>FailException, internal or external error.</exception>
        public virtual void StopEvaluate()
        {
            if (LogEvent.query.isOn)
            {
                LogInfo("StopEvaluate()");
            }
            lock (this)
            {
                // Cancelling when idle does nothing and does not block. Without this check,
                // WaitForCancel would wait for a status change that never comes.
                if (status == (QUERY_IDLE))
                { // do nothing
                    return;
                }
                // A failed worker that left partial results has already exited, so nothing would
                // reset the status; the pending results are discarded here instead.
                if (status == (QUERY_PENDING) && !queryThreadStarted)
                {
                    runtimeException = null;
                    Reset();
                    return;
                }
                status = (QUERY_CANCEL_PENDING);
                // This is only set when Init ran without recursion prevention, or when it was
                // passed in explicitly. Otherwise the cancel depends only on Find seeing a status
                // other than BUSY.
                if ((nativeQueryEvaluator != null) && (nativeQueryEvaluator is ICancelDataQueryEvaluate))
                {
                    if (LogEvent.query.isOn)
                    {
                        LogInfo("Informing connection: cancelDataQueryEvaluate()");
                    }
                    try
                    {
                        ((ICancelDataQueryEvaluate)nativeQueryEvaluator).CancelDataQueryEvaluate();
                    }
                    catch (System.IO.IOException e)
                    {
                        String s = "stopEvaluate: unexpected exception: " + e;
                        Log.LogNonRecoverableError(LogEvent.query, s);
                        throw new FailException(s, e);
                    }
                }
                else if (LogEvent.query.isOn)
                {
                    LogInfo("Not informing nativeQueryEvaluator");
                }
                // Status may have been changed during the native cancel call by a thread that got
                // the lock. The wait only applies while the cancel is still pending.
                if (status == (QUERY_CANCEL_PENDING))
                {
                    WaitForCancel(); // wait for cancel
                }
            }
        }

        /// <summary>
        /// Method wait as long as a query is running to be cancelled
        /// </summary>
        protected virtual void WaitForCancel()
        {
            // Monitor.Wait gives up the lock, so the worker can set the status back to IDLE
            // (through Reset) and pulse. The loop guards against wake-ups caused by other pulses.
            while (status == QUERY_CANCEL_PENDING)
            {
                try
                {
                    Monitor.Wait(this);
                }
                catch (System.Threading.ThreadInterruptedException)
                {
                }
            }
        }
        ///<summary>
        ///This method queries the result of an asynchronous query evaluation.
        ///
        ///The first time a query result is requested, the evaluation has to be started
        ///using InternalStartEvaluate(...).
        ///
        ///If the query result is not available yet, it waits for a certain amount of
        ///time until a result is available. When a result is available, says isAvailable
        ///true and the result. When the query is still running after the specified time-out,
        ///isAvailable is returned false, and nothing is said about the result.
        ///
        ///A query result can be requested incrementally as much as one wants: At each of
        ///a number of successive calls only the partial result available after the previous
        ///call will be returned.
        ///
        ///When a query result is available, so isAvailable is returned true, there is no
        ///guarantee that no more results will be available during another call of this
        ///method, unless isAvailable is returned false. And there is no guarantee if
        ///there will be more results, when isAvailable becomes false.
        /// </summary>
        ///<param name="milliseconds"> - maximum time to wait for a new result</param>
        ///<param name="resultsSincePreviousCall">a container of query results since last
        /// call of this method; <code>null</code> if no objects in result</param>
        ///<returns>true query evaluation has finished, false time-out</returns>
        public virtual bool GetTimedOutQueryResult(int milliseconds, out IList resultsSincePreviousCall)
        {
            if (LogEvent.query.isOn)
            {
                LogInfo("GetTimedOutQueryResult(" + milliseconds + ")");
            }
            lock (this)
            {
                if (status != QUERY_IDLE)
                { // If queryThread is still busy...
                    if (LogEvent.queryResult.isOn)
                    {
                        LogResult("getTimedOutQueryResult() status = " + QueryStatusString[status] + 
                                              ", waiting: " + milliseconds + " ms");
                    }
                    // The worker failed but left partial results and set the status to PENDING.
                    // The first call returns those results with false and goes back to idle. A
                    // call that finds no results throws the stored exception instead.
                    if (runtimeException != null)
                    {
                        resultsSincePreviousCall = GetQueryResult();
                        if (resultsSincePreviousCall != null)
                        {
                            ClearEvaluate();
                            status = (QUERY_IDLE);
                            return false;
                        }
                        else
                        {
                            throw(runtimeException);
                        }
                    }
                    // A negative time-out blocks until the worker reaches IDLE. Zero or more waits
                    // once for at most that long, and any pulse may end the wait early.
                    if (milliseconds < 0)
                    { // Wait infinitely
                        while (status != (QUERY_IDLE))
                        {
                            try
                            {
                                Monitor.Wait(this);
                                if (LogEvent.queryResult.isOn)
                                {
                                    LogResult("getTimedOutQueryResult() awakened, status = " + 
                                                          QueryStatusString[status]);
                                }
                            }
                            catch (System.Threading.ThreadInterruptedException)
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            Monitor.Wait(this, TimeSpan.FromMilliseconds(milliseconds));
                            if (LogEvent.queryResult.isOn)
                            {
                                LogResult("GetTimedOutQueryResult() awakened, status = " + 
                                         QueryStatusString[status]);
                            }
                        }
                        catch (System.Threading.ThreadInterruptedException)
                        {
                        }
                    }
                }
                // When finished, the remaining results are handed out and then a stored exception
                // is rethrown. Results taken here are lost to the caller if it throws.
                if (status == (QUERY_IDLE))
                {
                    resultsSincePreviousCall = GetQueryResult();
                    if (runtimeException != null)
                    {
                        if (LogEvent.query.IsOn)
                        {
                            Log.LogStackTrace(LogEvent.query, runtimeException);
                        }
                        throw(runtimeException);
                    }
                    ClearEvaluate();
                    return true;
                }
                else
                {
                    // On time-out the caller still gets whatever partial results have built up.
                    // GetQueryResult swaps in a fresh list, so each call returns only what is new.
                    resultsSincePreviousCall = GetQueryResult();
                    return false;
                }
            }
        }

        /// <summary>
        /// This methods starts the query thread.
        /// </summary>
        private void StartQueryThread()
        {
            // Double-checked start: the volatile flag is read first, without the lock, and then
            // again under it. This keeps two callers from creating two workers.
            if (!queryThreadStarted)
            {
                lock (this)
                {
                    if (!queryThreadStarted)
                    {
                        // The static counter is only used to give the thread a distinct name. It
                        // is changed under this instance's lock only, not under a shared lock.
                        noOfQueryControllers += 1;
                        Thread queryThread = ThreadUtil.CreateThread(new ThreadStart(this.Run));
                        queryThread.Name = "QueryThread-" + noOfQueryControllers;
                        ThreadUtil.StartThread(queryThread);

                        // wait until thread is running
                        while (!queryThreadStarted)
                        {
                            try
                            {
                                Monitor.Wait(this);
                            }
                            catch (System.Threading.ThreadInterruptedException)
                            {
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// A method to add a query result to the OrderedCollection of query results.
        /// The syncronized keyword is necessary to ensure exclusive access.
        /// </summary>
        /// <param name="toAdd"> the query result to be added </param>
        private void AddQueryResult(Object toAdd)
        {
            if (LogEvent.query.isOn && !LogEvent.unknown.isOn)
            {
                LogInfo("Intermediate query result: " + toAdd);
            }
            // A separate lock is used so the worker can add results without holding the main
            // monitor, which getters hold while they wait.
            lock (lockQueryResult)
            {
                // Null means results are not wanted right now, for example after a restart or a
                // clear. The item is then silently dropped.
                if (threadQueryResult != null)
                {
                    threadQueryResult.Add(toAdd);
                }
            }
        }

        /// <summary>
        /// Initialize evaluation of query in given domain
        /// @return domain to use in this evaluation
        /// @throws internal or external error.
        /// </summary>
        protected virtual IList InitEvaluate(IDataQuery dataQuery, IList domain)
        {
            lock (this)
            {
               return domain;
            }
        }

        /// <summary>
        ///  Clear evaluation
        ///  @throws internal or external error.
        /// </summary>
        protected virtual void ClearEvaluate()
        {
            lock (this)
            {
                queryObjectType = null;
                queryDataQuery = null;
                queryDomain = null;
                threadQueryResult = null;
                dataExpr = null;
                sortAttributes = null;
                requestedSortAttributes = null;
                requestedTags = null;
                // The relation table is rebuilt for each query because it depends on the object
                // type requested.
                if (parentToChildTable != null)
                {
                    parentToChildTable.Clear();
                }
            }
        }

        /// <summary>
        /// Method to start the thread.
        /// </summary>
        public void Run()
        {
            if (LogEvent.query.isOn)
            {
                LogInfo("Run(): QueryThread started....");
            }
            EvaluateLoop();
            if (LogEvent.query.isOn)
            {
                LogInfo("Run(): QueryThread exiting....");
            }
        }

        /// <summary>
        /// this method processes queries, and places results into the waiting list.
        /// </summary>
        private void EvaluateLoop()
        {
            lock (this)
            {
                // Setting the flag and pulsing under the lock releases StartQueryThread's wait
                // loop.
                queryThreadStarted = true;
                Monitor.PulseAll(this);
            }
            while (true)
            {
                lock (this)
                {
                    // The worker sleeps while idle. Any state other than IDLE (BUSY, PENDING,
                    // CANCEL_PENDING) makes it run the query fields set by the starter.
                    while (status == (QUERY_IDLE))
                    {
                        try
                        {
                            Monitor.Wait(this);
                            if (LogEvent.queryResult.isOn)
                            {
                                LogResult("Woken up, status = " + 
                                                       QueryStatusString[status]);
                            }
                        }
                        catch (System.Threading.ThreadInterruptedException)
                        {
                        }
                    }
                }
                try
                {
                    // This list is created outside the lock. Results found from here on are
                    // collected for GetTimedOutQueryResult.
                    threadQueryResult = Factory.CreateIOrderedCollection();
                    InternalEvaluate(queryDataQuery, queryDomain);
                    lock (this)
                    {
                        // On cancel the thread ends. Reset clears the flag, so the next
                        // StartEvaluate starts a new worker.
                        if (status == (QUERY_CANCEL_PENDING))
                        {
                            if (LogEvent.queryResult.isOn)
                            {
                                LogResult("Async query cancelled, notifyAll()");
                            }
                            Reset();
                            return;
                        }
                        else if (status == (QUERY_PENDING))
                        {
                            if (LogEvent.queryResult.isOn)
                            {
                                LogResult("Async query finished, starting pending query");
                            }
                            status = (QUERY_BUSY);
                        }
                        else
                        {
                            // On normal completion the thread exits after waking the waiting
                            // getters. Each async query after the first may therefore start a new
                            // thread.
                            status = (QUERY_IDLE);
                            if (LogEvent.queryResult.isOn)
                            {
                                LogResult("Async query finished, notifyAll()");
                            }
                            Monitor.PulseAll(this);
                            queryThreadStarted = false;
                            return;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    runtimeException = e;
                    if (LogEvent.queryResult.isOn)
                    {
                        Log.LogUserRecoverableError(LogEvent.queryResult, "Caught " + e + SystemConstants.eol +
                                                            "status = " + QueryStatusString[status], e);
                    }
                    // If nothing was collected, the error is not kept for the caller, because
                    // Reset clears the state. If results exist, PENDING keeps them and the
                    // exception so a getter can fetch both.
                    if ((threadQueryResult == null) || (threadQueryResult.Count == 0))
                    {
                        Reset();
                    }
                    else
                    {
                        lock (this)
                        {
                            status = (QUERY_PENDING);
                            Monitor.PulseAll(this);
                            queryThreadStarted = false;
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Reset status after an error.
        /// </summary>
        private void Reset()
        {
            if (LogEvent.queryResult.isOn)
            {
                LogResult("Reset()");
            }
            lock (this)
            {
                if (queryThreadStarted)
                {
                    queryThreadStarted = false;
                }
                status = (QUERY_IDLE);
                ClearEvaluate();
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Check if tags of requested objects are filled, and
        /// if recipiant-relation has been reached
        /// </summary>
        private bool LowestLevelReached(IHierarchicalDataObject hierarchObj,
                                        IList                   tags,
                                        IDataDictionary         dictionary)
        {
            String objectType;

            // A null tag list puts no limit on the depth of the object.
            if (tags != null)
            {
                objectType = GetObjectType(hierarchObj);

                IDataObjectTypeDefinition objectTypeDefinition = dictionary.GetObjectTypeDefinition(objectType);
                if (objectTypeDefinition != null)
                {
                    IList children = objectTypeDefinition.Children;
                    // A type with no child types, or one unknown to the dictionary, counts as a
                    // leaf. The search cannot go deeper than that.
                    if (children == null || children.Count <= 0)
                    {
                       return true;
                    }
                }
                else
                {
                    return true;
                }

                // Every requested tag must either already be found in the object's hierarchy or be
                // defined at or below this type. A tag that is neither means the search must go a
                // level deeper.
                lock (tags)
                {
                    for (int j = tags.Count - 1; j >= 0; j--)
                    {
                        // For each tag: search down for subtype searchhit
                        uint tag = (uint)tags[j];

                        IDataObject foundObject =
                            DAIUtil.FindTagInHierarchy(hierarchObj, tag);
                        if (foundObject == null)
                        {
                            IDataObjectAttributeDefinition attrDef =
                                DAIDictionaryUtil.SearchAttributeInHierarchy(
                                tag, dictionary, objectType);

                            if (attrDef == null)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        private bool LowestLevelReached(IHierarchicalDataObject hierarchObj)
        {
            // An object becomes a final result only when both the requested tags and the sort tags
            // are covered, and an object of the query type is in its hierarchy.
            if (!LowestLevelReached(hierarchObj, requestedTags, dictionary))
            {
                return false;
            }
            if (!LowestLevelReached(hierarchObj, requestedSortAttributes, 
                                    dictionary))
            {
                return false;
            }
            hierarchObj = FindObjectTypeInHierarchy(hierarchObj, queryObjectType);
            return (hierarchObj != null);
        }

        private IHierarchicalDataObject GetNext(IOrderedCollection results)
        {
            // Buffered children are handed out first, from the front. After that come the native
            // evaluator's streamed intermediate results, until it returns null.
            if (results != null && results.Count > 0)
            {
                Object o = results[0];
                results.Remove(o);
                return (IHierarchicalDataObject)o;
            }
            else if (intermediateQueryResult != null)
            {
                return intermediateQueryResult.NextIntermediateQueryResult;
            }
            return null;
        }

        private void CreateRelationTable(IHierarchicalDataObject domainObject,
                                         string dataObjectType)
        {
            string parentObjectType = null;

            if (dictionary == null)
            {
                return;
            }
            if (domainObject == null)
            {
                domainObject = connection.Root;
                if (domainObject == null)
                {
                    return;
                }
            }

            // The type is upper-cased so the IsKindOfType and table lookups match, whatever case
            // the query used.
            dataObjectType = dataObjectType.ToUpper(CultureInfo.InvariantCulture);
            // When the domain object already is the target type, or the target is the root, there
            // is no path to walk and the table is left empty.
            if (domainObject.IsKindOfType(dataObjectType))
            {
                parentToChildTable.Clear();
                return;
            }
            if (string.Compare(dataObjectType, rootName, true, CultureInfo.InvariantCulture) == 0)
            {
                parentToChildTable.Clear();
                return;
            }

            IDataObjectTypeDefinition dataObjectTypeDef = dictionary.GetObjectTypeDefinition(dataObjectType);
            IDataObjectTypeDefinition parentDefinition = null;
            if (dataObjectTypeDef != null)
            {
                parentDefinition = dataObjectTypeDef.Parent;
            }
            if (parentDefinition == null)
            {
                return;
            }

            parentObjectType = parentDefinition.Name.ToUpper(CultureInfo.InvariantCulture);
            // A fixed special case: SCIMAGE is linked under SERIES, whatever the dictionary gives
            // as its parent.
            if (dataObjectType.Equals("SCIMAGE"))
            {
                parentObjectType = "SERIES";
            }


            // The recursion walks up the dictionary parents until it reaches the domain object's
            // kind. Each level records parent to child, so Find can fetch only children of the
            // right type.
            if (!domainObject.IsKindOfType(parentObjectType))
            {
                CreateRelationTable(domainObject, parentObjectType);
            }

            parentToChildTable[parentObjectType] = dataObjectType;
            return;
        }

        /// <summary>
        /// Find all objects (of an object type) given a domain (normally each element in
        /// the domain is of a distinct parent type, but that is not checked)
        /// </summary>
        private IOrderedCollection Find(IDataQuery dataQuery, IHierarchicalDataObject dataObject)
        {
            // Any status other than BUSY means a cancel or a new start has happened, so the search
            // stops and returns no further results.
            if (status != QUERY_BUSY)
            { // abort has been requested.
                return null;
            }

            IOrderedCollection interTasks = null;
            // With a native evaluator in intermediate-result mode, evaluation is handed over to
            // it. Its matches are then read through GetNext as they become available.
            if ((nativeQueryEvaluator != null) && (intermediateQueryResult != null))
            {
                if (dataObject == null)
                {
                    interTasks = (IOrderedCollection)nativeQueryEvaluator.Evaluate(dataQuery);
                }
                else
                {
                    IOrderedCollection tmpColl = Factory.CreateIOrderedCollection();
                    tmpColl.Add(dataObject);
                    interTasks = (IOrderedCollection)nativeQueryEvaluator.EvaluateRestrictedDomain(dataQuery,tmpColl);
                }
            }
            else
            {

                interTasks = Factory.CreateIOrderedCollection();

                if (dataObject == null)
                {
                    IHierarchicalDataObject root = connection.Root;
                    string rootName = ((IDataObject)root).Type;
                    string childrenType = null;
                    // A missing entry leaves childrenType null, and GetChildren then returns all
                    // children with no type filter.
                    parentToChildTable.TryGetValue(rootName, out childrenType);
                    interTasks.AddAll(GetChildren(childrenType, root));
                }
                else
                {
                    string objectType = GetObjectType(dataObject);
                    string childrenType = null;
                    parentToChildTable.TryGetValue(objectType, out childrenType);
                    if (childrenType == null)
                    {
                        IDataObjectTypeDefinition objectTypeDefinition = dictionary.GetObjectTypeDefinition(objectType);
                        if (objectTypeDefinition != null)
                        {
                            // When the type itself has no entry, the lookup walks up the supertype
                            // chain. The first ancestor with a mapping is copied under this type
                            // so later lookups skip the walk.
                            while (childrenType == null)
                            {
                                objectTypeDefinition = objectTypeDefinition.Super;
                                if (objectTypeDefinition == null)
                                {
                                    break;
                                }
                                else
                                {
                                    string parentObjectType = objectTypeDefinition.Name;
                                    parentToChildTable.TryGetValue(parentObjectType, out childrenType);
                                }
                            }
                        }
                        if (childrenType != null)
                        {
                            parentToChildTable[objectType] = childrenType;
                        }
                    }
                    interTasks.AddAll(GetChildren(childrenType, dataObject));
                }
            }


            // check for abort - another query...		
            if ((intermediateQueryResult == null) && (status != QUERY_BUSY))
            {
                return null;
            }

            IHierarchicalDataObject hierarchObj = GetNext(interTasks);

            IOrderedCollection result = null;

            while (hierarchObj != null)
            {
                bool isLowestLevelReached = LowestLevelReached(hierarchObj);
                // Filtering may replace the object or give null. Null discards it.
                if (allowQueryResultFilter)
                {
                    hierarchObj = DataQueryUtil.Filter(dataExpr, hierarchObj, 
                        isLowestLevelReached);
                }
                else if(LogEvent.query.isOn)
                {
                    Log.LogInfo(LogEvent.query, "QueryController: Filtering disabled: " +
                        "allowQueryResultFilter:" + allowQueryResultFilter);
                }
                if (hierarchObj != null)
                {
                    // Leaves go straight into the shared result list, where async callers can see
                    // them. Other objects are returned to RecursiveFind to search one level
                    // deeper.
                    if (isLowestLevelReached)
                    {
                        AddQueryResult(hierarchObj);
                    }
                    else
                    {
                        if (result == null)
                        {
                            result = Factory.CreateIOrderedCollection();
                        }
                        result.Add(hierarchObj);
                    }
                }
                hierarchObj = GetNext(interTasks);
            }
            return result;
        }

        /// <summary>
        /// Recursive implementation of find.
        /// </summary>
        private void RecursiveFind(IDataQuery dataQuery, IOrderedCollection domain, 
            bool isRecursive)
        {
            int count = 0;
            if(domain != null)
            {
                count = domain.Count;
            }
            for (int i = 0; i < count; i++)
            {
                IHierarchicalDataObject nextElement = 
                    (IHierarchicalDataObject)domain[i];
                // The relation table is rebuilt once per top-level domain element, because each
                // element may start at a different level. Recursive calls reuse it.
                if (!isRecursive && intermediateQueryResult == null)
                {
                    parentToChildTable.Clear();
                    CreateRelationTable(nextElement, queryObjectType);
                }               
                IOrderedCollection interResults = Find(dataQuery,nextElement);
                RecursiveFind(dataQuery, interResults, true);
            }
        }

        /// <summary>
        /// This method finds all objects of the query's object type, given the restricted
        /// domain (the objects in the domain may NOT be of the query object type). </summary>
        /// <param name="dataQuery"> the query to be evaluated </param>
        /// <param name="domain"> the domain to look for objects of the query's object type </param>
        private void InternalEvaluate(IDataQuery dataQuery, IList domain)
        {
            try
            {
                if (LogEvent.queryRequest.isOn)
                {
                    StringBuilder sb = new StringBuilder("InternalEvaluate:");
                    sb.Append(dataQuery);
                    sb.Append("Connection: ");
                    sb.Append(connection);
                    if (domain != null && domain.Count > 0)
                    {
                        sb.Append(SystemConstants.eol);
                        sb.Append("Domain: ");
                        sb.Append(DataQueryUtil.GetStringResult(null, false, null, false,
                            null, true, domain, 80));
                    }
                    LogRequest(sb.ToString());
                }
                // The copy means the expression and sort changes below do not touch the caller's
                // query object.
                dataQuery = CopyDataQuery(dataQuery);
                domain = InitEvaluate(dataQuery, domain);

                queryObjectType = dataQuery.ObjectType;

                // Test object type (if datadictionary is available)
                if (dictionary != null && !dictionary.HasObjectTypeDefinition(queryObjectType))
                {
                    string str = "The data object type of query " + queryObjectType +
                        " is unknown in the provided data repository.";
                    if (LogEvent.query.IsOn)
                    {
                        LogInfo(str);
                    }
                    return;
                }

                Expression expr = (Expression)dataQuery.Expression;

                //Extracts the query expression from ExpressionKinds
                dataExpr = expr.DataQueryExpression;
                dataQuery.Expression = ((IQueryExpression)expr).QueryExpression;
                requestedTags = ((IQueryExpression)expr).RequestedTags;

                sortAttributes = dataQuery.SortAttributes;
                requestedSortAttributes = GetSortAttributesTags(sortAttributes);
                // Sorting is removed from the query passed down and is done once, in
                // GetQueryResult. The sort tags still affect how deep LowestLevelReached goes.
                dataQuery.SortAttributes = null;

                IOrderedCollection initial = Factory.CreateIOrderedCollection();
                if (domain == null || domain.Count == 0)
                {
                    // A null element stands for "start at the repository root" in Find.
                    initial.Add(null); // Default: start search at root.
                }
                else
                {
                    for (int j = 0, m = domain.Count; j < m; j++)
                    {
                        IHierarchicalDataObject nextElement = (IHierarchicalDataObject)domain[j];

                        if (nextElement != null)
                        {
                            bool isLowestLevelReached = LowestLevelReached(nextElement);
                            nextElement = DataQueryUtil.Filter(dataExpr, nextElement, 
                                isLowestLevelReached);
                            if (nextElement != null)
                            {
                                IHierarchicalDataObject result = FindObjectTypeInHierarchy(nextElement, queryObjectType);
                                // A domain element that is itself of the query type is a direct
                                // result. If the type is found elsewhere in its hierarchy (above
                                // the domain), the whole query stops with what has been collected
                                // so far.
                                if (result == nextElement)
                                {
                                    AddQueryResult(nextElement);
                                }
                                else if (result != null)
                                {
                                    String str = "ObjectType " + queryObjectType + " above domain " + nextElement;

                                    if (LogEvent.query.isOn)
                                    {
                                        LogInfo(str);
                                    }
                                    return;
                                }
                                else
                                {
                                    initial.Add(nextElement);
                                }
                            }
                        }
                    }
                    // When every domain element was filtered out or already counted as a result,
                    // no search is needed.
                    if (initial.Count == 0)
                    {
                        return;
                    }
                }
                if (intermediateQueryResult == null && parentToChildTable.Count > 0)
                {
                    /* Donot create table if there is already table information, use it 
                     * for generating searchhits to get better performance
                     * Clear the table only if query evaluator is a real DB or stubs using hashtable as GetNext
                     */

                    parentToChildTable.Clear();
                }
                RecursiveFind(dataQuery, initial, false);
            }
            catch (System.ApplicationException)
            {
                /* should prevent QueryController from throwing ApplicationExceptions, but
                   those ApplicationExceptions are thrown e.g. because the filter "selector" cannot be
                   constructed, because of unknown decode namespace */
                throw;
            }
            catch (System.Exception e)
            {
                string str = "Unexpected exception: " + e;
                Log.LogUserRecoverableError(LogEvent.query, str);
                throw new FailException(str, e);
            }
        }

        protected virtual IList GetChildren(string childrenType, IHierarchicalDataObject domain)
        {
            if (childrenType == null)
            {
                return domain.Children;
            }
            return domain.GetChildrenOfType(childrenType);
        }

        protected virtual string GetObjectType(IDataObject dataObject)
        {
            return dataObject.Type;
        }

        protected virtual IHierarchicalDataObject FindObjectTypeInHierarchy(IHierarchicalDataObject hierarchObj, String queryObjectType)
        {
            return DAIUtil.FindObjectTypeInHierarchy(hierarchObj, queryObjectType);
        }

        /// <summary>
        /// Return query result and reset the persistent query result list.
        /// </summary>
        protected virtual IList GetQueryResult()
        {
            IOrderedCollection correctObjectTypes = null;
            lock (lockQueryResult)
            {
                // Returns null, not an empty list, when nothing was found. Callers check for null.
                if (threadQueryResult == null || threadQueryResult.Count == 0)
                {
                    if (LogEvent.queryResult.isOn)
                    {
                        LogResult("EMPTY query result");
                    }
                    return null;
                }
                // The list is swapped under the lock and processed after it. Later adds go to a
                // new list, so each call returns only new items.
                correctObjectTypes = threadQueryResult;
                threadQueryResult =
                      Factory.CreateIOrderedCollection();
            }

            if (sortAttributes != null && correctObjectTypes.Count > 1)
            {
                correctObjectTypes = (IOrderedCollection)DataQueryUtil.Sort(sortAttributes, correctObjectTypes);
            }

            IOrderedCollection actualResult = Factory.CreateIOrderedCollection(); 
            int count = 0;
            if (correctObjectTypes != null)
            {
                count = correctObjectTypes.Count;
            }
            for (int i = 0; i < count; i++)
            {
                IHierarchicalDataObject elem = (IHierarchicalDataObject)correctObjectTypes[i];
                IHierarchicalDataObject objectOfType = FindObjectTypeInHierarchy(elem, queryObjectType);
                if (objectOfType != null)
                {
                    // Objects of the exact type are kept as they are, even if repeated. Ancestors
                    // reached from deeper hits are added only once; for example, two images in one
                    // series give one series entry when the series is queried.
                    if (objectOfType == elem)
                    {
                        actualResult.Add(objectOfType);
                    }
                    else
                    {
                        actualResult.AddUnique(objectOfType);
                    }
                }
            }
            correctObjectTypes = actualResult;
            if (LogEvent.queryResult.isOn)
            {
                LogResult("Query result: " +
                     DataQueryUtil.GetStringResult(null, false, null, false, null, true, correctObjectTypes, 80));
            }
            return correctObjectTypes;
        }

        ///Returns all sort attributes chosen for attribute list in sort expression
        private static OrderedCollection GetSortAttributesTags(IList sortAttributes)
        {
            int count = 0;
            if (sortAttributes != null)
            {
                count = sortAttributes.Count;
            }
            OrderedCollection result = new OrderedCollection(count);
            for (int i = 0; i < count; i++)
            {
                result.Add(((IDataSortAttribute)sortAttributes[i]).Tag);
            }
            return result;
        }

        /// <summary>
        /// Makes copy of DataQuery in order to avoid modifying the original
        /// </summary>
        private static IDataQuery CopyDataQuery(IDataQuery dataQuery)
        {
            // This copy is shallow. The expression and the sort list objects are shared with the
            // caller's query.
            IDataQuery result = new DataQuery();
            result.ObjectType = dataQuery.ObjectType;
            result.Expression = dataQuery.Expression;
            result.SortAttributes = dataQuery.SortAttributes;
            return result;
        }

        private static void LogInfo(string str)
        {
            if(LogEvent.query.isOn)
            {
                Log.LogDebug(LogEvent.query, "QueryController: "+str);
            }
        }

        private static void LogRequest(string str)
        {
            if (LogEvent.queryRequest.isOn)
            {
                Log.LogDebug(LogEvent.queryRequest, str);
            }
        }

        private static void LogResult(string str)
        {
            if (LogEvent.queryResult.isOn)
            {
                Log.LogInfo(LogEvent.queryResult, str);
            }
        }
        #endregion
    }
}
