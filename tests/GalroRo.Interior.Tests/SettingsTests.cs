/*
 * Exercises SettingStore: typed values are written and saved, then read back by a fresh store on
 * the same file. Also covered are dirty tracking, entry-name rules, Refresh and Import from other
 * files, moving an unreadable file aside, string arrays, the Encrypt and Decrypt string
 * extensions, and DiagnosticSwitch. Every test works inside a TempDir except one that uses the
 * working directory. Paths are written with '/' or '\' interchangeably.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalroRo.Interior.DesktopApp;
using GalroRo.Interior.Settings;
using GalroRo.Interior.SettingsSpecialised;
using Xunit;

namespace GalroRo.Interior.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void StoreSavesTypedValuesAndReadsThemBack()
		{
			using( TempDir tdDir = new TempDir() )
			{
				string strFile = tdDir.File( "app.settings" );
				DateTime dtWhen = new DateTime( 2024, 5, 6, 7, 8, 9 );
				SettingStore ssWrite = new SettingStore( strFile );
				// Values are written with one separator and read back with the other, which shows
				// that "A/B" and "A\B" name the same entry.
				ssWrite["A/B"] = "text";
				ssWrite.SetValue( "A\\C", 42 );
				ssWrite.SetValue( "A\\D", true );
				ssWrite.SetValue( "A\\E", 2.5 );
				ssWrite.SetValue( "A\\F", DayOfWeek.Friday );
				ssWrite.SetValue( "A\\G", dtWhen );
				// The store stays dirty until Save and is clean straight after it.
				Assert.True( ssWrite.IsDirty() );
				ssWrite.Save();
				Assert.False( ssWrite.IsDirty() );

				SettingStore ssRead = new SettingStore( strFile );
				Assert.Equal( "text", ssRead.GetValue<string>( "A\\B", "" ) );
				Assert.Equal( 42, ssRead.GetValue<int>( "A/C", 0 ) );
				Assert.True( ssRead.GetValue<bool>( "A/D", false ) );
				Assert.Equal( 2.5, ssRead.GetValue<double>( "A/E", 0.0 ) );
				Assert.Equal( DayOfWeek.Friday, ssRead.GetValue<DayOfWeek>( "A/F", DayOfWeek.Monday ) );
				Assert.Equal( dtWhen, ssRead.GetValue<DateTime>( "A/G", DateTime.MinValue ) );
			}
		}

		[Fact]
		public void LoadedStoreIsCleanAndRemovalsAreSaved()
		{
			using( TempDir tdDir = new TempDir() )
			{
				string strFile = tdDir.File( "app.settings" );
				SettingStore ssWrite = new SettingStore( strFile );
				ssWrite["A/X"] = "1";
				ssWrite["B/Y"] = "2";
				ssWrite["C/Z"] = "3";
				ssWrite.Save();

				SettingStore ssRead = new SettingStore( strFile );
				Assert.False( ssRead.IsDirty() );
				// Removing a child and clearing a branch both count as changes, so IsDirty turns
				// true and Save writes them out.
				ssRead.Children.Remove( "A" );
				Assert.True( ssRead.IsDirty() );
				ssRead.Save();
				ssRead.GotoPath( "B" ).Children.Clear();
				Assert.True( ssRead.IsDirty() );
				ssRead.Save();

				SettingStore ssAgain = new SettingStore( strFile );
				Assert.False( ssAgain.Children.Contains( "A" ) );
				// After Clear, branch B still exists but has no children, so "B/Y" gives null.
				Assert.Null( ssAgain.GotoPath( "B/Y" ) );
				Assert.Equal( "3", ssAgain["C/Z"] );
			}
		}

		[Fact]
		public void ValuesOfOtherTypesRoundTripThroughTheirConverter()
		{
			using( TempDir tdDir = new TempDir() )
			{
				string strFile = tdDir.File( "app.settings" );
				Guid gId = Guid.NewGuid();
				SettingStore ssWrite = new SettingStore( strFile );
				// TimeSpan, Guid, Point and Color are saved and restored through their type
				// converters. The indexer then returns the typed value, so it compares equal to a
				// new Point or to Color.Red.
				ssWrite.SetValue( "Times\\Span", TimeSpan.FromMinutes( 90 ) );
				ssWrite.SetValue( "Times\\Id", gId );
				ssWrite.SetValue( "Times\\Name", "kept" );
				ssWrite.SetValue( "Times\\Where", new System.Drawing.Point( 1, 2 ) );
				ssWrite.SetValue( "Times\\Colour", System.Drawing.Color.Red );
				ssWrite.Save();

				SettingStore ssRead = new SettingStore( strFile );
				Assert.Equal( TimeSpan.FromMinutes( 90 ), ssRead.GetValue<TimeSpan>( "Times\\Span", TimeSpan.Zero ) );
				Assert.Equal( gId, ssRead.GetValue<Guid>( "Times\\Id", Guid.Empty ) );
				Assert.Equal( "kept", ssRead["Times\\Name"] );
				Assert.Equal( new System.Drawing.Point( 1, 2 ), ssRead["Times\\Where"] );
				Assert.Equal( System.Drawing.Color.Red, ssRead["Times\\Colour"] );
				// No .setbad file was produced, which shows the saved file could be read back.
				Assert.Empty( Directory.GetFiles( tdDir.Path, "*.setbad*" ) );
			}
		}

		[Fact]
		public void EmptyBranchKeepsLaterSiblingsAtTheirLevel()
		{
			using( TempDir tdDir = new TempDir() )
			{
				SettingStore ssWrite = new SettingStore( tdDir.File( "app.settings" ) );
				// AddPath leaves Window/Layout as an empty branch. Zoom, written afterwards at the
				// root, must still be at the root after reloading and must not end up inside
				// Window.
				ssWrite.AddPath( "Window/Layout" );
				ssWrite["Zoom"] = 3;
				ssWrite.Save();

				SettingStore ssRead = new SettingStore( tdDir.File( "app.settings" ) );
				Assert.Equal( 3, ssRead["Zoom"] );
				Assert.Null( ssRead.GotoPath( "Window/Zoom" ) );
			}
		}

		[Fact]
		public void NamesMustBeWholeValidNames()
		{
			// A name must start with a letter or underscore and must contain no spaces. "ok\n"
			// failing shows that the whole string is checked, not just a prefix.
			Assert.True( SettingStore.CheckEntryName( "_Name9", false ) );
			Assert.False( SettingStore.CheckEntryName( "my key", false ) );
			Assert.False( SettingStore.CheckEntryName( "9lives", false ) );
			Assert.False( SettingStore.CheckEntryName( "ok\n", false ) );
			using( TempDir tdDir = new TempDir() )
			{
				SettingStore ssStore = new SettingStore( tdDir.File( "app.settings" ) );
				// The indexer rejects a path with an invalid segment by throwing
				// ArgumentException.
				Assert.Throws<ArgumentException>( () => ssStore["Good/my key"] = "x" );
			}
		}

		[Fact]
		public void RefreshAndImportBringInOtherFiles()
		{
			using( TempDir tdDir = new TempDir() )
			{
				string strFile = tdDir.File( "app.settings" );
				SettingStore ssFirst = new SettingStore( strFile );
				ssFirst["A/B"] = "old";
				ssFirst.Save();

				SettingStore ssOther = new SettingStore( strFile );
				ssOther["A/B"] = "new";
				ssOther.Save();
				// Refresh returns true after another store has saved the same file, and reloads
				// its contents.
				Assert.True( ssFirst.Refresh() );
				Assert.Equal( "new", ssFirst["A/B"] );

				Directory.CreateDirectory( tdDir.File( "more" ) );
				SettingStore ssPart = new SettingStore( Path.Combine( tdDir.File( "more" ), "one.xml" ) );
				ssPart["A/B"] = "imported";
				ssPart["P/Q"] = 7;
				ssPart.Save();
				File.WriteAllText( Path.Combine( tdDir.File( "more" ), "skip.txt" ), "<Settings><Z>1</Z></Settings>" );

				// The "*.xml" pattern leaves out skip.txt, so one file is imported. The checks
				// show that with these flags the existing A/B keeps "new" while the new P/Q is
				// added and saved straight to the file.
				Assert.Equal( 1, ssFirst.Import( tdDir.File( "more" ), "*.xml", false, true ) );
				SettingStore ssRead = new SettingStore( strFile );
				Assert.Equal( "new", ssRead["A/B"] );
				Assert.Equal( 7, ssRead["P/Q"] );
				Assert.Null( ssRead.GotoPath( "Z" ) );
				// With the flags reversed, the imported A/B overwrites the existing value, but it
				// reaches the file only with the Save that follows.
				ssFirst.Import( tdDir.File( "more" ), "*.xml", true, false );
				Assert.Equal( "imported", ssFirst["A/B"] );
				ssFirst.Save();
				Assert.Equal( "imported", new SettingStore( strFile )["A/B"] );
			}
		}

		[Fact]
		public void UnreadableFileIsMovedAside()
		{
			using( TempDir tdDir = new TempDir() )
			{
				string strFile = tdDir.File( "app.settings" );
				File.WriteAllText( strFile, "<Settings><A>broken" );
				SettingStore ssStore = new SettingStore( strFile );
				// The truncated XML is renamed to app.setbad001. The store starts empty and dirty,
				// so the next Save writes a fresh file.
				Assert.True( File.Exists( tdDir.File( "app.setbad001" ) ) );
				Assert.False( File.Exists( strFile ) );
				Assert.Equal( 0, ssStore.Children.Count );
				Assert.True( ssStore.IsDirty() );

				// A bare relative name with no directory puts the files in the working directory,
				// so both are deleted in finally.
				string strBare = "bare" + Guid.NewGuid().ToString( "N" );
				File.WriteAllText( strBare + ".settings", "<Settings><A>broken" );
				try
				{
					new SettingStore( strBare + ".settings" );
					Assert.True( File.Exists( strBare + ".setbad001" ) );
				}
				finally
				{
					File.Delete( strBare + ".settings" );
					File.Delete( strBare + ".setbad001" );
				}
			}
		}

		[Fact]
		public void StringArrayRoundTrips()
		{
			using( TempDir tdDir = new TempDir() )
			{
				SettingStore ssStore = new SettingStore( tdDir.File( "app.settings" ) );
				// The same separator, '|', has to be used for both writing and reading.
				ssStore.StringArrayWrite( "Lists\\Recent", new[] { "one", "two", "three" }, '|' );
				ssStore.Save();
				Assert.Equal( new[] { "one", "two", "three" },
					new SettingStore( tdDir.File( "app.settings" ) ).StringArrayRead( "Lists\\Recent", '|' ) );
			}
		}

		[Fact]
		public void EncryptRoundTripsOnlyWithItsKey()
		{
			string strSecret = "Domain=http://127.0.0.1/;Path=x".Encrypt( "key-1" );
			Assert.NotEqual( "", strSecret );
			Assert.DoesNotContain( "127.0.0.1", strSecret );
			Assert.Equal( "Domain=http://127.0.0.1/;Path=x", strSecret.Decrypt( "key-1" ) );
			// Decrypting with the wrong key gives "" instead of throwing. The next line shows that
			// non-ASCII text round-trips.
			Assert.Equal( "", strSecret.Decrypt( "key-2" ) );
			Assert.Equal( "Grüße €", "Grüße €".Encrypt( "key-1" ).Decrypt( "key-1" ) );
		}

		[Fact]
		public void DiagnosticSwitchReadsTraceLevel()
		{
			using( TempDir tdDir = new TempDir() )
			{
				SettingStore ssStore = new SettingStore( tdDir.File( "app.settings" ) );
				// With no TraceLevel setting the switch is Off.
				Assert.Equal( DiagnosticSwitch.TraceLevel.Off, new DiagnosticSwitch( ssStore ).Level );

				// A stored value of 3 maps to Info, which enables error and info tracing but not
				// verbose tracing.
				ssStore.SetValue( @"Application\Diagnostics\TraceLevel", 3 );
				ssStore.Save();
				DiagnosticSwitch dsSwitch = new DiagnosticSwitch( new SettingStore( tdDir.File( "app.settings" ) ) );
				Assert.Equal( DiagnosticSwitch.TraceLevel.Info, dsSwitch.Level );
				Assert.True( dsSwitch.TraceError );
				Assert.True( dsSwitch.TraceInfo );
				Assert.False( dsSwitch.TraceVerbose );
			}
		}
	}
}
