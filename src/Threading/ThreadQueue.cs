/*
 * Pairs a task queue with an executor under the ThreadBase worker; both are created with this
 * object as their owner, and the manager thread is named after the type with a -Man suffix.
 * Stopping drops queued tasks and abandons the executor's current work while the base class waits
 * for the worker. Task errors reported through ITaskManager are counted and passed to
 * OnThreadError.
 */
using System;
using GalroRo.Interior.Threading.Model;
using GalroRo.Interior.Collections;
using GalroRo.Interior.Threading.Executor;

namespace GalroRo.Interior.Threading
{
	public partial class ThreadQueue<TRun, TExe> : ThreadBase, ITaskManager, ITaskExecutor
		where TRun : ITask
		where TExe : Executor.Executor<TRun>
	{
		TaskQueue<TRun>		m_lstTasks = null;
		TExe				m_etExecutor = default(TExe);
		/// <summary>
		/// Marked volatile because TasksExecuted and TasksErrored read them without taking the
		/// lock.
		/// </summary>
		volatile int		m_intTasksExecuted = 0;
		volatile int		m_intTasksErrored = 0;

		public ThreadQueue() :
			base()
		{
			m_lstTasks = new TaskQueue<TRun>( this );
			// Only an exact ExecutorPool<TRun> match selects the pool; every other TExe gets an
			// ExecutorThread.
			if(typeof(TExe) == typeof(ExecutorPool<TRun>)) {
				m_etExecutor = (TExe)ExecutorPool<TRun>.Create(this);
			} else
				m_etExecutor = (TExe)ExecutorThread<TRun>.Create(this);
		}

		protected override void DisposeObject( bool bDisposing )
		{
			if( !Disposed )
			{
				if(bDisposing) {

				}
			}
			base.DisposeObject (bDisposing);
		}
		~ThreadQueue()
		{
			lock(SyncObject) {
				DisposeObject(false);
			}
		}

		public TExe Executor
		{
			get { return m_etExecutor; }
		}

		public virtual string Name
		{
			get { return GetThreadName(); }
		}

		public ThreadState.Status Status
		{
			get {
				return Thread_Status;
			}
		}

		public bool Stable
		{
			get {
				return Thread_Stable;
			}
		}

		public int TasksQueued
		{
			get {
				lock(SyncObject) {
					_CheckDisposed();
					return m_lstTasks.Count;
				}
			}
		}

		public int TasksExecuted
		{
			get { return m_intTasksExecuted; }
		}

		public int TasksErrored
		{
			get { return m_intTasksErrored; }
		}

		public void Start()
		{
			Thread_Start();
		}

		public bool IsRunning()
		{
			return Thread_Running;
		}

		public void Stop()
		{
			Thread_Stop();
		}

		protected virtual int OnIdle()
		{ return 5000; }

		/// <summary>
		/// Runs on the stopping caller with the lock released; tasks still in the queue are dropped
		/// rather than run.
		/// </summary>
		protected override void OnCallerStopping()
		{
			m_lstTasks.Clear();
			m_etExecutor.AbandonActivity();
			base.OnCallerStopping();
		}

		protected override string GetThreadName()
		{
			return GetType().Name + "-Man";
		}

		protected TaskQueue<TRun> Task_List
		{
			get { return m_lstTasks; }
		}

		/// <summary>
		/// Checks the queue first and then the executor, so a task is found whether or not it has
		/// been handed over yet.
		/// </summary>
		protected bool IsTaskInProcess( Predicate<TRun> predFind )
		{
			if(m_lstTasks.Contains(predFind)) return true;
			else if(m_etExecutor.HasTask(predFind)) return true;
			else return false;
		}

		/// <summary>
		/// Removes matching tasks from the queue and abandons matching ones already in the
		/// executor.
		/// </summary>
		protected void KillTask( Predicate<TRun> predFind )
		{
			m_lstTasks.RemoveAll( predFind );
			m_etExecutor.AbandonTask( predFind );
		}

		#region ITaskManager Members

		void ITaskManager.WakeManager()
		{
			Thread_Wake();
		}

		/// <summary>
		/// Counts the failure, then passes it to OnThreadError, which logs it unless overridden.
		/// </summary>
		void ITaskManager.ReportError(Exception expError)
		{
			m_intTasksErrored++;
			OnThreadError( expError );
		}

		#endregion

	} // class ThreadQueue
} // namespace GalroRo.Interior.Threading
