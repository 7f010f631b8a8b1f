/*
 * Base for monitored work that keeps status, progress message, position and size, the first error
 * and the time of the last change, all behind one lock. Subclasses can reach that lock through
 * SyncObject. Every update sets LastChange only when a value really differs, so LastChange marks
 * the last real change. The status starts as Queued, and position and size start at -1 until
 * progress is reported.
 */
using System;

namespace GalroRo.Interior.Threading.Managment
{
	public abstract class BaseMonitored : IMonitored
	{
		#region Private Members /////////////////////////////////////////////

		/// <summary>
		/// Every getter and update locks this object, so a reader never sees a half-applied change.
		/// </summary>
		private readonly object m_objLock = new object();

		private string	m_strName = string.Empty;
		private TaskStatus	m_stStatus = TaskStatus.Queued;

		private DateTime	m_dtLastChange = DateTime.Now;
		private string		m_strMessage = string.Empty;

		/// <summary>
		/// A value of -1 means no position or size has been reported yet.
		/// </summary>
		private int		m_intTaskPosition = -1;
		private int		m_intTaskSize = -1;

		private Exception	m_expError = null;

		#endregion

		#region Construction /////////////////////////////////////////////////
		protected BaseMonitored()
		{
		}

		#endregion


		#region Public /////////////////////////////////////////////////////

		public string Name
		{
			get { lock(m_objLock) { return m_strName; } }
			protected set { lock(m_objLock) { m_strName = value; } }
		}

		public TaskStatus Status
		{
			get { lock(m_objLock) { return m_stStatus; } }
		}

		public int TaskPosition
		{
			get { lock(m_objLock) { return m_intTaskPosition; } }
		}

		public int TaskSize
		{
			get { lock(m_objLock){ return m_intTaskSize; } }
		}

		public string Message
		{
			get { lock(m_objLock) { return m_strMessage; } }
		}

		public Exception Error
		{
			get { lock(m_objLock) { return m_expError; } }
		}

		public DateTime LastChange
		{
			get { lock(m_objLock) { return m_dtLastChange; } }
		}

		/// <summary>
		/// Subclasses can lock this same object, so their own changes are atomic with the status
		/// and progress kept here.
		/// </summary>
		protected object SyncObject
		{
			get { return m_objLock; }
		}

		#endregion

		#region Monitor Publics /////////////////////////////////////////////////

		/// <summary>
		/// This is true only for Complete with no recorded error. An error stored through
		/// UpdateError leaves it false even after Complete.
		/// </summary>
		public bool CompletedSucssfully()
		{
			lock(m_objLock)
			{
				return (m_stStatus == TaskStatus.Complete && m_expError == null);
			}
		}

		public virtual bool IsExecuting()
		{
			lock(m_objLock)
			{
				return (m_stStatus == TaskStatus.Executing);
			}
		}

		/// <summary>
		/// Reached only through IMonitored, and it does the same as the protected Abandon().
		/// </summary>
		void IMonitored.Abandon()
		{
			SetStatus(TaskStatus.Abandoned);
		}

	#endregion


	#region Monitor Properties /////////////////////////////////////////////////

		protected internal void UpdateProgress(string strMessage)
		{
			lock(m_objLock)
			{
				// string.Compare treats null as less than any string, so replacing an empty
				// message with null still counts as a change and moves LastChange.
				if(string.Compare(m_strMessage, strMessage) != 0)
				{
					m_strMessage = strMessage;
					m_dtLastChange = System.DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Each of the three values is checked on its own. For example, going from ("Copy", 2, 10)
		/// to ("Copy", 3, 10) changes only the position, and LastChange moves once.
		/// </summary>
		protected internal void UpdateProgress(string strMessage, int intTaskPosition, int intTaskSize)
		{
			lock(m_objLock)
			{
			    if(string.Compare(m_strMessage, strMessage) != 0)
			    {
				    m_strMessage = strMessage;
				    m_dtLastChange = System.DateTime.Now;
			    }

			    if(m_intTaskPosition != intTaskPosition)
			    {
				    m_intTaskPosition = intTaskPosition;
				    m_dtLastChange = System.DateTime.Now;
			    }

			    if(m_intTaskSize != intTaskSize)
			    {
				    m_intTaskSize = intTaskSize;
				    m_dtLastChange = System.DateTime.Now;
			    }
			}
		}

		protected internal void UpdateProgress(int intTaskPosition, int intTaskSize)
		{
			lock (m_objLock)
			{
				if (m_intTaskPosition != intTaskPosition)
				{
					m_intTaskPosition = intTaskPosition;
					m_dtLastChange = System.DateTime.Now;
				}

				if (m_intTaskSize != intTaskSize)
				{
					m_intTaskSize = intTaskSize;
					m_dtLastChange = System.DateTime.Now;
				}
			}
		}

		protected internal void UpdateProgress(string strMessage, int intTaskPosition)
		{
			lock(m_objLock)
			{
				if(string.Compare(m_strMessage, strMessage) != 0)
				{
					m_strMessage = strMessage;
					m_dtLastChange = System.DateTime.Now;
				}

				if(m_intTaskPosition != intTaskPosition)
				{
					m_intTaskPosition = intTaskPosition;
					m_dtLastChange = System.DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Only the first error is kept, and the status is not changed. SetErrorStatus later keeps
		/// this stored error rather than its own argument.
		/// </summary>
		protected internal void UpdateError(Exception expError)
		{
			lock(m_objLock)
			{
				if(m_expError == null)
				{
					m_expError = expError;
					m_dtLastChange = System.DateTime.Now;
				}
			}
		}

	#endregion

		protected internal void Abandon()
		{
			SetStatus(TaskStatus.Abandoned);
		}

		/// <summary>
		/// Unlike Abandon(), this sets the status to Error, not Abandoned.
		/// </summary>
		protected internal void Abandon(Exception expError)
		{
			SetErrorStatus(expError);
		}

		/// <summary>
		/// Each call returns a new MonitorProxy wrapping this object.
		/// </summary>
		protected MonitorProxy CreateProxy()
		{
			return new MonitorProxy(this);
		}


		#region Private Utils /////////////////////////////////////////////////

		/// <summary>
		/// Sets Error status once, keeping the first error, even one UpdateError recorded; later
		/// errors change nothing.
		/// </summary>
		protected void SetErrorStatus(Exception expError)
		{
			lock(m_objLock)
			{
				if(m_stStatus != TaskStatus.Error)
				{
					m_stStatus = TaskStatus.Error;
					if(m_expError == null) m_expError = expError;
					m_dtLastChange = System.DateTime.Now;
				}
			}
		}

		/// <summary>
		/// No transition is checked here, so any status can replace any other, including Error.
		/// </summary>
		protected void SetStatus(TaskStatus stNew)
		{
			lock(m_objLock)
			{
				if(m_stStatus != stNew)
				{
					m_stStatus = stNew;
					m_dtLastChange = System.DateTime.Now;
				}
			}
		}

		#endregion
	}
}
