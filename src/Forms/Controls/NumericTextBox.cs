using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalroRo.Interior.Forms.Controls
{
	/// <summary>
	/// A WinForms textbox that accepts only numerical values.
	/// </summary>
	[ToolboxBitmap(typeof(TextBox))]
	public class NumericTextBox : TextBox
	{
		#region Constructors / Dispose() code (don't touch)

		public NumericTextBox() { }
		
		protected override void Dispose( bool disposing ) { base.Dispose( disposing ); }
		
		#endregion

		#region Properties

		bool bAllowNegative;
		public bool AllowNegative
		{
			get { return bAllowNegative; }
			set { bAllowNegative = value; }
		}

		bool bAllowDecimal;
		public bool AllowDecimal
		{
			get { return bAllowDecimal; }
			set { bAllowDecimal = value; }
		}

		#endregion

		#region Events

		/// <summary>
		/// This is at the heart of the class.  Before the key goes down, we look for it
		/// and make sure it's numerical or (more subtle) not the decimal if the decimal's
		/// not allowed, or else the negative sign if they're not allowed or another negative
		/// sign already exists
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Control characters such as Backspace count as valid so editing keys keep working;
			// anything else but a digit starts out rejected.
			bool bInvalidChar = !(Char.IsControl(e.KeyChar) || Char.IsDigit(e.KeyChar));

			if (bInvalidChar)
			{
				if (bAllowDecimal && e.KeyChar == '.')	// Decimals are valid
				{
					// Removing any existing point before accepting the new one keeps at most one,
					// so the latest point typed wins. The caret keeps its place in the digits, so the
					// new point lands where it was typed.
					int intCaret = (Text.IndexOf('.') >= 0 && Text.IndexOf('.') < SelectionStart) ? SelectionStart - 1 : SelectionStart;
					Text = Text.Replace(".", String.Empty);	// Don't allow more than one
					SelectionStart = intCaret;
					bInvalidChar = false;
				}
				else if (bAllowNegative && e.KeyChar == '-')	// Negatives are valid
				{
					// When the sign is already there the key stays rejected, so '-' toggles the
					// sign off rather than adding a second one.
					if (Text.Length > 0 && Text[ 0 ] == '-')	// Pressing negative character when it already exists will remove it
					{
						Text = Text.Substring( 1, Text.Length - 1 );
					}
					else	// Pressing negative character when it doesn't exist forces it to the beginning
					{
						// Collapsing the selection to the start makes the typed '-' land in front
						// and replace nothing.
						SelectionStart = 0;
						SelectionLength = 0;
						bInvalidChar = false;
					}
				}
			}
			
			e.Handled = bInvalidChar;	// Actually mark the key as being handled

			base.OnKeyPress( e );
		}

		/// <summary>
		/// We're watching for an numeric that goes below zero so we can change its color.  It should 
		/// still be allowed, for partial numeric entries (for instance, they might type '-' before
		/// typing '1.0', which would at some point be -1, which is below zero)
		/// </summary>
		protected override void OnTextChanged( EventArgs e )
		{
			try
			{
				// Partial entries such as an empty box, "-" or "." fail to parse and fall to the
				// default color; "-1" turns red and "0" black.
				if (Double.Parse(Text) < 0)
				{	// Change to red-tinged text if it goes below zero
					ForeColor = Color.Red;
				}
				else
				{	// Change to black for all other cases
					ForeColor = Color.Black;
				}
			}
			catch
			{	// Any invalid entries get the default control text color
				ForeColor = SystemColors.ControlText;
			}
			
			base.OnTextChanged( e );
		}

		#endregion
	}
}
