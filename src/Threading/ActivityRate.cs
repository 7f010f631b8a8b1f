using System;
using System.Collections.Generic;

namespace GalroRo.Interior.Threading
{
	/// <summary>
	/// Estimates events per second from the samples still inside a time window; old samples are
	/// pruned when the rate is read.
	/// </summary>
	public class ActivityRate
	{
		/// <summary>
		/// Defaults keep 20 samples with a window of 20 × 0.25 = 5 seconds.
		/// </summary>
		public ActivityRate()
			: this(20, 0.25)
		{
		}

		private object m_objLock = new object();
		public ActivityRate(int intMaxToStore, double dblDecayRate)
		{
			m_intMaxSamples = intMaxToStore;
			// The window scales with the sample count: 40 samples at 0.5 give 20 seconds.
			m_tsDecayWindow = TimeSpan.FromSeconds(intMaxToStore * dblDecayRate);
		}
		private List<Sample> m_lstSamples = new List<Sample>();
		private int m_intMaxSamples;
		private TimeSpan m_tsDecayWindow;

		public void AddSample(int intCount)
		{
			lock (m_objLock)
			{
				// Insert new sample
				m_lstSamples.Insert(0, new Sample(intCount));
				// Trim the list to the exact size
				while (m_lstSamples.Count > m_intMaxSamples)
				{
					// Newest samples sit at index 0, so trimming from the end drops the oldest
					// first.
					m_lstSamples.RemoveAt(m_lstSamples.Count - 1);
				}
			}
		}

		public decimal GetRate()
		{
			lock (m_objLock)
			{
				// Can't calculate without any samples
				if (m_lstSamples.Count == 0)
					return 0;

				int intSum = 0;
				// MinValue as the start means any sample age beats it; if every sample is pruned
				// it stays negative and the rate is 0.
				TimeSpan tsMaxTime = TimeSpan.MinValue;

				// Go backwards, so we can remove old samples as we go.
				for (int i = m_lstSamples.Count - 1; i >= 0; i--)
				{
					Sample smpSample = m_lstSamples[i];

					TimeSpan tsSample = smpSample.Age;
					if (tsSample > m_tsDecayWindow)
					{	// Remove no longer used samples
						// Walking from the end keeps the indices of unvisited entries valid after
						// RemoveAt.
						m_lstSamples.RemoveAt(i);
					}
					else
					{
						// keep track of maximum time covered
						if (tsSample > tsMaxTime)
						{ tsMaxTime = tsSample; }
						// Sum up number changed
						intSum += smpSample.Count;
					}
				}

				// Avoid possible DivideByZeroException
				if (tsMaxTime.Ticks > 0)
				{
					// Ticks divided by TicksPerSecond give seconds: 30 events over a 3-second-old
					// oldest sample gives 10 per second.
					return (decimal)intSum / (((decimal)tsMaxTime.Ticks) / TimeSpan.TicksPerSecond);
				}
				// Also reached when all samples are too new to have a measurable age, or when all
				// of them were pruned.
				return 0;

			}
		}

		private struct Sample
		{
			public DateTime Stamp;
			public int Count;

			public Sample(int intCount)
			{
				// Local time is used for both stamp and age, so a clock change shifts sample ages.
				this.Stamp = DateTime.Now;
				this.Count = intCount;
			}

			public TimeSpan Age
			{
				get { return DateTime.Now - Stamp; }
			}
		}
	}
}
