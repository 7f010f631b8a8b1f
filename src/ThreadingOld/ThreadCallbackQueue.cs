/*
 * A background thread that runs queued callbacks one at a time. PushCallback wraps a delegate and
 * its state in a _Callback_Entry and queues it through the base class. The base hands each entry
 * to OnRequest, which invokes it with bExiting false. On stop, OnStopping raises the thread's
 * priority and runs every entry still queued with bExiting true before the base stop logic. The
 * start, stop and status members forward to the base Thread_ members.
 */
using System;
using System.Threading;

namespace GalroRo.Interior.ThreadingOld
{
	//--------------------------------------------------------------------
    public class ThreadCallbackQueue : global::GalroRo.Interior.ThreadingOld.ThreadBackGround, IStartable, IStartableStatus
    {
		#region Construction

		//------------------------------------------------------------
		public ThreadCallbackQueue()
		{
		}

		//------------------------------------------------------------
		protected override void Dispose( bool bDisposing )
		{
			base.Dispose( bDisposing );

			if( bDisposing )
			{
			}
		}

		#endregion


		#region IStartable

		//------------------------------------------------------------
		public bool Start()
		{
			return Thread_Start();
		}

		//------------------------------------------------------------
		public void Stop()
		{
			Thread_Stop();
		}

		//------------------------------------------------------------
		public bool Restart()
		{
			return Thread_Restart();
		}

		#endregion

		#region IStartableStatus

		//------------------------------------------------------------
		public Status Status
		{
			get{ return( Thread_Status ); }
		}

		public Boolean Running
		{
			get{ return( Thread_Running ); }
			set{ Thread_Running = value; }
		}


		#endregion

        #region Public Methods

        //--------------------------------------------------------------------
        public void PushCallback( ThreadCallbackQueueDelegate tqcbMethod, Object objState )
        {
            // The delegate and its state travel together as one queued request object.
            Request_Push( new _Callback_Entry( tqcbMethod, objState ) );
        }

        //--------------------------------------------------------------------
        public Int32 CallbackCount()
        {
            return Request_Count();
        }

        #endregion

	    #region Protected Methods

		//------------------------------------------------------------
		protected override int OnRequest( object objRequest )
		{
		    _Callback_Entry ceCallback= (_Callback_Entry)objRequest;

		    // The callback runs on the queue's thread with bExiting false. There is no exception
		    // handling here, so an exception from the callback leaves OnRequest.
		    ceCallback.DoCallback( this, false );

			return 0;
		}

		//..........................................................
		protected override void OnStopping()
		{
		    // Raises the priority of the thread running the stop so the remaining entries drain
		    // sooner; the priority is not restored afterwards.
		    Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

		    // Entries still queued at stop are run with bExiting true, so a callback can tell a
		    // shutdown drain from normal work. base.OnStopping runs only after the queue is empty.
		    while( Request_Count() > 0 )
		    {
				_Callback_Entry ceCallback= (_Callback_Entry)Request_Pop();

				ceCallback.DoCallback( this, true );
		    }

			base.OnStopping();
		}

		#endregion Protected Methods

		#region Private - _Callback_Entry

		//----------------------------------------------------------------
		private class _Callback_Entry
		{
		    public _Callback_Entry( ThreadCallbackQueueDelegate bgcbMethod, Object objState )
		    {
			    this.bgcbMethod = bgcbMethod;
			    this.objState = objState;
		    }

		    public void DoCallback( ThreadCallbackQueue tqCaller, Boolean bExiting )
		    {
			    bgcbMethod( tqCaller, objState, bExiting );
		    }

		    ThreadCallbackQueueDelegate bgcbMethod;
		    Object objState;
	    }

		//--------------------------------------------------------------------
    	#endregion

    }; // class ThreadCallbackQueue

} // Namespace GalroRo.Interior.ThreadingOld
