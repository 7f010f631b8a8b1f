using System;

namespace GalroRo.Interior.Threading.Model
{
	/// <summary>
	/// Interface to allow public and implicit access to thread execution plans.
	/// </summary>
    public interface ISchedule
    {
		/// <summary>
		/// Determines if the time defined by the schedule has arrived and if
		/// the task should be allowed to execute now
		/// </summary>
		/// <returns>True if the the scheduled time has arrived</returns>
        bool IsRunable();
		/// <summary>
		/// Returns the time until the next planned execution of the task
		/// </summary>
		/// <param name="dtAnchor">The time to measure from, usually the task's last start</param>
		/// <returns>Milliseconds from now until the next run</returns>
        int TimeUntilNextRun( DateTime dtAnchor );
    }
}
