namespace GalroRo.Interior.Threading.Model {
    using System;
    using Threading.Specialised;
    /// <summary>
    /// One scheduled entry pairs a task with its schedule, the time it last started and an optional
    /// limit on how long it may run.
    /// </summary>
    public class AgendaItem<TRun> where TRun : ITask {
        #region Fields
        private DateTime m_dtLastStart;
        private readonly ISchedule m_scDiary;
        private readonly TRun m_tRun;
        /// <summary>
        /// A MaxRunTime of TimeSpan.Zero means the task has no run-time limit.
        /// </summary>
        private readonly TimeSpan m_tsMaxRunTime = TimeSpan.Zero;
        #endregion
        #region Constructors
        internal AgendaItem( ISchedule scDiary, TimeSpan tsMaxRunTime, TRun tRun ) {
            // The start time is the creation time until the first real stamp, so a run-time limit
            // counts from when the item was added.
            m_dtLastStart = DateTime.Now;
            m_scDiary = scDiary;
            m_tRun = tRun;
            m_tsMaxRunTime = tsMaxRunTime;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// The time that the task last executed.
        /// </summary>
        public DateTime LastStart {
            get {
                return m_dtLastStart;
            }
        }
        /// <summary>
        /// The schedule to execute the task by.
        /// </summary>
        public ISchedule Adjenda {
            get {
                return m_scDiary;
            }
        }
        /// <summary>
        /// The maximum time the task is allowed to run.
        /// </summary>
        public TimeSpan MaxRunTime {
            get {
                return m_tsMaxRunTime;
            }
        }
        /// <summary>
        /// The task to execute.
        /// </summary>
        public TRun Task {
            get {
                return m_tRun;
            }
        }
        /// <summary>
        /// Get the time (in milliseconds) until the task is no longer
        /// allowed to execute.
        /// </summary>
        /// <returns>
        /// A value of 0 or less indicates the task is no longer allowed to execute.
        /// A value of Int32.MaxValue indicates that the task is allowed
        /// to execute forever.
        /// </returns>
        internal int TimeUntilEnd() {
            if ( m_tsMaxRunTime == TimeSpan.Zero )
                return Int32.MaxValue;
            else {
                DateTime dtAbandon = m_dtLastStart + m_tsMaxRunTime;
                // Worked example: a last start of 10:00:00 with a 30 s limit, checked at 10:00:20,
                // returns 10000. After 10:00:30 the result is negative.
                return ( int ) Math.Min( Int32.MaxValue, ( dtAbandon - DateTime.Now ).TotalMilliseconds );
            }
        }
        /// <summary>
        /// Indicates that the task has started.  This has the added benefit
        /// of ensuring there is a difference between the last stamp time and
        /// the current time.
        /// </summary>
        internal void StampLastStart() {
            // The extra 1 ms guarantees the new stamp differs from the previous one, even when the
            // clock has not moved since the last stamp.
            m_dtLastStart = DateTime.Now + TimeSpan.FromMilliseconds( 1 );
        }
        /// <summary>
        /// Indicates that the task has started.  This has the added benefit
        /// of ensuring there is a difference between the last stamp time and
        /// the current time.
        /// </summary>
        internal void StampLastStart( DateTime dtStamp ) {
            m_dtLastStart = dtStamp + TimeSpan.FromMilliseconds( 1 );
        }
        #endregion
    }
}
