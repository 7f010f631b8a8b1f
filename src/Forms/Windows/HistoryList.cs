/*
 * Keeps an ordered list of strings with a cursor for back-and-forward browsing. AddEntry appends
 * and jumps the cursor to the newest entry, while MoveBack and MoveForward step it through
 * Position_Set, which clamps to the list bounds.
 */
using System;
using System.Collections.Generic;

namespace GalroRo.Interior.Forms.Windows {
	/// <summary>
	/// Simple encapsulation of a generic list used for browsing back and forth.
	/// </summary>
	internal class HistoryList {
		private bool m_bUnique;
		private List<string> m_lstItems = new List<string>();
		/// <summary>
		/// -1 means no current entry, so CurrentEntry returns an empty string.
		/// </summary>
		private int m_nPosition = -1;
		private int m_nSizeLimit = 100;
		private bool m_bAllowAdd = true;

		public HistoryList() {
		}

		public HistoryList( bool bUnique ) {
			m_bUnique = bUnique;
		}

		public bool AllowAdd {
			get { return m_bAllowAdd; }
			set { m_bAllowAdd = value; }
		}

		public string CurrentEntry {
			get {
				if (Position_IsValid()) {
					return m_lstItems[m_nPosition];
				}
				return string.Empty;
			}
		}

		public int EntryCount {
			get { return m_lstItems.Count; }
		}

		public void AddEntry( string strNewEntry ) {
			if (m_bAllowAdd) {
				// In unique mode an earlier copy is dropped first, so re-adding a string moves it
				// to the end.
				if (m_bUnique) {
					m_lstItems.Remove( strNewEntry );
				}
				// Oldest entries go first, and trimming runs before the add, so the list can reach
				// 101 entries.
				while (m_lstItems.Count > m_nSizeLimit) {
					m_lstItems.RemoveAt( 0 );
				}
				m_lstItems.Add( strNewEntry );
				Position_Set( m_lstItems.Count - 1 );
			}
		}

		public bool IsFirst() {
			return (m_nPosition == 0 && m_lstItems.Count > 0);
		}

		public bool IsLast() {
			return (m_nPosition == m_lstItems.Count - 1 && m_lstItems.Count > 0);
		}

		public bool MoveForward() {
			return Position_Set( m_nPosition + 1 );
		}

		public bool MoveBack() {
			return Position_Set( m_nPosition - 1 );
		}

		/// <summary>
		/// Clamps to 0..Count-1. With 3 entries at position 2, MoveForward asks for 3, gets 2, and
		/// returns false since nothing moved.
		/// </summary>
		private bool Position_Set( int nNewPos ) {
			nNewPos = Math.Max( nNewPos, 0 );
			nNewPos = Math.Min( nNewPos, m_lstItems.Count - 1 );
			if (m_nPosition != nNewPos) {
				m_nPosition = nNewPos;
				return true;
			}
			return false;
		}

		private bool Position_IsValid() {
			return m_nPosition >= 0 && m_nPosition < m_lstItems.Count;
		}
	}
}
