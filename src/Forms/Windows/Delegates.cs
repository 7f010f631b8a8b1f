/*
 * Runs a text-setting delegate on the thread that owns a control, passing the string through
 * Control.Invoke as its single argument.
 */
using System.Windows.Forms;

namespace GalroRo.Interior.Forms.Windows {
	/// <summary>
	/// Simple encapsulation of simple delegates.
	/// </summary>
	public class Delegates {

		public delegate void SetTextCallback( string strText );

		public delegate void SimpleCallback();

		public static void SetText( Control cntrDest, SetTextCallback delInvoke, string strText ) {
			cntrDest.Invoke( delInvoke, new object[] { strText } );
		}
	}
}
