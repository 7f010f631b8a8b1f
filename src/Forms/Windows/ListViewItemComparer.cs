/*
 * Orders ListView items by the text of one sub-item column, with a flag that negates each result
 * for descending order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace GalroRo.Interior.Forms.Windows {
	/// <summary>
	/// Used for sorting a listview.
	/// </summary>
	public class ListViewItemComparer : IComparer {
	    private int nColumn;
	    private Boolean bInvert;
	    
	    public ListViewItemComparer() : this( 0, false ) {
	    }
	    
	    public ListViewItemComparer( int nColumn ) : this( nColumn, false ) {
	    }

	    public ListViewItemComparer( int nColumn, Boolean bInvert ) {
	        this.nColumn = nColumn;
	        this.bInvert = bInvert;
	    }

	    public int Column {
	        get { return this.nColumn; }
	        set { this.nColumn = value; }
	    }
	    
	    public bool Invert {
	        get { return this.bInvert; }
	        set { this.bInvert = value; }
	    }

	    /// <summary>
	    /// Flips the current direction in place.
	    /// </summary>
	    public void Reverse() {
	        bInvert = !bInvert;
	    }

	    public int Compare( object x, object y ) {
			// Case-sensitive, culture-aware comparison of the column's text. A column index beyond
			// an item's sub-items throws.
			int nSortResult = string.Compare( ((ListViewItem)x).SubItems[nColumn].Text, ((ListViewItem)y).SubItems[nColumn].Text );

	        // Negating turns, say, -1 into 1, which swaps the order of every pair.
	        if (bInvert)
	            return nSortResult * -1;
	        else
	            return nSortResult;
	    }
	}
}
