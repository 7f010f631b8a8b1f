using System;
using System.Collections.Generic;

namespace GalroRo.Interior.Threading.Specialised
{
	/// <summary>
	/// Provides a queue of pending tasks.
	/// </summary>
	/// <typeparam name="TRun">The type of tasks stored.</typeparam>
	public class TaskQueuePending<TRun>
		where TRun : ITask
	{
		/// <summary>
		/// Every member takes this lock, so each single call is atomic; a Count check followed by
		/// the indexer or Pop is not.
		/// </summary>
		private readonly object m_objLock = new object();
		private readonly List<TRun> m_lstTasks = null;

		/// <summary>
		/// Initialises a new <see cref="TaskQueuePending{TRun}"/>.
		/// </summary>
		public TaskQueuePending()
		{
			m_lstTasks = new List<TRun>();
		}

		/// <summary>
		/// Gets the number of items in the queue.
		/// </summary>
		public int Count
		{
			get
			{
				lock( m_objLock )
				{
					return m_lstTasks.Count;
				}
			}
		}

		/// <summary>
		/// Gets the specified item in the queue.
		/// </summary>
		/// <param name="intIndex">The index of the item to retrieve.</param>
		/// <returns>The item at the specified index.</returns>
		public TRun this[int intIndex]
		{
			get
			{
				lock( m_objLock )
				{
					// Throws ArgumentOutOfRangeException outside 0..Count-1; index 0 is the item
					// Pop returns next.
					return m_lstTasks[intIndex];
				}
			}
		}

		/// <summary>
		/// Pushes a new item onto the queue for execution.
		/// </summary>
		/// <param name="tskRequest">The request to queue.</param>
		public void Push( TRun tskRequest )
		{
			lock( m_objLock )
			{
				m_lstTasks.Add( tskRequest );
			}
		}

		/// <summary>
		/// Pushes a new item onto the top of the queue for execution.
		/// </summary>
		/// <param name="tskRequest">The request to queue.</param>
		public void PushTop( TRun tskRequest )
		{
			lock( m_objLock )
			{
				// Inserting at index 0 shifts every queued item, so PushTop costs time
				// proportional to the queue length.
				m_lstTasks.Insert( 0, tskRequest );
			}
		}

		/// <summary>
		/// Pops the next item off the queue for execution.
		/// </summary>
		/// <returns>The <typeparamref name="TRun"/> to run.</returns>
		public TRun Pop()
		{
			lock( m_objLock )
			{
				// On an empty queue this returns default(TRun), which is null for reference types,
				// so an empty queue and a queued null look the same.
				TRun trTask = default( TRun );

				// Get and remove the next item if possible.
				if( m_lstTasks.Count > 0 )
				{
					trTask = m_lstTasks[0];
					m_lstTasks.RemoveAt( 0 );
				}

				// Send back what ever we have.
				return trTask;
			}
		}

		/// <summary>
		/// Gets whether the queue currently holds the specified task.
		/// </summary>
		/// <param name="tskFind">The request that should be found.</param>
		/// <returns>True if the task is found; false otherwise.</returns>
		public bool Contains(TRun tskFind)
		{
			lock (m_objLock)
			{
				// Matches by the default equality of TRun.
				return m_lstTasks.Contains(tskFind);
			}
		}

		/// <summary>
		/// Gets whether the queue currently has a pending task that matches the
		/// specified criteria.
		/// </summary>
		/// <param name="predCondition">The condition to test.</param>
		/// <returns>True if the task is found; false otherwise.</returns>
		public bool Contains(Predicate<TRun> predCondition)
		{
			lock (m_objLock)
			{
				return m_lstTasks.FindIndex( predCondition ) != -1;
			}
		}

		/// <summary>
		/// Removes the specified item from the queue, if it exists.
		/// </summary>
		/// <param name="tskRemove">The request to remove.</param>
		public void Remove(TRun tskRemove)
		{
			lock( m_objLock )
			{
				if (m_lstTasks.Count > 0)
				{
					m_lstTasks.Remove(tskRemove);
				}
			}
		}

		/// <summary>
		/// Removes the first item in the queue that meets the supplied condition,
		/// if any.
		/// </summary>
		/// <param name="predCondition">The condition to test.</param>
		public void Remove(Predicate<TRun> predCondition)
		{
			lock (m_objLock)
			{
				for (int intIndex = 0; intIndex < m_lstTasks.Count; intIndex++)
				{
					if (predCondition(m_lstTasks[intIndex]))
					{
						// Stops after the first match; later matches stay queued.
						m_lstTasks.RemoveAt(intIndex);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Removes all items in the queue that meet the supplied condition, if any.
		/// </summary>
		/// <param name="predCondition">The condition to test.</param>
		public void RemoveAll(Predicate<TRun> predCondition)
		{
			lock (m_objLock)
			{
				for (int intIndex = 0; intIndex < m_lstTasks.Count; )
				{
					if (predCondition(m_lstTasks[intIndex]))
					{
						// The index is not advanced here because RemoveAt shifts the next item
						// into the current slot.
						m_lstTasks.RemoveAt(intIndex);
					}
					else
					{
						intIndex++;
					}
				}
			}
		}
		/// <summary>
		/// Clears the queue.
		/// </summary>
		public void Clear()
		{
			lock (m_objLock)
			{
				m_lstTasks.Clear();
			}
		}

		/// <summary>
		/// Adds the <see cref="TaskQueuePending{TRun}"/> data into the specified linked
		/// list at the end.
		/// </summary>
		/// <param name="lstTarget">The list to add to.</param>
		/// <param name="bTransfer">True to transfer the items into the target
		/// collection; false to add to the target collection. Transferring will
		/// remove the items from this collection, while adding will leave them
		/// intact in this instance.</param>
		internal void AddTo( LinkedList<TRun> lstTarget, bool bTransfer )
		{
			lock( m_objLock )
			{
				for( int intIndex = 0; intIndex < m_lstTasks.Count; intIndex++ )
				{
					lstTarget.AddLast( m_lstTasks[intIndex] );
				}

				// Without transfer the same items are held both here and in the target.
				if( bTransfer )
				{
					m_lstTasks.Clear();
				}
			}
		}

		/// <summary>
		/// Adds the <see cref="TaskQueuePending{TRun}"/> data into the specified linked
		/// list at the top (ie. beginning of the collection).
		/// </summary>
		/// <param name="lstTarget">The list to add to.</param>
		/// <param name="bTransfer">True to transfer the items into the target
		/// collection; false to add to the target collection. Transferring will
		/// remove the items from this collection, while adding will leave them
		/// intact in this instance.</param>
		internal void AddToTop( LinkedList<TRun> lstTarget, bool bTransfer )
		{
			lock( m_objLock )
			{
				// Walks backwards so AddFirst keeps the queue order: [A, B, C] adds C, then B,
				// then A, leaving A, B, C at the front of the target.
				for( int intIndex = m_lstTasks.Count - 1; intIndex >= 0; intIndex-- )
				{
					lstTarget.AddFirst( m_lstTasks[intIndex] );
				}

				if( bTransfer )
				{
					m_lstTasks.Clear();
				}
			}
		}
	}
}
