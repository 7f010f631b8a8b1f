/*
 * A diagnostic task that writes a trace line when it is created, started, stopped and abandoned.
 * Its work is a wait of up to its run time in milliseconds. Execute holds the instance lock, but
 * Monitor.Wait releases it while waiting, so Abandon can take the lock and pulse to end the wait
 * early. Instance IDs come from one static counter.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace GalroRo.Interior.Threading.Specialised
{
    public class TaskTracer : ITask
    {
        /// <summary>
        /// Starts at -1 so the first ID from Interlocked.Increment is 0; the counter is shared by
        /// all instances and threads.
        /// </summary>
        static Int32 s_intTaskID = -1;

        public TaskTracer()
            : this( 100 )
        {
        }

        public TaskTracer( Int32 intRunTime )
        {
            m_intRunTime = intRunTime;
            m_intID = GetNextID();

            OutputMessage( "Created (" + m_intRunTime.ToString() + ")" );
        }

        public TaskTracer( Int32 intRangeStart, Int32 intRangeEnd )
        {
            // The seed is the current time in whole seconds, so instances made in the same second
            // get the same run time. Next returns a value from the start up to, but not including,
            // the end.
            Random	rndTime= new Random( (Int32)( DateTime.Now.Ticks / TimeSpan.TicksPerSecond ) );

            m_intRunTime = rndTime.Next( intRangeStart, intRangeEnd );
            m_intID = GetNextID();

            OutputMessage( "Created (" + m_intRunTime.ToString() + ")" );
        }

        public override string ToString()
        {
            return m_intID.ToString();
        }

        #region Static Methods

        private static Int32 GetNextID()
        {
            return Interlocked.Increment(ref s_intTaskID);
        }

        #endregion

        #region ITask Implementation

        void ITask.Execute( ITaskManager tmManager, ITaskExecutor teExecutor )
        {
            lock( m_objLock )
            {
                m_bRunning = true;

                OutputMessage( "Execute start" );

                // Returns after m_intRunTime ms or as soon as Abandon pulses, and the lock is
                // released in the meantime.
                Monitor.Wait( m_objLock, m_intRunTime );

                OutputMessage( "Execute stop" );
                m_bRunning = false;
            }


        }

        bool ITask.IsExecuting()
        {
            lock( m_objLock )
            {
                return m_bRunning;
            }
        }

        void ITask.Abandon()
        {
            lock( m_objLock )
            {
                OutputMessage( "Execute abandoned" );

                // Pulse only wakes a waiting Execute. When nothing is waiting it has no effect,
                // and a later Execute runs for its full time.
                Monitor.Pulse( m_objLock );
            }

        }

        #endregion ITask Interface

        #region Private Methods

        private void OutputMessage( String strMessage )
        {
            StringBuilder sb= new StringBuilder();

            sb.AppendFormat( "{0:HH:mm:ss.fff}", DateTime.Now );
            sb.Append( "\t[" );
            sb.Append( Thread.CurrentThread.Name );
            sb.Append( "]\t" );
            sb.Append( m_intID.ToString() );
            sb.Append( "\t" );
            sb.Append( strMessage );

            // Each trace line holds the time, the thread name, the ID and the text, separated by
            // tabs.
            Trace.WriteLine( sb.ToString() );
        }

        #endregion Private Methods

        private object m_objLock= new object();
        private Int32 m_intID= 0;
        private Int32 m_intRunTime= 0;
        private Boolean m_bRunning= false;

    }
}
