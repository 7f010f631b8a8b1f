using System.Collections.Generic;

namespace GalroRo.Interior.Collections
{
	#region ListChangedEventHandler
	/// <summary>
	/// Represents the method that will handle the ListChanged event of a IList.
	/// </summary>
	public delegate void ListChangedEventHandler<T>( IList<T> sender, ListChangedEventArgs<T> e );
	#endregion

	#region ListChangeType
	/// <summary>
	/// Describes what type of change has occurred on a IList.
	/// </summary>
	public enum ListChangeType : int
	{
		/// <summary>
		/// An item has been added to the list
		/// </summary>
		Added,
		/// <summary>
		/// An item has been removed from the list
		/// </summary>
		Removed,
		/// <summary>
		/// An item has been changed
		/// </summary>
		Changed,
		/// <summary>
		/// The entire list has changed
		/// </summary>
		Reset
	}
	#endregion
}
