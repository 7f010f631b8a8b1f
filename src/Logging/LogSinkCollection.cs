/*
 * Keeps the set of log sinks that messages fan out to, and guards the list and every write with
 * one lock, so adds, removes and writes happen one at a time. Each added sink is hooked to its
 * Disposing event, so a sink disposed elsewhere drops out of the list. Writes skip everything for
 * MessageType.None. Otherwise each sink is asked through MatchMask which of the requested types it
 * takes, and gets its own extra info built from the caller's.
 */
using System;
using System.Collections.Generic;

namespace GalroRo.Interior.Logging {
	public class LogSinkCollection
	{
		readonly object									_objLock = new object();
		readonly List<LogSink>	_lstSinks = new List<LogSink>();

		public void Add( LogSink lsNew )
		{
			lock( _objLock )
			{
				lsNew.Disposing += new EventHandler(LogSink_Disposing);
				_lstSinks.Add(lsNew);
			}
		}

		public void Remove( LogSink lsDelete, bool bClose )
		{
			lock( _objLock )
			{
				// A sink that is not in the list is ignored and is not disposed, even when bClose
				// is true.
				if( _lstSinks.Contains(lsDelete)) {
					lsDelete.Disposing -= new EventHandler(LogSink_Disposing);
					_lstSinks.Remove(lsDelete);
					if(bClose) ((IDisposable)lsDelete).Dispose();
				}
			}
		}

		public void Clear( bool bClose )
		{
			lock( _objLock ) {
				if( bClose ) {
					foreach( LogSink ls in _lstSinks ) {
						// Unsubscribing first stops LogSink_Disposing from removing items while
						// this foreach enumerates the list; the lock is reentrant on the same
						// thread, so it would not hold that handler back.
						ls.Disposing -= new EventHandler(LogSink_Disposing);
						((IDisposable)ls).Dispose();
					}
				}
				_lstSinks.Clear();
			}
		}

		internal void Write( MessageBuilder mbMessage, MessageType mtOut )
		{
			// None still clears the builder, so the caller's buffer is emptied even when nothing
			// is written.
			if(mtOut == MessageType.None) { mbMessage.Clear(); return; }

			lock( _objLock ) {
				AdditionalInfo aiCallerInfo = mbMessage.ExtraInfo;
				for(int ixSink = 0; ixSink < _lstSinks.Count; ixSink++) {
					LogSink ls = _lstSinks[ixSink];
					// MatchMask gives the part of mtOut this sink accepts; None means the sink
					// skips the message.
					MessageType mtMatch = ls.MatchMask(mtOut);
					if(mtMatch != MessageType.None) {
						// Each sink gets its own info derived from the caller's, as in the string
						// overload; the caller's is put back after the last sink.
						mbMessage.ExtraInfo = ls.MakeExtraInfo(aiCallerInfo);
						ls.WriteMessage(mbMessage, mtMatch);
					}
				} // while(ixSink...
				mbMessage.ExtraInfo = aiCallerInfo;

				// One built message is shared by all matching sinks and is emptied only after the
				// last one has written it.
				mbMessage.Clear();
			} // lock(...
		} // void Write(MessageBuilder mbMessage, MessageType mtOut)

		internal void Write( string strMessage, string strCategory, AdditionalInfo aiExtraInfo, MessageType mtOut )
		{
			if(mtOut == MessageType.None) return;

			lock( _objLock ) {
				for(int ixSink = 0; ixSink < _lstSinks.Count; ixSink++) {
					LogSink ls = _lstSinks[ixSink];
					MessageType mtMatch = ls.MatchMask(mtOut);
					if(mtMatch != MessageType.None) {
						AdditionalInfo aiSinkInfo = ls.MakeExtraInfo(aiExtraInfo);
						ls.WriteMessage(strMessage, strCategory, mtMatch, aiSinkInfo);
					}
				} // while(ixSink...
			} // lock(...
		}  // void Write(string strMessage, string strCategory, AdditionalInfo aiExtraInfo, MessageType mtOut)

		/// <summary>
		/// Takes the same lock as Write, so a sink disposed on another thread waits until any write
		/// in progress finishes.
		/// </summary>
		void LogSink_Disposing(object sender, EventArgs e)
		{
			lock( _objLock ) {
				_lstSinks.Remove( (LogSink)sender );
			}
		}
	}  // class LogSinkCollection
} // namespace GalroRo.Interior.Logging
