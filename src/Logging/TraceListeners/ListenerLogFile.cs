/*
 * Routes Trace output into a LogFile through one shared OutputFormater. The Write overloads only
 * copy the indent level and hand text to the formatter. Only WriteLine then passes the formatter
 * itself to the log file. AddListener and RemoveListener register and unregister an instance with
 * Trace.Listeners.
 */
using System.Diagnostics;
using System.Collections.Generic;
using GalroRo.Interior.Logging.Formater;

namespace GalroRo.Interior.Logging.TraceListeners
{
	public class ListenerLogFile : TraceListener
	{
		#region Private Vars /////////////////////////////////////////////////

		/// <summary>
		/// One formatter is kept for the listener's whole life, so every write lands in the same
		/// object that WriteLine later hands to the log file.
		/// </summary>
		private OutputFormater	_tfsFormater = new OutputFormater();
		private readonly LogFile		_lfOutput = null;

		#endregion


		#region Construction /////////////////////////////////////////////////

		public ListenerLogFile(LogFile lfOutput)
		{
			_lfOutput = lfOutput;
			// The writers below call WriteIndent themselves, which copies the indent level.
			NeedIndent = true;
		}

		#endregion


		#region Properties /////////////////////////////////////////////////

		public override bool IsThreadSafe
		{
			// The shared formatter takes no lock, so Trace locks this listener around each call.
			get { return false; }
		}

		#endregion


		#region Inheirited Writers /////////////////////////////////////////

		public override void Write(string message)
		{
			WriteIndent();
			_tfsFormater.Write(message);
		}

		public override void Write(string message, string category)
		{
			WriteIndent();
			_tfsFormater.Write(message, category);
		}

		public override void WriteLine(string message)
		{
			WriteIndent();
			_tfsFormater.WriteLine(message);

			// The log file gets the formatter only once a line is ended; text from plain Write
			// calls goes no further until then.
			_lfOutput.Write(_tfsFormater);
		}

		#endregion


		/// <summary>
		/// No indent characters are written here; the level is only copied, so indenting is left to
		/// the formatter.
		/// </summary>
		protected override void WriteIndent()
		{
			_tfsFormater.IndentLevel = IndentLevel;
		}


		/// <summary>
		/// The new listener is returned so the caller can later pass it to RemoveListener.
		/// </summary>
		public static ListenerLogFile AddListener(LogFile lfOutput)
		{
			ListenerLogFile tllf = new ListenerLogFile(lfOutput);

			Trace.Listeners.Add(tllf);

			return tllf;
		}

		public static void RemoveListener(ListenerLogFile tllfRemove)
		{
			Trace.Listeners.Remove(tllfRemove);
		}
	}
}
