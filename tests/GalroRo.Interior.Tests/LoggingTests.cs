using System;
using System.IO;
using GalroRo.Interior.Logging;
using GalroRo.Interior.Logging.LogSinks;
using Xunit;

namespace GalroRo.Interior.Tests
{
	[Collection( "Logging" )]
	public class LoggingTests
	{
		[Fact]
		public void FileSinkWritesCategoryInfoAndMessage()
		{
			using( TempDir tdDir = new TempDir() )
			{
				LogFileSink lfsSink = new LogFileSink( MessageType.All, AdditionalInfo.ThreadID, tdDir.Path, "Sink" );
				Logging.Logging.Sinks.Add( lfsSink );
				try
				{
					Logging.Logging.WriteWarning( "disk nearly full", "Storage", AdditionalInfo.UserName );
				}
				finally
				{
					Logging.Logging.Sinks.Remove( lfsSink, true );
				}

				string[] astrLines = File.ReadAllLines( Directory.GetFiles( tdDir.File( "Sink.Logs" ) )[0] );
				string strInfo = "Storage\t[" + Environment.UserName + ", " + System.Threading.Thread.CurrentThread.ManagedThreadId + "]";
				int intAt = Array.IndexOf( astrLines, strInfo );
				Assert.True( intAt > 0, string.Join( "\n", astrLines ) );
				Assert.Equal( "\t\tdisk nearly full", astrLines[intAt + 1] );
			}
		}
	}
}
