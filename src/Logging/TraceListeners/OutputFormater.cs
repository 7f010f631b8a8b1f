/*
 * Buffers trace output as tab-indented lines, putting the time of day and an optional category in
 * front of the first new line each call opens. There is no message open or closed state: each
 * Write and WriteLine is split and appended at once. A line left open by Write takes the start of
 * the next call's text without a stamp. Continuation lines get one tab more than stamped lines.
 * GetBuffer and OutputBuffer hand over the text and empty the buffer.
 */
using System;
using System.IO;
using System.Text;

namespace GalroRo.Interior.Logging.TraceListeners
{
    public class OutputFormater: global::GalroRo.Interior.Logging.Formater.IMessageBuffer
    {
        public int IndentLevel
        {
            set{ _intIndentLevel= value; }
            get{ return _intIndentLevel; }
        }

        public void Write( string strText )
        {
            _ProcessString( strText, String.Empty, false );
        }

        public void Write( string strText, string strCategory )
        {
            _ProcessString( strText, strCategory, false );
        }

        public void WriteLine( string strMessage )
        {
            _ProcessString( strMessage, String.Empty, true );
        }

        public void WriteLine( string strMessage, string strCategory )
        {
            _ProcessString( strMessage, strCategory, true );
        }

		public string GetBuffer()
        {
            // Returns the text gathered since the last drain and clears the buffer.
            string strGet= _sbBuffer.ToString();

            _sbBuffer.Length= 0;

            return strGet;
        }

        public void OutputBuffer( TextWriter twTarget )
        {
			// The buffer is cleared only after Write and Flush return, so if either throws the
			// text is kept.
			twTarget.Write( _sbBuffer );
			twTarget.Flush();

			_sbBuffer.Length= 0;
        }

        private void _ProcessString( string strMessage, string strCategory, bool bCloseLine )
        {
            String[] astrLines= null;
            String strLine;
            int intIndex= 0;

            bool	bStamped= false;

            //..................................
            astrLines = strMessage.Split( _acCRNL );
			// Splitting on '\r' and '\n' separately leaves an empty piece inside every CRLF, and
			// empty pieces are skipped, as are blank lines.
			while( intIndex < astrLines.Length )
			{
				strLine = astrLines[intIndex];
				if( strLine.Length > 0 )
				{
				    // Only the first line this call opens is stamped. If an earlier Write left a
				    // line open, the first piece joins it unstamped and the stamp moves to the
				    // next new line. For example, Write("a") then Write("b\nc") gives "<time>\tab"
				    // and then "<time>\tc".
				    if( _LineOpen( !bStamped, strCategory ) )
				    {
				        bStamped= true;
				    }

				    _sbBuffer.Append( strLine );

				    // Every piece except the last closes its line; on Write the last stays open
				    // for the next call.
				    if( intIndex < astrLines.Length - 1 || bCloseLine )
				    {
				        _LineClose();
				    }
				}
				intIndex++;
			}
			// A closing call ends the open line even when its own text is empty.
			if( bCloseLine ) _LineClose();
        }

        /// <summary>
        /// Returns true only when it opened a new stamped line. It returns false when a line was
        /// already open or when it wrote a plain continuation indent.
        /// </summary>
        private bool _LineOpen( bool bStamp, string strCategory )
        {
            bool	bReturn= false;

            if( !_bLineOpen )
            {
                // The line break is written at the start of the next line, so the buffer never
                // ends with one.
                if( _sbBuffer.Length > 0 )
                {
                    _sbBuffer.AppendLine();
                }

                if( bStamp )
                {
                    _Output_Stamp( strCategory );
                    _Output_Indent( false );
                    bReturn= true;
                }
                else
                {
                    _Output_Indent( true );
                }


                _bLineOpen = true;
            }

	        return bReturn;
        }

        private void _LineClose()
        {
            if( _bLineOpen )
            {
                _bLineOpen= false;
            }

        }

        private void _Output_Stamp( string strCategory )
        {
            // Local time is written as hours, minutes, seconds and milliseconds. A non-empty
            // category follows in brackets after a tab, as in "<time>\t[Net]", and _LineOpen then
            // adds IndentLevel + 1 tabs.
            _sbBuffer.AppendFormat( "{0:HH:mm:ss.fff}", DateTime.Now );
            if( !String.IsNullOrEmpty( strCategory ) )
            {
                _sbBuffer.Append( "\t[" );
                _sbBuffer.Append( strCategory );
                _sbBuffer.Append( "]" );
            }
        }

        private void _Output_Indent( bool bOverhang )
        {
            if( bOverhang )
            {
                _sbBuffer.Append( '\t', _intIndentLevel + 2 );
            }
            else
            {
                _sbBuffer.Append( '\t', _intIndentLevel + 1 );
            }
        }

        private readonly StringBuilder _sbBuffer = new StringBuilder();
        private readonly char[]		_acCRNL= { '\r','\n' };
        private bool				_bLineOpen = false;
        private int					_intIndentLevel = 0;

    } // class OutputFormater

} // Namespace GalroRo.Interior.Logging.TraceListeners
