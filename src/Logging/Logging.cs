using System;
using System.Diagnostics;


namespace GalroRo.Interior.Logging
{
	/// <summary>
	/// Represents a traditional log keeping applcation that can write named log sinks when and where you need.
	/// </summary>
	/// <remarks>Access the collection of available log sinks through the static Sinks property.</remarks>
	public static class Logging
	{
		#region Class State

		/// <summary>Mutext used sync of the static state</summary>
		private static readonly object _objLock = new object();

		/// <summary>Master output filter mask used to turn off logging of unwanted types of message</summary>
		private static MessageType _mtMaster = MessageType.All;

		/// <summary>Holds a collection of possible sinks, or destinations to send the output messages.</summary>
		private static LogSinkCollection _lscSinks;

		#endregion Class State
		#region Public interface

		/// <summary>Access the collection of log sinks, the destinations to which log messages will be sent.</summary>
		/// <remarks>Disable and read the sink collection through this read-only access property.
		/// This property is thread safe.</remarks>
		/// <example>How to add and configure logging targets, and turn off logging.
		/// <code><![CDATA[
		/// Logging.Sinks.Add(new LogFileSink(MessageType.All, @"C:\Logs", "output"));
		/// Logging.Sinks.Add(new EventLogSink(MessageType.Error | MessageType.Critical, "MyApp"));
		/// Logging.MasterFilter = MessageType.Error | MessageType.Warning;
		/// Logging.MasterFilter = MessageType.None;
		/// ]]></code></example>
		public static LogSinkCollection Sinks
		{
			get
			{
				// Lazy creation under the lock guarantees every caller shares one collection, even
				// on a race during first use.
				lock (_objLock) // Sync State
				{
					// Ensure initialized on first use
					if (_lscSinks == null) { _lscSinks = new LogSinkCollection(); }
					return _lscSinks;
				}
			}
		}

		/// <summary>The master message type filter, outputs have to meet this filtering first determining if they will be sent to the log output target</summary>
		public static MessageType MasterFilter
		{
			// Note that the Write overloads read _mtMaster directly without this lock.
			get { lock (_objLock) { return _mtMaster; } }
			set { lock (_objLock) { _mtMaster = value; } }
		}

		#region All categorys, General

		/// <summary>Sends a new message builder object to the log, allows for more complex formating and input then a simple call to the Write overloads</summary>
		/// <param name="mbMessage">Message builder object containing the message to send to the logs</param>
		public static void Write(MessageBuilder mbMessage)
		{ Sinks.Write(mbMessage, _mtMaster); }

		/// <summary>Overload allowing an additional filter parameter that only existing within this one specific call</summary>
		public static void Write(MessageBuilder mbMessage, MessageType mtOut)
		{ Sinks.Write(mbMessage, mtOut & _mtMaster); }

		/// <summary>Writes a simple message out to the log sink, note that logging happens even if the application is not in configured mode.
		/// <para>Calling this method is the same as Writing a very low grade (MessageType.Infomration) information or log message. Value Category == string.Empty </para></summary>
		/// <param name="strMessage">Message to write out</param>
		public static void Write(string strMessage)
		{ Sinks.Write(strMessage, string.Empty, AdditionalInfo.None, MessageType.Information & _mtMaster); }

		/// <summary>Writes a simple message out to the log sink, note that logging happens even if the application is not in configured mode.
		/// <para>Calling this method is the same as Writing a very low grade (MessageType.Infomration) information or log message.</para></summary>
		/// <param name="strMessage">Message to write out</param>
		/// <param name="strCategory">Category of mesage, as desired, note that excluded messsage types on this sink are not reported regardless of category</param>
		public static void Write(string strMessage, string strCategory)
		{ Sinks.Write(strMessage, strCategory, AdditionalInfo.None, MessageType.Information & _mtMaster); }

		/// <summary>Overload allowing an additional filter parameter that only existing within this one specific call</summary>
		public static void Write(string strMessage, string strCategory, MessageType mtOut)
		{ Sinks.Write(strMessage, strCategory, AdditionalInfo.None, mtOut & _mtMaster); }
		/// <summary>Overload allowing an additional filter parameter that only existing within this one specific call</summary>
		public static void Write(string strMessage, MessageType mtOut)
		{ Sinks.Write(strMessage, string.Empty, AdditionalInfo.None, mtOut & _mtMaster); }

		/// <summary>Overload allowing additional information (such as and Exception and most derived classes) to be associated with the message that is logged.</summary>
		/// <remark>Original message and Info will be passed to the Log target in an outut message, but this additional metadata is provided to the log target only, not as part of the output string.</remark>
		public static void Write(string strMessage, AdditionalInfo aiExtraInfo)
		{ Sinks.Write(strMessage, string.Empty, aiExtraInfo, MessageType.Information & _mtMaster); }

		/// <summary>Overload allowing additional information (such as and Exception and most derived classes) to be associated with the message that is logged.</summary>
		/// <remark>Original message and Info will be passed to the Log target in an outut message, but this additional metadata is provided to the log target only, not as part of the output string.</remark>
		public static void Write(string strMessage, string strCategory, AdditionalInfo aiExtraInfo)
		{ Sinks.Write(strMessage, strCategory, aiExtraInfo, MessageType.Information & _mtMaster); }

		/// <summary>Overload allowing an additional filter parameter that only exists within this one specific call</summary>
		public static void Write(string strMessage, string strCategory, MessageType mtOut, AdditionalInfo aiExtraInfo)
		{ Sinks.Write(strMessage, strCategory, aiExtraInfo, mtOut & _mtMaster); }

		/// <summary>Overload allowing an additional filter parameter that only exists within this one specific call, and additional information that is provided to the sink without being added to the output message</summary>
		public static void Write(string strMessage, MessageType mtOut, AdditionalInfo aiExtraInfo)
		{ Sinks.Write(strMessage, string.Empty, aiExtraInfo, mtOut & _mtMaster); }

		#endregion General

		#region Information

		/// <summary>Sends an informational message to the log</summary>
		public static void WriteInformation(string strMessage)
		{ Sinks.Write(strMessage, string.Empty, AdditionalInfo.None, MessageType.Information & _mtMaster); }

		/// <summary>Sends an informational message to the log</summary>
		public static void WriteInformation(string strMessage, string strCategory)
		{ Sinks.Write(strMessage, strCategory, AdditionalInfo.None, MessageType.Information & _mtMaster); }

		/// <summary>Sends an informational message to the log, plus additional meta infomration that will be logged but not contained in the resulting message</summary>
		public static void WriteInformation(string strMessage, string strCategory, AdditionalInfo aiExtraInfo)
		{ Sinks.Write(strMessage, strCategory, aiExtraInfo, MessageType.Information & _mtMaster); }

		/// <summary>Sends a new message builder object to the log, of informational type allows for more complex formating and input then a simple call to the class overloads</summary>
		/// <param name="mbMessage">Message builder object containing the message to send to the logs</param>
		public static void WriteInformation(MessageBuilder mbMessage)
		{ Sinks.Write(mbMessage, MessageType.Information & _mtMaster); }

		#endregion Information

		#region Activity

		/// <summary>Sends an activity message to the log</summary>
		public static void WriteActivity(string strMessage)
		{ Sinks.Write(strMessage, string.Empty, AdditionalInfo.None, MessageType.Activity & _mtMaster); }

		/// <summary>Sends an activity message to the log</summary>
		public static void WriteActivity(string strMessage, string strCategory)
		{ Sinks.Write(strMessage, strCategory, AdditionalInfo.None, MessageType.Activity & _mtMaster); }

		/// <summary>Sends an activity message to the log, plus additional meta infomration that will be logged but not contained in the resulting message</summary>
		public static void WriteActivity(string strMessage, string strCategory, AdditionalInfo aiExtraInfo)
		{ Sinks.Write(strMessage, strCategory, aiExtraInfo, MessageType.Activity & _mtMaster); }
		/// <summary>Sends a new message builder object to the log, of activity type allows for more complex formating and input then a simple call to the class overloads</summary>
		/// <param name="mbMessage">Message builder object containing the message to send to the logs</param>
		public static void WriteActivity(MessageBuilder mbMessage)
		{ Sinks.Write(mbMessage, MessageType.Activity & _mtMaster); }

		#endregion Activity

		#region Warning

		/// <summary>Sends an warning message to the log</summary>
		public static void WriteWarning(string strMessage)
		{ Sinks.Write(strMessage, string.Empty, AdditionalInfo.None, MessageType.Warning & _mtMaster); }

		/// <summary>Sends an warning message to the log</summary>
		public static void WriteWarning(string strMessage, string strCategory)
		{ Sinks.Write(strMessage, strCategory, AdditionalInfo.None, MessageType.Warning & _mtMaster); }

		/// <summary>Sends an warning message to the log, plus additional meta infomration that will be logged but not contained in the resulting message</summary>
		public static void WriteWarning(string strMessage, string strCategory, AdditionalInfo aiExtraInfo)
		{ Sinks.Write(strMessage, strCategory, aiExtraInfo, MessageType.Warning & _mtMaster); }

		/// <summary>Sends a new message builder object to the log, of activity type allows for more complex formating and input then a simple call to the class overloads</summary>
		/// <param name="mbMessage">Message builder object containing the message to send to the logs</param>
		public static void WriteWarning(MessageBuilder mbMessage)
		{ Sinks.Write(mbMessage, MessageType.Warning & _mtMaster); }

		#endregion Warning

		#region Error

		/// <summary>Sends an Error message to the log</summary>
		public static void WriteError(string strMessage)
		{ Sinks.Write(strMessage, string.Empty, AdditionalInfo.None, MessageType.Error & _mtMaster); }

		/// <summary>Sends an Error message to the log</summary>
		public static void WriteError(string strMessage, string strCategory)
		{ Sinks.Write(strMessage, strCategory, AdditionalInfo.None, MessageType.Error & _mtMaster); }

		/// <summary>Sends an Error message to the log, plus additional meta infomration that will be logged but not contained in the resulting message</summary>
		public static void WriteError(string strMessage, string strCategory, AdditionalInfo aiExtraInfo)
		{ Sinks.Write(strMessage, strCategory, aiExtraInfo, MessageType.Error & _mtMaster); }

		/// <summary>Sends a new message builder object to the log, of activity type allows for more complex formating and input then a simple call to the class overloads</summary>
		/// <param name="mbMessage">Message builder object containing the message to send to the logs</param>
		public static void WriteError(MessageBuilder mbMessage)
		{ Sinks.Write(mbMessage, MessageType.Error & _mtMaster); }

		/// <summary>Sends an Error message to the log</summary>
		public static void WriteError(string strMessage, Exception expError)
		{ MessageBuilder mb = new MessageBuilder(); mb.WriteLine(strMessage); mb.WriteException(expError); Write(mb, MessageType.Error); }

		/// <summary>Sends an Error message to the log</summary>
		public static void WriteError(string strMessage, string strCategory, Exception expError)
		{ MessageBuilder mb = new MessageBuilder(strCategory); mb.WriteLine(strMessage); mb.WriteException(expError); Write(mb, MessageType.Error); }

		#endregion Error

		#endregion Public Interface

	}
}
