using System.Threading;

namespace GalroRo.Interior.ThreadingOld
{
    #region ThreadCallbackQueueDelegate
    /// <summary>
    /// Thread callback for work queue
    /// </summary>
    /// <remarks>
    /// The bExiting argument indicates if the ThreadCallbackQueue
    /// object has been marked exiting 
    /// </remarks>
    public delegate void ThreadCallbackQueueDelegate(ThreadCallbackQueue tqCaller, object objState, bool bExiting);
    #endregion
    
}
