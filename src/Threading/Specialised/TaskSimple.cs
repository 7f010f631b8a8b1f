namespace GalroRo.Interior.Threading.Specialised {
    using System;
    /// <summary>
    /// A base implementation of <see cref="ITask"/>.
    /// </summary>
    public abstract class TaskSimple : ITask {
        #region Fields
        private object m_objLock = new object();
        private Boolean m_bRunning = false;
        private Exception m_expError = null;
        #endregion
        #region Constructors
        protected TaskSimple() {
        }
        #endregion
        #region Abstract Method Implementation
        public abstract void Execute( ITaskManager tmManager, ITaskExecutor teExecutor );
        #endregion
        #region Properties
        /// <summary>
        /// Set and get running state of the task.
        /// </summary>
        public bool Running {
            get {
                lock( m_objLock ) {
                    return m_bRunning;
                }
            }
            protected set {
                lock( m_objLock ) {
                    m_bRunning = value;
                }
            }
        }
        /// <summary>
        /// Returns the first error that occurred.
        /// </summary>
        public Exception Error {
            get {
                lock( m_objLock ) {
                    return m_expError;
                }
            }
        }
        /// <summary>
        /// Gets the sync object to be used for synchronising Property settors when overriding
        /// this class.
        /// </summary>
        /// <remarks>
        /// Use this to prevent deadlocks.  DO NOT USE <see cref="UpdateComplete()"/>
        /// or <see cref="Running"/> while holding it.
        /// </remarks>
        protected object SyncObject {
            get {
                return m_objLock;
            }
        }
        #endregion
        #region ITask Members
        /// <summary>
        /// @see ITask.IsExecuting
        /// </summary>
        bool ITask.IsExecuting() {
            lock( m_objLock ) {
                return m_bRunning;
            }
        }
        /// <summary>
        /// @see ITask.Abandon
        /// </summary>
        public virtual void Abandon() {
            // The base version only clears the running flag. Overrides must make Execute return,
            // or the worker stays busy.
            Running = false;
        }
        /// <summary>
        /// Set the state to running.
        /// </summary>
        public void UpdateStarted() {
            lock( m_objLock ) {
                m_bRunning = true;
            }
        }
        /// <summary>
        /// Set the state to complete.
        /// </summary>
        public void UpdateComplete() {
            lock( m_objLock ) {
                m_bRunning = false;
            }
        }
        /// <summary>
        /// Set the state to complete.
        /// </summary>
        public void UpdateComplete( Exception expError ) {
            lock( m_objLock ) {
                m_bRunning = false;
                // Only the first error is kept; later errors still clear the running flag but are
                // discarded.
                if ( m_expError == null ) {
                    m_expError = expError;
                }
            }
        }
        #endregion
    }
}
