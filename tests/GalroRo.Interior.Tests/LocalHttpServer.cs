/*
 * Runs a small HTTP server on a free loopback port for the tests. The constructor binds the
 * HttpListener and starts a background thread that waits for requests. Each request goes to a pool
 * thread, which looks up a handler by its absolute path and runs it, or answers 404. Dispose
 * closes the listener, which makes the waiting call throw and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GalroRo.Interior.Tests
{
	/// <summary>
	/// An HTTP server on 127.0.0.1 for the tests; each request is answered on a pool thread by
	/// the handler registered for its path, or with 404.
	/// </summary>
	public sealed class LocalHttpServer : IDisposable
	{
		private readonly HttpListener m_hlListener = new HttpListener();
		private readonly Dictionary<string, Action<HttpListenerContext>> m_dictHandlers = new Dictionary<string, Action<HttpListenerContext>>();
		public readonly ManualResetEvent Closing = new ManualResetEvent( false );

		public LocalHttpServer()
		{
			// Port 0 makes the OS choose a free port. The probe listener is stopped at once so
			// that HttpListener can bind the same port.
			TcpListener tlFree = new TcpListener( IPAddress.Loopback, 0 );
			tlFree.Start();
			Port = ( (IPEndPoint)tlFree.LocalEndpoint ).Port;
			tlFree.Stop();
			Prefix = "http://127.0.0.1:" + Port + "/";
			m_hlListener.Prefixes.Add( Prefix );
			m_hlListener.Start();
			new Thread( Serve ) { IsBackground = true }.Start();
		}

		public int Port { get; private set; }
		public string Prefix { get; private set; }

		public void Handle( string strPath, Action<HttpListenerContext> actHandler )
		{
			// The lock is needed because pool threads read the dictionary while handlers are being
			// added. A second registration for the same path replaces the first.
			lock( m_dictHandlers ) m_dictHandlers[strPath] = actHandler;
		}

		public void Handle( string strPath, string strType, byte[] abBody )
		{
			Handle( strPath, hlcContext =>
			{
				hlcContext.Response.ContentType = strType;
				// The length has to be set before any body bytes are written, because it cannot
				// change once output has started.
				hlcContext.Response.ContentLength64 = abBody.Length;
				hlcContext.Response.OutputStream.Write( abBody, 0, abBody.Length );
				hlcContext.Response.Close();
			} );
		}

		private void Serve()
		{
			while( true )
			{
				HttpListenerContext hlcContext;
				// GetContext throws once Dispose has closed the listener, and that is the only way
				// this loop ends.
				try { hlcContext = m_hlListener.GetContext(); }
				catch( Exception ) { return; }
				ThreadPool.QueueUserWorkItem( _ =>
				{
					Action<HttpListenerContext> actHandler;
					// The lookup uses only AbsolutePath, so the query string is ignored:
					// "/feedback?x=1" still finds the "/feedback" handler.
					lock( m_dictHandlers ) m_dictHandlers.TryGetValue( hlcContext.Request.Url.AbsolutePath, out actHandler );
					try
					{
						if( actHandler != null ) actHandler( hlcContext );
						else { hlcContext.Response.StatusCode = 404; hlcContext.Response.Close(); }
					}
					catch( Exception ) { }
				} );
			}
		}

		public void Dispose()
		{
			Closing.Set();
			try { m_hlListener.Close(); } catch( Exception ) { }
		}
	}
}
