using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace GalroRo.Interior.Forms.Windows {

	/// <summary>
	/// The MRU List class is used for an MRU drop down list.
	/// </summary>
	public class MRUList {
		private ComboBox m_cbUse;
		private int m_nMaxItems = 15;

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="cbUse">The drop down list control that should be used.</param>
		/// <param name="strValues">The starting list values</param>
		public MRUList( ComboBox cbUse, string strValues ) {
			m_cbUse = cbUse;
			SetList( strValues );
		}

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="cbUse">The drop down list control that should be used.</param>
		public MRUList( ComboBox cbUse )
			: this( cbUse, string.Empty ) {
		}

		/// <summary>
		/// The combo box used.
		/// </summary>
		public ComboBox ComboBox {
			get { return m_cbUse; }
		}

		/// <summary>
		/// The maximum number of items that this list should have.
		/// </summary>
		public int MaxItems {
			get { return m_nMaxItems; }
			// Lowering the limit does not trim the list until the next StoreCurrent or SetList.
			set {
				m_nMaxItems = value;
				m_nMaxItems = Math.Max( m_nMaxItems, 5 ); // Limit the number of items in the list from ever being less than 5.
				m_nMaxItems = Math.Min( m_nMaxItems, 100 ); // Limit the number of items in the list from ever being more than 100.
			}
		}

		/// <summary>
		/// Stores the current value of the associated combo box into the list.
		/// If the value is already in the list moves it to the first of the list.
		/// </summary>
		public void StoreCurrent() {
			string strCurrent = m_cbUse.Text.Trim();

			if (!string.IsNullOrEmpty( strCurrent )) {
				// Matching is exact and case-sensitive, so "abc" and "ABC" are kept as separate
				// items.
				int nPos = m_cbUse.Items.IndexOf( strCurrent );

				// An entry already at the top is left alone, including the combo box text.
				if (nPos != 0) {
					if (nPos != -1)
						m_cbUse.Items.RemoveAt( nPos );
					m_cbUse.Items.Insert( 0, strCurrent );
					// Trimming after the insert keeps the newest entry and drops from the bottom.
					TrimToMax();
					m_cbUse.Text = (string)m_cbUse.Items[0];
				}
			}
		}

		/// <summary>
		/// Reads a list of elements from a string into the list.
		/// </summary>
		/// <param name="strList">string text where '\0' denotes seperate items.</param>
		public void SetList( string strList ) {
			m_cbUse.Items.Clear();
			if (strList.Length > 0) {
				// Empty pieces are kept, so "a\0\0b" gives three items with an empty middle one.
				// The constructor calls this before MaxItems can be set, so the default limit of
				// 15 applies then. strList must not be null.
				m_cbUse.Items.AddRange( strList.Split( '\0' ) );
				TrimToMax();
				if (m_cbUse.Items.Count > 0)
					m_cbUse.Text = (string)m_cbUse.Items[0];
			}
		}

		/// <summary>
		/// Returns the list contents as a string
		/// </summary>
		/// <returns>The list contents with \0 seperating each item.</returns>
		public string GetList() {
			StringBuilder sbValues = new StringBuilder();

			for (int i = 0; i < m_cbUse.Items.Count; i++) {
				if (i > 0) {
					sbValues.Append( '\0' );
				}
				// Items are written with ToString and joined with '\0', which SetList splits back.
				// An item containing '\0' would come back as several items.
				sbValues.Append( m_cbUse.Items[i] );
			}

			return sbValues.ToString();
		}

		/// <summary>
		/// Gets the top entry in a list string.
		/// </summary>
		/// <param name="strList">The list string with entries deliniated by a '\0' character.</param>
		/// <returns>The top entry or string.empty if there is not one.</returns>
		public static string GetTop( string strList ) {
			string strResult = string.Empty;

			if (strList.Length > 0) {
				// Returns the text before the first '\0'. For example, "a\0b" gives "a", and a
				// string with no separator is returned whole.
				int nPos = strList.IndexOf( '\0' );
				if (nPos > -1)
					strResult = strList.Substring( 0, nPos );
				else
					strResult = strList;
			}

			return strResult;
		}

		/// <summary>
		/// Trims the list to the easily configured maximum length.
		/// </summary>
		private void TrimToMax() {
			while (m_cbUse.Items.Count > m_nMaxItems) {
				m_cbUse.Items.RemoveAt( m_cbUse.Items.Count - 1 );
			}
		}
	}
}
