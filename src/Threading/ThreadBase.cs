/*
 * Runs a subclass's OnRun body on one dedicated worker thread, while start, stop, restart, wake
 * and dispose calls from other threads share one lock object. The starting and stopping callers
 * release that lock while they wait on a separate ThreadState, so the worker can still take it to
 * reset itself. The worker records the first error, calls the subclass hooks around OnRun, and on
 * exit clears its reference and marks itself Stopped. Errors seen during start or stop reach the
 * caller wrapped in DelayedThreadException.
 */
using System;
using System.Threading;
using GalroRo.Interior.Logging;

namespace GalroRo.Interior.Threading
{
	public abstract class ThreadBase : IDisposable
	{
		bool						m_bDisposed = false;
		Object					m_objLock = new Object();
		ThreadPriority			m_tpPriority = ThreadPriority.BelowNormal;
		bool						m_bBackground = true;
		Thread					m_thrWorker = null;
		/// <summary>
		/// Only the first error is kept; the ThreadError setter ignores later ones until
		/// _StartThread clears the field.
		/// </summary>
		Exception				m_expThreadError = null;
		ThreadState				m_tsState = new ThreadState();
		/// <summary>
		/// Remembers a Thread_Wake that came while the worker was not waiting, so the next
		/// Thread_Wait returns at once instead of missing it.
		/// </summary>
		bool						m_bWakePending = false;
		ActivityTrack			m_atLastAction = new ActivityTrack();
		/// <summary>
		/// Milliseconds Stop waits for a clean exit before aborting the worker; -1 means it never
		/// aborts.
		/// </summary>
		int						m_intExitAbortTime = -1;
		/// <summary>
		/// Milliseconds a caller waits for the worker to leave Starting or to reach Stopped.
		/// </summary>
		int						m_intStateWaitTime = 5000;

		protected ThreadBase() { }

		public void Dispose()
		{
			lock(m_objLock) {
				DisposeObject(true);
				GC.SuppressFinalize(this);
			}
		}
		/// <summary>
		/// Dispose and the finalizer both call this with the lock held. Only an explicit Dispose
		/// stops the worker, and a repeated call skips the stop.
		/// </summary>
		protected virtual void DisposeObject( bool bDisposing )
		{
			if(!m_bDisposed) {
				if(bDisposing) {
					// Dispose managed objects.
					_StopThread();
				}
			}
			m_bDisposed = true;
		}
		protected bool Disposed
		{
			get { return m_bDisposed; }
		}
		protected void _CheckDisposed()
		{
			if(m_bDisposed) throw new ObjectDisposedException(GetType().FullName);
		}
		~ThreadBase()
		{
			lock(m_objLock) {
				DisposeObject(false);
			}
		}

		public ActivityTrack LastAction
		{
			get { return m_atLastAction; }
		}

		public Exception ThreadError
		{
			get {
				lock(m_objLock) {
					return m_expThreadError;
				}
			}
			private set {
				lock(m_objLock) {
					if(m_expThreadError == null) {
						m_expThreadError = value;
					}
				}
			}
		}

		protected abstract void OnRun();

		protected virtual void OnCallerStarting()
		{ }

		protected virtual void OnThreadStarted()
		{ }

		/// <summary>
		/// The worker calls this for errors thrown from OnRun, and ThreadQueue calls it for task
		/// errors; an override replaces the logging.
		/// </summary>
		protected virtual void OnThreadError( Exception expError )
		{
			GalroRo.Interior.Logging.Logging.WriteError( "Reported thread error", expError );
		}

		protected virtual void OnThreadAborted(ThreadAbortException expError)
		{ }

		protected virtual void OnCallerStopping()
		{ }

		protected virtual void OnThreadStopped( bool bIntended )
		{ }

		protected virtual string GetThreadName()
		{
			return GetType().Name;
		}

		protected void Thread_Start()
		{
			lock(m_objLock) {
				_CheckDisposed();
				_StartThread();
			}
		}

		protected void Thread_Stop()
		{
			lock(m_objLock) {
				_CheckDisposed();
				_StopThread();
			}
		}

		protected void Thread_Restart()
		{
			lock(m_objLock) {
				_CheckDisposed();
				// Does nothing when no worker exists, so Restart never starts a thread that is
				// stopped.
				if(m_thrWorker != null) {
					_StopThread();
					_StartThread();
				}
			}
		}

		protected ThreadState.Status Thread_Status
		{
			get {
				lock(m_objLock) {
					_CheckDisposed();
					return m_tsState.State;
				}
			}
		}

		protected internal ThreadPriority Thread_Priority
		{
			get {
				lock(m_objLock) {
					_CheckDisposed();
					return m_tpPriority;
				}
			}
			set {
				lock(m_objLock) {
					_CheckDisposed();
					if(m_tpPriority != value) {
						m_tpPriority = value;
						if(m_thrWorker != null) {
							m_thrWorker.Priority = m_tpPriority;
						}
					}
				}
			}
		}

		protected bool Thread_Background
		{
			get {
				lock(m_objLock) {
					_CheckDisposed();
					return m_bBackground;
				}
			}
			set {
				lock(m_objLock) {
					_CheckDisposed();
					m_bBackground = value;
					if(m_thrWorker != null) {
						m_thrWorker.IsBackground = m_bBackground;
					}
				}
			}
		}

		protected int Thread_ExitAbortTime
		{
			get {
				lock(m_objLock) {
					_CheckDisposed();
					return m_intExitAbortTime;
				}
			}
			set {
				lock(m_objLock) {
					_CheckDisposed();
					// The abort time cannot change while a stop is in progress.
					if(m_tsState.TestState(ThreadState.Status.Stopping)) throw new ThreadStateException("The thread is stopping - ExitAbortTime can not be set now.");
					m_intExitAbortTime = value;
					// Clamped to the range -1 to m_intStateWaitTime; with the default 5000, -5
					// becomes -1 and 9000 becomes 5000.
					m_intExitAbortTime = Math.Max(-1, m_intExitAbortTime);
					m_intExitAbortTime = Math.Min(m_intStateWaitTime, m_intExitAbortTime);
				}
			}
		}

		/// <summary>
		/// Lets OnRun sleep until woken or until nTimeOut elapses, and returns true when woken. A
		/// pending wake is used up without waiting, and the flag is cleared either way, so one wake
		/// ends one wait.
		/// </summary>
		protected bool Thread_Wait( int nTimeOut )
		{
			bool bRetVal = false;
			lock( m_objLock )
			{
				_CheckDisposed();
				if( m_bWakePending )
				{
					bRetVal = true;
				} else
				{
					// Gives up the lock while sleeping; a timeout returns false, and any pulse on
					// the lock returns true.
					bRetVal = Monitor.Wait(m_objLock, nTimeOut);
				}
				m_bWakePending = false;
			}
			return bRetVal;
		}

		protected void Thread_Wake()
		{
			lock(m_objLock) {
				_CheckDisposed();
				m_bWakePending = true;
				Monitor.Pulse(m_objLock);
			}
		}

		protected bool Thread_Running
		{ get { return m_tsState.IsRunning(); } }

		protected bool Thread_Stable
		{ get { return m_tsState.IsStable(); } }

		protected bool Thread_Required
		{ get { return m_tsState.IsRunning(); } }

		protected void LastAction_Stamp()
		{
			m_atLastAction.Mark();
		}

		/// <summary>
		/// Exposes the shared lock so subclasses can guard their own state with it; pulsing it also
		/// ends a Thread_Wait.
		/// </summary>
		protected object SyncObject
		{
			get {
				return m_objLock;
			}
		}
		
		/// <summary>
		/// Runs on the worker thread. Setting Running after OnThreadStarted releases the caller
		/// waiting in _StartThread. If OnThreadStarted throws, the outer catch records the error,
		/// and the reset to Stopped releases that caller instead.
		/// </summary>
		void _ThreadMain()
		{
			m_atLastAction.Mark();

			try
			{
				OnThreadStarted();
				m_tsState.State = ThreadState.Status.Running;

				try
				{
					OnRun();
				} catch( ThreadAbortException expAbort )
				{
					// ResetAbort cancels the automatic rethrow of ThreadAbortException, so the
					// worker still reaches OnThreadStopped and the reset below.
					Thread.ResetAbort();
					OnThreadAborted( expAbort );
				} catch( Exception exp )
				{
					ThreadError = exp;
					OnThreadError( exp );
				}

				// True when the exit was requested through _StopThread; false when OnRun returned
				// or failed on its own.
				OnThreadStopped( m_tsState.TestState(ThreadState.Status.Stopping) );
			}
			catch( Exception exp )
			{
				ThreadError = exp;
			}

			m_atLastAction.Mark();

			// The reset is done under the lock so it does not interleave with start, stop or wake
			// calls.
			lock(m_objLock) {
				_ResetState();
			}
		}

		/// <summary>
		/// Called with m_objLock held; unless the state is Stopped it returns at once, so starting
		/// a running thread is a no-op.
		/// </summary>
		void _StartThread()
		{
			if(!m_tsState.TestState(ThreadState.Status.Stopped)) {
				return;
			}
			try {
				m_tsState.State = ThreadState.Status.Starting;
				m_expThreadError = null;

				m_thrWorker = new Thread(_ThreadMain);
				m_thrWorker.Priority = m_tpPriority;
				m_thrWorker.IsBackground = m_bBackground;
				m_thrWorker.Name = GetThreadName();
				OnCallerStarting();
				m_thrWorker.Start();

				try {
					// Releases the lock while waiting so the worker can take it in _ResetState if
					// it fails early; the finally takes it back because the caller's lock
					// statement will exit it.
					Monitor.Exit(m_objLock);
					m_tsState.WaitForNotState(ThreadState.Status.Starting, m_intStateWaitTime);
				} finally {
					Monitor.Enter(m_objLock);
				}
			} catch(Exception exp) {
				ThreadError = exp;
				_ResetState();
			}
			// An error recorded by the worker during startup, or by the catch above, reaches the
			// caller here.
			if(m_expThreadError != null) {
				throw new DelayedThreadException( "Starting thread", m_expThreadError );
			}
		}

		/// <summary>
		/// Called with the lock held, and only a Running thread is stopped. When the worker calls
		/// it on itself, it only marks Stopping and skips the wait, because waiting for its own
		/// exit could not end.
		/// </summary>
		void _StopThread()
		{
			if(!m_tsState.TestState(ThreadState.Status.Running)) return;

			if(m_thrWorker != null) {
				m_tsState.State = ThreadState.Status.Stopping;

				if(m_thrWorker != Thread.CurrentThread) {
					// Sets the wake flag and pulses, so an OnRun blocked in Thread_Wait returns
					// and can see the Stopping state.
					m_bWakePending = true;
					Monitor.PulseAll(m_objLock);
					try {
						int intExitAbortTime = m_intExitAbortTime;
						// The overall budget starts before the abort wait, so both waits share it;
						// with the default 5000 and an abort time of 2000, the final wait gets at
						// most about 3000.
						Model.TimeRemaining trAbort = new Model.TimeRemaining(m_intStateWaitTime);

						Monitor.Exit(m_objLock);
						try {
							OnCallerStopping();
						} catch(Exception exp) {
							ThreadError = exp;
						}

						if(intExitAbortTime > -1) {
							if(!m_tsState.WaitForState(ThreadState.Status.Stopped, intExitAbortTime)) {
								m_thrWorker.Abort();
							}
						}

						// Waits out what is left of the budget and then returns even if the worker
						// has not stopped.
						m_tsState.WaitForState(ThreadState.Status.Stopped, trAbort);
					} finally {
						Monitor.Enter(m_objLock);
					}
				}
				if(m_expThreadError != null) {
					throw new DelayedThreadException( "Stopping thread", m_expThreadError );
				}
			}
		}

		/// <summary>
		/// Must run with the lock held; Stopped is set last, after the worker reference is cleared,
		/// so a caller that sees Stopped can start a new worker.
		/// </summary>
		void _ResetState()
		{
			m_bWakePending = false;
			m_thrWorker = null;
			m_tsState.State = ThreadState.Status.Stopped;
		}
	} //class ThreadBase
} // namespace GalroRo.Interior.Threading
