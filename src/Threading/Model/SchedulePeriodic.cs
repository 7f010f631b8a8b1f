/*
 * A schedule that fires once per minute, hour, day, week or month at a fixed offset into each
 * period. TimeUntilNextRun asks GetStartTime for the next start after an anchor and measures it
 * from the current time. GetStartTime truncates the anchor to the start of its period and adds the
 * offset, shifting by one period through MovePeriod depending on whether the offset has already
 * passed. IsRunable depends only on Enabled, and ToString produces a tab-indented description.
 */
using System;
using System.Text;

namespace GalroRo.Interior.Threading.Model
{
    public class SchedulePeriodic: global::GalroRo.Interior.Threading.Model.ISchedule
    {
        //====================================================================
        #region Constructors

        public SchedulePeriodic( Interval invInterval, TimeSpan tsOffset )
        {
            m_invInterval = invInterval;

            // The offset is not checked against the period length; for example, an Hour schedule
            // with a 90-minute offset lands beyond its own period.
            m_tsOffset = tsOffset;
        }

        #endregion Constructors

        #region ISchedule Implementation

        public bool Enabled
        {
            get{ return m_bEnabled; }
            set{ m_bEnabled = value; }
        }

        public Interval RunInterval
        {
            get{ return m_invInterval; }
        }

        public TimeSpan Offset
        {
            get{ return m_tsOffset; }
        }

        public int TimeUntilNextRun(DateTime dtAnchor)
        {
            // Milliseconds from the current local time to the next start, capped at Int32.MaxValue
            // (about 24.8 days), which a monthly schedule can exceed. The result is negative when
            // that start is already in the past.
            return (int)Math.Min( Int32.MaxValue, ( GetStartTime( dtAnchor, true ) - DateTime.Now ).TotalMilliseconds );
        }

        public bool IsRunable()
        {
            return m_bEnabled;
        }

        #endregion ISchedule Implementation

        #region Public Methods

        public override String ToString()
        {
            return ToString( 0 );
        }

        public String ToString( Int32 intIndent )
        {
            StringBuilder sb= new StringBuilder();

            // Each detail line is indented one tab deeper than the "Schedule" heading.
            sb.Append( '\t', intIndent );
            sb.AppendLine( "Schedule" );

            sb.Append( '\t', intIndent + 1 );
            sb.Append( "Enabled:" );
            sb.Append( '\t' );
            sb.AppendLine( m_bEnabled ? "Yes" : "No" );

            sb.Append( '\t', intIndent + 1 );
            sb.Append( "Repeat Interval:" );
            sb.Append( '\t' );
            sb.Append( m_invInterval );
            sb.AppendLine();

            sb.Append( '\t', intIndent + 1 );
            sb.Append( "Offset:" );
            sb.Append( '\t' );
            // The offset is printed as days, hours, minutes and seconds with at least two digits
            // each. For example, 1 day 2 h 30 min prints "01:02:30:00"; milliseconds are dropped.
            sb.AppendFormat( "{0:00}:{1:00}:{2:00}:{3:00}", m_tsOffset.Days, m_tsOffset.Hours, m_tsOffset.Minutes, m_tsOffset.Seconds );
            sb.AppendLine();

            return sb.ToString();
        }

        #endregion Public Methods

        #region Public Fields

        //--------------------------------------------------------------------
        // enums and constants
        //--------------------------------------------------------------------
        public enum Interval
        {
            Minute,
            Hour,
            Day,
            Week,
            Month,
        }

        #endregion Public Fields


        #region Private Methods

        #region Private Fields

        /// <summary>
        /// Whole milliseconds per period: 60000 per minute, 3600000 per hour and 86400000 per day.
        /// </summary>
        static private readonly decimal c_decMilliSecondsPerMinute = TimeSpan.TicksPerMinute / TimeSpan.TicksPerMillisecond;
        static private readonly decimal c_decMilliSecondsPerHour = TimeSpan.TicksPerHour / TimeSpan.TicksPerMillisecond;
        static private readonly decimal c_decMilliSecondsPerDay = TimeSpan.TicksPerDay / TimeSpan.TicksPerMillisecond;

        #endregion

        private DateTime GetStartTime(DateTime dtAnchor, bool bNext)
        {
            DateTime	dtStart;

            // Truncates the anchor to the start of its period. Hour has no case of its own and is
            // handled by the default branch.
            switch( m_invInterval )
            {
                case Interval.Minute:
                    dtStart= new DateTime( dtAnchor.Year, dtAnchor.Month, dtAnchor.Day, dtAnchor.Hour, dtAnchor.Minute, 0 );
                    break;
                default:
                    dtStart= new DateTime( dtAnchor.Year, dtAnchor.Month, dtAnchor.Day, dtAnchor.Hour, 0, 0 );
                    break;
                case Interval.Day:
                    dtStart= dtAnchor.Date;
                    break;
                case Interval.Week:
                    // Weeks start on Sunday because DayOfWeek.Sunday is 0, so a Wednesday anchor
                    // moves back three days.
                    dtStart= dtAnchor.Date.AddDays( -( (Int32)dtAnchor.DayOfWeek ) );
                    break;
                case Interval.Month:
                    dtStart= new DateTime( dtAnchor.Year, dtAnchor.Month, 1 );
                    break;
            }

            TimeSpan tsOffsetElapsed= dtAnchor - dtStart;
            // Example for Day with a 06:00 offset. An 08:00 anchor is past the offset, so the next
            // run is 06:00 tomorrow and the previous one 06:00 today. A 05:00 anchor gives 06:00
            // today as next and 06:00 yesterday as previous. An anchor exactly at the offset is
            // not past it, so next returns the anchor itself.
            if( tsOffsetElapsed > m_tsOffset )
            {
                if( bNext )
                {
                    dtStart= MovePeriod( dtStart, 1 ) + m_tsOffset;
                }
                else
                {
                    dtStart= dtStart + m_tsOffset;
                }
            }
            else
            {
                if( bNext )
                {
                    dtStart= dtStart + m_tsOffset;
                }
                else
                {
                    dtStart= MovePeriod( dtStart, -1 ) + m_tsOffset;
                }
            }

            return dtStart;
        }

        /// <summary>
        /// Moves one or more whole periods forward or back, matching the truncation in
        /// GetStartTime; Hour again uses the default branch.
        /// </summary>
        private DateTime MovePeriod( DateTime dtMove, int intMovement )
        {
            DateTime	dtMoved;

            switch( m_invInterval )
            {
                case Interval.Minute:
                    dtMoved= dtMove.AddMinutes( intMovement );
                    break;
                default:
                    dtMoved= dtMove.AddHours( intMovement );
                    break;
                case Interval.Day:
                    dtMoved= dtMove.AddDays( intMovement );
                    break;
                case Interval.Week:
                    dtMoved= dtMove.AddDays( intMovement * 7 );
                    break;
                case Interval.Month:
                    dtMoved= dtMove.AddMonths( intMovement );
                    break;
            }

            return dtMoved;
        }

        /// <summary>
        /// Length of one period as a TimeSpan. For Month it uses the number of days in dtSource's
        /// month, so April gives 30 days.
        /// </summary>
        private TimeSpan GetMaxShift(DateTime dtSource)
        {
            decimal decMilliseconds;
            
            switch(m_invInterval)
            {
                case Interval.Minute:
                    decMilliseconds = c_decMilliSecondsPerMinute;
                    break;
                default:
                    decMilliseconds = c_decMilliSecondsPerHour;
                    break;
                case Interval.Day:
                    decMilliseconds = c_decMilliSecondsPerDay;
                    break;
                case Interval.Week:
                    decMilliseconds = c_decMilliSecondsPerDay * 7;
                    break;
                case Interval.Month:
                    decMilliseconds= c_decMilliSecondsPerDay * DateTime.DaysInMonth( dtSource.Year, dtSource.Month );
                    break;
            }

            return TimeSpan.FromMilliseconds( (double)decMilliseconds );
        }

        //=============================
        private bool m_bEnabled= true;

        /// <summary>
        /// Set only by the constructor, so the initializer is always replaced.
        /// </summary>
        private readonly Interval m_invInterval= Interval.Hour;
        private TimeSpan m_tsOffset = TimeSpan.Zero;

        #endregion Private methods
    }
}
