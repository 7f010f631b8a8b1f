/*
 * Declares the array change kinds and a handler delegate for array changes.
 */
namespace GalroRo.Interior.Collections {
	public enum ArrayChangeType
	{
		Added,
		Removed,
		Changed,
		Reset
	}

	public delegate void ArrayChangedEventHandler(object sender, ArrayChangedEventArgs e);

}
