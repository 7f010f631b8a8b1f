/*
 * Builds log messages in a text buffer in a vertical layout. OpenMessage writes a header of one
 * "name:\tvalue" line per extra item, the write calls append message text, and CloseMessage can
 * append a bulleted call stack. Text is taken only between OpenMessage and CloseMessage. Fragments
 * from Write join one line until WriteLine ends it. GetBuffer or OutputBuffer hands out the
 * gathered text and empties the buffer, whether or not a message is open.
 */
using System;
using System.Text;
using System.IO;

namespace GalroRo.Interior.Logging.Formater
{
	public class TextFormaterVirtical : IMessageFormater, IMessageBuffer
	{
		// DATA MEMBERS
		bool				_bLineOpen = false;
		readonly StringBuilder	_sbBuffer = new StringBuilder();

		bool					_bMessageOpen = false;
		readonly AdditionalInfoProcessor	_aiAddInfo = null;


		//CONSTRUCTORS
		public TextFormaterVirtical(AdditionalInfoProcessor aiExtraInfo)
		{
			_aiAddInfo = aiExtraInfo;
		}


		// IMessageFormater
		public void OpenMessage(string strCategory, AdditionalInfo aiExtraInfo)
		{
			// Do not accept opening a message when one is allready open
			// of if CloseMessage was not called
			if (!_bMessageOpen)
			{
				// The extra info is stored on the shared processor before its items are read for
				// the header.
				_aiAddInfo.ExtraInfo = aiExtraInfo;
				_WriteAdditionalInfo();

				_bMessageOpen = true;
			}
		}


		public bool IsMessageOpen()
		{
			return _bMessageOpen;
		}


		public void Write(string strMessage)
		{
			if (_bMessageOpen)
			{
				// Starts a new line only if the previous fragment ended one; e.g. Write("a") then
				// Write("b") gives "\nab".
				_LineOpen();
				_sbBuffer.Append(strMessage);
			}
		}

		public void Write(MessageBuilder mbMessage)
		{
			if (_bMessageOpen)
			{
				_LineOpen();
				mbMessage.OutputTo(_sbBuffer);
			}
		}

		public void WriteLine(string strMessage)
		{
			if (_bMessageOpen)
			{
				_LineOpen();
				_sbBuffer.Append(strMessage);
				// Clearing the line flag makes the next write begin on a fresh line.
				_LineClose();
			}
		}

		public void WriteLine(MessageBuilder mbMessage)
		{
			if (_bMessageOpen)
			{
				_LineOpen();
				mbMessage.OutputTo(_sbBuffer);
				_LineClose();
			}
		}


		public void CloseMessage()
		{
			// Do not accept closing if there is no open message
			if (_bMessageOpen)
			{
				if (_aiAddInfo.NeedCallStack)
				{
					_sbBuffer.Append(Environment.NewLine);
					_sbBuffer.AppendLine("Call Stack:");
					_WriteCallstack(_aiAddInfo.CallStack);
				}

				_bMessageOpen = false;
			}
		}

		public string GetBuffer()
		{
			string strBuffer = _sbBuffer.ToString();
			// Resetting the length empties the buffer so the next read returns only newer text.
			_sbBuffer.Length = 0;

			return strBuffer;
		}


		public void OutputBuffer(TextWriter twTarget)
		{
			twTarget.Write(_sbBuffer);
			twTarget.Flush();

			_sbBuffer.Length = 0;
		}


		// Internal methods
		void _WriteAdditionalInfo()
		{
			if (_aiAddInfo.NeedInfo)
			{
				foreach (AdditionalInfoProcessor.Context aiExtra in _aiAddInfo.ItemsSet)
				{
					_sbBuffer.Append(aiExtra.Name);
					_sbBuffer.Append(":\t");
					_sbBuffer.Append(aiExtra.Value);
					_sbBuffer.AppendLine();
				}
			}
		}

		void _ProcessString(string strMessage)
		{
			_LineOpen();
			_sbBuffer.Append(strMessage);
		}


		void _WriteCallstack(string[] astrLines)
		{
			for (int index = 0; index < astrLines.Length; index++)
			{
				string strLine = astrLines[index];

				if (index > 0)
					_sbBuffer.AppendLine();

				_sbBuffer.Append("* ");
				_sbBuffer.Append(strLine);
			}
		}

		void _LineOpen()
		{
			if (!_bLineOpen)
			{
				_sbBuffer.AppendLine();
				_bLineOpen = true;
			}
		}


		void _LineClose()
		{
			if (_bLineOpen)
			{
				// nothing to do
				_bLineOpen = false;
			}
		}
	}
}
