/*
 * Declares a handler delegate receiving a sender and PropertySpecEventArgs.
 */
namespace GalroRo.Interior.Forms.Windows {
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);

}
