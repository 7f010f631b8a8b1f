/*
 * Records when something was last marked active and how many marks there have been. Every read and
 * write goes under one lock, so Stamp and Version never appear half-updated. Mark, visible only
 * inside the assembly, sets the stamp to the current local time and adds one to Version. Age is
 * measured against the local clock.
 */
using System;

namespace GalroRo.Interior.Threading
{
    //--------------------------------------------------------------------
    public class ActivityTrack
    {
        public DateTime Stamp
        {
            get
            {
                lock( m_objLock )
                {
                    return m_dtStamp;
                }
            }
        }

        public TimeSpan Age
        {
            get
            {
                lock( m_objLock )
                {
                    return DateTime.Now - m_dtStamp;
                }
            }
        }

        public Int32 Version
        {
            get
            {
                lock( m_objLock )
                {
                    return m_intVersion;
                }
            }
        }

        internal void Mark()
        {
            lock( m_objLock )
            {
                m_dtStamp = DateTime.Now;
                m_intVersion++;
            }
        }

        private object m_objLock= new object();
        private DateTime m_dtStamp= DateTime.Now;
        private Int32 m_intVersion= 0;
    } // class ActivityTrack
}
