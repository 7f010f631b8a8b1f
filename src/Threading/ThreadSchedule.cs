namespace GalroRo.Interior.Threading {
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Threading.Model;
    using Threading.Executor;
    using Threading.Specialised;
    /// <summary>
    /// Schedules timed tasks on its own thread and hands them to an executor of type TExe, chosen
    /// once when the schedule is constructed.
    /// </summary>
    public class ThreadSchedule<TRun, TExe> : ThreadBase, ITaskExecutor, ITaskManager where TRun : ITask where TExe : Executor<TRun> {
        #region Fields
        private AgendaItemCollection<TRun> m_sicTasks = null;
        private TExe m_etExecutor = default(TExe);
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ThreadSchedule() {
            // The collection is given this schedule as its task manager, so one schedule owns
            // exactly one agenda.
            m_sicTasks = new AgendaItemCollection<TRun>( this );
            // Any TExe derived from ExecutorPool gets a pool; every other type falls back to
            // ExecutorThread. If TExe is neither, the cast throws InvalidCastException here in the
            // constructor.
            if ( typeof( ExecutorPool<TRun> ).IsAssignableFrom( typeof( TExe ) ) ) {
                m_etExecutor = ( TExe ) ExecutorPool<TRun>.Create( this );
            } else {
                m_etExecutor = ( TExe ) ExecutorThread<TRun>.Create( this );
            }
        }
        #endregion
        #region Destructor
        /// <summary>
        /// Releases the resources used by the ThreadSchedule object.
        /// </summary>
        ~ThreadSchedule() {
            // The finalizer takes the same sync object as the running code so that disposal cannot
            // interleave with a thread state change.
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
            base.DisposeObject( bDisposing );
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the thread executor in use by this schedule.
        /// </summary>
        public TExe Executor {
            get {
                return m_etExecutor;
            }
        }
        /// <summary>
        /// The name used to identify the thread
        /// (Used in diagnostics).
        /// </summary>
        public virtual string Name {
            get {
                return this.GetThreadName();
            }
        }
        /// <summary>
        /// Get the status of the thread.
        /// </summary>
        public ThreadState.Status Status {
            get {
                return this.Thread_Status;
            }
        }
        /// <summary>
        /// Indicates if Status is stable.
        /// </summary>
        /// <remarks>
        /// Stable means that the thread IS either Running or has
        /// defiantly failed to run.
        /// </remarks>
        public bool Stable {
            get {
                return this.Thread_Stable;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Start the thread scheduler.
        /// </summary>
        public void Start() {
            this.Thread_Start();
        }
        /// <summary>
        /// Indicates if the thread scheduler is running.
        /// </summary>
        public bool IsRunning() {
            return this.Thread_Running;
        }
        /// <summary>
        /// Stop the thread scheduler.
        /// </summary>
        public void Stop() {
            this.Thread_Stop();
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Abandons tasks past their run time, starts the due ones the executor has room for,
        /// then waits until the next item is due or a wake arrives.
        /// </summary>
        protected override void OnRun() {
            while ( this.Thread_Required ) {
                int intWait = Timeout.Infinite;
                for ( int intIndex = 0; intIndex < m_sicTasks.Count && this.Thread_Required; intIndex++ ) {
                    AgendaItem<TRun> aiItem = m_sicTasks[ intIndex ];
                    int intDue;
                    if ( aiItem.Task.IsExecuting() ) {
                        intDue = aiItem.TimeUntilEnd();
                        if ( intDue <= 0 ) {
                            m_etExecutor.AbandonTask( delegate( TRun tTest ) { return Object.Equals( tTest, aiItem.Task ); } );
                            continue;
                        }
                    } else if ( aiItem.Adjenda.IsRunable() ) {
                        intDue = aiItem.Adjenda.TimeUntilNextRun( aiItem.LastStart );
                        if ( intDue <= 0 ) {
                            // A busy executor wakes this thread when a task completes.
                            if ( !m_etExecutor.CheckAvailable( m_sicTasks.CountIminentTasks( 0 ) ) ) continue;
                            aiItem.StampLastStart();
                            m_etExecutor.ExecuteTask( aiItem.Task );
                            intDue = aiItem.Adjenda.TimeUntilNextRun( aiItem.LastStart );
                        }
                    } else {
                        continue;
                    }
                    if ( intWait == Timeout.Infinite || intDue < intWait ) {
                        intWait = Math.Max( 0, intDue );
                    }
                }
                if ( this.Thread_Required ) {
                    this.Thread_Wait( intWait );
                }
            }
        }
        protected override void OnThreadStopped( bool bIntended ) {
            // The agenda is emptied whenever the thread stops, whether intended or not, so a
            // restart begins with no tasks.
            m_sicTasks.Clear();
            base.OnThreadStopped( bIntended );
        }
        protected override void OnCallerStopping() {
            // Running tasks are abandoned before the base stop logic runs, so workers are asked to
            // quit while the manager is still alive to receive their reports.
            m_etExecutor.AbandonActivity();
            base.OnCallerStopping();
        }
        #endregion
        #region Protected Methods
        protected override string GetThreadName() {
            return this.GetType().Name + "-Man";
        }
        protected AgendaItemCollection<TRun> Task_List {
            get {
                return m_sicTasks;
            }
        }
        #endregion
        #region ITaskManager Members
        /// <summary>
        /// Workers call this when a task completes, so the manager thread re-evaluates the agenda
        /// without waiting for its timeout.
        /// </summary>
        void ITaskManager.WakeManager() {
            this.Thread_Wake();
        }
        void ITaskManager.ReportError( Exception expError ) {
            this.OnThreadError(expError);
        }
        #endregion
    }
}
