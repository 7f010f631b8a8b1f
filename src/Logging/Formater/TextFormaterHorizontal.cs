/*
 * Builds log text in a StringBuilder as tab-indented lines, one message at a time. Each message is
 * bracketed by OpenMessage and CloseMessage, and any Write or WriteLine made while no message is
 * open is dropped. OpenMessage stores the message's extra info on the shared
 * AdditionalInfoProcessor. It then writes a header line led by the category, or by the processor's
 * timestamp when the category is empty. CloseMessage adds the call stack when the processor asks
 * for one. Text builds up across messages until GetBuffer or OutputBuffer takes it and empties the
 * buffer.
 */
using System;
using System.IO;
using System.Text;

namespace GalroRo.Interior.Logging.Formater
{
    //--------------------------------------------------------------------
    // The TextFormaterHorizontal class is used to format horizontal file output.
    //--------------------------------------------------------------------
    public class TextFormaterHorizontal : IMessageFormater, IMessageBuffer
    {
        //====================================================================
        #region Construction

        public TextFormaterHorizontal( AdditionalInfoProcessor aiExtraInfo )
        {
            // The processor is kept for the object's whole life. OpenMessage overwrites its
            // ExtraInfo for each message, and the header, the context list and the call stack are
            // all read from it.
            _aiAddInfo = aiExtraInfo;
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// The value is not checked here. A line after a prefix gets IndentLevel + 1 tabs and any
        /// other line gets IndentLevel + 2, so StringBuilder.Append accepts the count only while
        /// IndentLevel stays at -1 or above.
        /// </summary>
        public int IndentLevel
        {
            set{ _intIndentLevel= value; }
            get{ return _intIndentLevel; }
        }

        #endregion Public Properties

        #region Public Methods

        //------------------------------------------------------------
        // Used to format a new log entry
        //------------------------------------------------------------
        public void OpenMessage( string strCategory, AdditionalInfo aiExtraInfo )
        {
            // A second OpenMessage before CloseMessage is ignored, so the header and extra info
            // from the first call stay in force.
            if( !_bMessageOpen )
            {
                _aiAddInfo.ExtraInfo = aiExtraInfo;
                _WriteAdditionalInfo( strCategory );
                _bMessageOpen = true;
            }
        }

        //------------------------------------------------------------
        public bool IsMessageOpen()
        {
            return _bMessageOpen;
        }

        //------------------------------------------------------------
        // Used to add a new string to a message
        //------------------------------------------------------------
        public void Write( string strText )
        {
            if( !_bMessageOpen )
                return;

            // Text is added without closing its last line, so the next Write continues on the same
            // line.
            _ProcessString( strText, false );
        }

        //------------------------------------------------------------
        // Used to add a new string to message
        //------------------------------------------------------------
        public void Write( MessageBuilder mbMessage )
        {
            if( !_bMessageOpen )
                return;

            // A new indented line starts only when none is open; otherwise the builder's output
            // goes onto the current line.
            _LineOpen( String.Empty );

            // The builder writes straight into the shared buffer at the continuation indent of
            // IndentLevel + 2.
            mbMessage.OutputTo( _sbBuffer, _intIndentLevel + 2, false );
        }

        //------------------------------------------------------------
        // Used to add a new string to message
        //------------------------------------------------------------
        public void WriteLine( string strMessage )
        {
            if( !_bMessageOpen )
                return;

            _ProcessString( strMessage, true );
        }

        //------------------------------------------------------------
        // Used to add a new string to message
        //------------------------------------------------------------
        public void WriteLine( MessageBuilder mbMessage )
        {
            if( !_bMessageOpen )
                return;

            _LineOpen( String.Empty );

            mbMessage.OutputTo( _sbBuffer, _intIndentLevel + 2, false );

            // Closing the line here makes the next text start on a new line.
            _LineClose();
        }

        //------------------------------------------------------------
        public void CloseMessage()
        {
            if( !_bMessageOpen )
                return;


            // Call stack lines follow the message body, and only the first one is led by the "Call
            // Stack" label.
            if( _aiAddInfo.NeedCallStack )
            {
                _WriteCallstack( _aiAddInfo.CallStack, "Call Stack" );

            }

            // Closes whatever line is still open, so the next message's header starts on its own
            // line.
            _LineClose();

            _bMessageOpen = false;
        }

        //------------------------------------------------------------
		public string GetBuffer()
        {
            // Returns everything gathered since the last drain and then empties the buffer, so
            // each call sees only new text.
            string strGet= _sbBuffer.ToString();

            _sbBuffer.Length= 0;

            return strGet;
        }

        //------------------------------------------------------------
        public void OutputBuffer( TextWriter twTarget )
        {
			// The buffer is cleared only after Write and Flush return, so if either throws the
			// text is kept.
			twTarget.Write( _sbBuffer );
			twTarget.Flush();

			_sbBuffer.Length= 0;
        }

        #endregion Public Methods

        #region Private Methods

        //------------------------------------------------------------
        private void _WriteAdditionalInfo( string strCategory )
        {
            // With an empty category the header starts with the processor's timestamp; either way
            // the prefix is followed by IndentLevel + 1 tabs.
            if( String.IsNullOrEmpty( strCategory ) )
            {
                _LineOpen( _aiAddInfo.TimeStamp );
            }
            else
            {
                _LineOpen( strCategory );
            }

            // When no context is wanted, the header line is left open and the first message text
            // follows on the same line. Otherwise the bracketed list ends the header line, for
            // example "[a, b]" for two items.
            if( _aiAddInfo.NeedInfo)
            {
                _sbBuffer.Append( "[" );
                foreach( AdditionalInfoProcessor.Context acContext in _aiAddInfo.ItemsSet )
                {
                    // A comma goes before each item whose Index is above zero, so the list depends
                    // on the first item having Index 0.
                    if( acContext.Index > 0 )
                    {
                        _sbBuffer.Append( ", " );
                    }
                    _sbBuffer.Append( acContext.Value );
                }

                _sbBuffer.Append( "]" );
                _LineClose();
            }
        }

        //------------------------------------------------------------
        private void _ProcessString( string strMessage, bool bCloseLine )
        {
            String[] astrLines= null;
            String strLine;
            int intIndex= 0;

            //..................................
            astrLines = strMessage.Split( _acCRNL );
			// Split treats '\r' and '\n' as separate separators, so "a\r\nb" gives "a", "", "b".
			// Empty pieces are skipped, which drops blank lines as well as the gap inside each
			// CRLF.
			while( intIndex < astrLines.Length )
			{
				strLine = astrLines[intIndex];
				if( strLine.Length > 0 )
				{
				    _LineOpen( String.Empty );

				    _sbBuffer.Append( strLine );

				    // Every piece except the last closes its line. The last stays open on Write,
				    // so later text can join it.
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

        //------------------------------------------------------------
        private void _WriteCallstack( string[] astrLines, string strStamp )
        {
            String strLine;
            int intIndex= 0;

            //..................................
            while( intIndex < astrLines.Length )
            {
                strLine = astrLines[intIndex];
                // The first frame gets the "Call Stack" label and every frame is marked "* ". At
                // IndentLevel 0, two frames give "Call Stack\t* f1" and then "\t\t* f2".
                if( intIndex == 0 )
                {
                    _LineOpen( strStamp );
                }
                else
                {
                    _LineOpen( String.Empty );
                }

                _sbBuffer.Append( "* " );
                _sbBuffer.Append( strLine );

                // The last frame's line is left open, and CloseMessage closes it.
                if( intIndex < astrLines.Length - 1 )
                {
                    _LineClose();
                }
                intIndex++;
            }
        }

        //======================
        private void _LineOpen( string strPrefix )
        {
            // The line break is written here, at the start of the next line, and not in
            // _LineClose. So the buffer never ends with a line break, and the first line of an
            // empty buffer has none in front of it.
            if( !_bLineOpen )
            {
                if( _sbBuffer.Length > 0 )
                {
                    _sbBuffer.AppendLine();
                }

                // A prefixed line gets one tab fewer than a continuation line. At IndentLevel 0
                // that gives "Cat\t" plus the text, against "\t\t" plus the text.
                if( String.IsNullOrEmpty( strPrefix ) )
                {
                    _Output_Indent( true );
                }
                else
                {
                    _sbBuffer.Append( strPrefix );
                    _Output_Indent( false );
                }


                _bLineOpen = true;
            }
        }

        //------------------------------------------------------------
        private void _LineClose()
        {
            // Only clears the flag; the line break comes from the next _LineOpen.
            if (_bLineOpen)
            {
                _bLineOpen = false;
            }
        }

        //------------------------------------------------------------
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

        #endregion Private Methods

        #region Private Fields

        /// <summary>
        /// Holds all formatted text until it is drained; every write path appends to it.
        /// </summary>
        private readonly StringBuilder _sbBuffer = new StringBuilder();
        private readonly char[]     _acCRNL= { '\r','\n' };
		/// <summary>
		/// True between OpenMessage and CloseMessage; it gates every write.
		/// </summary>
		private bool				_bMessageOpen = false;
		/// <summary>
		/// True while the current line still accepts text; _LineOpen reads it to decide whether to
		/// start a new line.
		/// </summary>
		private bool				_bLineOpen = false;
        private int                 _intIndentLevel = 0;

        private readonly AdditionalInfoProcessor _aiAddInfo= null;

        //--------------------------------------------------------------------
        #endregion Private Fields
    } // class TextFormaterHorizontal

} // Namespace GalroRo.Interior.Logging.Formater
