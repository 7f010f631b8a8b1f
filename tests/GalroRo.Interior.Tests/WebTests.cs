/*
 * Exercises the URL helpers, an HTML writer, an event-driven HTML parser, attribute parsing, the
 * blocking and asynchronous resource fetchers, byte-order-mark detection and network checks. The
 * fetch tests run against a LocalHttpServer on loopback that serves c_strPage and a fixed 56-byte
 * body, so results can be compared exactly. TempDir supplies target files and removes them when
 * disposed. Later tests add handlers that stall or answer late, to check time-outs and aborts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.UI;
using GalroRo.Interior.WEB;
using GalroRo.Interior.WEB.Parser;
using GalroRo.Interior.WEB.Resource;
using Xunit;

namespace GalroRo.Interior.Tests
{
	public class WebTests
	{
		/// <summary>
		/// The page mixes doubled spaces in the title, double-quoted, single-quoted and unquoted
		/// attributes, and text after the closing html tag, which the fetch tests must handle.
		/// </summary>
		private const string c_strPage = "<html><head><title> My  Page </title>" +
			"<meta name=\"Description\" content='A small page' />" +
			"<link rel=\"shortcut icon\" href=img/icon.png></head>" +
			"<body class=main>Hello <b>bold</b> end</body></html> tail text";

		private static LocalHttpServer StartServer()
		{
			LocalHttpServer lhsServer = new LocalHttpServer();
			lhsServer.Handle( "/page.html", "text/html", Encoding.UTF8.GetBytes( c_strPage ) );
			// The bytes 0 to 55 make both the order and the length of a download checkable.
			lhsServer.Handle( "/data.bin", "application/octet-stream", Enumerable.Range( 0, 56 ).Select( i => (byte)i ).ToArray() );
			return lhsServer;
		}

		[Fact]
		public void UrlHelpersParseCleanAndResolve()
		{
			// Surrounding spaces are trimmed, and http is added when no scheme is given.
			Assert.Equal( "http://example.org/a/b", URLUtility.ParseURL( " example.org/a/b " ).AbsoluteUri );
			Assert.Equal( "https://example.org/", URLUtility.ParseURL( "https://example.org" ).AbsoluteUri );
			Assert.Equal( "http://127.0.0.1/img/a.png", URLUtility.MakeFullURL( "http://127.0.0.1/dir/page.html", "../img/a.png" ) );
			// A query-only link replaces the base page's query and keeps its path.
			Assert.Equal( "http://127.0.0.1/p?x=1", URLUtility.MakeFullURL( "http://127.0.0.1/p?a=2", "?x=1" ) );
			Assert.Equal( "http://127.0.0.1/p?x=1", URLUtility.MakeFullURL( "http://127.0.0.1/p", "?x=1" ) );
			Assert.Equal( "http://127.0.0.1/img/x.png", URLUtility.MakeFullURL( "http://127.0.0.1/dir/page.html", "/img/x.png" ) );
			Assert.Equal( "http://other.example/x", URLUtility.MakeFullURL( "http://127.0.0.1/p", "http://other.example/x" ) );
			Assert.True( URLUtility.IsValidURL( "https://127.0.0.1/x" ) );
			// Only http and https count as valid, and a relative path does not.
			Assert.False( URLUtility.IsValidURL( "ftp://127.0.0.1/x" ) );
			Assert.False( URLUtility.IsValidURL( "page.html" ) );
			// Spaces, quotes and slashes are stripped from both ends, and inner whitespace,
			// including tabs and line breaks, collapses to one space.
			Assert.Equal( "a b", URLUtility.CleanString( "  '/a \t\r\n  b/'  " ) );
		}

		[Fact]
		public void HtmlCompilerGivesWhatWasWritten()
		{
			HTMLCompiler hcPage = new HTMLCompiler();
			hcPage.Output.AddAttribute( HtmlTextWriterAttribute.Class, "x" );
			hcPage.Output.RenderBeginTag( HtmlTextWriterTag.B );
			hcPage.Output.WriteEncodedText( "a<b & c" );
			hcPage.Output.RenderEndTag();
			Assert.Equal( "<b class=\"x\">a&lt;b &amp; c</b>", hcPage.GetBody() );
		}

		[Fact]
		public void ParserRaisesEventsInOrder()
		{
			ParseHTMLEvents pheEvents = new ParseHTMLEvents();
			List<string> lstEvents = new List<string>();
			pheEvents.BeginParse += ( objSender, e ) => lstEvents.Add( "begin" );
			pheEvents.EnterTag += ( objSender, toTag ) =>
			{
				// Parameter lookup ignores case, since "NAME" finds name, and a missing key gives
				// an empty string, so the entry ends with "|".
				string strParams = toTag.ID == ParseHTML.TagID.meta ? " " + toTag.ParsedParamters["NAME"] + "=" + toTag.ParsedParamters["content"] + "|" + toTag.ParsedParamters["missing"] : "";
				// TagStack includes the entered tag for div (depth 1), but the self-closed meta
				// stays at depth 1 and is not pushed.
				lstEvents.Add( "<" + toTag.Name + strParams + " depth " + pheEvents.TagStack.Count );
			};
			pheEvents.BodyText += ( objSender, strText ) => lstEvents.Add( "text " + strText );
			pheEvents.ExitTag += ( objSender, tcTag ) => lstEvents.Add( "/" + tcTag.Name + " [" + tcTag.InnerText + "]" );
			pheEvents.EndParse += ( objSender, e ) => lstEvents.Add( "end" );

			pheEvents.ProcessPage( "<div><meta name=\"Description\" content='A page' /><p class=x>Hi <b>there</b></p></div> after" );
			// Body text is trimmed ("Hi" rather than "Hi "), while InnerText on exit is the raw
			// source between the tags.
			Assert.Equal( new[] { "begin", "<div depth 1", "<meta Description=A page| depth 1", "<p depth 2", "text Hi", "<b depth 3",
				"text there", "/b [there]", "/p [Hi <b>there</b>]", "/div [<meta name=\"Description\" content='A page' /><p class=x>Hi <b>there</b></p>]",
				"text after", "end" }, lstEvents.ToArray() );

			lstEvents.Clear();
			pheEvents.ProcessPage( "only text" );
			Assert.Equal( new[] { "begin", "text only text", "end" }, lstEvents.ToArray() );

			string strLastTag = null;
			pheEvents.EnterTag += ( objSender, toTag ) => strLastTag = toTag.TagText;
			// A tag left unterminated at the end of input is still reported, with its text up to
			// the end.
			pheEvents.ProcessPage( "cut <img src=x" );
			Assert.Equal( "<img src=x", strLastTag );
		}

		[Fact]
		public void ParameterBagReadsQuotedBareAndEmptyValues()
		{
			ParameterBag pbBag = new ParameterBag();
			// The test includes a single-quoted value containing '=', an unquoted path, a
			// valueless attribute, spaces around '=' and a lone "/".
			pbBag.SetFromParams( "A=\"one two\" b='x=y' c=bare/path.png Disabled d = \"spaced\" /" );
			Assert.Equal( "one two", pbBag["a"] );
			Assert.Equal( "x=y", pbBag["B"] );
			Assert.Equal( "bare/path.png", pbBag["c"] );
			Assert.Equal( "spaced", pbBag["d"] );
			// Valueless attributes, and the trailing "/", are stored with an empty value.
			Assert.Equal( "", pbBag["disabled"] );
			Assert.Equal( "", pbBag["/"] );
			pbBag.Reset();
			// After Reset, a missing key reads as an empty string rather than throwing.
			Assert.Equal( "", pbBag["a"] );
		}

		[Fact]
		public void BlockingFetchFillsEachResult()
		{
			using( LocalHttpServer lhsServer = StartServer() )
			using( TempDir tdDir = new TempDir() )
			{
				ResourceFetch rfFetch = new ResourceFetch( 10 );
				ResultPage rpPage = new ResultPage();
				rfFetch.Fetch( lhsServer.Prefix + "page.html", rpPage );
				Assert.Equal( lhsServer.Prefix + "page.html", rpPage.RequestURL );
				// The title's outer spaces are trimmed and the doubled inner space collapses.
				Assert.Equal( "My Page", rpPage.Title );
				Assert.Equal( "A small page", rpPage.Description );
				// The relative icon href is resolved against the requested page.
				Assert.Equal( lhsServer.Prefix + "img/icon.png", rpPage.IconPath );
				// Body holds only the inner content of the body element, without the trailing
				// text.
				Assert.Equal( "Hello <b>bold</b> end", rpPage.Body );

				ResultBinary rbData = new ResultBinary();
				rfFetch.Fetch( lhsServer.Prefix + "data.bin", rbData );
				Assert.Equal( Enumerable.Range( 0, 56 ).Select( i => (byte)i ).ToArray(), rbData.Data.ToArray() );

				string strFile = tdDir.File( "data.bin" );
				File.WriteAllBytes( strFile, new byte[3000] );
				rfFetch.Fetch( lhsServer.Prefix + "data.bin", new ResultFile( strFile ) );
				Assert.Equal( rbData.Data.ToArray(), File.ReadAllBytes( strFile ) );

				string strMissing = tdDir.File( "missing.bin" );
				WebException weError = Assert.Throws<WebException>( () => rfFetch.Fetch( lhsServer.Prefix + "missing", new ResultFile( strMissing ) ) );
				// A 404 surfaces as a WebException carrying the response and its status code.
				Assert.Equal( HttpStatusCode.NotFound, ( (HttpWebResponse)weError.Response ).StatusCode );
				// A failed download must not leave the target file behind.
				Assert.False( File.Exists( strMissing ) );
				Assert.Throws<UriFormatException>( () => rfFetch.Fetch( "page.html", new ResultBinary() ) );
			}
		}

		[Fact]
		public void AsyncFetchFillsResultsAndCleansUpAfterErrors()
		{
			using( LocalHttpServer lhsServer = StartServer() )
			using( TempDir tdDir = new TempDir() )
			{
				ResourceFetch_Async rfaFetch = new ResourceFetch_Async( 10 );
				ResultPage rpPage = (ResultPage)rfaFetch.Fetch( lhsServer.Prefix + "page.html", new ResultPage() );
				Assert.Equal( lhsServer.Prefix + "page.html", rpPage.RequestURL );
				Assert.Equal( "My Page", rpPage.Title );
				Assert.Equal( lhsServer.Prefix + "img/icon.png", rpPage.IconPath );
				ResultBinary rbData = new ResultBinary();
				rfaFetch.Fetch( lhsServer.Prefix + "data.bin", rbData );
				Assert.Equal( 56, rbData.Data.Length );

				string strMissing = tdDir.File( "missing.bin" );
				Assert.Throws<WebException>( () => rfaFetch.Fetch( lhsServer.Prefix + "missing", new ResultFile( strMissing ) ) );
				Assert.False( File.Exists( strMissing ) );
				string strRefused = tdDir.File( "refused.bin" );
				// An invalid URL is rejected, and no target file is left behind.
				Assert.Throws<UriFormatException>( () => rfaFetch.Fetch( "data.bin", new ResultFile( strRefused ) ) );
				Assert.False( File.Exists( strRefused ) );

				// Two downloads aborted mid-body must not hold their connections.
				lhsServer.Handle( "/stall", hlcContext =>
				{
					// The handler promises 100000 bytes but sends only 10, then waits for the
					// server to close, so the read can only end by Abort.
					hlcContext.Response.ContentLength64 = 100000;
					hlcContext.Response.OutputStream.Write( new byte[10], 0, 10 );
					hlcContext.Response.OutputStream.Flush();
					lhsServer.Closing.WaitOne( 30000 );
				} );
				for( int intRound = 0; intRound < 2; intRound++ )
				{
					ResourceFetch_Async rfaStalled = new ResourceFetch_Async( 30 );
					ResultBinary rbStalled = new ResultBinary();
					// Abort is called from another thread 500 ms in, while Fetch is blocked
					// reading the body.
					Thread thrAbort = new Thread( () => { Thread.Sleep( 500 ); rfaStalled.Abort(); } );
					thrAbort.Start();
					Assert.ThrowsAny<Exception>( () => rfaStalled.Fetch( lhsServer.Prefix + "stall", rbStalled ) );
					thrAbort.Join();
				}
				rbData = new ResultBinary();
				// This fetch must succeed after the two aborted ones, which checks that their
				// connections were let go.
				new ResourceFetch_Async( 5 ).Fetch( lhsServer.Prefix + "data.bin", rbData );
				Assert.Equal( 56, rbData.Data.Length );
			}
		}

		[Fact]
		public void AsyncFetchHonoursItsTimeOut()
		{
			using( LocalHttpServer lhsServer = StartServer() )
			{
				lhsServer.Handle( "/late", hlcContext =>
				{
					// The handler waits up to 5 s before answering.
					lhsServer.Closing.WaitOne( 5000 );
					hlcContext.Response.Close();
				} );
				Stopwatch swTime = Stopwatch.StartNew();
				Assert.ThrowsAny<Exception>( () => new ResourceFetch_Async( 1 ).Fetch( lhsServer.Prefix + "late", new ResultBinary() ) );
				// The fetcher is built with 1 and must give up in under 4 s, well before the
				// handler answers.
				Assert.True( swTime.ElapsedMilliseconds < 4000, swTime.ElapsedMilliseconds.ToString() );
			}
		}

		[Fact]
		public void ByteOrderMarksChooseTheEncoding()
		{
			int intSkip;
			// FF FE 00 00 is the UTF-32 little-endian mark, which shares its first two bytes with
			// the UTF-16 mark, so all four must be checked and skipped.
			Assert.Equal( Encoding.UTF32, ResultText.GetBufferEncoding( new byte[] { 0xFF, 0xFE, 0, 0, 0x41, 0, 0, 0 }, out intSkip ) );
			Assert.Equal( 4, intSkip );
			// FF FE followed by other bytes is UTF-16 little-endian.
			Assert.Equal( Encoding.Unicode, ResultText.GetBufferEncoding( new byte[] { 0xFF, 0xFE, 0x41, 0 }, out intSkip ) );
			Assert.Equal( Encoding.UTF8, ResultText.GetBufferEncoding( new byte[] { 0xEF, 0xBB, 0xBF, 0x41 }, out intSkip ) );
			Assert.Equal( 3, intSkip );
		}

		[Fact]
		public void ConnectivityChecksReportThisMachine()
		{
			// The expected value is computed directly from the network interfaces: any interface
			// that is up and is not loopback.
			bool bInterfaceUp = NetworkInterface.GetAllNetworkInterfaces().Any( ni =>
				ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback );
			Assert.Equal( bInterfaceUp, NetConnection.HaveNetWork() );

			// .ci/run maps the hosts that NetConnection names to 127.0.0.1, so nothing leaves
			// this machine: HaveInternet reaches port 80 here, and the pings answer.
			Assert.False( NetConnection.HaveInternet() );
			TcpListener tlWeb = new TcpListener( IPAddress.Loopback, 80 );
			tlWeb.Start();
			try
			{
				Assert.True( NetConnection.HaveInternet() );
			}
			finally
			{
				tlWeb.Stop();
			}
			Assert.True( NetConnection.GetIsInternetConnectionAvailable() );
		}
	}
}
