using System;
using System.Collections.Generic;
using System.Text;

namespace GalroRo.Interior.Threading.Model
{
	/// <summary>
	/// Provides a collection of schedule items.
	/// </summary>
	public class ScheduleCollection : ISchedule
	{
		/// <summary>
		/// Held while child schedules are queried, so every child call runs under this lock.
		/// </summary>
		private readonly object m_objLock = new object();
		private readonly List<ISchedule> m_lstSchedules = new List<ISchedule>();

		/// <summary>
		/// Initialises an empty <see cref="ScheduleCollection"/>.
		/// </summary>
		protected internal ScheduleCollection()
		{
		}

		/// <summary>
		/// Gets the number of schedule items in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				lock( m_objLock )
				{
					return m_lstSchedules.Count;
				}
			}
		}

		/// <summary>
		/// Appends the supplied schedule to the end of the list.
		/// </summary>
		/// <param name="schNew">The schedule to add.</param>
		public void Add(ISchedule schNew)
		{
			lock (m_objLock)
			{
				m_lstSchedules.Add(schNew);
			}
		}

		/// <summary>
		/// Removes the specified schedule from the collection.
		/// </summary>
		/// <param name="schRemove">The schedule to remove.</param>
		public void Remove(ISchedule schRemove)
		{
			lock (m_objLock)
			{
				m_lstSchedules.Remove(schRemove);
			}
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			lock (m_objLock)
			{
				m_lstSchedules.Clear();
			}
		}

		#region ISchedule Members

		/// <summary>
		/// Gets whether any child schedules are eligible for execution.
		/// </summary>
		/// <returns>True if any schedule is ready for execution; false otherwise.</returns>
		public bool IsRunable()
		{
			lock (m_objLock)
			{
				// Stops at the first runnable child; an empty collection is never runnable.
				for (int intIndex = 0; intIndex < m_lstSchedules.Count; intIndex++)
				{
					ISchedule schItem = m_lstSchedules[intIndex];

					if (schItem.IsRunable())
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Gets the time until the next execution should be carried out.
		/// </summary>
		/// <param name="dtAnchor">The time from which to measure.</param>
		/// <returns>The smallest time until the next run of any child schedule.</returns>
		public int TimeUntilNextRun(DateTime dtAnchor)
		{
			lock (m_objLock)
			{
				// Starting at int.MaxValue means a collection with no runnable child reports
				// int.MaxValue; otherwise the smallest runnable child value wins, e.g. children at
				// 500 and 120 give 120.
				int intResult = int.MaxValue;

				for (int intIndex = 0; intIndex < m_lstSchedules.Count; intIndex++)
				{
					ISchedule schItem = m_lstSchedules[intIndex];

					if (schItem.IsRunable())
					{
						intResult = Math.Min( intResult, schItem.TimeUntilNextRun( dtAnchor ) );
					}
				}

				return intResult;
			}
		}

		/// <summary>
		/// Gets the specified schedule item by index.
		/// </summary>
		/// <param name="intIndex">The index of the schedule item to retrieve.</param>
		/// <returns>The <see cref="ISchedule"/> at the specified <paramref name="intIndex"/>.</returns>
		public ISchedule this[int intIndex]
		{
			get 
			{
				lock (m_objLock)
				{
					// Throws ArgumentOutOfRangeException outside 0..Count-1.
					return m_lstSchedules[intIndex];
				}
			}
		}
		#endregion ISchedule Members

		/// <summary>
		/// Gets a string representation of the object.
		/// </summary>
		public override string ToString()
		{
			// Same output as ToString(0).
			return ToString( 0 );
		}

		/// <summary>
		/// Gets a string representation of the object.
		/// </summary>
		/// <param name="intIndent">The number of indentation caracters to use.</param>
		public string ToString( int intIndent )
		{
			lock (m_objLock)
			{
				StringBuilder sb = new StringBuilder();

				// Child strings are appended with no separator between them.
				foreach (ISchedule item in m_lstSchedules)
				{
					sb.Append( item.ToString() );
				}

				return sb.ToString();
			}
		}
	}
}
