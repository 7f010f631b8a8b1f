using System;

namespace GalroRo.Interior.Threading
{
	/// <summary>
	/// A task manager that any thread class that inherits the IThreadTask type can call back to
	/// on various events that may occur inside the thread.
	/// </summary>
	/// <remarks>
	/// Classes that inherit the ITaskManager are looking to recieve callbacks reporting on the various 
	/// events that occur within a task that is initiated in their Execute method.
	/// One of the callbacks is the WakeManager method, which will be called when the process is complete and
	/// will signify to the inheriting class that control is back to it.
	/// 
	/// But when are these events triggered?
	/// Well first, the Execute method is always called from a seperate thread which will begin work.  At any 
	/// point if an call to any member in the ITaskManager in this class, the thread switches back to the
	/// inheriting class on the original thread and blocks until the callback in the inheriting class
	/// returns complete.  No progress is ever reported if the inheriting class doesn't have an ITaskManager
	/// assigned to it using this class isn't the TaskManager type.
	/// </remarks>
	public interface ITaskManager
	{
		/// <summary>
		/// Returns access to the internal thread back to the TaskManager implementation
		/// </summary>
		void WakeManager();

		/// <summary>
		/// Provides a way report to the manager of a exception the thread that was generated
		/// </summary>
		void ReportError( Exception expError );
	}
}
