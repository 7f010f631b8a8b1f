/*
 * Holds the kind of list change and, optionally, the position it affects; both are set in the
 * constructor and are read-only afterwards.
 */
using System;

namespace GalroRo.Interior.Collections
{
	public class ListChangedEventArgs<T>
	{
		ListChangeType	m_ctChange;
		int			m_nIndex;

		/// <summary>
		/// Without an index the position is stored as -1, so Index is -1 for changes not tied to
		/// one item.
		/// </summary>
		public ListChangedEventArgs( ListChangeType ctChange ) : this(ctChange, -1)
		{ }
		public ListChangedEventArgs( ListChangeType ctChange, int nIndex )
		{
			m_ctChange = ctChange;
			m_nIndex = nIndex;
		}

		public ListChangeType Change
		{
			get
			{
				return m_ctChange;
			}
		}

		public int Index
		{
			get
			{
				return m_nIndex;
			}
		}
	}  // class ListChangedEventArgs
} // namespace GalroRo.Interior.Collections
