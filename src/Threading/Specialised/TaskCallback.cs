
namespace GalroRo.Interior.Threading.Specialised
{
	/// <summary>
	/// Provides a delegate-driven implementation for the <see cref="ITask"/>
	/// interface.
	/// </summary>
	public class TaskCallback : ITask
	{
		/// <summary>
		/// Shared with subclasses through SyncObject, so their own state changes serialise with the
		/// Running flag.
		/// </summary>
		private readonly object m_objLock = new object();
		private readonly TaskCallbackDelegate m_delStatusCallback = null;

		private bool m_bRunning = false;

		/// <summary>
		/// Initialises a new <see cref="TaskCallback"/>.
		/// </summary>
		/// <param name="delStatusCallback">The delegate
		/// to call when the work is to be executed.</param>
		protected TaskCallback(TaskCallbackDelegate delStatusCallback)
		{
			// Not checked for null; Execute invokes it directly and passes this instance as the
			// argument.
			m_delStatusCallback = delStatusCallback;
		}

		/// <summary>
		/// Gets whether the delegate is currently executing.
		/// </summary>
		public bool Running
		{
			get
			{
				lock (m_objLock)
				{
					return m_bRunning;
				}
			}
		}

		/// <summary>
		/// Gets the sync object used to control serial reads and writes.
		/// </summary>
		protected object SyncObject
		{
			get { return m_objLock; }
		}

		#region ITask Members

		/// <summary>
		/// Executes the delegate.
		/// </summary>
		/// <param name="tmManager">The task manager that is providing the context
		/// in which this is running.</param>
		/// <param name="teExecutor">The task executor that called the method.</param>
		void ITask.Execute( ITaskManager tmManager, ITaskExecutor teExecutor )
		{
			// The finally block clears the flag even when the delegate throws, so Running never
			// stays true after a failed run.
			try
			{
				lock (m_objLock) m_bRunning = true;

				m_delStatusCallback( this );
			}
			finally
			{
				lock (m_objLock) m_bRunning = false;
			}
		}

		/// <summary>
		/// Gets whether the task is currently executing or just queued.
		/// </summary>
		/// <returns>True if the task is currently executing; false otherwise.</returns>
		bool ITask.IsExecuting()
		{
			return m_bRunning;
		}

		/// <summary>
		/// Abandons any active jobs associated to this request.
		/// </summary>
		void ITask.Abandon()
		{
			// Only clears the flag; a delegate that is already running continues to completion.
			lock (m_objLock)
			{
				m_bRunning = false;
			}
		}
		#endregion ITask Members
	}
}
