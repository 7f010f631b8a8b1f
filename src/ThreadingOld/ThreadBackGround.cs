/*
 * Runs one background worker thread that takes queued request objects in first-in first-out order
 * and hands each one to the overridable OnRequest, calling OnIdle whenever the queue is empty. All
 * shared state (the queue, the thread reference and the hold count) is guarded by m_objLock. The
 * same object is the monitor the worker waits on between requests, so every push or wake pulses it
 * to end that wait early. A ThreadControl object carries a required state set by callers and a
 * current state written during start, stop and by the worker; start, stop, hold and release set
 * the required state and then call WaitForSyncState. The lifecycle events are raised while
 * m_objLock is held, and after Dispose every member that calls CheckDisposed throws
 * ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;

namespace GalroRo.Interior.ThreadingOld
{
	/// <summary>
	/// Base class running a background worker thread that processes a queue of requests.
	/// </summary>
	public class ThreadBackGround : IDisposable
	{
		//_______________________________________________________________________

		#region Exposed Data
		
		//_______________________________________________________________________
		
		
		public class ErrorUpdateArgs : EventArgs
		{
            
			//___________________________________________________________________
            
			#region Constructors

			//___________________________________________________________________
            
			internal ErrorUpdateArgs
				(
				object objRequest,
				Exception expError
				)
			{
				// The constructor is internal, so handlers outside this assembly can only read
				// these values; the request is null when the failure came from OnIdle rather than
				// OnRequest.
				this.objRequest = objRequest;
				this.expError = expError;
			}
            
			#endregion
            
			//___________________________________________________________________
            
			#region Exposed Properties

			//___________________________________________________________________
            
			/// <summary>
			/// Returns the object which which caused processing to fail.
			/// </summary>
			public object Request { get { return objRequest; } }
            
			/// <summary>
			/// Returns the error exception throw by processing.
			/// </summary>
			public Exception Error { get { return expError; } }
            
			#endregion
            
			//___________________________________________________________________

			#region Members

			//___________________________________________________________________
			private object objRequest;
			private Exception expError;

			#endregion

			//___________________________________________________________________
		}
		
		//_______________________________________________________________________
		public delegate void ErrorUpdateHandler( object sender, ErrorUpdateArgs e );
		//_______________________________________________________________________

		#endregion

		//_______________________________________________________________________
		#region Data

		//_______________________________________________________________________
		private bool m_bDisposed = false;
		/// <summary>
		/// This is the single lock for the queue, the thread reference and the hold count, and also
		/// the monitor the worker waits on in Request_Wait and that pushes and Thread_Wake pulse.
		/// </summary>
		private object m_objLock = new object();
		/// <summary>
		/// Null until the first start and set back to null by _ResetState; the end of
		/// _ThreadMainLoop compares it with the current thread to tell whether a newer worker has
		/// replaced it.
		/// </summary>
		private Thread m_thrWorker = null;
		/// <summary>
		/// Used without m_objLock: callers write RequiredState, while the worker and the start and
		/// stop paths write ThreadState.
		/// </summary>
		private ThreadControl m_tcState = new ThreadControl();
		/// <summary>
		/// Nesting count for Thread_Hold; only the change from 0 to 1 asks the worker to hold, and
		/// only a drop to 0 or below lets it resume.
		/// </summary>
		private int m_nHoldCount = 0;
		/// <summary>
		/// Created lazily by the first push and set to null again by Request_Close, so every reader
		/// treats null as an empty queue.
		/// </summary>
		private ArrayList m_alRequests = null;
		#endregion

		//_______________________________________________________________________
		#region Constructors and Destructors

		//_______________________________________________________________________
		/// <summary>
		/// Creates the object without starting the worker thread.
		/// </summary>
		public ThreadBackGround()
		{
		}
		//_______________________________________________________________________

		/// <summary>
		/// Stops the worker thread and closes this object.
		/// </summary>
		public void Dispose()
		{
			// Taking the lock keeps Dispose from running while another member is between its
			// CheckDisposed call and its work.
			lock( m_objLock )
			{
				Dispose( true );
				GC.SuppressFinalize( this );
			}
		}
		//_______________________________________________________________________
		/// <summary>
		/// Do not call this.  Please use Dispose().
		/// </summary>
		/// <param name="bDisposing">True if Dispose() called false from finalize().</param>
		protected virtual void Dispose( bool bDisposing )
		{
			if( !m_bDisposed )
			{
				// Only an explicit Dispose stops the worker; from the finalizer the thread is not
				// touched and the object is only marked disposed.
				if( bDisposing )
				{
					// This also drops any queued requests, since _StopThread begins with
					// Request_Close.
					_StopThread();
				}
			}
			m_bDisposed = true;
		}
		//_______________________________________________________________________
		/// <summary>
		/// Returns true if the object has been closed.
		/// </summary>
		protected bool Disposed
		{
			get { return m_bDisposed; }
		}
		//_______________________________________________________________________
		/// <summary>
		/// Ensures that the object can only be used when not in a closed state.
		/// </summary>
		protected void CheckDisposed()
		{
			if( m_bDisposed )
				throw new ObjectDisposedException( GetType().FullName );
		}
		//_______________________________________________________________________
		/// <summary>
		/// Destructor.
		/// </summary>
		~ThreadBackGround()
		{
			lock( m_objLock )
				Dispose( false );
		}

		//_______________________________________________________________________
		#endregion

		//_______________________________________________________________________
		#region Method to override

		//_______________________________________________________________________
		/// <summary>
		/// Called by thread to process the next request.  If returns zero
		/// then will not wait, otherwise waits for the time returned
		/// in milliseconds.
		/// </summary>
		/// <param name="objRequest"></param>
		/// <returns></returns>
		protected virtual int OnRequest( object objRequest )
		{
			// The base returns 1000, so each request is followed by up to a second of waiting
			// unless a push or Thread_Wake pulses the lock sooner; returning 0 makes the loop take
			// the next request at once.
			return 1000;
		}
		//_______________________________________________________________________
		/// <summary>
		/// Called if no requests to process; returns wait time or zero for no wait.
		/// </summary>
		/// <returns></returns>
		protected virtual int OnIdle()
		{
			// Same rule as OnRequest: with the base value an empty queue is polled about once a
			// second, or sooner when a push pulses the lock.
			return 1000;
		}

		//_______________________________________________________________________
		#endregion

		//_______________________________________________________________________
		#region Starting Event and Publish invocator

		//_______________________________________________________________________
		private event EventHandler m_evntStarting = null;
		//_______________________________________________________________________
		/// <summary>
		/// This event fires as worker thread prepares to start.
		/// </summary>
		public event EventHandler Starting
		{
			add
			{
				// Subscribing or unsubscribing after Dispose throws ObjectDisposedException,
				// because CheckDisposed runs inside the lock.
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntStarting += value;
				}
			}
			remove
			{
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntStarting -= value;
				}
			}
		}
		//_______________________________________________________________________
		protected virtual void OnStarting()
		{
			// Handlers run while m_objLock is held, so other threads calling locked members wait
			// until they return; the same thread may re-enter, since Monitor locks are reentrant.
			lock( m_objLock )
				if( m_evntStarting != null )
					m_evntStarting( this, EventArgs.Empty );
		}

		//_______________________________________________________________________
		#endregion

		//_______________________________________________________________________
		#region Started Event and Publish invocator
		//_______________________________________________________________________
		private event EventHandler m_evntStarted = null;
		//_______________________________________________________________________
		/// <summary>
		/// This event fires once the worker thread has started.
		/// </summary>
		public event EventHandler Started
		{
			add
			{
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntStarted += value;
				}
			}
			remove
			{
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntStarted -= value;
				}
			}
		}
		//_______________________________________________________________________
		protected virtual void OnStarted()
		{
			// Raised from the worker thread at the top of _ThreadMainLoop, not from the thread
			// that called Thread_Start.
			lock( m_objLock )
				if( m_evntStarted != null )
					m_evntStarted( this, EventArgs.Empty );
		}

		//_______________________________________________________________________
		#endregion

		//_______________________________________________________________________
		#region Error Event and Publish invocator
		//_______________________________________________________________________
		private event ErrorUpdateHandler m_evntError = null;
		//_______________________________________________________________________
		/// <summary>
		/// This event fires when processing a request or idle time fails.
		/// </summary>
		public event ErrorUpdateHandler Error
		{
			add
			{
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntError += value;
				}
			}
			remove
			{
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntError -= value;
				}
			}
		}
		//_______________________________________________________________________
		protected virtual void OnError( Exception expError )
		{
			// Used for failures in OnIdle, so ErrorUpdateArgs.Request is null.
			lock( m_objLock )
				if( m_evntError != null )
					m_evntError( this, new ErrorUpdateArgs( null, expError ) );
		}
		//_______________________________________________________________________
		protected virtual void OnError( object objRequest, Exception expError )
		{
			// Used for failures in OnRequest. An exception thrown by an Error handler escapes the
			// loop's inner catch and ends the worker through the outer catch in _ThreadMainLoop.
			lock( m_objLock )
				if( m_evntError != null )
					m_evntError( this, new ErrorUpdateArgs( objRequest, expError ) );
		}

		//_______________________________________________________________________
		#endregion

		//_______________________________________________________________________
		#region Stopping Event and Publish invocator

		//_______________________________________________________________________
		private event EventHandler m_evntStopping = null;
		//_______________________________________________________________________
		/// <summary>
		/// This events fires as the worker thread prepares to shutdown.
		/// </summary>
		public event EventHandler Stopping
		{
			add
			{
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntStopping += value;
				}
			}
			remove
			{
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntStopping -= value;
				}
			}
		}
		//_______________________________________________________________________
		protected virtual void OnStopping()
		{
			// Raised by _StopThread on the stopping caller's thread, before it waits for the
			// worker.
			lock( m_objLock )
				if( m_evntStopping != null )
					m_evntStopping( this, EventArgs.Empty );
		}

		#endregion

		//_______________________________________________________________________
		#region Stopped Event and Publish invocator

		//_______________________________________________________________________
		private event EventHandler m_evntStopped = null;
		//_______________________________________________________________________
		/// <summary>
		/// This event fires after the worker thread has stopped.
		/// </summary>
		public event EventHandler Stopped
		{
			add
			{
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntStopped += value;
				}
			}
			remove
			{
				lock( m_objLock )
				{
					CheckDisposed();
					m_evntStopped -= value;
				}
			}
		}
		//_______________________________________________________________________
		protected virtual void OnStopped()
		{
			// Raised on the worker thread after the loop exits, also after an unexpected exception
			// has been traced.
			lock( m_objLock )
				if( m_evntStopped != null )
					m_evntStopped( this, EventArgs.Empty );
		}

		//_______________________________________________________________________
		#endregion

		//_______________________________________________________________________
		#region Thread Management Functions

		//_______________________________________________________________________
		/// <summary>
		/// Starts the worker thread unless it is already running.
		/// </summary>
		protected bool Thread_Start()
		{
			lock( m_objLock )
			{
				CheckDisposed();

				// A thread object that exists but is no longer alive is replaced through
				// _StartThread.
				if( m_thrWorker != null )
				{
					if( m_thrWorker.IsAlive )
					{
						return true;
					}
				}

				return _StartThread();
			}
		}
		//_______________________________________________________________________
		/// <summary>
		/// Shuts down the worker thread and clears the request queue.
		/// </summary>
		protected void Thread_Stop()
		{
			lock( m_objLock )
			{
				CheckDisposed();

				_StopThread();
			}
		}

		//_______________________________________________________________________
		/// <summary>
		/// Restarts the worker thread after clearing the request queue.
		/// </summary>
		protected bool Thread_Restart()
		{
			lock( m_objLock )
			{
				CheckDisposed();

				// Stopping first also clears the queue, so requests pending before a restart are
				// dropped.
				_StopThread();

				return _StartThread();
			}
		}
		
		//_______________________________________________________________________
		/// <summary>
		/// Returns the status of the worker thread.
		/// </summary>
		protected Status Thread_Status
		{
			get
			{
				lock( m_objLock )
				{
					CheckDisposed();

					// Reports the current ThreadState, not the RequiredState that callers asked
					// for.
					return m_tcState.ThreadState;
				}
			}
		}

		//_______________________________________________________________________
		protected void Thread_Hold()
		{
			lock( m_objLock )
			{
				CheckDisposed();

				// Without a worker nothing is counted or held.
				if( m_thrWorker != null )
				{
					m_nHoldCount++;
					// Example: two nested holds raise the count to 2, but only the first sets
					// OnHold and waits.
					if( m_nHoldCount == 1 )
					{
						m_tcState.RequiredState = Status.OnHold;

						try
						{
							// PulseAll ends a Request_Wait in progress so the worker sees the hold
							// at once; releasing the lock lets the worker take it for Request_Pop
							// and its events while this thread waits.
							Monitor.PulseAll( m_objLock );
							Monitor.Exit( m_objLock );

							m_tcState.WaitForSyncState( 5000 );
						}
						finally
						{
							// Re-entering before the lock statement ends keeps Monitor.Exit and
							// Monitor.Enter balanced, even when the wait throws.
							Monitor.Enter( m_objLock );
						}
					}
				}
			}
		}
		//_______________________________________________________________________
		protected void Thread_Release()
		{
			lock( m_objLock )
			{
				CheckDisposed();

				if( m_thrWorker != null )
				{
					// Example: after two holds, the first release leaves 1 and the worker stays
					// held, while the second reaches 0 and resumes it. A release without a hold
					// goes to -1, is set back to 0 and still asks for Started.
					m_nHoldCount--;

					if( m_nHoldCount <= 0 )
					{
						m_nHoldCount = 0;
						m_tcState.RequiredState = Status.Started;

						try
						{
							Monitor.PulseAll( m_objLock );
							Monitor.Exit( m_objLock );

							m_tcState.WaitForSyncState( 5000 );
						}
						finally
						{
							Monitor.Enter( m_objLock );
						}
					}
				}
			}
		}
		//_______________________________________________________________________
		protected void Thread_Wake()
		{
			lock( m_objLock )
			{
				CheckDisposed();

				// Wakes one thread waiting on the lock, normally the worker in Request_Wait, so it
				// calls OnIdle or OnRequest before its wait time ends.
				Monitor.Pulse( m_objLock );
			}
		}

		//_______________________________________________________________________
		/// <summary>
		/// Returns true if the worker thread is alive.
		/// </summary>
		protected bool Thread_Running
		{
			get
			{
				lock( m_objLock )
				{
					CheckDisposed();

					if( m_thrWorker != null )
					{
						return m_thrWorker.IsAlive;
					}
					else
					{
						return false;
					}
				}
			}
			// The bool returned by Thread_Start is ignored here, so a failed start only shows
			// through the getter.
			set
			{
				if( value )
				{
					Thread_Start();
				}
				else
				{
					Thread_Stop();
				}
			}
		}
		//_______________________________________________________________________
		protected bool Thread_Required
		{
			get
			{
				// Reads the state without m_objLock and without CheckDisposed, so it can still be
				// read after Dispose.
				return m_tcState.IsRunning();
			}
		}

		//_______________________________________________________________________
		#endregion

		//_______________________________________________________________________
		#region Request Queue Management
		protected object SyncObject
		{
			// Gives subclasses the same monitor the queue uses, so they can lock around several
			// Request_ calls or pulse the worker themselves.
			get { return m_objLock; }
		}

		//_______________________________________________________________________
		/// <summary>
		/// Adds a request to the end of the list
		/// </summary>
		protected void Request_Push( object objRequest )
		{
			lock( m_objLock )
			{
				CheckDisposed();
				
				// get the hidden variable ready
				if( m_alRequests == null )
					m_alRequests = new ArrayList();

				// Duplicates are allowed here; the same object pushed twice is processed twice.
				m_alRequests.Add( objRequest );
				// we need to tell our thread to start because we have
				// requests required for it to do the job!!
				Monitor.Pulse( m_objLock );
			}
		}
		//_______________________________________________________________________
		protected void Request_Push( ICollection colRequest )
		{
			lock( m_objLock )
			{
				CheckDisposed();
				
				if( m_alRequests == null )
					m_alRequests = new ArrayList();

				m_alRequests.AddRange( colRequest );
				Monitor.Pulse( m_objLock );
			}
		}

		//_______________________________________________________________________
		protected void Request_PushTop( object objRequest )
		{
			lock( m_objLock )
			{
				CheckDisposed();
				
				if( m_alRequests == null )
					m_alRequests = new ArrayList();

				// Removing an earlier copy first moves the request to the front instead of
				// duplicating it: [A, B, C] with C pushed to the top becomes [C, A, B]. Remove
				// takes out only the first match found by Equals.
				m_alRequests.Remove( objRequest );
				m_alRequests.Insert( 0, objRequest );
				Monitor.Pulse( m_objLock );
			}
		}
		//_______________________________________________________________________
		protected void Request_PushTop( ICollection colRequest )
		{
			lock( m_objLock )
			{
				CheckDisposed();
				
				if( m_alRequests == null )
					m_alRequests = new ArrayList();

				// Example: [A, B, C, D] with {D, B} pushed to the top becomes [D, B, A, C],
				// keeping the collection's order at the front.
				Request_RemoveRange( colRequest );
				m_alRequests.InsertRange( 0, colRequest );
				Monitor.Pulse( m_objLock );
			}
		}
		//_______________________________________________________________________
		/// <summary>
		/// Gets next request ensure returns null if nothing avaiable.
		/// </summary>
		protected object Request_Pop()
		{
			lock( m_objLock )
			{
				CheckDisposed();

				if( m_alRequests == null )
					return null;

				// Taking from index 0 gives Request_Push first-in first-out order and lets
				// Request_PushTop jump the queue. A pushed null comes back as null, and the loop
				// treats it as an empty queue and calls OnIdle.
				if( m_alRequests.Count > 0 )
				{
					object objRequest = m_alRequests[ 0 ];
					m_alRequests.RemoveAt( 0 );
					return objRequest;
				}
			
				return null;
			}
		}

		//_______________________________________________________________________
		protected void Request_Remove( object objRemove )
		{
			lock( m_objLock )
			{
				CheckDisposed();

				if( m_alRequests == null )
					return;

				if( m_alRequests.Count > 0 )
				{
					m_alRequests.Remove( objRemove );
				}
			}
		}
		//_______________________________________________________________________
		protected void Request_Remove( ICollection colRequest )
		{
			lock( m_objLock )
			{
				CheckDisposed();

				// Request_RemoveRange takes no lock itself, so it runs here inside m_objLock.
				Request_RemoveRange( colRequest );
			}
		}
		//_______________________________________________________________________
		protected int Request_Count()
		{
			lock( m_objLock )
			{
				CheckDisposed();

				if( m_alRequests == null )
					return 0;
				return m_alRequests.Count;
			}
		}
		//_______________________________________________________________________
		protected void Request_Clear()
		{
			lock( m_objLock )
			{
				CheckDisposed();

				if( m_alRequests == null )
					return;
				m_alRequests.Clear();
			}
		}
		//_______________________________________________________________________
		private bool Request_Wait( int nTimeOut )
		{
			// Monitor.Wait releases the lock while waiting and takes it back before returning; it
			// returns false when the timeout passes without a pulse, though the loop ignores the
			// result.
			lock( m_objLock )
				return Monitor.Wait( m_objLock, nTimeOut );
		}
		//_______________________________________________________________________
		private void Request_RemoveRange( ICollection colRequest )
		{
			if( m_alRequests == null )
				return;

			// Copying into an array first means the loop never enumerates colRequest while
			// m_alRequests changes, which matters when the queue itself is passed in.
			object[] aobjRemove = new object[ colRequest.Count ];
			colRequest.CopyTo( aobjRemove, 0 );

			for( int i = 0; i < aobjRemove.Length; i++ )
			{
				m_alRequests.Remove( aobjRemove[ i ] );
			}
		}
		//_______________________________________________________________________
		private void Request_Close()
		{
			if( m_alRequests == null )
				return;

			m_alRequests.Clear();
			// Setting the list to null, not just clearing it, makes the next push create a new
			// list.
			m_alRequests = null;
		}

		//_______________________________________________________________________
		#endregion

		//_______________________________________________________________________
		#region Thread Management Functions
		//_______________________________________________________________________
		private void _ThreadMainLoop()
		{
			int nTimeWait;
			Object objRequest;

			try
			{
				// Matches the RequiredState of Started that _StartThread set before calling Start
				// and then waited on.
				m_tcState.ThreadState = Status.Started;
				OnStarted();

				while( m_tcState.IsRunning() )
				{
					// We try to hold the thread
					if( m_tcState.TestRequiredState( Status.OnHold ) )
					{
						// While held, the worker reports OnHold and stays in
						// WaitForNotRequiredState until a release or stop changes the required
						// state, and then reports Started again.
						m_tcState.ThreadState = Status.OnHold;
						m_tcState.WaitForNotRequiredState( Status.OnHold );
						m_tcState.ThreadState = Status.Started;
					}

					// Checked again because the hold may have ended through a stop rather than a
					// release.
					if( !m_tcState.IsRunning() )
						break;

					// Default wait used if the handler fails
					nTimeWait = 5000;
					// The 5000 ms fallback set just above stays in place when OnIdle or OnRequest
					// throws, so a failing handler is retried after that wait rather than in a
					// tight loop.
					objRequest = Request_Pop();

					if( objRequest == null )
					{
						try
						{
							nTimeWait = OnIdle();
						}
						catch( Exception exp )
						{
							OnError( exp );
						}
					}
					else
					{
						try
						{
							nTimeWait = OnRequest( objRequest );
						}
						catch( Exception exp )
						{
							OnError( objRequest, exp );
						}
					}

					// A stop requested during OnIdle or OnRequest, including one made by the
					// handler itself through _StopThread, exits here without waiting.
					if( !m_tcState.IsRunning() )
						break;

					// A wait of 0 takes the next request immediately; -1 makes Monitor.Wait block
					// until a pulse.
					if( nTimeWait != 0 )
						Request_Wait( nTimeWait );
				}
			}
			catch( ThreadAbortException )
			{
				// No exception to handle...
			}
			catch( Exception exp )
			{
				// Other exceptions, including ones thrown by Error handlers, are only traced;
				// OnStopped still runs below.
				Trace.WriteLine( exp );
			}

			OnStopped();
			m_tcState.ThreadState = Status.Stopped;

			// Clears the queue and the thread reference, so a later Thread_Start creates a new
			// thread. A request pushed after this worker stopped itself found it still alive and
			// started nothing, so a new worker runs it instead. After a restart the state belongs
			// to the new worker and is left alone.
			lock( m_objLock )
				if( m_thrWorker == Thread.CurrentThread )
					if( m_alRequests != null && m_alRequests.Count > 0 )
						_StartThread();
					else
						_ResetState();
		}
		//_______________________________________________________________________
		private bool _EnsureThread()
		{
			// Unlike Thread_Start, this does not check IsAlive and takes no lock itself; it starts
			// a thread only when no reference is held.
			if( m_thrWorker == null )
				return _StartThread();
			else
				return true;
		}
		//_______________________________________________________________________
		private bool _StartThread()
		{
			bool bRet = true;
			m_tcState.RequiredState = Status.Stopped;
			m_tcState.WaitForSyncState( 5000 );

			try
			{
				m_thrWorker = new Thread( new ThreadStart( _ThreadMainLoop ) );
				// The worker runs at BelowNormal priority and is named after the subclass's
				// runtime type, which shows in debuggers.
				m_thrWorker.Priority = ThreadPriority.BelowNormal;
				m_thrWorker.Name = GetType().Name;

				// Starting is set and the Starting event raised on the caller's thread before the
				// worker is running.
				m_tcState.ThreadState = Status.Starting;
				OnStarting();
				
				// Required Started is set before Start, matching the Started that the worker
				// writes to ThreadState as its first step.
				m_tcState.RequiredState = Status.Started;
				m_thrWorker.Start();
				m_tcState.WaitForSyncState( 5000 );
			}
			catch( Exception exp )
			{
				// Any failure, including one from a Starting handler, is traced; all state is
				// reset, the queue is dropped and false is returned.
				Trace.WriteLine( exp );
				_ResetState();
				bRet = false;
			}

			return bRet;
		}
		//_______________________________________________________________________
		private void _StopThread()
		{
			// The queue is dropped first, so stopping discards pending requests even when no
			// worker exists.
			Request_Close();

			if( m_thrWorker != null )
			{
				// A worker stopping itself from inside a handler cannot wait for its own exit, so
				// that case only changes RequiredState and leaves the reset to the end of
				// _ThreadMainLoop.
				if( m_thrWorker != Thread.CurrentThread )
				{
					try
					{
						m_tcState.RequiredState = Status.Stopped;
						m_tcState.ThreadState = Status.Stopping;
						OnStopping();

						try
						{
							// PulseAll ends the worker's Request_Wait, and Exit releases the lock
							// that the worker needs for Request_Pop and OnStopped while this
							// thread waits.
							Monitor.PulseAll( m_objLock );
							Monitor.Exit( m_objLock );

							m_tcState.WaitForSyncState( 5000 );
						}
						finally
						{
							Monitor.Enter( m_objLock );
						}
					}
					catch( Exception exp )
					{
						Trace.WriteLine( exp );
					}

					// Resetting even after a failed or timed-out wait clears the thread reference,
					// so an old worker that finishes later sees a different m_thrWorker and leaves
					// the state alone.
					_ResetState();
				}
				else
				{
					m_tcState.RequiredState = Status.Stopping;
				}
			}
		}
		//_______________________________________________________________________
		private void _ResetState()
		{
			// Returns the object to its constructed condition, apart from subscribed events and
			// the disposed flag, so Thread_Start can run again.
			Request_Close();			
			m_thrWorker = null;
			m_tcState.ThreadState = Status.Stopped;
			m_tcState.RequiredState = Status.Stopped;
			m_nHoldCount = 0;
		}
		//_______________________________________________________________________
		#endregion
	}
}
