/*
 * Exercises the error report, the feedback transport over HTTP and SMTP, VersionText and
 * OnlineLocation. HTTP uploads go to a LocalHttpServer. Mail goes to an external aiosmtpd process
 * listening on the port read from the App.config mail settings. Mail sending and VersionText run
 * in application domains of their own, and they pass their results back to the test through
 * AppDomain.SetData and GetData.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using GalroRo.Interior.Product;
using GalroRo.Interior.Settings;
using Xunit;

namespace GalroRo.Interior.Tests
{
	public class ProductTests
	{
		/// <summary>
		/// The exception is actually thrown and caught so that it carries a stack trace with this
		/// method in it, and it has an inner exception for the report's cause section.
		/// </summary>
		private static Exception Caught()
		{
			try
			{
				throw new InvalidOperationException( "report me", new ArgumentException( "inner cause" ) );
			}
			catch( Exception expCaught )
			{
				return expCaught;
			}
		}

		[Fact]
		public void ErrorReportHoldsTheErrorAndClosesItsTables()
		{
			string strHtml = new ErrorReport( Caught() ).Compile();
			Assert.Contains( "<TD>System.InvalidOperationException</TD>", strHtml );
			Assert.Contains( "<TD>report me</TD>", strHtml );
			// The Replace turns "Caught()" into "Caught ()", so the check holds whichever of the
			// two forms the stack trace prints.
			Assert.Contains( "<LI>at " + typeof( ProductTests ).FullName + ".Caught ()", strHtml.Replace( "Caught()", "Caught ()" ) );
			Assert.Contains( "inner cause", strHtml );
			Assert.Contains( "Machine Information", strHtml );
			Assert.Contains( "<TD>" + Environment.UserName + "</TD>", strHtml );
			Assert.Contains( "Process Information", strHtml );
			// The report opens three tables and closes each of them.
			Assert.Equal( 3, Regex.Matches( strHtml, "<TABLE" ).Count );
			Assert.Equal( 3, Regex.Matches( strHtml, "</TABLE>" ).Count );
			Assert.EndsWith( "</body>\r\n</html>\r\n", strHtml );
		}

		[Fact]
		public void UploadPostsEncodedFields()
		{
			using( LocalHttpServer lhsServer = new LocalHttpServer() )
			{
				List<string> lstBodies = new List<string>();
				lhsServer.Handle( "/feedback", hlcContext =>
				{
					using( StreamReader srBody = new StreamReader( hlcContext.Request.InputStream ) )
						lock( lstBodies ) lstBodies.Add( hlcContext.Request.HttpMethod + " " + hlcContext.Request.ContentType + "\n" + srBody.ReadToEnd() );
					// The reply is padded with spaces and a CRLF, so getting back "thanks" shows
					// that Upload trims what the server returns.
					byte[] abReply = Encoding.ASCII.GetBytes( "  thanks\r\n" );
					hlcContext.Response.OutputStream.Write( abReply, 0, abReply.Length );
					hlcContext.Response.Close();
				} );

				// The message and the content contain '&', '=', '<' and spaces, so the checks
				// below show these survive form encoding unchanged.
				string strReply = FeedbackTransport.Upload( lhsServer.Prefix + "feedback", "msg a&b=c d", "<report & more>", "Jo Bloggs <jo@x.example>" );
				Assert.Equal( "thanks", strReply );
				string[] astrRequest = lstBodies.Single().Split( '\n' );
				Assert.Equal( "POST application/x-www-form-urlencoded", astrRequest[0] );
				NameValueCollection nvcFields = HttpUtility.ParseQueryString( astrRequest[1] );
				// Both the field names and their order are fixed.
				Assert.Equal( new[] { "Application", "Version", "Message", "From", "Content" }, nvcFields.AllKeys );
				Assert.Equal( Process.GetCurrentProcess().ProcessName, nvcFields["Application"] );
				Assert.Equal( "msg a&b=c d", nvcFields["Message"] );
				Assert.Equal( "Jo Bloggs <jo@x.example>", nvcFields["From"] );
				Assert.Equal( "<report & more>", nvcFields["Content"] );
			}
		}

		private static void ReadSmtpPort()
		{
			// An SmtpClient built without arguments takes its port from configuration. SetData
			// carries the port back out of the domain, because DoCallBack cannot return a value.
			AppDomain.CurrentDomain.SetData( "Port", new SmtpClient().Port );
		}

		private static void SendReport()
		{
			FeedbackTransport.Send( "127.0.0.1", "dev@example.org", new ErrorReport( Caught() ) );
		}

		[Fact]
		public void SendMailsTheReportToTheSmtpServer()
		{
			// Under Mono, once System.Web's HtmlTextWriter has run, the configuration is read as a
			// web application's and the mail settings of App.config are lost; a domain of its own
			// reads them afresh.
			AppDomain adMail = AppDomain.CreateDomain( "Mail", null, AppDomain.CurrentDomain.SetupInformation );
			adMail.DoCallBack( ReadSmtpPort );
			int intPort = (int)adMail.GetData( "Port" );
			// 25 is SmtpClient's default port, so a different value shows that the configured mail
			// settings were read in the new domain.
			Assert.NotEqual( 25, intPort );
			// Python's -u flag unbuffers the server's output, so each line reaches
			// OutputDataReceived as soon as it is printed.
			ProcessStartInfo psiServer = new ProcessStartInfo( "/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + intPort )
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			StringBuilder sbReceived = new StringBuilder();
			using( Process procServer = Process.Start( psiServer ) )
			{
				procServer.OutputDataReceived += ( objSender, e ) => { lock( sbReceived ) sbReceived.AppendLine( e.Data ); };
				procServer.BeginOutputReadLine();
				try
				{
					// The server is polled with TCP connects until it accepts, so the report is
					// not sent before the server is listening.
					Assert.True( ThreadingTests.WaitFor( () =>
					{
						try { using( new TcpClient( "127.0.0.1", intPort ) ) return true; }
						catch( SocketException ) { return false; }
					} ) );
					adMail.DoCallBack( SendReport );
					Assert.True( ThreadingTests.WaitFor( () => { lock( sbReceived ) return sbReceived.ToString().Contains( "END MESSAGE" ); } ) );
				}
				finally
				{
					// The server process and the domain are cleaned up even when an assertion
					// fails, so the port is not left occupied.
					procServer.Kill();
					AppDomain.Unload( adMail );
				}
			}
			string strMail = sbReceived.ToString();
			Assert.Contains( "To: dev@example.org", strMail );
			Assert.Contains( "Subject: Error in application '" + Process.GetCurrentProcess().ProcessName + "'", strMail );
			Assert.Contains( "Content-Type: text/html", strMail );
			Assert.Contains( "<TD>report me</TD>", strMail );
		}

		/// <summary>
		/// Run as the entry assembly of its own application domain: reads VersionText there.
		/// </summary>
		public static int Main( string[] astrArgs )
		{
			// Runs through ExecuteAssembly, so the test assembly is the entry assembly of this
			// domain and VersionText reads its attributes. The last field reports only whether
			// Prose is non-null.
			VersionText vtText = new VersionText( true );
			AppDomain.CurrentDomain.SetData( "VersionText", string.Join( "|", vtText.AssemblyTitle, vtText.AssemblyVersion,
				vtText.AssemblyProduct, vtText.AssemblyCompany, vtText.AssemblyDescription, vtText.AssemblyCopyright, vtText.Prose != null ) );
			return 0;
		}

		[Fact]
		public void VersionTextReadsTheEntryAssembly()
		{
			Assembly asmTests = typeof( ProductTests ).Assembly;
			Func<Type, string> fnRead = tyAttribute =>
			{
				object objAttribute = Attribute.GetCustomAttribute( asmTests, tyAttribute );
				// Returns the attribute's first property as text, or "" when the assembly lacks
				// the attribute, to match what VersionText gives for a missing attribute.
				return objAttribute == null ? "" : (string)tyAttribute.GetProperties()[0].GetValue( objAttribute, null );
			};
			AppDomain adEntry = AppDomain.CreateDomain( "VersionText", null, AppDomain.CurrentDomain.SetupInformation );
			try
			{
				adEntry.ExecuteAssembly( asmTests.Location );
				Assert.Equal( string.Join( "|", fnRead( typeof( AssemblyTitleAttribute ) ), asmTests.GetName().Version, fnRead( typeof( AssemblyProductAttribute ) ),
					fnRead( typeof( AssemblyCompanyAttribute ) ), fnRead( typeof( AssemblyDescriptionAttribute ) ), fnRead( typeof( AssemblyCopyrightAttribute ) ), true ),
					(string)adEntry.GetData( "VersionText" ) );
			}
			finally
			{
				AppDomain.Unload( adEntry );
			}
		}

		[Fact]
		public void OnlineLocationRoundTripsThroughSettingStore()
		{
			using( TempDir tdDir = new TempDir() )
			using( LocalHttpServer lhsServer = new LocalHttpServer() )
			{
				lhsServer.Handle( "/feedback/post", hlcContext => { hlcContext.Response.Close(); } );
				string strFile = tdDir.File( "app.settings" );
				SettingStore ssWrite = new SettingStore( strFile );
				// With nothing stored, Domain is null, ProductURL is empty and MakeCompanyURL
				// returns the plain text with no link.
				OnlineLocation olEmpty = new OnlineLocation( "key-1", ssWrite );
				Assert.Null( olEmpty.Domain );
				Assert.Equal( "", olEmpty.ProductURL );
				Assert.Equal( "Us", olEmpty.MakeCompanyURL( "Us" ) );
				// The encoded location is stored under Application\OnlineLocation, where a later
				// OnlineLocation reads it with the same key.
				ssWrite["Application\\OnlineLocation"] = olEmpty.EncodeProductLocation( "key-1", lhsServer.Prefix, "products/tool", "feedback/post" );
				ssWrite.Save();

				OnlineLocation olRead = new OnlineLocation( "key-1", new SettingStore( strFile ) );
				Assert.Equal( new Uri( lhsServer.Prefix ), olRead.Domain );
				Assert.Equal( lhsServer.Prefix + "products/tool", olRead.ProductURL );
				Assert.Equal( lhsServer.Prefix + "feedback/post", olRead.FeedbackURL );
				Assert.Equal( "<a href='" + lhsServer.Prefix + "'>Us</a>", olRead.MakeCompanyURL( "Us" ) );
				Assert.Equal( "<a href='" + lhsServer.Prefix + "products/tool'>Tool</a>", olRead.MakeProductURL( "Tool" ) );
				// The handler answers with no body, so Upload returns "".
				Assert.Equal( "", FeedbackTransport.Upload( olRead.FeedbackURL, "hello", "", "me" ) );

				// A store read with a different key behaves as if no location were stored.
				OnlineLocation olWrongKey = new OnlineLocation( "key-2", new SettingStore( strFile ) );
				Assert.Null( olWrongKey.Domain );
				Assert.Equal( "", olWrongKey.ProductURL );
				Assert.Equal( "Tool", olWrongKey.MakeProductURL( "Tool" ) );
			}
		}
	}
}
