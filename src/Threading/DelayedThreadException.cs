using System;

namespace GalroRo.Interior.Threading
{
    public class DelayedThreadException : ApplicationException
    {
        /// <summary>
        /// Only constructor, so the causing error stays reachable through InnerException.
        /// </summary>
        public DelayedThreadException(string strMessagem, Exception expInner) : base(strMessagem, expInner)
        {
        }
    }
}
