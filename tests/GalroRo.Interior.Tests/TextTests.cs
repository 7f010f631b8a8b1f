/*
 * Checks the text helpers, null-safe event raising and a binary serialisation round trip by
 * passing literal inputs to static helpers. Each fact compares the result with an exact expected
 * string or count, so the expected values also spell out how each helper treats case, whitespace,
 * wildcards and escaping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalroRo.Interior.Events;
using GalroRo.Interior.Text.Common;
using GalroRo.Interior.Tools;
using Xunit;

namespace GalroRo.Interior.Tests
{
	public class TextTests
	{
		[Fact]
		public void FormatChangesCaseIndentAndLines()
		{
			// The apostrophe does not start a new word, so "don't" becomes "Don't" and not
			// "Don'T".
			Assert.Equal( "Hello World Don't", Format.CaseTitle( "hELLO wORLD don't" ) );
			// Only the first letter of each word is raised and the rest is left as given, so the
			// upper-case tail of "mcDONALD" stays.
			Assert.Equal( "McDONALD Is", Format.CaseCapitalise( "mcDONALD is" ) );
			Assert.Equal( "First one. Second", Format.CaseSentence( "fIRST ONE. second" ) );
			// The blank line between "a" and "b" gets no tab, so only lines with text are
			// indented.
			Assert.Equal( "\ta\r\n\r\n\tb", Format.BlockIndent( "a\r\n\r\nb" ) );
			// One tab is removed per line, so the doubly indented "b" keeps one.
			Assert.Equal( "a\r\n\tb", Format.BlockOutdent( "\ta\r\n\t\tb" ) );
			// Index 6 falls inside "word_2", which runs from 4 to 9; '_' is passed as an extra
			// word character, so the whole token comes back.
			Assert.Equal( "word_2", Format.ExtractWord( "say word_2 now", 6, new[] { '_' } ) );
			// Index 9 is past the end of the seven-character string, and the last word is still
			// expected rather than an exception.
			Assert.Equal( "now", Format.ExtractWord( "say now", 9, null ) );
			// A lone "\n" and a lone "\r" each become "\r\n", while an existing "\r\n" pair is not
			// doubled.
			Assert.Equal( "a\r\nb\r\nc\r\nd", Format.RepairCRFormat( "a\nb\rc\r\nd" ) );
		}

		[Fact]
		public void WildcardsBecomeRegexAndSql()
		{
			Assert.Matches( Search.WildcardToRegex( "report*.txt" ), "REPORT1.TXT" );
			Assert.DoesNotMatch( Search.WildcardToRegex( "report*.txt" ), "report1xtxt" );
			Assert.Matches( Search.WildcardToRegex( "c++*" ), "c++ code" );
			// If '|' acted as alternation, "xxb" would match the "b*" branch, so this checks that
			// it is escaped.
			Assert.DoesNotMatch( Search.WildcardToRegex( "a|b*" ), "xxb" );
			Assert.Matches( Search.WildcardToRegex( "a|b{2}*" ), "a|b{2}c" );
			// With true, '%' is added at both ends, the literal '%' is bracketed, the quote is
			// doubled and '?' becomes '_'.
			Assert.Equal( "%50[%] o''k_%", Search.WildCardToSQLString( "50% o'k?", true, false ) );
			// With false, no '%' is added at the ends, '*' maps to '%', and a literal '_' is
			// bracketed so LIKE does not treat it as a wildcard.
			Assert.Equal( "a%b[_]", Search.WildCardToSQLString( "a*b_", false, false ) );
			Assert.Equal( @"a\.b\(1\)", Search.EscapeRegex( "a.b(1)" ) );
		}

		[Fact]
		public void ViewFilterIsAcceptedByDataView()
		{
			DataTable dtNames = new DataTable();
			dtNames.Columns.Add( "Name", typeof( string ) );
			foreach( string strName in new[] { "a[1]*", "ba[1]*c", "a1", "it's 5%" } ) dtNames.Rows.Add( strName );
			DataView dvView = new DataView( dtNames );

			// The escaped text is appended straight after LIKE, so it must carry its own quotes.
			// Only the two rows that contain the literal "a[1]*" match, which shows the brackets
			// are taken literally and "a1" is left out.
			dvView.RowFilter = "Name LIKE " + Search.EscapeViewFilter( "a[1]*", true, true );
			Assert.Equal( 2, dvView.Count );
			dvView.RowFilter = "Name LIKE " + Search.EscapeViewFilter( "a[1]*", false, false );
			Assert.Equal( "a[1]*", ((DataRowView)Assert.Single( dvView ))["Name"] );
			// Both the quote and the '%' must be escaped for the DataView expression syntax, or
			// this filter would fail or match too widely.
			dvView.RowFilter = "Name LIKE " + Search.EscapeViewFilter( "it's 5%", false, false );
			Assert.Equal( "it's 5%", ((DataRowView)Assert.Single( dvView ))["Name"] );
		}

		[Fact]
		public void RaiseCallsSubscribersOnly()
		{
			EventHandler<EventArgs> ehNone = null;
			// Calling these on a null delegate works only because Raise and RaiseSync are
			// extension methods, and the test expects no exception when nothing is subscribed.
			ehNone.Raise( this, EventArgs.Empty );
			ehNone.RaiseSync( new object(), this, EventArgs.Empty );

			int intCalls = 0;
			EventHandler<EventArgs> ehOne = ( objSender, e ) => intCalls++;
			ehOne.Raise( this, EventArgs.Empty );
			Assert.Equal( 1, intCalls );
			ehOne.RaiseSync( new object(), this, EventArgs.Empty );
			Assert.Equal( 2, intCalls );
		}

		[Fact]
		public void BinaryCopyIsEqualAndIndependent()
		{
			Dictionary<string, List<int>> dictSource = new Dictionary<string, List<int>> { { "a", new List<int> { 1, 2 } } };
			Dictionary<string, List<int>> dictCopy = (Dictionary<string, List<int>>)SerializationTest.SerializeDeSerializeBinary( dictSource );
			Assert.Equal( dictSource["a"], dictCopy["a"] );
			// Adding to the copy leaves the source list at two items, which shows the nested list
			// was rebuilt rather than shared.
			dictCopy["a"].Add( 3 );
			Assert.Equal( 2, dictSource["a"].Count );
		}
	}
}
