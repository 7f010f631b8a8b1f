using System;

namespace GalroRo.Interior.Threading.Managment
{
	/// <summary>
	/// MonitorInline implements the base functionality of a Monitored object. It acts
	/// as template for MonitoredForked and other threaded objects.
	/// </summary>
	public class MonitorInline : BaseMonitored, IMonitor
	{
		public MonitorInline()
		{
			// Since we're inline, the process starts immediantly
			SetStatus(TaskStatus.Executing);
		}


		/// <summary>
		/// Explicit interface members forward to the inherited implementations so IMonitor callers
		/// reach the same state.
		/// </summary>
		bool IMonitor.IsExecuting() { return base.IsExecuting(); }
		void IMonitor.UpdateProgress(string strMessage) { UpdateProgress(strMessage); }
		void IMonitor.UpdateProgress(string strMessage, int intTaskPosition, int intTaskSize) { UpdateProgress(strMessage, intTaskPosition, intTaskSize); }
		void IMonitor.UpdateProgress(int intTaskPosition, int intTaskSize) { UpdateProgress(intTaskPosition, intTaskSize); }
		void IMonitor.UpdateProgress(String strMessage, int intTaskPosition) { UpdateProgress(strMessage, intTaskPosition); }
		void IMonitor.UpdateError(Exception expError) { UpdateError(expError); }
		void IMonitor.Abandon() { Abandon(); }
		void IMonitor.Abandon(Exception expError) { Abandon(expError); }
	}
}
