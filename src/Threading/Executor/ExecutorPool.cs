namespace GalroRo.Interior.Threading.Executor {
    using System;
    using System.Threading;
    using System.Collections.Generic;
    using Threading.Specialised;
    /// <summary>
    /// A pool of ThreadWorkers sized between zero and RequiredThreads according to queued demand.
    /// All list and counter access goes through m_objLock.
    /// </summary>
    public class ExecutorPool<TRun> : Executor<TRun> where TRun : ITask {
        #region Fields
        private object m_objLock = new object();
        private ITaskManager m_manOwner = null;
        private List<ThreadWorker<TRun>> m_lstWorkers = new List<ThreadWorker<TRun>>();
        private ThreadPriority m_tpPriority = ThreadPriority.BelowNormal;
        /// <summary>
        /// Default size is two threads per processor, for example 8 on a 4-core machine.
        /// </summary>
        private int m_intRequiredThreads = Environment.ProcessorCount * 2;
        private int m_intUsedThreads = 0;
        #endregion
        #region Constructors
        private ExecutorPool( ITaskManager manOwner ) {
            m_manOwner = manOwner;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Get and set the priority of all the threads created by this taskpool.
        /// </summary>
        /// <remarks>
        /// The following list ranks priority from the lowest to highest:
        /// Idle, Lowest, BelowNormal, Normal, AboveNormal, Highest, TimeCritical.
        /// </remarks>
        public override ThreadPriority ThreadPriority {
            get {
                lock( m_objLock ) {
                    return m_tpPriority;
                }
            }
            set {
                lock( m_objLock ) {
                    if( m_tpPriority != value ) {
                        m_tpPriority = value;
                        for( int intIndex = 0; intIndex < m_lstWorkers.Count; intIndex++ ) {
                            ThreadWorker<TRun> ttWorker = m_lstWorkers[ intIndex ];
                            // Existing workers are updated as well, so the whole pool always
                            // shares one priority.
                            ttWorker.Priority = m_tpPriority;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The number of threads that this schedule requires.
        /// </summary>
        /// <remarks>
        /// Values below 1 are ignored.
        /// </remarks>
        public int RequiredThreads {
            get {
                lock( m_objLock ) {
                    return m_intRequiredThreads;
                }
            }
            set {
                lock( m_objLock ) {
                    // Zero and negative values are silently ignored, so the pool can never be
                    // configured to run without threads.
                    if( value >= 1 ) {
                        m_intRequiredThreads = value;
                    }
                }
            }
        }
        /// <summary>
        /// The number of threads available to the schedule for processing.
        /// </summary>
        /// <remarks>
        /// The value is equal to <see cref="RequiredThreads"/>.
        /// </remarks>
        public override int AvailableThreads {
            get {
                lock( m_objLock ) {
                    return m_intRequiredThreads;
                }
            }
        }
        /// <summary>
        /// The number of threads that are currently processing tasks.
        /// </summary>
        /// <remarks>
        /// This is a <em>runtime</em> value and changes as tasks come and goes.
        /// </remarks>
        public int UsedThreads {
            get {
                lock( m_objLock ) {
                    return m_intUsedThreads;
                }
            }
        }
        /// <summary>
        /// Get the number of threads in this collection.
        /// </summary>
        public int Count {
            get {
                lock( m_objLock ) {
                    return m_lstWorkers.Count;
                }
            }
        }
        /// <summary>
        /// Get a particular worker at the specified index.
        /// </summary>
        /// <param name="intIndex">Index of the worker.</param>
        /// <returns>The Worker.</returns>
        public ThreadWorker<TRun> this[ int intIndex ] {
            get {
                lock( m_objLock ) {
                    return m_lstWorkers[ intIndex ];
                }
            }
        }
        /// <summary>
        /// Get the task manager for this pool
        /// </summary>
        internal ITaskManager Manager {
            get {
                return m_manOwner;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Indicates if there is a thread free in the pool to accept a new task.
        /// </summary>
        /// <returns>If a task can be accepted for processing or not.</returns>
        public bool HasFreeThread() {
            lock( m_objLock ) {
                // UsedThreads is incremented on assignment but only recounted on completion, so
                // between those points this is an estimate.
                return ( m_intUsedThreads < m_intRequiredThreads );
            }
        }
        /// <summary>
        /// @see Executor.HasTask - Specialised How - Pass the test to any running workers.
        /// </summary>
        public override bool HasTask( Predicate<TRun> predTest ) {
            lock( m_objLock ) {
                for( int intIndex = 0; intIndex < m_lstWorkers.Count; intIndex++ ) {
                    ThreadWorker<TRun> ttWorker = m_lstWorkers[ intIndex ];
                    if ( ttWorker.HasTask( predTest ) ){
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// @see Executor.AbandonTask - Specialised How - Pass the test to any running workers.
        /// </summary>
        public override bool AbandonTask( Predicate<TRun> predTest ) {
            lock( m_objLock ) {
                int intAbandoned = 0;
                for( int intIndex = 0; intIndex < m_lstWorkers.Count; intIndex++ ) {
                    ThreadWorker<TRun> ttWorker = m_lstWorkers[ intIndex ];
                    if( ttWorker.AbandonTask( predTest ) ) {
                        intAbandoned++;
                    }
                }
                return( intAbandoned > 0 );
            }
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// Factory Method.
        /// </summary>
        internal static Executor<TRun> Create( ITaskManager manOwner ) {
            return new ExecutorPool<TRun>( manOwner );
        }
        /// <summary>
        /// Resizes the pool to the demand first, then reports whether any worker is idle.
        /// </summary>
        internal override bool CheckAvailable( int intTasksQueued ) {
            lock( m_objLock ) {
                // Worked example: with RequiredThreads 8 and 3 tasks queued, the target is 3
                // workers.
                _CheckWorkerCount( m_intRequiredThreads, intTasksQueued );
                for( int intIndex = 0; intIndex < m_lstWorkers.Count; intIndex++ ) {
                    ThreadWorker<TRun> ttWorker = m_lstWorkers[ intIndex ];
                    if( ttWorker.HasTask() == false ) {
                        return true;
                    }
                }
                return false;
            }
        }
        internal override bool ExecuteTask( TRun tskAssign ) {
            lock( m_objLock ) {
                for( int intIndex = 0; intIndex < m_lstWorkers.Count; intIndex++ ) {
                    ThreadWorker<TRun> ttWorker = m_lstWorkers[ intIndex ];
                    if( ttWorker.AssignTask( tskAssign ) ) {
                        // Incremented optimistically; Worker_SignalTaskComplete later recounts
                        // from the actual workers.
                        m_intUsedThreads++;
                        return true;
                    }
                }
                return false;
            }
        }
        internal override void AbandonActivity() {
            lock ( m_objLock ) {
                // Shrinks the target to zero and repeats until every worker has released its task
                // and been disposed.
                while ( _CheckWorkerCount( 0, 0 ) > 0 ) {
                    int intIndex;
                    for ( intIndex = 0; intIndex < m_lstWorkers.Count; intIndex++ ) {
                        ThreadWorker<TRun> ttWorker = m_lstWorkers[ intIndex ];
                        ttWorker.AbandonTask();
                    }
                    try {
                        // The lock is released during the sleep so that workers can take it to
                        // clear their tasks and signal completion. Otherwise this loop would never
                        // end.
                        Monitor.Exit( m_objLock );
                        // The wait grows with pool size, for example 25 + 4*10 = 65 ms for four
                        // workers.
                        Thread.Sleep( 25 + (intIndex * 10) /* ms */ );
                    }
                    finally {
                        Monitor.Enter( m_objLock );
                    }
                }
            }
        }
        internal void Worker_SignalTaskComplete() {
            lock ( m_objLock ) {
                this.UpdateUsageCount();
            }
            // The manager is woken outside the pool lock, so the manager thread cannot deadlock
            // against it.
            m_manOwner.WakeManager();
        }
        internal void Worker_ReportError( Exception expError ) {
            m_manOwner.ReportError( expError );
        }
        #endregion
        #region Support Methods
        /// <summary>
        /// Update the number of workers.
        /// </summary>
        private int _CheckWorkerCount( int intThreadCount, int intTaskCount ) {
            int intTargetCount = intThreadCount;
            if ( intTaskCount != -1 ) {
                intTargetCount = Math.Min( intThreadCount, intTaskCount );
            }
            if( m_lstWorkers.Count != intTargetCount ) {
                // Workers idle for less than 15 s are kept when demand is below capacity, so the
                // pool does not churn threads on short lulls.
                TimeSpan tsMaxIdle = TimeSpan.FromSeconds( 15 );
                while( m_lstWorkers.Count < intTargetCount ) {
                    ThreadWorker<TRun> ttWorker = new ThreadWorker<TRun>( this );
                    ttWorker.Priority = m_tpPriority;
                    m_lstWorkers.Add( ttWorker );
                }
                int intIndex = 0;
                // The index advances only past retained workers, because RemoveAt shifts later
                // entries down into the current slot.
                while( m_lstWorkers.Count > intTargetCount && intIndex < m_lstWorkers.Count ) {
                    ThreadWorker<TRun> ttWorker = m_lstWorkers[ intIndex ];
                    bool bRetain = ttWorker.HasTask();
                    if( bRetain == false ) {
                        // When tasks meet or exceed capacity, idle workers are removed regardless
                        // of age.
                        if ( intTaskCount < intThreadCount )
                            bRetain = ( ttWorker.LastAction.Age < tsMaxIdle );
                    }
                    if( bRetain ) {
                        intIndex++;
                    } else {
                        m_lstWorkers.RemoveAt( intIndex );
                        // A removed worker is disposed straight away, which stops its thread.
                        ttWorker.Dispose();
                        ttWorker = null;
                    }
                }
            }
            return m_lstWorkers.Count;
        }
        /// <summary>
        /// Update the UsedThreads count based on the number of threads that have tasks.
        /// </summary>
        private void UpdateUsageCount() {
            // Recomputed from scratch, which corrects any drift in the count left by ExecuteTask.
            int intIndex = 0;
            m_intUsedThreads = 0;
            while( intIndex < m_lstWorkers.Count ) {
                ThreadWorker<TRun> ttWorker = m_lstWorkers[ intIndex ];
                if( ttWorker.HasTask() ) {
                    m_intUsedThreads++;
                }
                intIndex++;
            }
        }
        #endregion
    }
}
