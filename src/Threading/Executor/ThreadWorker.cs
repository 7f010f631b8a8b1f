namespace GalroRo.Interior.Threading.Executor {
    using System;
    using System.Threading;
    using Threading.Model;
    using Threading.Specialised;
    /// <summary>
    /// A thread worker encapsulates a thread that processes a task, waits
    /// for a new task and repeats until instructed to shutdown.
    /// </summary>
    /// <remarks>
    /// The state machine for this class is as follows: -
    /// On Construction ->Stopped ->ExecuteTask ->Queued ->Processing ->Ready ->ExecuteTask
    /// </remarks>
    public class ThreadWorker<TRun> : ThreadBase, ITaskExecutor where TRun : ITask {
        #region Static Fields
        /// <summary>
        /// The shared counter is incremented atomically, so workers created concurrently still
        /// receive different IDs.
        /// </summary>
        private static int s_intLastID = 0;
        #endregion
        #region Fields
        private ExecutorPool<TRun> m_epOwner = null;
        private int m_intWorkerID = 0;
        private TRun m_tskCurrent = default(TRun);
        private TaskState m_stState = new TaskState();
        //Information
        private volatile int m_intTasksExecuted = 0;
        private volatile int m_intTasksErrored = 0;
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ThreadWorker( ExecutorPool<TRun> epOwner ) {
            m_epOwner = epOwner;
            m_intWorkerID = GetNextWorkerID();
            // The thread starts at construction, so a worker exists only while its thread runs.
            this.Thread_Start();
        }
        #endregion
        #region Destructor
        /// <summary>
        /// Releases the resources used by the ThreadWorker object.
        /// </summary>
        ~ThreadWorker() {
            lock ( this.SyncObject ) {
                this.DisposeObject( false );
            }
        }
        #endregion
        #region Dispose Method
        protected override void DisposeObject( bool bDisposing ) {
            if ( this.Disposed == false ) {
                //If disposing equals true, dispose all managed
                //and unmanaged resources.
                if ( bDisposing ) {
                    //Dispose managed resources.
                }
                //Release unmanaged resources. If disposing is false,
                //only the following code is executed.
            }
            //Call this at the end so that any exception that gets
            //thrown by this method does not stop
            //the other objects from being released.
            base.DisposeObject( bDisposing );
        }
        #endregion
        #region Properties
        /// <summary>
        /// The worker identifier, numbered from 0 to n-1.
        /// </summary>
        public int WorkerID {
            get {
                this._CheckDisposed();
                return m_intWorkerID;
            }
        }
        /// <summary>
        /// Number of tasks that this thread has executed.
        /// </summary>
        public int TasksExecuted {
            get {
                return m_intTasksExecuted;
            }
        }
        /// <summary>
        /// Number of tasks that this thread has errored attempting to execute.
        /// </summary>
        public int TasksErrored {
            get {
                return m_intTasksErrored;
            }
        }
        /// <summary>
        /// The thread runtime priority.
        /// </summary>
        public ThreadPriority Priority {
            get {
                return this.Thread_Priority;
            }
            set {
                this.Thread_Priority = value;
            }
        }
        #endregion
        #region ITaskExecutor Members
        /// <summary>
        /// @see ITaskExecutor.IsRunning
        /// </summary>
        bool ITaskExecutor.IsRunning() {
            return this.Thread_Running;
        }
        #endregion
        #region Task Assignment
        internal bool AssignTask( TRun tskNew ) {
            lock( this.SyncObject ) {
                // A worker holds at most one task; a false return tells the pool to try the next
                // worker.
                if( m_tskCurrent == null ) {
                    m_tskCurrent = tskNew;
                    m_stState.State = TaskState.Status.Queued;
                    // Wakes the thread from its 5 s wait so the task starts immediately.
                    this.Thread_Wake(); // Notify the thread there is work to do...
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Indicates if the worker is currently assigned a task matching the test.
        /// </summary>
        internal bool HasTask( Predicate<TRun> predTest ) {
            lock( this.SyncObject ) {
                if( m_tskCurrent != null ) {
                    // The predicate runs under the worker lock, so it must not call back into this
                    // worker.
                    return predTest( m_tskCurrent );
                }
                return false;
            }
        }
        /// <summary>
        /// Abandon the currently executing task if it matches the test.
        /// </summary>
        public bool AbandonTask( Predicate<TRun> predTest ) {
            lock( this.SyncObject ) {
                if ( m_tskCurrent != null ) {
                    if ( predTest( m_tskCurrent ) ) {
                        //
                        // Forward on the abandon command...
                        //
                        try {
                            // Abandon only signals the task; the slot is freed when Execute
                            // returns in OnRun.
                            m_tskCurrent.Abandon();
                        } catch ( Exception expAbandon ) {
                            m_epOwner.Worker_ReportError( expAbandon );
                        }
                        // Returns true on a match even if Abandon threw.
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Indicates if the worker is currently assigned a task.
        /// </summary>
        internal bool HasTask() {
            lock( this.SyncObject ) {
                return ( m_tskCurrent != null );
            }
        }
        /// <summary>
        /// Abandon the currently executing task.
        /// </summary>
        internal void AbandonTask() {
            lock ( this.SyncObject ) {
                if ( m_tskCurrent != null ) {
                    //
                    // Forward on the abandon command...
                    //
                    try {
                        m_tskCurrent.Abandon();
                    } catch ( Exception expAbandon ) {
                        m_epOwner.Worker_ReportError( expAbandon );
                    }
                }
            }
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// @see ThreadBase.OnRun
        /// </summary>
        protected sealed override void OnRun() {
            while ( this.Thread_Required ) {
                // Idle workers poll every 5 s even without a wake, so they notice shutdown or a
                // missed signal.
                int intNextStart = 5000;
                ITask tskRun = null;
                lock( this.SyncObject ) {
                    if ( m_tskCurrent != null ) {
                        m_stState.State = TaskState.Status.Processing;
                        // The task is copied out under the lock, so Execute runs without holding
                        // it and AssignTask and HasTask never block behind it.
                        tskRun = m_tskCurrent;
                    }
                }
                if( tskRun != null ) {
                    // Stamps the start time; the pool uses this age to decide when an idle worker
                    // can be removed.
                    this.LastAction_Stamp();
                    //
                    // Process the task...
                    //
                    try {
                        tskRun.Execute( m_epOwner.Manager, this );
                        m_intTasksExecuted++;
                    } catch ( Exception expError ) {
                        //
                        // Forward on the error that occurred...
                        //
                        m_epOwner.Worker_ReportError( expError );
                        m_intTasksErrored++;
                    }
                    lock ( this.SyncObject ) {
                        // The slot is freed before the pool is signalled, so the pool's recount
                        // already sees this worker as free.
                        m_tskCurrent = default(TRun);
                        m_stState.State = TaskState.Status.Complete;
                    }
                    tskRun = null;
                    // Notify owner that the task has completed.
                    m_epOwner.Worker_SignalTaskComplete();
                }
                if( this.Thread_Required == false )
                    return;
                if ( intNextStart > 0 ) {
                    Thread_Wait( intNextStart );
                }
            }
        }
        /// <summary>
        /// Get the thread name.
        /// </summary>
        protected override string GetThreadName() {
            return "Wkr{" + m_intWorkerID.ToString() + "}"; 
        }
        #endregion
        #region Support Methods
        private static int GetNextWorkerID() {
            return System.Threading.Interlocked.Increment(ref s_intLastID) - 1;
        }
        #endregion
    }
}
