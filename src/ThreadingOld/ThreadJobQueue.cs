using System;
using System.Threading;
using GalroRo.Interior.Threading.Managment;
using GalroRo.Interior.Logging;

namespace GalroRo.Interior.ThreadingOld
{
	/// <summary>
	/// Performs work posted to it on a background thread, and these jobs are returned here.
	/// </summary>
	/// <remarks>
	/// This thread must be started before it can receive work, and can only run one task at a time though it will queue subsequent requests.
	/// </remarks>
	public class ThreadJobQueue : ThreadBackGround, IStartable
	{

		#region Destructor
		/// <summary>
		/// Cleans up resources
		/// </summary>
		/// <remarks>Prefered to the default destructor for immidiate cleanup.</remarks>
		protected override void Dispose(bool bDisposing)
		{
			// Dispose of managed resources
			base.Dispose(bDisposing);
			if (bDisposing)
			{

			}
			// Dispose of unmanaged resources
		}
		#endregion

		#region Implementation IStartable

		/// <summary>Begins the thread running.</summary>
		/// <returns>True on sucess</returns>
		/// <remarks>
		/// This is not a deamon thread so the process will not end while this thread is running or has any pending jobs.
		/// </remarks>
		public bool Start()
		{ return this.Thread_Start(); }

		/// <summary>Stops and aborts the thread.</summary>
		/// <remarks>This will leave all pending jobs queued up, so will can be restarted</remarks>
		public void Stop()
		{ this.Thread_Stop(); }

		/// <summary>Restarts the thread, by first stopping it and then starting this thread.</summary>
		/// <returns>True on sucess</returns>
		public bool Restart()
		{ return Thread_Restart(); }

		/// <summary>Gets the current status of this thread</summary>
		public Status Status { get { return Thread_Status; } }

		/// <summary>Gets or sets if this thread is set to run at all.</summary>
		public bool Running
		{
			get { return Thread_Running; }
			set { Thread_Running = value; }
		}
		#endregion

		#region JobQueue Public interface

		/// <summary>Adds a job to the queue</summary>
		/// <returns>SAfe instance of a JobMonitor, to validate and query the status of the job while ensureing that the the thread is not held up.</returns>
		/// <remarks>
		/// <para>This does NOT actually start the thread, just adds the job to the list of things to do. Use Start() to start jobs running.</para>
		/// </remarks>
		public JobMonitor AddJob(CallbackDelegate tqcbMethod, string strName, object objState)
		{
			// Holding SyncObject across push and start keeps a concurrent AddJob from interleaving
			// between the queue write and the thread wake-up.
			lock (this.SyncObject) // Only allow one object at a time to use this interface to push jobs
			{
				// Throws before anything is queued, so a disposed queue never gains a job it could
				// not run.
				CheckDisposed();
				JobExecute jeNew = new JobExecute(this, strName, tqcbMethod, objState);
				Request_Push(jeNew);
				// Request_Push has just added this job, so the count is at least one here and
				// Thread_Start is always called; it wakes a thread that OnIdle stopped once the
				// queue emptied.
				if (Request_Count() > 0)
				{	// Ensure that the thread is waking up in the near future, as it may be sleeping
					Thread_Start();
                }
				// Callers get only the monitor, never the JobExecute, so they can query or cancel
				// the job but cannot report progress or completion for it.
				return jeNew.SafeInterface;
			}
		}

		/// <summary>Gets the number of jobs in this collection</summary>
		public int JobCount()
		{ return Request_Count(); }

		/// <summary>Gets a JobMonitor for the currently executing job</summary>
		/// <remarks>Will report the empty placeholder job if no job is currently Executing</remarks>
		public JobMonitor CurrentJob
		{
			get
			{
				lock (this.SyncObject) // Only allow one object at a time to use this interface to push jobs
				{
					CheckDisposed();
					// With no job running this returns the shared EmptyJob monitor rather than
					// null, so callers never need a null check.
					return (m_jeCurrent ?? JobExecute.EmptyJob).SafeInterface;
				}
			}
		}

		#endregion JobQueue Public interface

		#region Overridable interface for ThreadBackGround

		/// <summary>Called once between each job to poll for more jobs to process</summary>
		/// <returns>Time in Millisec to wait for next poll</returns>
		protected override int OnIdle()
		{
			// Returning 100 keeps the poll going while work remains; once the queue is empty the
			// thread stops itself and AddJob restarts it on the next push. The check and the stop
			// share AddJob's lock, so no job is pushed between them and dropped by the stop.
			lock (this.SyncObject)
			{
				if (Request_Count() > 0)
				{	// If some jobs to process then continue
					return 100;
				}
				else
				{	// Otherwise stop the thread till the next job request
					this.Thread_Stop();
					return 0;
				}
			}
		}

		/// <summary>Called to start a job running</summary>
		/// <param name="objRequest">Reference recieved from OnIdle() last call</param>
		/// <returns>Time in Millisec to wait for next poll</returns>
		protected override int OnRequest(object objRequest)
		{
			// The current job is published under SyncObject before the callback runs, so
			// CurrentJob reports it for the whole time it executes.
			JobExecute je = SetCurrentJob(objRequest);
			// Start the job running
			je._DoCallback(false); // Does the actual callback
			// Cleared after the callback so CurrentJob falls back to EmptyJob between jobs.
			ClearCurrentJob();
			return 100;
		}

		/// <summary>Called after destruction is signaled for the thread</summary>
		protected override void OnStopping()
		{
			//! Elevate the thread to an above average priority to finish up the queue
			Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
			// Then after we had idled once let the queue clear out
			while (Request_Count() > 0)
			{
				// Start the job running
				JobExecute je = (JobExecute)Request_Pop();
				// Jobs drained during stopping get bExiting true so their callbacks can cut work
				// short; each still ends Complete, Errored or Cancelled.
				je._DoCallback(true); // Does the actual callback
			}
			// Then allow the inherited one to clean up.
			base.OnStopping();
		}
		#endregion

		#region State interface
		/// <summary>Controls how the job queue notifies listeners asynchrounously on the progress of a job</summary>
		public event JobProgressEventHandler JobProgress;

		/// <summary>Raises the JobProgress event</summary>
		/// <param name="e">Interface to the job that made the status change.</param>
		protected virtual void OnJobProgress(JobMonitor e)
		{ if (JobProgress != null) { JobProgress(this, e); } }

		/// <summary>Called by the Job execute to raise the Job progress event</summary>
		internal void FireJobProgress(JobMonitor juEventArgs)
		{ OnJobProgress(juEventArgs); }

		#endregion State interface

		#region Implementation

		/// <summary>Selects a job to execute in the current thread</summary>
		/// <param name="objRequest">As returned by OnIdle()</param>
		/// <returns>Job to execute</returns>
		private JobExecute SetCurrentJob(object objRequest)
		{
			lock (this.SyncObject) // Ensures nothing else is trying to read or write at the same time
			{
				// Cast to an execute instance, and ensure that it is set as running
				m_jeCurrent = objRequest as JobExecute;
				return m_jeCurrent;
			}
		}

		/// <summary>Marks the job as complete</summary>
		private void ClearCurrentJob()
		{
			lock (this.SyncObject) // Ensures nothing else is trying to read or write at the same time
			{
				m_jeCurrent = null;
			}
		}

		#region JobMonitor

		/// <summary>Notification Object used by the external code to monitor the job</summary>
		public class JobMonitor : GalroRo.Interior.Threading.Managment.IMonitored
		{
			/// <summary>
			/// Every property below reads through the wrapped job's own lock, so the monitor can be
			/// read from any thread without blocking the queue's SyncObject.
			/// </summary>
			private JobExecute m_jeWrapped;

			/// <summary>Constructor taking the sole state</summary>
			internal JobMonitor(JobExecute jeWrapped)
			{ m_jeWrapped = jeWrapped; }

			#region IMonitored compliance
			/// <summary>
			/// Friendly human readable name for the job thats running
			/// </summary>
			public string Name
			{ get { return m_jeWrapped.JobName; } }

			/// <summary>
			/// Status of the Job
			/// </summary>
			public ThreadJobQueue.JobStatus State
			{ get { return m_jeWrapped.State; } }

			/// <summary>
			/// Number of units of work done so far.
			/// </summary>
			public int ProgressPosition
			{ get { return m_jeWrapped.ProgressPosition; } }
			
			/// <summary>
			/// Total number of units of work to be performed for this job.
			/// </summary>
			/// <remarks>Value is zero before the job starts.</remarks>
			public int ProgressTotal
			{ get { return m_jeWrapped.ProgressTotal; } }

			/// <summary>Human readable status description</summary>
			public string StatusMessage
			{ get { return m_jeWrapped.StatusMessage; } }

			/// <summary>
			/// Null unless the job's callback threw; unlike Result this getter returns the
			/// exception instead of throwing it.
			/// </summary>
			public Exception Error
			{ get { return m_jeWrapped.Error; } }
			
			/// <summary>
			/// Returns true if the specified job has started.
			/// </summary>
			/// <returns></returns>
			public bool IsStarted()
			{ return m_jeWrapped.IsStarted(); }

			/// <summary>
			/// Returns true if the specified job is still running.
			/// </summary>
			public bool IsRunning()
			{ return m_jeWrapped.IsRunning(); }

			/// <summary>
			/// Returns true if the job has finished either from being complete or aborted.
			/// </summary>
			/// <returns></returns>
			public bool IsFinished()
			{ return m_jeWrapped.IsFinished(); }

			/// <summary>
			/// Returns true if the specified job has completed.
			/// </summary>
			/// <returns></returns>
			public bool IsComplete()
			{ return m_jeWrapped.IsComplete(); }

			/// <summary>
			/// Cancels the provided job.
			/// </summary>
			/// <returns></returns>
			public void Cancel()
			{ m_jeWrapped._CancelJob(); }

			/// <summary>
			/// Final result or status of the entire job.
			/// </summary>
			public object Result
			{ get { return m_jeWrapped.Result; } }
			#endregion

			#region IMonitored Members

			/// <summary>
			/// Maps the queue's six states onto TaskStatus; Starting and Running both count as
			/// Executing, and Cancelled is reported as Abandoned.
			/// </summary>
			public GalroRo.Interior.Threading.Managment.TaskStatus Status
			{
				get 
				{
					switch (m_jeWrapped.State)
					{
						case ThreadJobQueue.JobStatus.Queued:
							return TaskStatus.Queued;
						case ThreadJobQueue.JobStatus.Starting:
						case ThreadJobQueue.JobStatus.Running:
							return TaskStatus.Executing;
						case ThreadJobQueue.JobStatus.Complete:
							return TaskStatus.Complete;
						case ThreadJobQueue.JobStatus.Cancelled:
							return TaskStatus.Abandoned;
						case ThreadJobQueue.JobStatus.Errored:
							return TaskStatus.Error;
					}
					// Only reached for a JobStatus value outside the listed cases, which is then
					// reported as Queued.
					return TaskStatus.Queued;
				}
			}

			public int TaskPosition
			{
				get { return m_jeWrapped.ProgressPosition; }
			}

			public int TaskSize
			{
				get { return m_jeWrapped.ProgressTotal; }
			}

			public string Message
			{
				get { return m_jeWrapped.StatusMessage; }
			}

			public DateTime LastChange
			{
				// Reports the time of the call, not the time of the last state change.
				get { return DateTime.Now; }
			}

			public bool IsExecuting()
			{
				return m_jeWrapped.IsRunning();
			}

			/// <summary>
			/// Same as Cancel: the state only advances to Cancelled if the job is still Queued,
			/// Starting or Running, since AdvanceStatus never moves backwards.
			/// </summary>
			public void Abandon()
			{
				m_jeWrapped._CancelJob();
			}

			#endregion
		}

		#endregion JobMonitor
		#region JobExecute

		/// <summary>Job execution metadata, async mechanism allowing the external code like JobMonitor to access job information while the job is running</summary>
		public class JobExecute
		{
			/// <summary>Default placeholder job that does nothing</summary>
			public static JobExecute EmptyJob = new JobExecute(null, "Empty Job", null, null);

			/// <summary>Constructor of a job execute request.</summary>
			/// <param name="tjqOwner">Manager object for the job, could be null if this is an empty job</param>
			/// <param name="strName">Human readable name for the job</param>
			/// <param name="bgcbMethod">Method to call to execute the job</param>
			/// <param name="objState">State object for the job</param>
			internal JobExecute(ThreadJobQueue tjqOwner, string strName, CallbackDelegate bgcbMethod, object objState)
			{
				// A null owner marks the placeholder EmptyJob; every update method returns early
				// when the owner is null.
				m_tjqOwner = tjqOwner;
				m_strName = strName;
				m_bgcbMethod = bgcbMethod;
				m_objState = objState;
				// One monitor per job, created here, so all callers share the same instance
				// through SafeInterface.
				m_juNotify = new JobMonitor(this);
				if (m_tjqOwner == null)
				{	// Protect the empty job from beign modified
					// This stores the enum value in the state object only; m_jsState itself stays
					// Queued.
					m_objState = JobStatus.Running;
				}
			}

			/// <summary>Provisional state interface safe for cross thread access to the job data</summary>
			public JobMonitor SafeInterface
			{ get { return m_juNotify; } }

			/// <summary>Human readable name of the job</summary>
			public string JobName
			{ get { lock (this.m_objLock) { return m_strName; } } }

			/// <summary>
			/// Status of the Job
			/// </summary>
			public JobStatus State
			{ get { lock (this.m_objLock) { return m_jsState; } } }

			/// <summary>
			/// Units of work done so far
			/// </summary>
			public int ProgressPosition
			{ get { lock (this.m_objLock) { return m_nProgPosition; } } }

			/// <summary>
			/// Number of units of work expected to complete
			/// </summary>
			public int ProgressTotal
			{ get { lock (this.m_objLock) { return m_nProgTotal; } } }

			/// <summary>Human readable status message</summary>
			public string StatusMessage
			{ get { lock (this.m_objLock) { return m_strStatusDescription; } } }

			/// <summary>Final status or result for the complete job</summary>
			/// <exception cref="Exception">Rethrow's the error that caused the job to fail instead of returning the result.</exception>
			public object Result
			{
				get
				{
					lock (this.m_objLock)
					{
						// A job that errored throws its stored exception from Result, so callers
						// should test Error or IsFinished first.
						if (m_expError != null) { throw m_expError; }
						return m_objResult;
					}
				}
			}
			
			/// <summary>Error that stopped the task or null if it completed normally</summary>
			public Exception Error
			{ get { lock (this.m_objLock) { return m_expError; } } }

			/// <summary>Returns true if the job has started, or finished already</summary>
			public bool IsStarted()
			{ lock (this.m_objLock) { return m_jsState >= JobStatus.Starting; } }

			/// <summary>Returns true if the job is still running</summary>
			public bool IsRunning()
			{ lock (this.m_objLock) { return (m_jsState == JobStatus.Starting || m_jsState == JobStatus.Running); } }

			/// <summary>Returns true if the job has finished running and stepped down.</summary>
			/// <remarks>Jobs that are cancelled or errored are considered to be finished</remarks>
			public bool IsFinished()
			{ lock (this.m_objLock) { return m_jsState >= JobStatus.Complete; } }

			/// <summary>Returns true if the job is complete and ran to it's normal end point.</summary>
			public bool IsComplete()
			{ lock (this.m_objLock) { return m_jsState == JobStatus.Complete; } }

			/// <summary>Updates the status without changing progress</summary>
			public void UpdateJob(string strStatusDescription)
			{
				if (this.m_tjqOwner == null) return;
				lock (this.m_objLock)
				{
					// Any update moves a Queued or Starting job to Running but leaves Complete,
					// Cancelled or Errored untouched.
					AdvanceStatus(JobStatus.Running);
					this.m_strStatusDescription = strStatusDescription;
				}
				// The event is raised outside m_objLock so handlers can read the monitor's
				// properties without deadlocking on it.
				this.m_tjqOwner.FireJobProgress(this.m_juNotify);
			}

			/// <summary>Updates the status and progress based</summary>
			public void UpdateJob(string strStatusDescription, int nNumComplete, int nNumTotal)
			{
				if (this.m_tjqOwner == null) return;
				lock (this.m_objLock)
				{
					AdvanceStatus(JobStatus.Running);
					this.m_strStatusDescription = strStatusDescription;
					this.m_nProgPosition = nNumComplete;
					this.m_nProgTotal = nNumTotal;
				}
				this.m_tjqOwner.FireJobProgress(this.m_juNotify);
			}

			/// <summary>Updates the status and progress based</summary>
			public void UpdateJob(string strStatusDescription, int nNumComplete)
			{
				if (this.m_tjqOwner == null) return;
				lock (this.m_objLock)
				{
					AdvanceStatus(JobStatus.Running);
					this.m_strStatusDescription = strStatusDescription;
					this.m_nProgPosition = nNumComplete;
				}
				this.m_tjqOwner.FireJobProgress(this.m_juNotify);
			}

			/// <summary>Updates the status and progress based</summary>
			public void UpdateJob(string strStatusDescription, bool bIncComplete)
			{
				if (this.m_tjqOwner == null) return;
				lock (this.m_objLock)
				{
					AdvanceStatus(ThreadJobQueue.JobStatus.Running);
					this.m_strStatusDescription = strStatusDescription;
					// Increments only the position; the total is left as the last value set, which
					// is -1 (indeterminate) after the job starts.
					if (bIncComplete)
					{ this.m_nProgPosition += 1; }
				}
				this.m_tjqOwner.FireJobProgress(this.m_juNotify);
			}

			/// <summary>Marks the job as complete and final status message</summary>
			public void CompleteJob(string strStatusDescription)
			{ CompleteJob(strStatusDescription, null); }

			public void CompleteJob(string strStatusDescription, object objResult)
			{
				// Unlike UpdateJob, this raises no progress event; listeners learn of completion
				// from the notification _DoCallback sends after the callback returns.
				if (this.m_tjqOwner == null) return;
				lock (this.m_objLock)
				{
					AdvanceStatus(JobStatus.Complete);
					this.m_strStatusDescription = strStatusDescription;
					this.m_objResult = objResult;
					// Snaps the position to the total only when a total is known; with the -1
					// indeterminate total the position is kept as is.
					if (this.m_nProgTotal > -1)
					{ this.m_nProgPosition = this.m_nProgTotal; }
				}
			}

			/// <summary>Calls the wraped callback if the job has not been cancelled</summary>
			/// <param name="bExiting">True if the job queue is exiting.</param>
			internal void _DoCallback(bool bExiting)
			{
				lock (this.m_objLock) { if (m_jsState == JobStatus.Cancelled) return; }
				try
				{
					//!  Advance the status without changing it's progress state 
					lock (this.m_objLock)
					{
						// Resets progress at the start of every run: an empty message, position 0,
						// total -1.
						AdvanceStatus(JobStatus.Starting);
						this.m_strStatusDescription = String.Empty;
						this.m_nProgPosition = 0;
						// Setting the total to -1 means ProgressTotal reads 0 before the job
						// starts and -1 while running until a total is reported.
						this.m_nProgTotal = -1; // -1 == Indeterminate
					}
					//! Notify over this Job state change
					m_tjqOwner.FireJobProgress(m_juNotify);
					// Call the actual job
					this.m_bgcbMethod(this, this.m_objState, bExiting);
					// Update job status unless an exception or something
					lock (this.m_objLock)
					{
						// Marks Complete if the callback did not set a later state; a job
						// cancelled during its run stays Cancelled because AdvanceStatus only
						// moves forward.
						AdvanceStatus(JobStatus.Complete);
					}
				}
				catch (Exception exp)
				{
					lock (this.m_objLock)
					{
						// The exception is stored, not rethrown, so the worker thread carries on
						// with the next job.
						m_expError = exp;
						// Errored is the highest state, so it overrides a Complete set by the
						// callback through CompleteJob before it threw.
						AdvanceStatus(JobStatus.Errored);
					}
				}
				//! Notify of the job completed/errored status
				m_tjqOwner.FireJobProgress(m_juNotify);
			}

			/// <summary>
			/// Cancelling does not remove the job from the queue; it only marks the state. A job
			/// that already finished, and the EmptyJob placeholder, keep their state.
			/// </summary>
			internal void _CancelJob()
			{ if (this.m_tjqOwner == null) return; lock (this.m_objLock) { if (m_jsState < JobStatus.Complete) AdvanceStatus(JobStatus.Cancelled); } }

			/// <summary>
			/// States move strictly forward in JobStatus declaration order, so a later state can
			/// never be undone; for example Complete (3) cannot return to Running (2).
			/// </summary>
			private bool AdvanceStatus(JobStatus jsUpdate)
			{
				//! Returns true if it really changed anything
				bool bReturn = false;
				//! Only advance status if it is going to update it.
				if (jsUpdate > this.m_jsState)
				{
					this.m_jsState = jsUpdate;
					bReturn = true;
				}
				return bReturn;
			}

			#region fields
			private ThreadJobQueue m_tjqOwner;
			private CallbackDelegate m_bgcbMethod;
			private object m_objState;
			private JobMonitor m_juNotify = null;
			private string m_strName = string.Empty;
			private JobStatus m_jsState = JobStatus.Queued;
			private int m_nProgPosition = 0;
			/// <summary>
			/// Zero until _DoCallback runs, then -1 for indeterminate until the job reports a
			/// total.
			/// </summary>
			private int m_nProgTotal = 0;
			private string m_strStatusDescription = string.Empty;
			private object m_objResult = null;
			private Exception m_expError = null;
			/// <summary>
			/// Per-job lock, separate from the queue's SyncObject, so monitor reads never wait on
			/// queue operations.
			/// </summary>
			private object m_objLock = new object();
			#endregion fields
		}
		#endregion JobExecute

		#region fields
		private ThreadJobQueue.JobExecute m_jeCurrent = null;
		#endregion fields
		#endregion Implementation

		#region Inner Types

		/// <summary>PUblicly declared delegate for the method that performs a given job in the background thread.</summary>
		public delegate void CallbackDelegate(JobExecute jobExecute, object objState, bool bExiting);

		/// <summary>Job status</summary>
		/// <remarks>Declaration order determines the state inequality operators</remarks>
		public enum JobStatus
		{
			/// <summary>The job is queued, but not started</summary>
			Queued,
			/// <summary>The job was recenlty started and is still in an initializing state</summary>
			Starting,
			/// <summary>The job has started and is busy processing</summary>
			Running,
			/// <summary>The job ran completly to it's end.</summary>
			Complete,
			/// <summary>The job was moved from the queue before it could run because thread was forcibly aborted.</summary>
			Cancelled,
			/// <summary>The job sent an exception when run.</summary>
			Errored,
		};

		/// <summary>Prototype for delegates that are told when a job changes mode or progress</summary>
		public delegate void JobProgressEventHandler(object sender, JobMonitor e);


		#endregion
	}
}
