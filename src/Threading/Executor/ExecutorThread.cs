/*
 * Runs tasks one at a time on whichever thread calls ExecuteTask. The running task is kept under a
 * lock so other threads can test or abandon it. The owner passed to Create must also be a
 * ThreadBase for the priority property, and an ITaskExecutor, because it is passed to each task's
 * Execute. Exceptions from tasks go to the owner's ReportError. The executor reports no spare
 * threads but always accepts work.
 */
using System;
using System.Threading;

namespace GalroRo.Interior.Threading.Executor
{
    public class ExecutorThread<TRun>: global::GalroRo.Interior.Threading.Executor.Executor<TRun> where TRun: ITask
    {
        #region Private Constructor

        private ExecutorThread( ITaskManager tmOwner )
        {
            m_tmOwner= tmOwner;
        }

        #endregion Private Constructor

        #region Protected Properties

        public override ThreadPriority ThreadPriority
        {
            // Priority is read from and written to the owner. The cast throws InvalidCastException
            // when the owner is not a ThreadBase.
            get{ return ((ThreadBase)m_tmOwner).Thread_Priority; }
            set{ ((ThreadBase)m_tmOwner).Thread_Priority= value; }
        }

        #endregion Protected Properties

        public TRun CurrentTask
        {
            get
            {
                lock( m_objLock )
                {
                    return m_trCurrentTask;
                }
            }
        }

        #region Public Properties

        public override int AvailableThreads
        {
            get{ return 0; }
        }

        #endregion Public Properties

        #region Public Methods

        public override bool HasTask( Predicate<TRun> predTest )
        {
            lock( m_objLock )
            {
                // Returns false when no task is running; the predicate runs while the lock is
                // held.
                if( m_trCurrentTask != null )
                {
                    return predTest( m_trCurrentTask );
                }

                return false;
            }
        }

        public override bool AbandonTask( Predicate<TRun> predTest )
        {
            lock( m_objLock )
            {
                if( m_trCurrentTask != null )
                {
                    // Abandon runs while the lock is held. If Abandon throws, the error is
                    // reported and true is still returned.
                    if( predTest( m_trCurrentTask ) )
                    {
                        try
                        {
                            m_trCurrentTask.Abandon();
                        }
                        catch( Exception exp )
                        {
                            m_tmOwner.ReportError(exp);
                        }

                        return true;
                    }
                }
                return false;

            }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// The constructor is private, so this method is the only way to build one.
        /// </summary>
        internal static Executor<TRun> Create( ITaskManager tmOwner )
        {
            return new ExecutorThread<TRun>(tmOwner);
        }

        #endregion Protected Methods

        #region Internal Methods

        internal override Boolean CheckAvailable(Int32 intTasksQueued)
        {
            return true;
        }

        internal override bool ExecuteTask(TRun trNewTask)
        {
            ITask tskRun= null;

            lock( m_objLock )
            {
                // The task is stored under the lock but run outside it, so HasTask, AbandonTask
                // and AbandonActivity can reach it while it executes.
                m_trCurrentTask = trNewTask;
                tskRun = m_trCurrentTask;
            }

            try
            {
                tskRun.Execute( m_tmOwner, (ITaskExecutor)m_tmOwner );
            }
            catch( Exception exp )
            {
                m_tmOwner.ReportError(exp);
            }

            lock( m_objLock )
            {
                // Cleared even when Execute throws, because the catch above handles the exception.
                m_trCurrentTask = default(TRun);
            }

            return true;
        }

        internal override void AbandonActivity()
        {
            ITask tskRun= null;

            lock( m_objLock )
            {
                // Read under the lock but abandoned outside it, so the task may already have
                // finished when Abandon is called.
                tskRun = m_trCurrentTask;
            }

            if( tskRun != null )
            {
                try
                {
                    tskRun.Abandon();
                }
                catch( Exception exp )
                {
                    m_tmOwner.ReportError(exp);
                }
            }
        }

        #endregion Internal Methods

        #region Private Fields

        private ITaskManager m_tmOwner;

        private object m_objLock= new object();
        private TRun m_trCurrentTask= default(TRun);

        #endregion Private Fields
    }
} // ExecutorThread
