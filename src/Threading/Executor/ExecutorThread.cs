using System;
using System.Threading;

namespace GalroRo.Interior.Threading.Executor
{
    public class ExecutorThread<TRun>: global::GalroRo.Interior.Threading.Executor.Executor<TRun> where TRun: ITask
    {
        #region Private Constructor

        private ExecutorThread( ITaskManager teOwner )
        {
            m_teOwner= teOwner;
        }

        #endregion Private Constructor

        #region Protected Properties

        public override ThreadPriority ThreadPriority
        {
            get{ return ((ThreadBase)m_teOwner).Thread_Priority; }
            set{ ((ThreadBase)m_teOwner).Thread_Priority= value; }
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
                    if( predTest( m_trCurrentTask ) )
                    {
                        try
                        {
                            m_trCurrentTask.Abandon();
                        }
                        catch( Exception exp )
                        {
                            m_teOwner.ReportError(exp);
                        }

                        return true;
                    }
                }
                return false;

            }
        }

        #endregion Public Methods

        #region Protected Methods

        internal static Executor<TRun> Create( ITaskManager teOwner )
        {
            return new ExecutorThread<TRun>(teOwner);
        }

        #endregion Protected Methods

        #region Internal Methods

        internal override Boolean CheckAvailable(Int32 intTasksQueued)
        {
            return true;
        }

        internal override bool ExecuteTask(TRun trNewTask)
        {
            ITask itsk= null;

            lock( m_objLock )
            {
                m_trCurrentTask = trNewTask;
                itsk = m_trCurrentTask;
            }

            try
            {
                itsk.Execute( m_teOwner, (ITaskExecutor)m_teOwner );
            }
            catch( Exception exp )
            {
                m_teOwner.ReportError(exp);
            }

            lock( m_objLock )
            {
                m_trCurrentTask = default(TRun);
            }

            return true;
        }

        internal override void AbandonActivity()
        {
            ITask itsk= null;

            lock( m_objLock )
            {
                itsk = m_trCurrentTask;
            }

            if( itsk != null )
            {
                try
                {
                    itsk.Abandon();
                }
                catch( Exception exp )
                {
                    m_teOwner.ReportError(exp);
                }
            }
        }

        #endregion Internal Methods

        #region Private Fields

        private ITaskManager m_teOwner;

        private object m_objLock= new object();
        private TRun m_trCurrentTask= default(TRun);

        #endregion Private Fields
    }
} // ExecutorThread
