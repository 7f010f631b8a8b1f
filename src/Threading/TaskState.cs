/*
 * Holds a task's status as one of Queued, Processing or Complete, starting at Queued, and callers
 * can wait on changes through the base class.
 */
using GalroRo.Interior.Threading.Model;

namespace GalroRo.Interior.Threading {
	public class TaskState : SyncState<TaskState.Status>
	{
		public enum Status {
			Queued,
			Processing,
			Complete
		}

		public TaskState() :
			base(Status.Queued)
		{ }

		public bool IsProcessing()
		{
			return TestState(Status.Processing);
		}
	} // class TaskState
} // namespace GalroRo.Interior.Threading
