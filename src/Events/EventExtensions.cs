/*
 * Raises a generic event only when it has subscribers; the synchronized form reads the handler
 * under a caller-given lock but invokes it after releasing that lock.
 */
using System;

namespace GalroRo.Interior.Events
{
	public static class EventExtensions
	{
		public static void Raise<T>( this EventHandler<T> handler, object sender, T args )
			where T : EventArgs
		{
			if( handler != null ) handler( sender, args );
		}

		public static void RaiseSync<T>( this EventHandler<T> handler, object objLock, object sender, T args )
			where T : EventArgs
		{
			EventHandler<T> ehToRaise;
			lock( objLock )
			{
				ehToRaise = handler;
				if( ehToRaise == null ) return;
			}
			ehToRaise.Invoke( sender, args );
		}
	}
}
