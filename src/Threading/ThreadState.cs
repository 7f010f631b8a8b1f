/*
 * Tracks a thread's lifecycle through SyncState, starting at Stopped. IsRunning tests for Running
 * only. IsStable accepts either Running or Stopped, so Starting and Stopping count as transitions.
 */
using System;
using GalroRo.Interior.Threading.Model;

namespace GalroRo.Interior.Threading
{
    public class ThreadState: SyncState<ThreadState.Status>
    {
        #region Construction

        public ThreadState() : base( Status.Stopped )
        {
        }

        #endregion Construction

        #region Public Enums

        public enum Status
        {
            Starting,
            Running,
            Stopping,
            Stopped,
        }

        #endregion

        #region Public Methods

        public Boolean IsRunning()
        {
            return TestState( Status.Running );
        }

        public Boolean IsStable()
        {
            return TestStateAny( Status.Running, Status.Stopped );
        }

        #endregion Public Methods
    }
}
