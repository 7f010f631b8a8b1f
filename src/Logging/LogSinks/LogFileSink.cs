using System;
using GalroRo.Interior.Logging.Formater;

namespace GalroRo.Interior.Logging.LogSinks
	{
		/// <summary>
		/// Basic class for writing to log files
		/// </summary>
		public class LogFileSink : LogSink
			{
				private readonly TextFormaterHorizontal _tfhFormatter;
				private LogFile _lfOutput;
				/// <summary>
				/// Only a LogFile created by this sink is closed on dispose; one passed in belongs
				/// to the caller.
				/// </summary>
				private Boolean _bOwnLog = false;

				/// <summary>
				/// Create a LogFile output sink that will write to a specified file
				/// </summary>
				/// <param name="mtFilter">Message verbosities to write to the file</param>
				/// <param name="lfOutput">File to write messages to</param>
				public LogFileSink(MessageType mtFilter, LogFile lfOutput)
					: base(mtFilter)
					{
						// Each sink owns one formatter, reused for every message.
						_tfhFormatter = new TextFormaterHorizontal(this.ExtraInfoProcessor);
						_lfOutput = lfOutput;
					}

				/// <summary>
				/// Create a LogFile output sink that will write to a specified file and add extra information
				/// </summary>
				/// <param name="mtFilter">Message verbosities to write to the file</param>
				/// <param name="aiExtraInfo">Extra information to include in all messages</param>
				/// <param name="lfOutput">File to write messages to</param>
				public LogFileSink(MessageType mtFilter, AdditionalInfo aiExtraInfo, LogFile lfOutput)
					: base(mtFilter, aiExtraInfo)
					{
						_tfhFormatter = new TextFormaterHorizontal(this.ExtraInfoProcessor);
						_lfOutput = lfOutput;
					}

				/// <summary>
				/// Create a LogFile output sink that will create it's own LogFile
				/// </summary>
				/// <param name="mtFilter">Message verbosities to write to the file</param>
				/// <param name="strDirectory">Directory to create the log file in</param>
				/// <param name="strStub">Stub to start the new log file with</param>
				public LogFileSink(MessageType mtFilter, string strDirectory, string strStub)
					: base(mtFilter)
					{
						_tfhFormatter = new TextFormaterHorizontal(this.ExtraInfoProcessor);
						_lfOutput = new LogFile(strDirectory, strStub);
						_bOwnLog = true;
					}

				/// <summary>
				/// Create a LogFile output sink that will create it's own LogFile
				/// </summary>
				/// <param name="mtFilter">Message verbosities to write to the file</param>
				/// <param name="strDirectory">Directory to create the log file in</param>
				public LogFileSink(MessageType mtFilter, string strDirectory)
					: base(mtFilter)
					{
						_tfhFormatter = new TextFormaterHorizontal(this.ExtraInfoProcessor);
						_lfOutput = new LogFile(strDirectory);
						_bOwnLog = true;
					}

				/// <summary>
				/// Create a LogFile output sink that will create it's own LogFile
				/// </summary>
				/// <param name="mtFilter">Message verbosities to write to the file</param>
				public LogFileSink(MessageType mtFilter)
					: base(mtFilter)
					{
						_tfhFormatter = new TextFormaterHorizontal(this.ExtraInfoProcessor);
						_lfOutput = new LogFile();
						_bOwnLog = true;
					}

				/// <summary>
				/// Create a LogFile output sink that will create it's own LogFile and add extra information
				/// </summary>
				/// <param name="mtFilter">Message verbosities to write to the file</param>
				/// <param name="aiExtraInfo">Extra information to include in all messages</param>
				/// <param name="strDirectory">Directory to create the log file in</param>
				/// <param name="strStub">Stub to start the new log file with</param>
				public LogFileSink(MessageType mtFilter, AdditionalInfo aiExtraInfo, string strDirectory, string strStub)
					: base(mtFilter, aiExtraInfo)
					{
						_tfhFormatter = new TextFormaterHorizontal(this.ExtraInfoProcessor);
						_lfOutput = new LogFile(strDirectory, strStub);
						_bOwnLog = true;
					}

				/// <summary>
				/// Create a LogFile output sink that will create it's own LogFile and add extra information
				/// </summary>
				/// <param name="mtFilter">Message verbosities to write to the file</param>
				/// <param name="aiExtraInfo">Extra information to include in all messages</param>
				/// <param name="strDirectory">Directory to create the log file in</param>
				public LogFileSink(MessageType mtFilter, AdditionalInfo aiExtraInfo, string strDirectory)
					: base(mtFilter, aiExtraInfo)
					{
						_tfhFormatter = new TextFormaterHorizontal(this.ExtraInfoProcessor);
						_lfOutput = new LogFile(strDirectory);
						_bOwnLog = true;
					}

				/// <summary>
				/// Create a LogFile output sink that will create it's own LogFile and add extra information
				/// </summary>
				/// <param name="mtFilter">Message verbosities to write to the file</param>
				/// <param name="aiExtraInfo">Extra information to include in all messages</param>
				public LogFileSink(MessageType mtFilter, AdditionalInfo aiExtraInfo)
					: base(mtFilter, aiExtraInfo)
					{
						_tfhFormatter = new TextFormaterHorizontal(this.ExtraInfoProcessor);
						_lfOutput = new LogFile();
						_bOwnLog = true;
					}

				/// <summary>
				/// Dispose of handdled resources
				/// </summary>
				/// <param name="bDisposing">Is the object disposing (or being GC'd)</param>
				protected override void DisposeObject(Boolean bDisposing)
					{
						if (_lfOutput != null)
							{
								if (_bOwnLog)
									{
										// An external log file is released without closing so
										// other users can keep writing to it.
										_lfOutput.Close();
									}

								// Clearing the reference makes a repeated dispose do nothing here.
								_lfOutput = null;
								_bOwnLog = false;
							}

						base.DisposeObject(bDisposing);
					}

				/// <summary>
				/// Write a simple message
				/// </summary>
				/// <param name="strMessage">Message to write</param>
				/// <param name="strCategory">Message Category</param>
				/// <param name="mtOut">Verbosity of the message</param>
				/// <param name="aiExtraInfo">Extra details to include</param>
				public override void WriteMessage(String strMessage, String strCategory, MessageType mtOut, AdditionalInfo aiExtraInfo)
					{
						// The verbosity mtOut is not checked here; filtering with Filter or
						// MatchMask is left to the caller.
						_tfhFormatter.OpenMessage(strCategory, aiExtraInfo);

						_tfhFormatter.WriteLine(strMessage);

						_tfhFormatter.CloseMessage();

						// Writing after dispose throws, since _lfOutput is then null.
						_lfOutput.Write(_tfhFormatter);
					}

				/// <summary>
				/// Write a multi section message
				/// </summary>
				/// <param name="lmMessage">Message contents</param>
				/// <param name="mtOut">Verbosity of the message</param>
				public override void WriteMessage(MessageBuilder lmMessage, MessageType mtOut)
					{
						_tfhFormatter.OpenMessage(lmMessage.Category, lmMessage.ExtraInfo);

						_tfhFormatter.WriteLine(lmMessage);

						_tfhFormatter.CloseMessage();

						_lfOutput.Write(_tfhFormatter);
					}
			}
	}
