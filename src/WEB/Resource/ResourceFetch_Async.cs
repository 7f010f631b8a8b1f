/*
 * Downloads a URL into a Result using HttpWebRequest's asynchronous calls, while the caller's
 * thread blocks in FetchData. ResourceFetch_Async holds the proxy settings and the current
 * FetchState, which Abort can reach from another thread. FetchState chains the response callback
 * into repeated 1024-byte reads, appends each chunk to the Result and pulses the waiting thread.
 * CompleteOperation closes everything and wakes the waiter. At the end the Result gets
 * DownloadComplete or DownloadErrored.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;

namespace GalroRo.Interior.WEB.Resource
{
	public class ResourceFetch_Async
	{
		#region Private Vars /////////////////////////////////////////////////

		/// <summary>
		/// This guards m_fsCurrent, so Abort sees either the running fetch or null.
		/// </summary>
		private object		m_objLock = new object();
		private string		m_strProxyLocation = string.Empty;
		private bool		m_bProxyBypassLocal = true;
		private WebProxy	m_wpProxy = null;
		/// <summary>
		/// The time-out is in seconds.
		/// </summary>
		private int			m_nTimeOut = 60;

		private FetchState	m_fsCurrent = null;

		#endregion


		#region Construction /////////////////////////////////////////////////

		public ResourceFetch_Async(int nTimeOut)
		{
			m_nTimeOut = nTimeOut;
		}

		#endregion


		#region Public Properties ////////////////////////////////////////////

		public string ProxyLocation
		{
			get { return m_strProxyLocation; }
			set 
			{
				if(m_strProxyLocation != value)
				{
					// Clearing the cached proxy makes CheckProxy build a new one on the next
					// Fetch.
					m_wpProxy = null;
					m_strProxyLocation = value;
				}
			}
		}

		public bool ProxyBypassLocal
		{
			get { return m_bProxyBypassLocal; }
			set 
			{
				if(m_bProxyBypassLocal != value)
				{
					m_wpProxy = null;
					m_bProxyBypassLocal = value;
				}
			}
		}

		#endregion


		#region Public Provider //////////////////////////////////////////////

		/// <summary>
		/// This blocks until the download ends and returns the same Result it was given.
		/// m_fsCurrent is cleared in finally, so a later Abort finds nothing to stop.
		/// </summary>
		public Result Fetch(string strURL, Result resPage)
		{//throws timeout, webException, ioException
			try
			{
				CheckProxy();

				lock(m_objLock)
				{
					m_fsCurrent = new FetchState(strURL, resPage);
					m_fsCurrent.TimeOut = m_nTimeOut;
					if(m_wpProxy != null)
					{
						m_fsCurrent.Proxy = m_wpProxy;
					}
				}

				// FetchData runs outside this object's lock, so Abort can take the lock and stop
				// the fetch meanwhile.
				m_fsCurrent.FetchData();
			}
			finally
			{
				lock(m_objLock)
				{
					m_fsCurrent = null;
				}
			}

			return resPage;
		}

		public void Abort()
		{//throws
			lock(m_objLock)
			{
				if(m_fsCurrent != null)
				{
					m_fsCurrent.Abort();
				}
			}
		}

		#endregion


		#region Private Provider /////////////////////////////////////////////

		private void CheckProxy()
		{
			// A proxy location that fails to parse is swallowed. m_wpProxy stays null, so the
			// fetch goes without a proxy, and the next Fetch tries to build it again.
			if(m_strProxyLocation.Length > 0 && m_wpProxy == null)
			{
				try
				{
					Uri	uriProxy = new Uri(m_strProxyLocation);
					m_wpProxy = new WebProxy(uriProxy);
					m_wpProxy.Credentials = CredentialCache.DefaultCredentials;
					m_wpProxy.BypassProxyOnLocal = m_bProxyBypassLocal;
				}
				catch(Exception)
				{
				}
			}
		}

		#endregion


		#region Internal Class

		internal class FetchState
		{
		#region Private Vars ////////////////////////////////////////////////

			private const int 		BUFFER_SIZE = 1024;

			private byte[]			m_abReadBuffer;
			private AsyncCallback	m_acbGetResponse;
			private AsyncCallback	m_acbRead;

			private object			m_objLock = new object();

			private Uri				m_uriFetch = null;
			private Result			m_resPage = null;

			private WebProxy		m_wpProxy = null;
			private int				m_nTimeOut = 60;

			private HttpWebRequest	m_hwrRequest = null;
			private HttpWebResponse	m_hwrResponse = null;
			private Stream			m_stmResponse = null;

			private Exception		m_expError = null;
			private bool			m_bComplete = false;

		#endregion

		#region Construction ////////////////////////////////////////////////

			public FetchState(string strURL, Result resPage)
			{//throws
				m_resPage = resPage;

				try
				{
					m_uriFetch = new Uri(strURL);
				}
				catch
				{
					// A refused URL ends the result as the blocking fetch does, so no file is
					// left behind.
					m_resPage.DownloadErrored();
					throw;
				}
				// The request URL is stored in its absolute form.
				m_resPage.RequestURL = m_uriFetch.AbsoluteUri;

				m_acbGetResponse = new AsyncCallback(GetResponseCallback);
				m_acbRead = new AsyncCallback(ReadCallBack);
			}

		#endregion

		#region Public Properties ///////////////////////////////////////////////

			public Uri URL
			{
				get { return m_uriFetch; }
			}

			public WebProxy Proxy
			{
				get { lock(m_objLock) { return m_wpProxy; } }
				set { lock(m_objLock) { m_wpProxy = value; } }
			}

			public Exception Error
			{
				get { return m_expError; }
			}

			/// <summary>
			/// Time-out of the request in seconds.
			/// </summary>
			public int TimeOut
			{
				get { lock(m_objLock) { return m_nTimeOut; } }
				set { lock(m_objLock) { m_nTimeOut = value; } }
			}

		#endregion

		#region FetchState Provider ///////////////////////////////////////////////

			public void FetchData()
			{//throws timeout, webexception (as Exception), ioexception
				BeginWEBRequest();
				lock(m_objLock)
				{
					// The request's own time-outs do not hold for asynchronous calls, so a wait
					// that sees no data for the whole time-out ends the fetch. Each read pulses.
					while(!m_bComplete)
					{
						// With TimeOut at 60, each wait lasts up to 60000 ms. An unpulsed wait
						// completes the operation with a Timeout error, which sets m_bComplete and
						// ends the loop.
						if(!Monitor.Wait(m_objLock, m_nTimeOut * 1000)) CompleteOperation(new WebException("The operation has timed out.", WebExceptionStatus.Timeout));
					}

					if(m_expError == null)
					{
						m_resPage.DownloadComplete();
					}
					else
					{
						m_resPage.DownloadErrored();
						// The stored exception object itself is rethrown, whether it came from a
						// callback, a time-out or an abort.
						throw m_expError;
					}
				}
			}

			public void Abort()
			{//throws
				// Disposes the result under the lock, so no callback is still appending to it.
				lock(m_objLock)
				{
					m_resPage.Dispose();
					CompleteOperation(new Exception("Request aborted."));
				}
			}

		#endregion

		#region WEB async Operation ////////////////////////////////////////////
			
			/// <summary>
			/// Failures while starting the request are not thrown. They complete the operation with
			/// that error, so FetchData's loop ends at once and throws it.
			/// </summary>
			private void BeginWEBRequest()
			{//syncd - throws
				lock(m_objLock)
				{
					try
					{
						m_bComplete = false;

						m_hwrRequest = (HttpWebRequest)HttpWebRequest.Create(m_uriFetch);
						if(m_wpProxy != null)
						{
							m_hwrRequest.Proxy = m_wpProxy;
						}
						m_hwrRequest.Credentials = CredentialCache.DefaultCredentials;
						m_hwrRequest.Timeout = m_nTimeOut * 1000;
						m_hwrRequest.ReadWriteTimeout = m_nTimeOut * 1000;

						m_hwrRequest.AllowAutoRedirect = true;
						m_hwrRequest.MaximumAutomaticRedirections = 4;
						// This limit is in kilobytes, so 4 allows 4 KB of response headers.
						m_hwrRequest.MaximumResponseHeadersLength = 4;

						// The callback takes the same lock, so it cannot touch the request until
						// this method releases it. If it completes on this thread, it runs inside
						// the lock, since Monitor locks are reentrant.
						m_hwrRequest.BeginGetResponse(m_acbGetResponse, this);
					}
					catch(Exception e)
					{
						CompleteOperation(e);
					}
				}
			}

			private void GetResponseCallback(IAsyncResult asyncResult)
			{//asnc - no throws
				lock(m_objLock)
				{
					// Callbacks for this fetch carry this object as their state; any other state
					// is ignored.
					if(this == asyncResult.AsyncState)
					{
						try
						{
							m_hwrResponse = (HttpWebResponse)m_hwrRequest.EndGetResponse(asyncResult);

							m_resPage.ResponseURL = m_hwrResponse.ResponseUri.AbsoluteUri;

							m_stmResponse = m_hwrResponse.GetResponseStream();

							m_abReadBuffer = new byte[BUFFER_SIZE];

							m_stmResponse.BeginRead(m_abReadBuffer, 0, BUFFER_SIZE, m_acbRead, this);
						}
						catch(Exception e)
						{
							CompleteOperation(e);
						}
					}
				}
			}

			private void ReadCallBack(IAsyncResult asyncResult)
			{//asnc - no throws
				lock(m_objLock)
				{
					if(this == asyncResult.AsyncState)
					{
						int nRead;

						try
						{
							nRead = m_stmResponse.EndRead(asyncResult);
							if(nRead > 0)
							{
								m_resPage.AppendData(m_abReadBuffer, nRead);
								// The pulse restarts FetchData's wait, so the time-out limits
								// silence between chunks, not the whole download. A long download
								// that sends a chunk every second never times out at 60.
								Monitor.Pulse(m_objLock);

								m_stmResponse.BeginRead(m_abReadBuffer, 0, BUFFER_SIZE, m_acbRead, this);
							}
							else
							{
								// Reading zero bytes means the stream has ended, so the fetch
								// completes with no error.
								CompleteOperation(null);
							}
						}
						catch(Exception e)
						{
							CompleteOperation(e);
						}
					}
				}
			}

			/// <summary>
			/// Callers must hold m_objLock, because Monitor.Pulse needs it; every caller here does.
			/// </summary>
			private void CompleteOperation(Exception expError)
			{//no throws
				// The stream, response and request are closed whether or not there was an error, so
				// no connection is left open.
				if(m_stmResponse != null)
				{
					m_stmResponse.Close();
					m_stmResponse = null;
				}

				if(m_hwrResponse != null)
				{
					m_hwrResponse.Close();
					m_hwrResponse = null;
				}

				if(m_hwrRequest != null)
				{    
					m_hwrRequest.Abort();
					m_hwrRequest = null;
				}

				// After completion the URL property returns null.
				m_uriFetch = null;
				m_abReadBuffer = null;

				// Only the first error is kept, and a later null success does not clear it.
				if(m_expError == null)
				{
					m_expError = expError;
				}

				m_bComplete = true;
				Monitor.Pulse(m_objLock);
			}

		#endregion
		}

		#endregion
	}
}
