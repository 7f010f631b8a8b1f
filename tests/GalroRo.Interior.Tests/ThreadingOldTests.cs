/*
 * Exercises the older threading layer: a callback queue, a job queue with progress and
 * cancellation, a shared service registry, a polling thread, and hold/restart on a background
 * thread. The checks are timing-based and use WaitFor, which delegates to ThreadingTests so both
 * suites share one ten-second limit instead of fixed sleeps. Where a test starts a worker inside
 * try, it stops or disposes it in finally so stray threads do not run on into other tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GalroRo.Interior.ThreadingOld;
using Xunit;

namespace GalroRo.Interior.Tests
{
	public class ThreadingOldTests
	{
		private static bool WaitFor( Func<bool> fnTest )
		{
			return ThreadingTests.WaitFor( fnTest );
		}

		/// <summary>
		/// Exposes the protected Thread_* members of ThreadBackGround so the tests can drive hold,
		/// release and restart directly; it adds no work of its own.
		/// </summary>
		private class Holdable : ThreadBackGround
		{
			public void Start() { Thread_Start(); }
			public void Stop() { Thread_Stop(); }
			public bool Restart() { return Thread_Restart(); }
			public void Hold() { Thread_Hold(); }
			public void Release() { Thread_Release(); }
			public Status Status { get { return Thread_Status; } }
		}

		[Fact]
		public void CallbackQueueRunsCallbacksInOrderAndReportsErrors()
		{
			ThreadCallbackQueue tcqQueue = new ThreadCallbackQueue();
			List<string> lstRuns = new List<string>();
			List<Exception> lstErrors = new List<Exception>();
			// The lock is needed because Error is handled on the queue's thread while the test
			// thread reads the list.
			tcqQueue.Error += ( objSender, e ) => { lock( lstErrors ) lstErrors.Add( e.Error ); };
			Assert.True( tcqQueue.Start() );
			ThreadCallbackQueueDelegate tcqdRecord = ( tqCaller, objState, bExiting ) => { lock( lstRuns ) lstRuns.Add( objState + "@" + Thread.CurrentThread.Name ); };

			tcqQueue.PushCallback( tcqdRecord, "one" );
			tcqQueue.PushCallback( tcqdRecord, "two" );
			tcqQueue.PushCallback( ( tqCaller, objState, bExiting ) => { throw new InvalidOperationException( (string)objState ); }, "bad" );
			// Waiting for the error before pushing "three" shows the queue keeps running after a
			// callback throws.
			Assert.True( WaitFor( () => { lock( lstErrors ) return lstErrors.Count == 1; } ) );
			tcqQueue.PushCallback( tcqdRecord, "three" );
			Assert.True( WaitFor( () => { lock( lstRuns ) return lstRuns.Count == 3; } ) );

			// The order one, two, three shows FIFO order, with the failed callback skipped and not
			// blocking the others.
			Assert.Equal( new[] { "one@ThreadCallbackQueue", "two@ThreadCallbackQueue", "three@ThreadCallbackQueue" }, lstRuns.ToArray() );
			Assert.Equal( "bad", lstErrors[0].Message );
			tcqQueue.Dispose();
			Assert.Throws<ObjectDisposedException>( () => tcqQueue.PushCallback( tcqdRecord, "late" ) );
		}

		[Fact]
		public void JobQueueReportsProgressResultsErrorsAndCancels()
		{
			ThreadJobQueue tjqQueue = new ThreadJobQueue();
			List<string> lstEvents = new List<string>();
			tjqQueue.JobProgress += ( objSender, jmJob ) => { lock( lstEvents ) lstEvents.Add( jmJob.Name + " " + jmJob.State ); };
			try
			{
				ThreadJobQueue.JobMonitor jmDone = tjqQueue.AddJob( ( jeJob, objState, bExiting ) =>
				{
					jeJob.UpdateJob( "half", 1, 2 );
					jeJob.CompleteJob( "done", (int)objState * 2 );
				}, "double", 21 );
				Assert.True( WaitFor( () => jmDone.IsFinished() ) );
				Assert.Equal( 42, jmDone.Result );
				Assert.Equal( GalroRo.Interior.Threading.Managment.TaskStatus.Complete, jmDone.Status );
				Assert.Equal( "done", jmDone.StatusMessage );
				Assert.Equal( 2, jmDone.ProgressPosition );
				// Cancelling a job that has already finished must leave it complete.
				jmDone.Cancel();
				Assert.True( jmDone.IsComplete() );

				ThreadJobQueue.JobMonitor jmFailed = tjqQueue.AddJob( ( jeJob, objState, bExiting ) => { throw new InvalidOperationException( "job failed" ); }, "fail", null );
				Assert.True( WaitFor( () => jmFailed.IsFinished() ) );
				Assert.Equal( ThreadJobQueue.JobStatus.Errored, jmFailed.State );
				// Reading Result on a failed job rethrows the job's own exception.
				Assert.Equal( "job failed", Assert.Throws<InvalidOperationException>( () => jmFailed.Result ).Message );

				ManualResetEvent mreGate = new ManualResetEvent( false );
				ThreadJobQueue.JobMonitor jmBlocking = tjqQueue.AddJob( ( jeJob, objState, bExiting ) => mreGate.WaitOne( 10000 ), "block", null );
				bool bCancelledRan = false;
				ThreadJobQueue.JobMonitor jmCancelled = tjqQueue.AddJob( ( jeJob, objState, bExiting ) => bCancelledRan = true, "cancel", null );
				ThreadJobQueue.JobMonitor jmAfter = tjqQueue.AddJob( ( jeJob, objState, bExiting ) => { }, "after", null );
				jmCancelled.Cancel();
				mreGate.Set();
				// Waiting for "after" makes sure the queue has moved past the cancelled job before
				// the test checks it.
				Assert.True( WaitFor( () => jmAfter.IsFinished() ) );
				Assert.False( bCancelledRan );
				Assert.Equal( ThreadJobQueue.JobStatus.Cancelled, jmCancelled.State );
				Assert.True( jmBlocking.IsComplete() );
			}
			finally
			{
				tjqQueue.Dispose();
			}
			// The events are read after Dispose, so no worker can still be adding to the list.
			lock( lstEvents )
			{
				// Only the "double" events are compared, and they must arrive in the order
				// Starting, Running, Complete.
				Assert.Equal( new[] { "double Starting", "double Running", "double Complete" }, lstEvents.Where( s => s.StartsWith( "double" ) ).ToArray() );
				Assert.Contains( "fail Errored", lstEvents );
				// A job cancelled before it starts must raise no progress events at all.
				Assert.DoesNotContain( lstEvents, s => s.StartsWith( "cancel" ) );
			}
		}

		[Fact]
		public void JobQueueRunsAJobAddedWhileItStopsItself()
		{
			ThreadJobQueue tjqQueue = new ThreadJobQueue();
			ThreadJobQueue.JobMonitor jmLate = null;
			// The null check adds the job only once, on the first Stopped. The test expects the
			// queue to start again and run a job added from inside its own Stopped handler.
			tjqQueue.Stopped += ( objSender, e ) => { if( jmLate == null ) jmLate = tjqQueue.AddJob( ( jeJob, objState, bExiting ) => { }, "late", null ); };
			try
			{
				tjqQueue.AddJob( ( jeJob, objState, bExiting ) => { }, "first", null );
				Assert.True( WaitFor( () => jmLate != null && jmLate.IsFinished() ) );
			}
			finally
			{
				tjqQueue.Dispose();
			}
		}

		[Fact]
		public void ServiceRegistrySharesOneInstanceUntilLastRelease()
		{
			// A fresh name on each run keeps this registration apart from any other test's.
			string strName = "A" + Guid.NewGuid().ToString( "N" );
			// With true the service is created and started if absent, and the second lookup must
			// return that same instance.
			IStartable isFirst = ManagerInternal.System.LocateService( typeof( ThreadCallbackQueue ), strName, true );
			IStartable isSecond = ManagerInternal.System.LocateService( typeof( ThreadCallbackQueue ), strName, true );
			Assert.Same( isFirst, isSecond );
			Assert.Equal( Status.Started, isFirst.Status );
			int intStopped = 0;
			isFirst.Stopped += ( objSender, e ) => Interlocked.Increment( ref intStopped );

			// The first release leaves the service running because a second reference is still
			// held.
			ManagerInternal.System.ReleaseService( isFirst );
			Assert.Equal( Status.Started, isFirst.Status );
			Assert.Equal( 0, intStopped );
			// The last release stops the service and disposes it, so reading Status then throws
			// and a lookup with false finds nothing.
			ManagerInternal.System.ReleaseService( isSecond );
			Assert.Equal( 1, intStopped );
			Assert.Throws<ObjectDisposedException>( () => isFirst.Status );
			Assert.Null( ManagerInternal.System.LocateService( typeof( ThreadCallbackQueue ), strName, false ) );

			// A type that is not an IStartable is rejected with InvalidCastException, even when
			// creation is asked for.
			Assert.Throws<InvalidCastException>( () => ManagerInternal.System.LocateService( typeof( List<int> ), strName, true ) );
		}

		[Fact]
		public void PollCallsAgainAfterTheReturnedIntervalUntilStopped()
		{
			List<long> lstCalls = new List<long>();
			Stopwatch swTime = Stopwatch.StartNew();
			ThreadCallbackPoll tcpPoll = new ThreadCallbackPoll( tpCaller =>
			{
				lock( lstCalls ) lstCalls.Add( swTime.ElapsedMilliseconds );
				// The value returned is the delay before the next call, here 150 ms.
				return TimeSpan.FromMilliseconds( 150 );
			} );
			Assert.True( tcpPoll.Start() );
			Assert.True( WaitFor( () => { lock( lstCalls ) return lstCalls.Count >= 3; } ) );
			tcpPoll.Stop();
			int intCount;
			lock( lstCalls ) intCount = lstCalls.Count;
			// 400 ms is more than two 150 ms intervals, so any call made after Stop would show up
			// in the count.
			Thread.Sleep( 400 );
			lock( lstCalls )
			{
				Assert.Equal( intCount, lstCalls.Count );
				// The 140 ms bound leaves 10 ms of slack for the timer, and the message lists the
				// call times if the check fails.
				Assert.True( lstCalls[1] - lstCalls[0] >= 140 && lstCalls[2] - lstCalls[1] >= 140, string.Join( ",", lstCalls ) );
			}
			tcpPoll.Dispose();
		}

		[Fact]
		public void PollKeepsRunningAfterNegativeAndLongIntervals()
		{
			int intCalls = 0;
			ThreadCallbackPoll tcpPoll = new ThreadCallbackPoll( tpCaller =>
				Interlocked.Increment( ref intCalls ) == 1 ? TimeSpan.FromMilliseconds( -5 ) : TimeSpan.FromDays( 30 ) );
			Assert.True( tcpPoll.Start() );
			Assert.True( WaitFor( () => intCalls == 2 ) );
			Thread.Sleep( 300 );
			// After both unusual delays the poll must still be running, not failed or stopped.
			Assert.True( tcpPoll.Running );
			tcpPoll.Stop();
			tcpPoll.Dispose();
		}

		[Fact]
		public void ReleaseWaitsForTheWorkerToLeaveHold()
		{
			Holdable hThread = new Holdable();
			hThread.Start();
			try
			{
				// Fifty rounds are run to catch races; the status must already read OnHold when
				// Hold returns and Started when Release returns.
				for( int intRound = 0; intRound < 50; intRound++ )
				{
					hThread.Hold();
					Assert.Equal( Status.OnHold, hThread.Status );
					hThread.Release();
					Assert.Equal( Status.Started, hThread.Status );
				}
			}
			finally
			{
				hThread.Stop();
			}
		}

		[Fact]
		public void RestartLeavesTheNewWorkerRunning()
		{
			Holdable hThread = new Holdable();
			hThread.Start();
			try
			{
				for( int intRound = 0; intRound < 100; intRound++ )
				{
					Assert.True( hThread.Restart() );
					// The 20 ms pause gives the restarted worker time to settle; it must then
					// report Started in each of the 100 rounds.
					Thread.Sleep( 20 );
					Assert.Equal( Status.Started, hThread.Status );
				}
			}
			finally
			{
				hThread.Stop();
			}
		}
	}
}
