/*
 * Exposes a BaseMonitored object through IMonitor by passing each call unchanged to the target
 * given at construction. The constructor is internal, so only this assembly creates proxies.
 * IsExecuting is virtual, so a subclass may answer it another way, while progress, error and
 * abandon calls go straight to the target.
 */
using System;
using GalroRo.Interior.Threading;

namespace GalroRo.Interior.Threading.Managment {
	public class MonitorProxy : IMonitor
	{
		/// <summary>
		/// Never reassigned after construction; a null target makes every forwarded call throw
		/// NullReferenceException.
		/// </summary>
		BaseMonitored	_bmTarget;

		internal MonitorProxy( BaseMonitored bmTarget )
		{
			_bmTarget = bmTarget;
		}

		public virtual bool IsExecuting()
		{
			return _bmTarget.IsExecuting();
		}

		public void UpdateProgress( string strMessage )
		{
			_bmTarget.UpdateProgress( strMessage );
		}
		public void UpdateProgress( string strMessage, int intTaskPosition, int intTaskSize )
		{
			_bmTarget.UpdateProgress( strMessage, intTaskPosition, intTaskSize );
		}
		public void UpdateProgress( int intTaskPosition, int intTaskSize )
		{
			_bmTarget.UpdateProgress( intTaskPosition, intTaskSize );
		}
		public void UpdateProgress( string strMessage, int intTaskPosition )
		{
			_bmTarget.UpdateProgress( strMessage, intTaskPosition );
		}

		public void UpdateError( Exception expError )
		{
			_bmTarget.UpdateError( expError );
		}

		public void Abandon()
		{
			_bmTarget.Abandon();
		}
		public void Abandon( Exception expError )
		{
			_bmTarget.Abandon( expError );
		}
	} // class MonitorProxy
} // namespace GalroRo.Interior.Threading.Managment
