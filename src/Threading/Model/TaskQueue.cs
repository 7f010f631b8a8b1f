using System;
using System.Collections.Generic;
using GalroRo.Interior.Threading.Specialised;

namespace GalroRo.Interior.Threading.Model
	{
		/// <summary>
		/// LinkedList based queue
		/// </summary>
		/// <typeparam name="TRun">The runable task type.</typeparam>
		public class TaskQueue<TRun> where TRun : ITask
			{
				#region Fields

				/// <summary>
				/// Locker object for thread safe operation
				/// </summary>
				private readonly object m_objLock = new object();
				/// <summary>
				/// Task manager owner
				/// </summary>
				private readonly ITaskManager m_tmOwner = null;
				/// <summary>
				/// Task queue
				/// </summary>
				private readonly LinkedList<TRun> m_lstTasks = null;

				#endregion Fields

				#region Constructors

				/// <summary>
				/// Default constructor
				/// </summary>
				public TaskQueue(ITaskManager tmOwner)
					{
						m_tmOwner = tmOwner;
						m_lstTasks = new LinkedList<TRun>();
					}

				#endregion Constructors

				#region Methods

				// Public Methods
				/// <summary>
				/// Gets the number of existing tasks in the queue.
				/// </summary>
				/// <returns>Task count</returns>
				public Int32 Count
					{
						get
							{
								lock (m_objLock)
									return m_lstTasks.Count;
							}
					}
				/// <summary>
				/// Inserts the specified task on the end of the queue.
				/// </summary>
				/// <param name="tskRequest">The task.</param>
				public void Push(TRun tskRequest)
					{
						// The list is changed under the lock but the manager is woken outside it.
						lock (m_objLock)
							m_lstTasks.AddLast(tskRequest);

						//Abort idle threads and start another maintainence cycle if this task manager is suspended.
						m_tmOwner.WakeManager();
					}
				/// <summary>
				/// Inserts the specified pending task collection on the end of the queue.
				/// </summary>
				/// <param name="tqpTasks">The task.</param>
				/// <param name="bTransfer">If true then transfer all tasks</param>
				public void Push(TaskQueuePending<TRun> tqpTasks, Boolean bTransfer)
					{
						lock (m_objLock)
							tqpTasks.AddTo(m_lstTasks, bTransfer);

						//Abort idle threads and start another maintainence cycle if this task manager is suspended.
						m_tmOwner.WakeManager();
					}
				/// <summary>
				/// Inserts the specified task on the front of the queue.
				/// </summary>
				/// <param name="tskRequest">The task.</param>
				public void PushTop(TRun tskRequest)
					{
						lock (m_objLock)
							m_lstTasks.AddFirst(tskRequest);

						//Abort idle threads and start another maintainence cycle if this task manager is suspended.
						m_tmOwner.WakeManager();
					}

				/// <summary>
				/// Inserts the specified pending task collection at the front of the queue.
				/// </summary>
				/// <param name="tqpTasks">The task.</param>
				/// <param name="bTransfer">If true then transfer all tasks</param>
				public void PushTop(TaskQueuePending<TRun> tqpTasks, Boolean bTransfer)
					{
						lock (m_objLock)
							tqpTasks.AddToTop(m_lstTasks, bTransfer);

						//Abort idle threads and start another maintainence cycle if this task manager is suspended.
						m_tmOwner.WakeManager();
					}
				/// <summary>
				/// Determines whether the queue contains the specified task.
				/// </summary>
				/// <param name="tskFind">The task.</param>
				/// <returns>Success of search</returns>
				public Boolean Contains(TRun tskFind)
					{
						lock (m_objLock)
							return m_lstTasks.Contains(tskFind);
					}
				/// <summary>
				/// Removes the given task from the collection.
				/// </summary>
				/// <param name="tskRemove">The task.</param>
				public void Remove(TRun tskRemove)
					{
						lock (m_objLock)
							{
								// Remove takes only the first match by equality.
								if (m_lstTasks.Count > 0)
									{
										m_lstTasks.Remove(tskRemove);
									}
							}
					}
				/// <summary>
				/// Determines whether the queue contains the specified task.
				/// </summary>
				/// <param name="predCondition">Test condition</param>
				/// <returns>Success of search</returns>
				public Boolean Contains(Predicate<TRun> predCondition)
					{
						lock (m_objLock)
							{
								LinkedListNode<TRun> llnTemp = m_lstTasks.First;
								while (llnTemp != null)
									{
										if (predCondition(llnTemp.Value))
											{
												return true;
											}
										llnTemp = llnTemp.Next;
									}
								return false;
							}
					}
				/// <summary>
				/// Removes the given task from the collection.
				/// </summary>
				/// <param name="predCondition">Test condition</param>
				public void Remove(Predicate<TRun> predCondition)
					{
						lock (m_objLock)
							{
								LinkedListNode<TRun> llnTemp = m_lstTasks.First;
								while (llnTemp != null)
									{
										if (predCondition(llnTemp.Value))
											{
												// Only the first matching task is removed.
												m_lstTasks.Remove(llnTemp);
												return;
											}
										llnTemp = llnTemp.Next;
									}
							}
					}
				/// <summary>
				/// Removes all tasks that match the given predicate from the collection.
				/// </summary>
				/// <param name="predCondition">Test condition</param>
				public void RemoveAll(Predicate<TRun> predCondition)
					{
						lock (m_objLock)
							{
								LinkedListNode<TRun> llnTemp = m_lstTasks.First;
								LinkedListNode<TRun> llnCurrent;
								while (llnTemp != null)
									{
										llnCurrent = llnTemp;
										// The next node is taken before the current one may be
										// removed, since a removed node has no Next.
										llnTemp = llnTemp.Next;
										if (predCondition(llnCurrent.Value))
											{
												m_lstTasks.Remove(llnCurrent);
											}
									}
							}
					}
				/// <summary>
				/// Removes all the tasks from the collection.
				/// </summary>
				public void Clear()
					{
						lock (m_objLock)
							m_lstTasks.Clear();
					}

				// Internal Methods
				/// <summary>
				/// Removes and returns the oldest task in the queue.
				/// </summary>
				/// <returns>The task.</returns>
				internal TRun Pop()
					{
						TRun tskResult;
						lock (m_objLock)
							{
								// An empty queue returns default(TRun), for reference types null.
								tskResult = default(TRun);
								if (m_lstTasks.Count > 0)
									{
										tskResult = m_lstTasks.First.Value;

										m_lstTasks.RemoveFirst();
									}
								return tskResult;
							}
					}
				/// <summary>
				/// Inserts the specified task on the front of the queue.
				/// </summary>
				/// <param name="tUnPop">The task.</param>
				internal void UnPop(TRun tUnPop)
					{
						lock (m_objLock)
							m_lstTasks.AddFirst(tUnPop);
					}

				#endregion Methods
			}
	}
