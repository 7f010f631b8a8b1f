/*
 * Holds two statuses under one lock: the required state set by controllers and the state the
 * thread reports. Callers can test them and wait for them to change. Each setter pulses all
 * waiters only when the value actually changes. Waits sleep in slices of at most 100 ms, so they
 * also recheck without a pulse. Both statuses start at Stopped.
 */
using System;
using System.Threading;

namespace GalroRo.Interior.ThreadingOld
{
	//--------------------------------------------------------------------
	internal class ThreadControl
	{
		public ThreadControl()
		{
		}

		//------------------------------------------------------------
		public bool IsRunning()
		{
			lock( m_objLock )
			{
				// Running means Started or OnHold is required and the thread reports Started.
				return( ( m_stsRequired == Status.Started || m_stsRequired == Status.OnHold ) && m_stsThread == Status.Started );
			}
		}

		public bool TestRequiredState(Status stsTest)
		{
			lock( m_objLock )
			{
				return( m_stsRequired == stsTest );
			}
		}

		public bool TestState(Status stsTest)
		{
			lock( m_objLock )
			{
				// True only when both the required and the reported state equal stsTest.
				return( m_stsRequired == stsTest && m_stsThread == stsTest );
			}
		}

		//------------------------------------------------------------
		public Status RequiredState
		{
			//..........................................................
			get
			{
				lock( m_objLock )
				{
					return( m_stsRequired );
				}
			}

			//..........................................................
			set
			{
				lock( m_objLock )
				{
					// Waiters are pulsed only on a real change, so setting the same value wakes no
					// one.
					if( m_stsRequired != value )
					{
						m_stsRequired = value;
						Monitor.PulseAll( m_objLock );
					}
				}
			}
		}

		//------------------------------------------------------------
		public Status ThreadState
		{
			//..........................................................
			get
			{
				lock( m_objLock )
				{
					return( m_stsThread );
				}
			}

			//..........................................................
			set
			{
				lock( m_objLock )
				{
					if( m_stsThread != value )
					{
						m_stsThread = value;
						Monitor.PulseAll( m_objLock );
					}
				}
			}
		}

		//------------------------------------------------------------
		public void WaitForNotRequiredState( Status stsCheck )
		{
			lock( m_objLock )
			{  
				while( stsCheck == m_stsRequired )//state for loop condition
				{
					// Waits with no time limit, rechecking at least every 100 ms.
					Monitor.Wait( m_objLock, 100 );
				}
			}
		}

		//..........................................................
		public bool WaitForNotRequiredState( Status stsCheck, Int32 nTimeOut )
		{
			// The deadline is in milliseconds of local time; for example, a timeout of 250 gives
			// waits of 100, 100 and 50 ms.
			Int64 nExitTick= DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond + nTimeOut;
			Int64 nLeftToWait;

			lock( m_objLock )
			{  
				nLeftToWait= nExitTick - DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				while( stsCheck == m_stsRequired && nLeftToWait > 0 )//state for loop condition
				{
					Monitor.Wait( m_objLock, Math.Min( 100, (Int32)nLeftToWait ) );

					nLeftToWait= nExitTick - DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				}

				// Returns true when the required state moved away from stsCheck and false on
				// timeout. A timeout of zero or less only checks once.
				return( stsCheck != m_stsRequired );
			}
		}

		//------------------------------------------------------------
		public bool WaitForSyncState( Int32 nTimeOut )
		{
			Int64 nExitTick= DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond + nTimeOut;
			Int64 nLeftToWait;
			Status stsCurrent; 

			lock( m_objLock )
			{
				// Snapshot of the required state at entry, used to detect a change while waiting.
				stsCurrent = m_stsRequired;
				nLeftToWait= nExitTick - DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				while( m_stsThread != m_stsRequired && nLeftToWait > 0 )//state for loop condition
				{
					Monitor.Wait( m_objLock, Math.Min( 100, (Int32)nLeftToWait ) );

					// If the required state changes during the wait, this throws instead of
					// continuing. A state already in sync at entry returns true without waiting.
					if( stsCurrent != m_stsRequired )
						throw new RequiredStateChangedException();

					nLeftToWait= nExitTick - DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				}

				// True when the thread caught up with the required state, false when the time ran
				// out.
				return( m_stsThread == m_stsRequired );
			}
		}

		//------------------------------------------------------------
		private object m_objLock= new object();

		private Status m_stsRequired= Status.Stopped;
		private Status m_stsThread= Status.Stopped;
	}
}
