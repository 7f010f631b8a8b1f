/*
 * Writes the current time under Example\LastRun into the settings file named on the command line,
 * then reads it back through a second store on the same path. It logs the value read through a
 * file sink that is added for one message and then removed. The exit code is 1 on wrong usage, 0
 * when the value read back equals the one written, and 2 otherwise.
 */
using System;
using System.IO;

using GalroRo.Interior.Logging;
using GalroRo.Interior.Logging.LogSinks;
using GalroRo.Interior.Settings;

namespace GalroRo.Interior.Example
{
	/// <summary>
	/// Stores a setting, reads it back after Save, and logs what it did into a file.
	/// </summary>
	public static class Program
	{
		public static int Main( string[] astrArgs )
		{
			if( astrArgs.Length != 1 )
			{
				Console.WriteLine( "usage: Example <settings file>" );
				return 1;
			}

			String strFile = Path.GetFullPath( astrArgs[0] );
			String strStamp = DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss" );

			SettingStore ssWrite = new SettingStore( strFile );
			ssWrite.SetValue( "Example\\LastRun", strStamp );
			ssWrite.Save();

			// A second instance on the same path, so the value is not taken from the first store's
			// memory.
			SettingStore ssRead = new SettingStore( strFile );
			String strRead = ssRead.GetValue<String>( "Example\\LastRun", String.Empty );
			Console.WriteLine( "Stored Example\\LastRun = {0} in {1}", strStamp, strFile );
			Console.WriteLine( "Read back after Save: {0}", strRead );

			LogFileSink lfsSink = new LogFileSink( MessageType.All, AdditionalInfo.TimeStamp, Path.GetDirectoryName( strFile ), "Example" );
			Logging.Logging.Sinks.Add( lfsSink );
			Logging.Logging.WriteInformation( "Setting read back: " + strRead, "Example" );
			Logging.Logging.Sinks.Remove( lfsSink, true );
			Console.WriteLine( "Logged to {0}", Path.Combine( Path.GetDirectoryName( strFile ), "Example.Logs" ) );

			// Both sides come from the same strStamp variable, so a mismatch means the value did
			// not survive Save and reload.
			return strRead == strStamp ? 0 : 2;
		}
	}
}
