/*
 * Exercises the logging facade, its file and event-log sinks, LogFile and the trace listener. Each
 * test checks what a recording sink captured, or reads back what reached the disk or the
 * Application event log. The facade's Sinks list and MasterFilter are static and shared, so every
 * test adds its own sinks, then restores MasterFilter to All and removes its sinks in a finally
 * block. Log files are located by stub name plus today's date, so ReadLog must run on the same day
 * the lines were written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GalroRo.Interior.Logging;
using GalroRo.Interior.Logging.LogSinks;
using GalroRo.Interior.Logging.TraceListeners;
using Xunit;

namespace GalroRo.Interior.Tests
{
	/// <summary>
	/// All tests in the class share the static Logging.Sinks and MasterFilter, so parallel runs are
	/// disabled to stop one test's sinks from seeing another test's messages.
	/// </summary>
	[CollectionDefinition( "Logging", DisableParallelization = true )]
	public class LoggingCollection { }

	[Collection( "Logging" )]
	public class LoggingTests
	{
		/// <summary>
		/// Records what the facade hands to a sink.
		/// </summary>
		private class RecordingSink : LogSink
		{
			/// <summary>
			/// Lines holds one "Type Category: text" entry for each message. Infos is filled only
			/// by the builder overload, with the ExtraInfo the facade attached for this sink.
			/// </summary>
			public readonly List<string> Lines = new List<string>();
			public readonly List<AdditionalInfo> Infos = new List<AdditionalInfo>();

			public RecordingSink( MessageType mtFilter ) : base( mtFilter ) { }
			public RecordingSink( MessageType mtFilter, AdditionalInfo aiExtraInfo ) : base( mtFilter, aiExtraInfo ) { }

			public override void WriteMessage( string strMessage, string strCategory, MessageType mtOut, AdditionalInfo aiExtraInfo )
			{
				Lines.Add( mtOut + " " + strCategory + ": " + strMessage );
			}

			public override void WriteMessage( MessageBuilder lmMessage, MessageType mtOut )
			{
				Infos.Add( lmMessage.ExtraInfo );
				// The builder is rendered with AdditionalInfo.None and then trimmed, so only its
				// text reaches Lines. A builder with category "Built" that was written "part " and
				// 2 gives "Information Built: part 2".
				Logging.Formater.TextFormaterVirtical tfvText = new Logging.Formater.TextFormaterVirtical( new AdditionalInfoProcessor() );
				tfvText.OpenMessage( lmMessage.Category, AdditionalInfo.None );
				tfvText.Write( lmMessage );
				tfvText.CloseMessage();
				Lines.Add( mtOut + " " + lmMessage.Category + ": " + tfvText.GetBuffer().Trim() );
			}
		}

		private static string[] ReadLog( string strDir, string strStub )
		{
			// The path is <dir>\<stub>.Logs\<stub>-<today as yyyy-MM-dd>.log, the same layout that
			// the LogFile test checks against FilePath.
			return File.ReadAllLines( Path.Combine( strDir, strStub + ".Logs", strStub + "-" + DateTime.Now.ToString( "yyyy-MM-dd" ) + ".log" ) );
		}

		[Fact]
		public void FacadeSendsMessagesThroughTheFilters()
		{
			RecordingSink rsAll = new RecordingSink( MessageType.All );
			RecordingSink rsErrors = new RecordingSink( MessageType.Error | MessageType.Warning );
			Logging.Logging.Sinks.Add( rsAll );
			Logging.Logging.Sinks.Add( rsErrors );
			try
			{
				Logging.Logging.WriteInformation( "info", "Cat" );
				Logging.Logging.WriteActivity( "busy" );
				Logging.Logging.WriteWarning( "careful" );
				Logging.Logging.WriteError( "failed", new InvalidOperationException( "boom" ) );
				MessageBuilder mbMessage = new MessageBuilder( "Built" );
				mbMessage.Write( "part " );
				mbMessage.Write( 2 );
				Logging.Logging.WriteInformation( mbMessage );
				Logging.Logging.Write( "plain" );
				Logging.Logging.Write( "plain", "Cat", AdditionalInfo.None );

				// With the master filter at Error, the warning is dropped before it reaches any
				// sink, even rsAll, whose own filter passes everything. Only "shown" arrives.
				Logging.Logging.MasterFilter = MessageType.Error;
				Logging.Logging.WriteWarning( "hidden" );
				Logging.Logging.WriteError( "shown" );
			}
			finally
			{
				// The shared static state is restored even when a write throws, so that later
				// tests start with a filter that passes everything.
				Logging.Logging.MasterFilter = MessageType.All;
				Logging.Logging.Sinks.Remove( rsAll, true );
				Logging.Logging.Sinks.Remove( rsErrors, true );
			}

			// An empty category leaves a space before the colon, as in "Activity : busy".
			Assert.Equal( new[] { "Information Cat: info", "Activity : busy", "Warning : careful" }, rsAll.Lines.Take( 3 ).ToArray() );
			Assert.StartsWith( "Error : failed", rsAll.Lines[3] );
			Assert.Contains( "System.InvalidOperationException: boom", rsAll.Lines[3] );
			Assert.Equal( new[] { "Information Built: part 2", "Information : plain", "Information Cat: plain", "Error : shown" }, rsAll.Lines.Skip( 4 ).ToArray() );
			// Error lines also carry the exception text on later lines, so only the first line of
			// each is compared. rsErrors sees only Warning and Error messages.
			Assert.Equal( new[] { "Warning : careful", "Error : failed", "Error : shown" }, rsErrors.Lines.Select( s => s.Split( '\n' )[0].TrimEnd() ).ToArray() );
		}

		[Fact]
		public void FilteredBuilderIsClearedForTheNextMessage()
		{
			RecordingSink rsStamped = new RecordingSink( MessageType.All, AdditionalInfo.TimeStamp );
			RecordingSink rsSink = new RecordingSink( MessageType.All );
			Logging.Logging.Sinks.Add( rsStamped );
			Logging.Logging.Sinks.Add( rsSink );
			try
			{
				MessageBuilder mbMessage = new MessageBuilder();
				// The builder is written and logged while the master filter blocks it. It must
				// still be emptied, otherwise "old" would be prefixed to the next message.
				Logging.Logging.MasterFilter = MessageType.Error;
				mbMessage.Write( "old" );
				Logging.Logging.WriteInformation( mbMessage );
				Logging.Logging.MasterFilter = MessageType.All;
				mbMessage.Write( "new" );
				Logging.Logging.WriteInformation( mbMessage );
			}
			finally
			{
				Logging.Logging.MasterFilter = MessageType.All;
				Logging.Logging.Sinks.Remove( rsStamped, true );
				Logging.Logging.Sinks.Remove( rsSink, true );
			}
			Assert.Equal( new[] { "Information : new" }, rsSink.Lines.ToArray() );
			// Each sink receives its own AdditionalInfo setting on the builder: TimeStamp for
			// rsStamped and None for rsSink, even though both got the same builder.
			Assert.Equal( new[] { AdditionalInfo.TimeStamp }, rsStamped.Infos.ToArray() );
			Assert.Equal( new[] { AdditionalInfo.None }, rsSink.Infos.ToArray() );
		}

		[Fact]
		public void LogFileWritesBannersAndRemovesOnlyOldLogs()
		{
			using( TempDir tdDir = new TempDir() )
			{
				LogFile lfLog = new LogFile( tdDir.Path, "app" );
				lfLog.WriteLine( "first line" );
				string strLogs = tdDir.File( "app.Logs" );
				Assert.Equal( Path.Combine( strLogs, "app-" + DateTime.Now.ToString( "yyyy-MM-dd" ) + ".log" ), lfLog.FilePath );

				// Four files are planted. Only the one matching the "app" stub and dated older
				// than 7 days should be removed. The two-day-old log, the other stub's log and the
				// non-log file must remain.
				string strOld = Path.Combine( strLogs, "app-" + DateTime.Now.AddDays( -10 ).ToString( "yyyy-MM-dd" ) + ".log" );
				string strRecent = Path.Combine( strLogs, "app-" + DateTime.Now.AddDays( -2 ).ToString( "yyyy-MM-dd" ) + ".log" );
				string strOther = Path.Combine( strLogs, "other-2001-01-01.log" );
				string strNotes = Path.Combine( strLogs, "notes.txt" );
				foreach( string strFile in new[] { strOld, strRecent, strOther, strNotes } ) File.WriteAllText( strFile, "x" );

				Assert.Equal( 1, lfLog.RemoveOldLogFiles( 7 ) );
				Assert.False( File.Exists( strOld ) );
				Assert.True( File.Exists( strRecent ) && File.Exists( strOther ) && File.Exists( strNotes ) );

				lfLog.Close();
				// After Close, writing throws ObjectDisposedException rather than reopening the
				// file.
				Assert.Throws<ObjectDisposedException>( () => lfLog.WriteLine( "late" ) );

				string[] astrLines = ReadLog( tdDir.Path, "app" );
				// The layout read back is the opened banner at index 1, the written line at index
				// 3 and the closed banner at index 5, with other lines at the even indices between
				// them.
				Assert.EndsWith( " - Log file opened.", astrLines[1] );
				Assert.Equal( "first line", astrLines[3] );
				Assert.EndsWith( " - Log file closed.", astrLines[5] );
			}
		}

		[Fact]
		public void NoOldLogsToRemoveBeforeTheFirstLog()
		{
			using( TempDir tdDir = new TempDir() )
			{
				// Calling RemoveOldLogFiles before anything has been written returns 0 instead of
				// failing.
				Assert.Equal( 0, new LogFile( tdDir.Path, "fresh" ).RemoveOldLogFiles( 7 ) );
			}
		}

		[Fact]
		public void FileSinkWritesCategoryInfoAndMessage()
		{
			using( TempDir tdDir = new TempDir() )
			{
				LogFileSink lfsSink = new LogFileSink( MessageType.All, AdditionalInfo.ThreadID, tdDir.Path, "Sink" );
				Logging.Logging.Sinks.Add( lfsSink );
				try
				{
					Logging.Logging.WriteWarning( "disk nearly full\r\nsecond line", "Storage", AdditionalInfo.UserName );
					Logging.Logging.WriteInformation( "plain", "Quiet" );
				}
				finally
				{
					Logging.Logging.Sinks.Remove( lfsSink, true );
				}

				string[] astrLines = ReadLog( tdDir.Path, "Sink" );
				// The sink's ThreadID and the message's UserName are combined into one header,
				// "Category\t[user, thread id]", with the user name first.
				string strInfo = "Storage\t[" + Environment.UserName + ", " + System.Threading.Thread.CurrentThread.ManagedThreadId + "]";
				int intAt = Array.IndexOf( astrLines, strInfo );
				Assert.True( intAt > 0, string.Join( "\n", astrLines ) );
				// The CRLF in the message splits it into two body lines, each indented by two
				// tabs.
				Assert.Equal( "\t\tdisk nearly full", astrLines[intAt + 1] );
				Assert.Equal( "\t\tsecond line", astrLines[intAt + 2] );
				// The second message carries only the sink's own ThreadID, so its header is
				// "Quiet\t[thread id]".
				Assert.Equal( "Quiet\t[" + System.Threading.Thread.CurrentThread.ManagedThreadId + "]", astrLines[intAt + 3] );
			}
		}

		[Fact]
		public void FileSinkWritesStampAndCallStackFromTheCaller()
		{
			using( TempDir tdDir = new TempDir() )
			{
				LogFileSink lfsSink = new LogFileSink( MessageType.All, tdDir.Path, "Stack" );
				Logging.Logging.Sinks.Add( lfsSink );
				try
				{
					Logging.Logging.WriteInformation( "traced", "", AdditionalInfo.TimeStamp | AdditionalInfo.CallStack );
					Logging.Logging.WriteInformation( "bare", "" );
				}
				finally
				{
					Logging.Logging.Sinks.Remove( lfsSink, true );
				}

				string[] astrLines = ReadLog( tdDir.Path, "Stack" );
				int intAt = Array.FindIndex( astrLines, s => s.EndsWith( "traced" ) );
				// The time stamp shows up in the header line just above the message, as a time
				// followed by a bracketed time, both in hh:mm:ss.fff form.
				Assert.Matches( @"^\d\d:\d\d:\d\d\.\d{3}\t\[\d\d:\d\d:\d\d\.\d{3}\]$", astrLines[intAt - 1] );
				// The first call-stack frame is the test method itself, so the facade's own frames
				// are not listed.
				Assert.Equal( "Call Stack\t* " + typeof( LoggingTests ).FullName + ".FileSinkWritesStampAndCallStackFromTheCaller", astrLines[intAt + 1] );
				// Empty lines and lines starting with '#' are skipped. The last remaining line
				// must be the bare message, indented by two tabs.
				Assert.Equal( "\t\tbare", astrLines.Last( s => s.Length > 0 && s[0] != '#' ) );
			}
		}

		[Fact]
		public void EventLogSinkWritesEntriesWithTheirTypes()
		{
			// A fresh random source name keeps entries left by earlier runs from being counted.
			string strSource = "GriTest" + Guid.NewGuid().ToString( "N" ).Substring( 0, 8 );
			EventLogSink elsSink = new EventLogSink( MessageType.All, AdditionalInfo.ThreadID | AdditionalInfo.CallStack, strSource );
			Logging.Logging.Sinks.Add( elsSink );
			try
			{
				Logging.Logging.WriteWarning( "low on paper", "Printer" );
				Logging.Logging.WriteError( "out of paper" );
				Logging.Logging.WriteActivity( "printing" );
			}
			finally
			{
				Logging.Logging.Sinks.Remove( elsSink, true );
			}

			EventLogEntry[] aeleEntries = new EventLog( "Application" ).Entries.Cast<EventLogEntry>().Where( e => e.Source == strSource ).ToArray();
			// Warning and Error map to the entry types of the same name, and Activity maps to
			// Information.
			Assert.Equal( new[] { EventLogEntryType.Warning, EventLogEntryType.Error, EventLogEntryType.Information }, aeleEntries.Select( e => e.EntryType ).ToArray() );
			string[] astrLines = aeleEntries[0].Message.Split( new[] { Environment.NewLine }, StringSplitOptions.None );
			Assert.Equal( "Thread ID:\t" + System.Threading.Thread.CurrentThread.ManagedThreadId, astrLines[0] );
			Assert.Equal( "low on paper", astrLines[2] );
			Assert.Equal( "Call Stack:", astrLines[3] );
			Assert.Equal( "* " + typeof( LoggingTests ).FullName + ".EventLogSinkWritesEntriesWithTheirTypes", astrLines[4] );
		}

		[Fact]
		public void TraceListenerWritesStampedLinesUntilRemoved()
		{
			using( TempDir tdDir = new TempDir() )
			{
				LogFile lfLog = new LogFile( tdDir.Path, "trace" );
				ListenerLogFile llfListener = ListenerLogFile.AddListener( lfLog );
				// While the listener is attached, Trace output lands in the log file with a
				// hh:mm:ss.fff stamp and a tab in front of it.
				Trace.WriteLine( "traced once" );
				ListenerLogFile.RemoveListener( llfListener );
				// This line is written after RemoveListener, so it must not reach the file.
				Trace.WriteLine( "traced after" );
				lfLog.Close();

				string[] astrLines = ReadLog( tdDir.Path, "trace" );
				Assert.True( astrLines.Any( s => System.Text.RegularExpressions.Regex.IsMatch( s, @"^\d\d:\d\d:\d\d\.\d{3}\ttraced once$" ) ), string.Join( "\n", astrLines ) );
				Assert.DoesNotContain( astrLines, s => s.Contains( "traced after" ) );
			}
		}
	}
}
