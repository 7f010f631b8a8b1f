/*
 * Records a fixed deadline, the current local time plus a given number of milliseconds, and
 * reports how much of it is left, never less than zero.
 */
using System;

namespace GalroRo.Interior.Threading.Model
{
	// *************************************************************************
	// * Class : TimeRemaining
	// *************************************************************************
	public sealed class TimeRemaining
	{
		// Data members
		readonly long _lnEndTime;


		// Constructors
		public TimeRemaining(int nTimeLapse)
		{
			// Milliseconds times TicksPerMillisecond give ticks; e.g. 250 ms adds 2,500,000 ticks.
			_lnEndTime = (DateTime.Now.Ticks + (nTimeLapse * TimeSpan.TicksPerMillisecond));
		}


		// Properties
		public int MilliSecondsRemaining
		{
			get
			{
				// Integer division drops partial milliseconds; e.g. 15,000 ticks left gives 1 ms.
				long lnTimeLeft = ((_lnEndTime - DateTime.Now.Ticks) / TimeSpan.TicksPerMillisecond);
				return ((lnTimeLeft > 0) ? (int)lnTimeLeft : 0);
			}
		}

		public long TicksRemaining
		{
			get
			{
				long lnTimeLeft = (_lnEndTime - DateTime.Now.Ticks);
				return ((lnTimeLeft > 0) ? lnTimeLeft : 0);
			}
		}

		public bool Expired
		{
			// True from the exact end tick on, when the remaining time already reads zero.
			get { return (DateTime.Now.Ticks >= _lnEndTime); }
		}
	}
}
