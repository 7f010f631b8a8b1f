namespace GalroRo.Interior.Threading
{
	public partial class ThreadQueue<TRun, TExe>
	{
		/// <summary>
		/// Hands queued tasks to the executor while it has room, then waits for a wake or the
		/// idle interval.
		/// </summary>
		protected override void OnRun()
		{
			while( Thread_Required )
			{
				while( Thread_Required && m_etExecutor.CheckAvailable( m_lstTasks.Count ) )
				{
					TRun trTask = m_lstTasks.Pop();
					if( trTask == null ) break;

					// A refused task goes back to the front of the queue for the next cycle.
					if( !m_etExecutor.ExecuteTask( trTask ) )
					{
						m_lstTasks.UnPop( trTask );
						break;
					}
					m_intTasksExecuted++;
				}

				if( Thread_Required ) Thread_Wait( OnIdle() );
			}
		}
	} // class ThreadQueue
} // namespace GalroRo.Interior.Threading
