namespace GalroRo.Interior.Threading
{
	/// <summary>
	/// Class interface contract to geti access to the task running member of a specified class
	/// </summary>
	public interface ITaskExecutor
	{
		/// <summary>
		/// Determines if the class is running a task
		/// </summary>
		/// <returns>True if running</returns>
		bool IsRunning();
	}
}
