using System;

namespace GalroRo.Interior.Threading.Managment
{
	/// <summary>
	/// Manager interface to allow the monitored ThreadTask to communicate with its manager
	/// </summary>
	public interface IMonitor
	{
		/// <summary>
		/// Checks that manager has not abandoned this thread
		/// </summary>
		/// <returns>True if thread is still running</returns>
		bool IsExecuting();
		/// <summary>
		/// Called to update the progress message of the thread
		/// </summary>
		/// <param name="strMessage">Message to update with</param>
		void UpdateProgress( string strMessage );
		/// <summary>
		/// Called to update the progress message and bar positioning of the thread
		/// </summary>
		/// <param name="strMessage">Message to update with</param>
		/// <param name="intTaskPosition">Set the progress bars current position</param>
		void UpdateProgress( string strMessage, int intTaskPosition );
		/// <summary>
		/// Called to update the progress message, bar postioning and bar size of the thread
		/// </summary>
		/// <param name="strMessage">Message to update with</param>
		/// <param name="intTaskPosition">Set the progress bars current position</param>
		/// <param name="intTaskSize">Set the progress bars size</param>
		void UpdateProgress( string strMessage, int intTaskPosition, int intTaskSize );
		/// <summary>
		/// Called to update the progress bars position and size of the thread
		/// </summary>
		/// <param name="intTaskPosition">Set the progress bars current position</param>
		/// <param name="intTaskSize">Set the progress bars size</param>
		void UpdateProgress( int intTaskPosition, int intTaskSize );
		/// <summary>
		/// Called to update thread with an exception state
		/// </summary>
		/// <param name="expError">Exception causing problem</param>
		void UpdateError( Exception expError );
		/// <summary>
		/// Called to abandon the thread, and set it's state to abandoned
		/// </summary>
		void Abandon();
		/// <summary>
		/// Called to abandon the thread, and set it's state to error
		/// </summary>
		/// <param name="expError">Exception causing state to change to error state</param>
		void Abandon( Exception expError );
	}
}
