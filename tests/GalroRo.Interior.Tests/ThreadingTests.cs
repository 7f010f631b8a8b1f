/*
 * Exercises the newer threading layer: the ThreadBase lifecycle, task queues and schedules on pool
 * and single-thread executors, schedule timing, hand-off containers, task monitors, and small
 * helpers for state, time and rate. Small nested subclasses open protected members such as
 * Task_List, KillTask and Thread_* to the tests. Job records the name of the thread that ran it,
 * so tests can check where work ran. WaitFor is internal so ThreadingOldTests can share it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GalroRo.Interior.Threading;
using GalroRo.Interior.Threading.Executor;
using GalroRo.Interior.Threading.Managment;
using GalroRo.Interior.Threading.Model;
using GalroRo.Interior.Threading.Specialised;
using Xunit;
using ThreadState = GalroRo.Interior.Threading.ThreadState;

namespace GalroRo.Interior.Tests
{
	public class ThreadingTests
	{
		/// <summary>Waits up to ten seconds for a condition.</summary>
		internal static bool WaitFor( Func<bool> fnTest )
		{
			// The condition is polled every 20 ms; false is returned once more than 10000 ms have
			// passed, so a failing condition fails its assertion rather than hanging the test.
			Stopwatch swTime = Stopwatch.StartNew();
			while( !fnTest() )
			{
				if( swTime.ElapsedMilliseconds > 10000 ) return false;
				Thread.Sleep( 20 );
			}
			return true;
		}

		/// <summary>
		/// Counts each Thread_Wait that returns true while the thread is required. The 60 s wait is
		/// long enough that, within a test, a count comes only from Wake.
		/// </summary>
		private class Waker : ThreadBase
		{
			public int Wakes;
			public bool ThrowOnStart;
			/// <summary>
			/// Throwing here lets the test check how a failure during start-up is reported back to
			/// Start.
			/// </summary>
			protected override void OnThreadStarted() { if( ThrowOnStart ) throw new InvalidOperationException( "no start" ); }
			protected override void OnRun() { while( Thread_Required ) { if( Thread_Wait( 60000 ) ) Interlocked.Increment( ref Wakes ); } }
			public void Start() { Thread_Start(); }
			public void Stop() { Thread_Stop(); }
			public void Wake() { Thread_Wake(); }
			public ThreadState.Status Status { get { return Thread_Status; } }
		}

		/// <summary>A task that records the thread it ran on.</summary>
		internal class Job : TaskSimple
		{
			/// <summary>
			/// The list is also the lock object for Runs, so the count and the adds are
			/// synchronised the same way.
			/// </summary>
			public readonly List<string> Threads = new List<string>();
			public bool Throw;
			public int Runs { get { lock( Threads ) return Threads.Count; } }
			public override void Execute( ITaskManager tmManager, ITaskExecutor teExecutor )
			{
				lock( Threads ) Threads.Add( Thread.CurrentThread.Name );
				if( Throw ) throw new InvalidOperationException( "task failed" );
			}
		}

		/// <summary>A task that runs until it is abandoned.</summary>
		private class Blocker : TaskSimple
		{
			public readonly ManualResetEvent Abandoned = new ManualResetEvent( false );
			public override void Execute( ITaskManager tmManager, ITaskExecutor teExecutor )
			{
				UpdateStarted();
				// The 20 s bound keeps a task that is never abandoned from blocking a worker
				// forever.
				Abandoned.WaitOne( 20000 );
				UpdateComplete();
			}
			/// <summary>
			/// Setting the event before the base call lets Execute return promptly once the task is
			/// abandoned.
			/// </summary>
			public override void Abandon() { Abandoned.Set(); base.Abandon(); }
		}

		private class Queue<TExe> : ThreadQueue<Job, TExe> where TExe : Executor<Job>
		{
			/// <summary>
			/// Errors arrive on executor threads, so the list is locked both here and when the test
			/// reads it.
			/// </summary>
			public readonly List<Exception> Errors = new List<Exception>();
			public void Push( Job jJob ) { Task_List.Push( jJob ); }
			public void Push( TaskQueuePending<Job> tqpJobs ) { Task_List.Push( tqpJobs, true ); }
			public void Kill( Job jJob ) { KillTask( j => j == jJob ); }
			protected override void OnThreadError( Exception expError ) { lock( Errors ) Errors.Add( expError ); }
		}

		private class Schedule<TRun, TExe> : ThreadSchedule<TRun, TExe> where TRun : ITask where TExe : Executor<TRun>
		{
			public void Add( ISchedule scDiary, TimeSpan tsMaxRunTime, TRun tRun ) { Task_List.Add( scDiary, tsMaxRunTime, tRun ); }
			/// <summary>
			/// Errors are ignored here; these tests check runs and abandonment only.
			/// </summary>
			protected override void OnThreadError( Exception expError ) { }
		}

		private class Schedules : ScheduleCollection { }

		/// <summary>
		/// A plain property target for PropertyMonitor, with one bool property and one int
		/// property.
		/// </summary>
		private class Flags
		{
			public bool Ready { get; set; }
			public int Count { get; set; }
		}

		private class ReadyMonitor : PropertyMonitor
		{
			public ReadyMonitor( object objSource, string strName, bool bInvert ) : base( objSource, strName, bInvert ) { }
			/// <summary>
			/// Exposes the monitor's Value so the test can read it.
			/// </summary>
			public bool Read { get { return Value; } }
		}

		[Fact]
		public void ThreadBaseStartsWakesAndStops()
		{
			Waker wThread = new Waker();
			wThread.Start();
			// Checked right after Start returns, so Start must not return before the thread
			// reports Running.
			Assert.Equal( ThreadState.Status.Running, wThread.Status );
			wThread.Wake();
			Assert.True( WaitFor( () => wThread.Wakes >= 1 ) );
			wThread.Stop();
			Assert.Equal( ThreadState.Status.Stopped, wThread.Status );

			Waker wFailing = new Waker { ThrowOnStart = true };
			// The exception from OnThreadStarted comes back from Start wrapped, with the original
			// as the inner exception, and the thread ends Stopped.
			DelayedThreadException dteError = Assert.Throws<DelayedThreadException>( () => wFailing.Start() );
			Assert.Equal( "no start", dteError.InnerException.Message );
			Assert.Equal( ThreadState.Status.Stopped, wFailing.Status );
		}

		[Fact]
		public void QueueRunsTasksOnPoolWorkers()
		{
			Queue<ExecutorPool<Job>> qQueue = new Queue<ExecutorPool<Job>>();
			// Three pool workers are asked for, fewer than the seven tasks pushed.
			qQueue.Executor.RequiredThreads = 3;
			qQueue.Start();
			Job[] ajJobs = Enumerable.Range( 0, 6 ).Select( i => new Job() ).ToArray();
			foreach( Job jJob in ajJobs ) qQueue.Push( jJob );
			Job jFailing = new Job { Throw = true };
			qQueue.Push( jFailing );
			try
			{
				// The wait ends only once each normal job has run once and the failing one has
				// been counted.
				Assert.True( WaitFor( () => ajJobs.All( j => j.Runs == 1 ) && qQueue.TasksErrored == 1 ) );
				// Seven includes the failing task, so a task that throws still counts as executed.
				Assert.Equal( 7, qQueue.TasksExecuted );
				// Pool workers are expected to have names starting with "Wkr{", unlike the queue's
				// own thread in the next test.
				Assert.All( ajJobs, j => Assert.StartsWith( "Wkr{", j.Threads[0] ) );
				Assert.Equal( "task failed", qQueue.Errors.Single().Message );
			}
			finally
			{
				qQueue.Stop();
			}
		}

		[Fact]
		public void QueueRunsTasksOnItsOwnThreadAndKillsQueuedOnes()
		{
			Queue<ExecutorThread<Job>> qQueue = new Queue<ExecutorThread<Job>>();
			Job[] ajJobs = Enumerable.Range( 0, 6 ).Select( i => new Job() ).ToArray();
			foreach( Job jJob in ajJobs ) qQueue.Push( jJob );
			// Jobs are pushed before Start, so the killed job is still waiting and is removed,
			// leaving 5 of 6.
			qQueue.Kill( ajJobs[2] );
			Assert.Equal( 5, qQueue.TasksQueued );
			qQueue.Push( new Job { Throw = true } );
			qQueue.Start();
			try
			{
				// Six executed is the five remaining jobs plus the failing one.
				Assert.True( WaitFor( () => qQueue.TasksExecuted == 6 ) );
				Assert.Equal( 0, ajJobs[2].Runs );
				// With ExecutorThread, every job runs on the single thread named after the queue.
				Assert.All( ajJobs.Where( j => j != ajJobs[2] ), j => Assert.Equal( qQueue.Name, j.Threads.Single() ) );
				Assert.Equal( 1, qQueue.TasksErrored );
			}
			finally
			{
				qQueue.Stop();
			}
		}

		[Fact]
		public void ScheduleRunsPulsedTasksAndAbandonsOverrunningOnes()
		{
			Schedule<Job, ExecutorThread<Job>> sSchedule = new Schedule<Job, ExecutorThread<Job>>();
			Job jBefore = new Job(), jAfter = new Job();
			sSchedule.Add( new SchedulePulse( TimeSpan.FromMilliseconds( 300 ) ), TimeSpan.Zero, jBefore );
			sSchedule.Start();
			try
			{
				Assert.True( WaitFor( () => jBefore.Runs >= 2 ) );
				// A schedule entry added after Start must still be picked up.
				sSchedule.Add( new SchedulePulse( TimeSpan.FromSeconds( 1 ) ), TimeSpan.Zero, jAfter );
				Assert.True( WaitFor( () => jAfter.Runs >= 2 ) );
				Assert.Equal( sSchedule.Name, jAfter.Threads[0] );
			}
			finally
			{
				sSchedule.Stop();
			}

			Schedule<Blocker, ExecutorPool<Blocker>> sPool = new Schedule<Blocker, ExecutorPool<Blocker>>();
			Blocker bSlow = new Blocker();
			sPool.Start();
			try
			{
				Stopwatch swTime = Stopwatch.StartNew();
				// The task is pulsed every 100 ms with a 300 ms run limit and blocks until
				// abandoned.
				sPool.Add( new SchedulePulse( TimeSpan.FromMilliseconds( 100 ) ), TimeSpan.FromMilliseconds( 300 ), bSlow );
				Assert.True( bSlow.Abandoned.WaitOne( 10000 ) );
				// Abandonment must not come before the 300 ms limit has passed.
				Assert.True( swTime.ElapsedMilliseconds >= 300 );
			}
			finally
			{
				sPool.Stop();
			}
		}

		[Fact]
		public void ScheduleKeepsATaskWithALongRunLimit()
		{
			Schedule<Blocker, ExecutorPool<Blocker>> sPool = new Schedule<Blocker, ExecutorPool<Blocker>>();
			Blocker bLong = new Blocker();
			sPool.Start();
			try
			{
				// Thirty days in milliseconds is more than int.MaxValue, and the task must still
				// not be abandoned straight away.
				sPool.Add( new SchedulePulse( TimeSpan.FromMilliseconds( 100 ) ), TimeSpan.FromDays( 30 ), bLong );
				Assert.True( WaitFor( () => bLong.Running ) );
				// Waiting a full second without the abandon event shows the long limit is kept.
				Assert.False( bLong.Abandoned.WaitOne( 1000 ) );
			}
			finally
			{
				sPool.Stop();
			}
		}

		[Fact]
		public void SchedulesComputeTheirNextRun()
		{
			DateTime dtNow = DateTime.Now;
			DateTime dtNext = dtNow.Date.AddHours( 2 );
			// The expected next run is 02:00 today, or tomorrow if that time has already passed.
			if( dtNext <= dtNow ) dtNext = dtNext.AddDays( 1 );
			int intWait = new SchedulePeriodic( SchedulePeriodic.Interval.Day, TimeSpan.FromHours( 2 ) ).TimeUntilNextRun( dtNow );
			// The range allows up to 2 s below the exact gap, for time passing between readings
			// and for rounding.
			Assert.InRange( intWait, ( dtNext - dtNow ).TotalMilliseconds - 2000, ( dtNext - dtNow ).TotalMilliseconds );

			Assert.Equal( int.MaxValue, new SchedulePeriodic( SchedulePeriodic.Interval.Month, TimeSpan.Zero ).TimeUntilNextRun( dtNow.AddDays( 27 ) ) );
			Assert.Equal( int.MaxValue, new SchedulePulse( TimeSpan.FromHours( 1 ) ).TimeUntilNextRun( dtNow.AddDays( 27 ) ) );
			// A one-hour pulse must give a wait between zero and 3,600,000 ms.
			Assert.InRange( new SchedulePulse( TimeSpan.FromHours( 1 ) ).TimeUntilNextRun( dtNow ), 0, 3600000 );

			Schedules sColl = new Schedules();
			// An empty collection gives int.MaxValue, the same value the schedules above give when
			// no run is found.
			Assert.Equal( int.MaxValue, sColl.TimeUntilNextRun( dtNow ) );
			// The disabled pulse is skipped, so the collection's wait matches the daily schedule
			// alone, and IsRunable holds because one entry is enabled.
			sColl.Add( new SchedulePulse( TimeSpan.FromMinutes( 1 ) ) { Enabled = false } );
			sColl.Add( new SchedulePeriodic( SchedulePeriodic.Interval.Day, TimeSpan.FromHours( 2 ) ) );
			Assert.True( sColl.IsRunable() );
			Assert.InRange( sColl.TimeUntilNextRun( dtNow ), ( dtNext - dtNow ).TotalMilliseconds - 2000, ( dtNext - dtNow ).TotalMilliseconds );
		}

		[Fact]
		public void HandOffContainersKeepTheirOrder()
		{
			TaskResultPipe<string> trpPipe = new TaskResultPipe<string>();
			foreach( string strResult in new[] { "first", "second", "third" } ) trpPipe.Push( strResult );
			Assert.Equal( "first", trpPipe.Pop() );
			LinkedList<string> lstRest = new LinkedList<string>();
			trpPipe.PopAll( lstRest );
			// PopAll hands over the remaining results newest first, so "third" comes before
			// "second".
			Assert.Equal( new[] { "third", "second" }, lstRest.ToArray() );
			// Popping an empty pipe gives null rather than throwing.
			Assert.Null( trpPipe.Pop() );

			TaskQueuePending<Job> tqpPending = new TaskQueuePending<Job>();
			Job jFirst = new Job(), jSecond = new Job();
			tqpPending.Push( jSecond );
			// PushTop puts jFirst ahead of the job pushed before it, at index 0.
			tqpPending.PushTop( jFirst );
			Assert.Same( jFirst, tqpPending[0] );
			Queue<ExecutorThread<Job>> qQueue = new Queue<ExecutorThread<Job>>();
			qQueue.Push( tqpPending );
			// Handing the pending list to the queue moves both jobs out of it.
			Assert.Equal( 0, tqpPending.Count );
			Assert.Equal( 2, qQueue.TasksQueued );
			qQueue.Start();
			try
			{
				Assert.True( WaitFor( () => jFirst.Runs == 1 && jSecond.Runs == 1 ) );
			}
			finally
			{
				qQueue.Stop();
			}
		}

		[Fact]
		public void MonitorReportsProgressAbandonAndErrors()
		{
			// The same object serves as the worker's IMonitor and the watcher's IMonitored, so
			// updates on one side show on the other.
			MonitorInline miMonitor = new MonitorInline();
			IMonitor imWorker = miMonitor;
			IMonitored imdWatcher = miMonitor;
			Assert.True( imWorker.IsExecuting() );
			imWorker.UpdateProgress( "half", 5, 10 );
			Assert.Equal( "half", imdWatcher.Message );
			Assert.Equal( 5, imdWatcher.TaskPosition );
			Assert.Equal( 10, imdWatcher.TaskSize );
			imdWatcher.Abandon();
			Assert.Equal( TaskStatus.Abandoned, imdWatcher.Status );
			// Abandoning from the watcher side ends execution as seen by the worker.
			Assert.False( imWorker.IsExecuting() );

			MonitorInline miFailing = new MonitorInline();
			((IMonitor)miFailing).UpdateError( new TimeoutException( "late" ) );
			// Recording an error alone does not end execution.
			Assert.True( ((IMonitor)miFailing).IsExecuting() );
			((IMonitor)miFailing).Abandon( new TimeoutException( "given up" ) );
			((IMonitor)miFailing).Abandon( new InvalidOperationException( "ignored" ) );
			// The second Abandon is ignored, and the first recorded error, "late", is kept rather
			// than "given up".
			Assert.Equal( TaskStatus.Error, miFailing.Status );
			Assert.Equal( "late", miFailing.Error.Message );
			Assert.False( miFailing.CompletedSucssfully() );
			Assert.False( ((IMonitor)miFailing).IsExecuting() );
		}

		[Fact]
		public void SyncAndRateHelpers()
		{
			SyncState<int> ssState = new SyncState<int>( 0 );
			new Thread( () => { Thread.Sleep( 100 ); ssState.State = 2; } ).Start();
			Assert.True( ssState.WaitForState( 2, 10000 ) );
			// State 3 is never set, so this wait times out and returns false after 100 ms.
			Assert.False( ssState.WaitForState( 3, 100 ) );
			// The state is 2, which is not 3, so this wait succeeds at once.
			Assert.True( ssState.WaitForNotState( 3, new TimeRemaining( 100 ) ) );

			TimeRemaining trLong = new TimeRemaining( 5000 ), trShort = new TimeRemaining( 50 );
			Assert.False( trLong.Expired );
			Assert.InRange( trLong.MilliSecondsRemaining, 1, 5000 );
			Thread.Sleep( 200 );
			Assert.True( trShort.Expired );
			// An expired TimeRemaining reports 0, never a negative value.
			Assert.Equal( 0, trShort.MilliSecondsRemaining );

			ActivityRate arRate = new ActivityRate( 10, 0.1 );
			// With no samples the rate is zero.
			Assert.Equal( 0m, arRate.GetRate() );
			arRate.AddSample( 10 );
			Thread.Sleep( 100 );
			arRate.AddSample( 10 );
			Assert.InRange( arRate.GetRate(), 10m, 200m );
			Thread.Sleep( 1300 );
			// After 1300 ms without samples the rate is expected to fall back to zero.
			Assert.Equal( 0m, arRate.GetRate() );

			Flags fFlags = new Flags { Ready = true };
			Assert.True( new ReadyMonitor( fFlags, "Ready", false ).Read );
			Assert.False( new ReadyMonitor( fFlags, "Ready", true ).Read );
			// Count is an int with value 0, and the monitor still reads false with invert on.
			Assert.False( new ReadyMonitor( fFlags, "Count", true ).Read );
		}
	}
}
