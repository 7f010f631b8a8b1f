using System;

namespace GalroRo.Interior.Threading.Managment
{
	/// <summary>
	/// The task status enumeration
	/// </summary>
	public enum TaskStatus : int
	{
		/// <summary>
		/// Task is queued for execution
		/// </summary>
		Queued = 0,

		/// <summary>
		/// Task is currently executing
		/// </summary>
		Executing,

		/// <summary>
		/// Task has been abandoned recently
		/// </summary>
		Abandoned,

		/// <summary>
		/// Task has experienced an error recently
		/// </summary>
		Error,

		/// <summary>
		/// Task has completed normally
		/// </summary>
		Complete
	}

    /// <summary>
    /// Interface for a task that will be monitored
    /// </summary>
    public interface IMonitored
    {
        /// <summary>
        /// The name of this task that will be monitored
        /// </summary>
        string Name { get; }
    
        /// <summary>
        /// The state of the task being monitored
        /// </summary>
        TaskStatus Status { get; }
    
        /// <summary>
        /// The current position of the progress bar if any
        /// </summary>
        int TaskPosition { get; }

        /// <summary>
        /// The size of the progress bar if any
        /// </summary>
        int TaskSize { get; }
    
        /// <summary>
        /// The message from the monitored task
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Any error relating to what ever the monitored task
        /// is doing at that time
        /// </summary>
        Exception Error { get; }

        /// <summary>
        /// The last time any events considered by the monitored
        /// class as an event was called in this thread
        /// </summary>
        DateTime LastChange { get; }

		/// <summary>
		/// Determines if the monitored task is executing.
		/// Use when call UpdateProgress to determine state of the task
		/// </summary>
		/// <returns></returns>
		bool IsExecuting();
		/// <summary>
		/// Allow the monitored task to be abandoned, should be considered a low level shutdown state
		/// </summary>
		void Abandon();
	}
}
