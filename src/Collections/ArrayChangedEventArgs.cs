using System;

namespace GalroRo.Interior.Collections
{
	/// <summary>
	/// Carries the kind of array change and the index it applies to.
	/// </summary>
	public class ArrayChangedEventArgs : EventArgs
	{
		ArrayChangeType	m_ctChange;
		int			m_nIndex;

		/// <summary>
		/// An index of -1 means the change has no single position, such as a reset.
		/// </summary>
		public ArrayChangedEventArgs( ArrayChangeType ctChange ) : this(ctChange, -1)
		{ }
		/// <summary>
		/// A change at the given index.
		/// </summary>
		public ArrayChangedEventArgs( ArrayChangeType ctChange, int nIndex )
		{
			m_ctChange = ctChange;
			m_nIndex = nIndex;
		}

		/// <summary>
		/// The kind of change.
		/// </summary>
		public ArrayChangeType Change
		{
			get
			{
				return m_ctChange;
			}
		}

		/// <summary>
		/// The index of the change, or -1.
		/// </summary>
		public int Index
		{
			get
			{
				return m_nIndex;
			}
		}
	}  // class ArrayChangedEventArgs
} // namespace GalroRo.Interior.Collections
