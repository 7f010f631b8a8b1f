using System;
using System.Threading;  

namespace GalroRo.Interior.ThreadingOld
{
    #region ThreadCallbackPollDelegate
    /// <summary>
    /// Thread callback delegate that is called on a 
    /// periodic basis.
    /// </summary>
    public delegate TimeSpan ThreadCallbackPollDelegate(ThreadCallbackPoll tpCaller);
    #endregion

	//--------------------------------------------------------------------
    public class ThreadCallbackPoll : global::GalroRo.Interior.ThreadingOld.ThreadBackGround, IStartable, IStartableStatus
    {
		#region Construction

		//------------------------------------------------------------
		public ThreadCallbackPoll( ThreadCallbackPollDelegate tpcbMethod )
		{
			m_tpcbMethod = tpcbMethod;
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

	    #region Protected Methods

		//------------------------------------------------------------
		protected override int OnIdle()
		{
			// The delegate returns how long to wait before it is called again; the wait is kept
			// between zero and the longest an int allows, as the schedules do.
			return (int)Math.Max( 0, Math.Min( Int32.MaxValue, m_tpcbMethod( this ).TotalMilliseconds ) );
		}

		#endregion Protected Methods

		ThreadCallbackPollDelegate m_tpcbMethod;

    }; // class ThreadCallbackPoll

}
