/*
 * Abstract executor for tasks of type TRun. Its public members let callers query or abandon tasks
 * and tune threads, and its internal members are used inside the assembly to check capacity, start
 * a task and abandon work.
 */
using System;
using System.Threading;

namespace GalroRo.Interior.Threading.Executor
{
	public abstract class Executor<TRun> where TRun: ITask
	{
		public abstract bool HasTask(Predicate<TRun> predTest);
		public abstract bool AbandonTask(Predicate<TRun> predTest);
		public abstract int AvailableThreads { get; }
		public abstract ThreadPriority ThreadPriority { get; set; }


		internal abstract bool CheckAvailable(int intTasksQueued);
		internal abstract bool ExecuteTask(TRun trNewTask);
		internal abstract void AbandonActivity();
	}
}
