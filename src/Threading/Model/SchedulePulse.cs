/*
 * Describes a fixed-interval schedule whose run times are whole multiples of the repeat interval
 * counted from tick zero, together with an enabled flag that IsRunable reports. TimeUntilNextRun
 * rounds the anchor up to the next boundary and measures the distance from the local clock in
 * milliseconds.
 */
using System;

namespace GalroRo.Interior.Threading.Model {
	public class SchedulePulse : ISchedule
	{
		bool			m_bEnabled = true;
		TimeSpan		m_tsRepeatInterval = TimeSpan.Zero;

		public SchedulePulse( TimeSpan tsRepeatInterval )
		{
			m_tsRepeatInterval = tsRepeatInterval;
		}

		public bool Enabled
		{
			get { return m_bEnabled; }
			set { m_bEnabled = value; }
		}

		public TimeSpan RepeatInterval
		{
			get { return m_tsRepeatInterval; }
		}

		/// <summary>
		/// Example with a one hour interval and anchor 10:20: the due time is 11:00, so at 10:45
		/// the result is 900000. A due time already passed gives a negative value, and large
		/// results are capped at Int32.MaxValue.
		/// </summary>
		public int TimeUntilNextRun( DateTime dtAnchor )
		{
			DateTime dtDue = GetStartTime( dtAnchor );

			return (int)Math.Min( Int32.MaxValue, ( dtDue - DateTime.Now ).TotalMilliseconds );
		}

		public bool IsRunable()
		{
			return m_bEnabled;
		}

		public override string ToString()
		{ return ToString(0); }
		public string ToString(int intIndent)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append('\t', intIndent);
			sb.AppendLine("Schedule");

			sb.Append('\t', intIndent + 1);
			sb.Append("Enabled:");
			sb.Append('\t');
			sb.AppendLine(m_bEnabled ? "Yes" : "No");

			sb.Append('\t', intIndent + 1);
			sb.Append("Repeat Interval:");
			sb.Append('\t');
			// Whole days count into the hours, so an interval of 1 day 2 hours prints as 26:00:00.
			sb.AppendFormat("{0:00}:{1:00}:{2:00}", (int)m_tsRepeatInterval.TotalHours, m_tsRepeatInterval.Minutes, m_tsRepeatInterval.Seconds);
			sb.AppendLine();

			return sb.ToString();
		}

		DateTime GetStartTime(DateTime dtAnchor)
		{
			long lngPeriods = 0;
			long lngStart = 0;

			// The interval must be non-zero; a zero interval throws DivideByZeroException here.
			lngPeriods = dtAnchor.Ticks / m_tsRepeatInterval.Ticks;
			// Integer division truncates, so this is the boundary at or before the anchor.
			lngStart = lngPeriods * m_tsRepeatInterval.Ticks;

			// give us a start date that is after the current time
			if(lngStart < dtAnchor.Ticks) {
				// Only a start strictly before the anchor moves forward, so an anchor exactly on a
				// boundary is returned as is.
				lngStart += m_tsRepeatInterval.Ticks;
			}

			return new DateTime(lngStart);
		}
	} // class SchedulePulse
} // namespace GalroRo.Interior.Threading.Model
