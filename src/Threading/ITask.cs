namespace GalroRo.Interior.Threading
{
	/// <summary>
	/// Task that will be executed on a <see cref="ITaskExecutor"/> contained within
	/// an <see cref="ITaskManager"/>
	/// </summary>
	public interface ITask
	{
		/// <summary>
		/// Method called when task is executed
		/// </summary>
		void Execute( ITaskManager tmManager, ITaskExecutor teExecutor );
		/// <summary>
		/// Determines if the task is still running
		/// </summary>
		bool IsExecuting();
		/// <summary>
		/// Method called to abondon the task while executing
		/// </summary>
		void Abandon();
	}
}
