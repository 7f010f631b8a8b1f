using System;
using System.Collections.Generic;

namespace GalroRo.Interior.Threading.Specialised
	{
		/// <summary>
		/// Unidirectional queue for returning results from worker threads.
		/// </summary>
		/// <remarks>
		/// Workers insert task results into the Response as they are completed.<br />
		/// Interrogation of the Response is thread safe. Intended for asynchronous status updates.
		/// </remarks>
		/// <typeparam name="TRes">The status type that represents the asynchronous response.</typeparam>
		public class TaskResultPipe<TRes>
			{
				#region Fields
				private readonly object m_objLock = new object();

				/// <summary>
				/// Newest result sits at the front and oldest at the back.
				/// </summary>
				private readonly LinkedList<TRes> m_lstResults = null;
				#endregion

				#region Constructors

				/// <summary>
				/// Default constructor
				/// </summary>
				public TaskResultPipe()
					{
						m_lstResults = new LinkedList<TRes>();
					}

				#endregion Constructors

				#region Methods

				/// <summary>
				/// Gets the response count.
				/// </summary>
				/// <returns>Number of responses in the queue</returns>
				public Int32 Count
					{
						get
							{
								lock (m_objLock)
									return m_lstResults.Count;
							}
					}
				/// <summary>
				/// Inserts the specified response into the collection.
				/// </summary>
				/// <param name="resPush">The response.</param>
				public void Push(TRes resPush)
					{
						lock (m_objLock)
							m_lstResults.AddFirst(resPush);
					}
				/// <summary>
				/// Removes and returns the oldest response from the collection.
				/// </summary>
				/// <returns>The response.</returns>
				public TRes Pop()
					{
						TRes resResult;
						lock (m_objLock)
							{
								// An empty pipe returns default(TRes), which for reference types
								// is null and cannot be told apart from a pushed null.
								resResult = default(TRes);
								if (m_lstResults.Count > 0)
									{
										resResult = m_lstResults.Last.Value;

										m_lstResults.RemoveLast();
									}
								return resResult;
							}
					}
				/// <summary>
				/// Moves the newest responses in the collection to another collection.
				/// </summary>
				/// <param name="lstTarget">The target collection.</param>
				/// <param name="intMax">The maximum number of items to move.</param>
				public void PopTop(LinkedList<TRes> lstTarget, Int32 intMax)
					{
						lock (m_objLock)
							{
								// Takes from the front, so the newest results come first; intMax
								// of zero or less moves nothing.
								while ((m_lstResults.Count > 0) && (intMax > 0))
									{
										lstTarget.AddLast(m_lstResults.First.Value);
										m_lstResults.RemoveFirst();
										intMax -= 1;
									}
							}
					}
				/// <summary>
				/// Moves all the responses in the collection to another collection.
				/// </summary>
				/// <param name="lstTarget">The target collection.</param>
				public void PopAll(LinkedList<TRes> lstTarget)
					{
						lock (m_objLock)
							{
								while (m_lstResults.Count > 0)
									{
										// Items are appended newest first, the reverse of Pop's
										// order.
										lstTarget.AddLast(m_lstResults.First.Value);
										m_lstResults.RemoveFirst();
									}
							}
					}
				/// <summary>
				/// Removes all the responses from the collection.
				/// </summary>
				public void Clear()
					{
						lock (m_objLock)
							m_lstResults.Clear();
					}

				#endregion Methods
			}
	}
