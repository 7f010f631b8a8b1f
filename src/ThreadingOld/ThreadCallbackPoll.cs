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
    
}
