/*
 * Exception derived from ApplicationException, built only from a message and an inner exception.
 */
using System;

namespace GalroRo.Interior.Threading
{
    public class DelayedThreadException : ApplicationException
    {
        public DelayedThreadException(string strMessage, Exception expInner) : base(strMessage, expInner)
        {
        }
    }
}
