/*
 * Holds one value behind a private lock and lets threads test it, change it, and block until it
 * equals or differs from a given value. Setting a different value wakes all waiters through
 * Monitor.PulseAll. Each wait also wakes itself at least every 100 ms to check again. Equality
 * uses Object.Equals throughout, so null values compare without throwing and reference types use
 * their own Equals.
 */
using System;
using System.Threading;

namespace GalroRo.Interior.Threading.Model
{
	public class SyncState<T>
	{
		/// <summary>
		/// Upper bound in milliseconds on one wait before the state is checked again.
		/// </summary>
		const int c_intBreathTime = 100;

		readonly Object		m_objLock = new Object();
		T					m_tState = default(T);

		public SyncState( T tInitial )
		{
			m_tState = tInitial;
		}

		public bool TestState( T tTest )
		{
			lock(m_objLock) {
				return Object.Equals(m_tState, tTest);
			}
		}

		/// <summary>
		/// An empty list returns false.
		/// </summary>
		public bool TestStateAny( params T[] atTest )
		{
			lock(m_objLock)
			{
				for(int intIndex = 0; intIndex < atTest.Length; intIndex++) {
					if(Object.Equals(m_tState, atTest[intIndex])) return true;
				}
				return false;
			}
		}

		public T State
		{
			get {
				lock(m_objLock) {
					return m_tState;
				}
			}
			set {
				lock(m_objLock) {
					// Assigning the current value again does not pulse, so waiters wake only on a
					// real change or their own timeout.
					if(!Object.Equals(m_tState, value)) {
						m_tState = value;
						Monitor.PulseAll(m_objLock);
					}
				}
			}
		}

		public void WaitForState( T tTest )
		{
			lock(m_objLock) {
				while(!Object.Equals(m_tState, tTest)) {
					// Monitor.Wait releases the lock while sleeping, which lets a setter take it
					// and change the state.
					Monitor.Wait(m_objLock, c_intBreathTime);
				}
			}
		}
		public void WaitForNotState( T tTest )
		{
			lock(m_objLock) {
				while(Object.Equals(m_tState, tTest)) {
					Monitor.Wait(m_objLock, c_intBreathTime);
				}
			}
		}

		public bool WaitForState( T tTest, TimeRemaining trTimeOut )
		{
			lock(m_objLock) {
				// Each wait is capped by the time left, so the loop ends once trTimeOut expires.
				while(!Object.Equals(m_tState, tTest) && !trTimeOut.Expired) {
					Monitor.Wait(m_objLock, Math.Min(c_intBreathTime, trTimeOut.MilliSecondsRemaining));
				}
				// The state is checked once more, so a change that lands right at the deadline
				// still counts as success.
				return Object.Equals(m_tState, tTest);
			}
		}
		public bool WaitForState( T tTest, int nTimeOut )
		{
			// The timer starts before the lock is taken, so time spent waiting for the lock counts
			// against nTimeOut.
			TimeRemaining trTimeOut = new TimeRemaining(nTimeOut);
			lock(m_objLock) {
				while(!Object.Equals(m_tState, tTest) && !trTimeOut.Expired) {
					Monitor.Wait(m_objLock, Math.Min(c_intBreathTime, trTimeOut.MilliSecondsRemaining));
				}
				return Object.Equals(m_tState, tTest);
			}
		}

		public bool WaitForNotState( T tTest, TimeRemaining trTimeOut )
		{
			lock(m_objLock) {
				while(Object.Equals(m_tState, tTest) && !trTimeOut.Expired) {
					Monitor.Wait(m_objLock, Math.Min(c_intBreathTime, trTimeOut.MilliSecondsRemaining));
				}
				// True as soon as the state holds any value other than tTest.
				return !Object.Equals(m_tState, tTest);
			}
		}
		public bool WaitForNotState( T tTest, int nTimeOut )
		{
			TimeRemaining trTimeOut = new TimeRemaining(nTimeOut);
			lock(m_objLock) {
				while(Object.Equals(m_tState, tTest) && !trTimeOut.Expired) {
					Monitor.Wait(m_objLock, Math.Min(c_intBreathTime, trTimeOut.MilliSecondsRemaining));
				}
				return !Object.Equals(m_tState, tTest);
			}
		}

	}  //class SyncState
} // namespace GalroRo.Interior.Threading.Model
