using System;
using System.Text;

namespace GalroRo.Interior.Logging
{
	/// <summary>
	/// Collects the text of one log message, together with its category and extra-info flags,
	/// before it is handed to a formatter.
	/// </summary>
	public class MessageBuilder
	{
		/// <summary>
		/// The buffer is reused across messages through Clear, so it is never reallocated. That is
		/// why it is readonly.
		/// </summary>
		private readonly StringBuilder _sbBuffer = new StringBuilder();
		private string _strCategory = string.Empty;
		private AdditionalInfo _aiExtraInfo = AdditionalInfo.None;

		#region Constructors
		public MessageBuilder()
		{
		}

		public MessageBuilder( string strCategory )
		{
			_strCategory = strCategory;
		}

		public MessageBuilder( AdditionalInfo aiExtraInfo )
		{
			_aiExtraInfo = aiExtraInfo;
		}

		public MessageBuilder( string strCategory, AdditionalInfo aiExtraInfo )
		{
			_strCategory = strCategory;
			_aiExtraInfo = aiExtraInfo;
		}

		#endregion


		#region Properties
		/// <summary>
		/// Defines the category for the message.
		/// </summary>
		public string Category
		{
			get { return _strCategory; }
			set { _strCategory = value; }
		}

		/// <summary>
		/// Defines the additional message information to be displayed
		/// </summary>
		public AdditionalInfo ExtraInfo
		{
			get { return _aiExtraInfo; }
			set { _aiExtraInfo = value; }
		}
		#endregion

		#region Writing
		/// <summary>
		/// Writes the value of a Boolean value to the buffer.
		/// </summary>
		public void Write( bool value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a Byte variable to the text buffer.
		/// </summary>
		public void Write( byte value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a character to the buffer.
		/// </summary>
		public void Write( char value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a decimal variable to the text buffer.
		/// </summary>
		public void Write( decimal value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a double-precision floating-point variable to the text buffer.
		/// </summary>
		public void Write( double value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a character array to the text buffer.
		/// </summary>
		public void Write( char[] value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a Int16 variable to the text buffer.
		/// </summary>
		public void Write( Int16 value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a Int32 variable to the text buffer.
		/// </summary>
		public void Write( Int32 value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a Int64 variable to the text buffer.
		/// </summary>
		public void Write( Int64 value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a Object variable to the text buffer.
		/// </summary>
		public void Write( object value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a SByte variable to the text buffer.
		/// </summary>
		public void Write( sbyte value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a Single variable to the text buffer.
		/// </summary>
		public void Write( float value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a String variable to the text buffer.
		/// </summary>
		public void Write( string value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a UInt16 variable to the text buffer.
		/// </summary>
		public void Write( UInt16 value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a UInt32 variable to the text buffer.
		/// </summary>
		public void Write( UInt32 value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the value of a UInt64 variable to the text buffer.
		/// </summary>
		public void Write( UInt64 value ) { _sbBuffer.Append( value ); }
		/// <summary>
		/// Writes the specified character multiple times to the buffer.
		/// </summary>
		public void Write( char value, int repeatCount ) { _sbBuffer.Append( value, Math.Max( repeatCount, 0 ) ); }
		/// <summary>
		/// Writes count characters of a string, starting at startIndex, to the buffer.
		/// </summary>
		public void Write( string value, int startIndex, int count ) { _sbBuffer.Append( value, startIndex, count ); }
		/// <summary>
		/// Writes multiple characters of a character array to this buffer.
		/// </summary>
		public void Write( char[] value, int startIndex, int charCount ) { _sbBuffer.Append( value, startIndex, charCount ); }
		#endregion

		#region Writing with Formatting

		/// <summary>
		/// Writes the value of an object using a specified format provider to the buffer.
		/// </summary>
		public void WriteFormat( string format, object arg0 ) { _sbBuffer.AppendFormat( format, arg0 ); }
		/// <summary>
		/// Writes the value of objects using a specified format provider to the buffer.
		/// </summary>
		public void WriteFormat( string format, params object[] args ) { _sbBuffer.AppendFormat( format, args ); }
		/// <summary>
		/// Writes the value of objects using a specified format provider to the buffer.
		/// </summary>
		public void WriteFormat( IFormatProvider provider, string format, params object[] args ) { _sbBuffer.AppendFormat( provider, format, args ); }
		/// <summary>
		/// Writes the value of two objects using a specified format provider to the text buffer.
		/// </summary>
		public void WriteFormat( string format, object arg0, object arg1 ) { _sbBuffer.AppendFormat( format, arg0, arg1 ); }
		/// <summary>
		/// Writes the value of three objects using a specified format provider to the text buffer.
		/// </summary>
		public void WriteFormat( string format, object arg0, object arg1, object arg2 ) { _sbBuffer.AppendFormat( format, arg0, arg1, arg2 ); }
		#endregion

		#region Writing with Line Breaks

		/// <summary>
		/// Writes a line terminator to the buffer.
		/// </summary>
		public void WriteLine() { _sbBuffer.AppendLine(); }
		/// <summary>
		/// Writes a String to the buffer.
		/// </summary>
		public void WriteLine( string value ) { _sbBuffer.AppendLine( value ); }
		#endregion

		#region Output Buffer Helpers
		/// <summary>
		/// Copies the buffer exactly as written, with no indentation and no change to line breaks.
		/// </summary>
		internal void OutputTo( StringBuilder sbTarget )
		{
			sbTarget.Append( _sbBuffer );
		}

		/// <summary>
		/// Copies the buffer and re-indents every line with intIndent tabs. For example, "a\r\nb"
		/// with indent 2 and bIndentFirstLine gives "\t\ta", a newline, then "\t\tb".
		/// </summary>
		internal void OutputTo( StringBuilder sbTarget, int intIndent, bool bIndentFirstLine )
		{
			// An empty message adds nothing, not even the first-line indent.
			if( _sbBuffer.Length == 0 )
				return;

			char ch;
			int nTick = 0;
			bool bNeedNewLine = false;

			// This is only a capacity hint. The extra tabs added for later lines can still grow
			// the target.
			sbTarget.EnsureCapacity( _sbBuffer.Length + intIndent );
			if( bIndentFirstLine )
				sbTarget.Append( '\t', intIndent );

			while( nTick < _sbBuffer.Length )
			{
				ch = _sbBuffer[nTick];
				switch( ch )
				{
					// Any run of CR and LF characters becomes a single line break. Blank lines are
					// therefore dropped, and the only line terminator used is AppendLine's.
					case '\n':
					case '\r':
						bNeedNewLine = true;
						break;

					default:
						// A break is written only when more text follows, so trailing newlines in
						// the buffer never reach the target.
						if( bNeedNewLine )
						{
							sbTarget.AppendLine();
							sbTarget.Append( '\t', intIndent );
							bNeedNewLine = false;
						}
						sbTarget.Append( ch );
						break;
				}

				nTick++;
			}
		}

		/// <summary>
		/// The category and text are reset, but ExtraInfo keeps its value for the next message.
		/// </summary>
		internal void Clear()
		{
			_strCategory = string.Empty;
			_sbBuffer.Length = 0;
		}
		#endregion

	}
}
