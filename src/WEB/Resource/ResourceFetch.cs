/*
 * Downloads a URL over HTTP into a Result object, reading the body in 1 KB chunks and telling the
 * Result whether the download completed or failed. An optional proxy is built on demand from
 * ProxyLocation and ProxyBypassLocal and rebuilt after either of them changes. The request in
 * progress is kept in a field under a lock, so another thread can call Abort while Fetch is
 * waiting on the response or reading it.
 */
namespace GalroRo.Interior.WEB.Resource {
    using System;
    using System.Net;
    using System.IO;
    public class ResourceFetch {
        #region Fields
        private object m_objLock = new object( );
        private string m_strProxyLocation = string.Empty;
        private Boolean m_bProxyBypassLocal = true;
        private WebProxy m_wpProxy = null;
        /// <summary>
        /// Timeout in seconds, multiplied by 1000 for the request; the single constructor always
        /// replaces this default.
        /// </summary>
        private int m_nTimeOut = 20;
        /// <summary>
        /// The request currently in progress, or null between fetches; Fetch sets and clears it
        /// under m_objLock.
        /// </summary>
        private HttpWebRequest m_hwrRequest = null;
        #endregion
        #region Constructors
        public ResourceFetch( int nTimeOut ) {
            m_nTimeOut = nTimeOut;
        }
        #endregion
        #region Properties
        public string ProxyLocation {
            get {
                return m_strProxyLocation;
            }
            set {
                if ( m_strProxyLocation != value ) {
                    // Clearing the cached proxy makes CheckProxy build a new one from the new
                    // location on the next Fetch.
                    m_wpProxy = null;
                    m_strProxyLocation = value;
                }
            }
        }
        public Boolean ProxyBypassLocal {
            get {
                return m_bProxyBypassLocal;
            }
            set {
                if ( m_bProxyBypassLocal != value ) {
                    m_wpProxy = null;
                    m_bProxyBypassLocal = value;
                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Records the requested and final absolute URLs on resPage, appends each chunk read, then
        /// calls DownloadComplete; any exception calls DownloadErrored and is rethrown.
        /// </summary>
        public void Fetch( string strURL, Result resPage ) {
            Uri uriRequestURI;
            HttpWebResponse hwrResponse = null;
            Stream streamResponse = null;
            try {
                //Create the request
                uriRequestURI = new Uri( strURL );
                resPage.RequestURL = uriRequestURI.AbsoluteUri;
                CheckProxy( );
                lock ( m_objLock ) {
                    m_hwrRequest = (HttpWebRequest)WebRequest.Create( uriRequestURI );
                    if ( m_wpProxy != null ) m_hwrRequest.Proxy = m_wpProxy;
                    m_hwrRequest.Credentials = CredentialCache.DefaultCredentials;
                    m_hwrRequest.AllowAutoRedirect = true;
                    // For example, a timeout of 20 gives 20000 ms for both getting the response
                    // and each read or write.
                    m_hwrRequest.Timeout = m_nTimeOut * 1000;
                    m_hwrRequest.ReadWriteTimeout = m_nTimeOut * 1000;
                    m_hwrRequest.MaximumAutomaticRedirections = 4;
                    // This limit is in kilobytes, so 4 allows 4 KB of response headers.
                    m_hwrRequest.MaximumResponseHeadersLength = 4;
                }
                //Get the response
                hwrResponse = (HttpWebResponse)m_hwrRequest.GetResponse( );
                // ResponseUri is the address after any automatic redirects, up to the four
                // allowed.
                resPage.ResponseURL = hwrResponse.ResponseUri.AbsoluteUri;
                streamResponse = hwrResponse.GetResponseStream( );
                byte[] abDataStore = new byte[ 1024 ];
                int nSize = 0;
                //Get the data
                do {
                    //Read the data
                    nSize = streamResponse.Read( abDataStore, 0, abDataStore.Length );
                    //Check if data has been read
                    if( nSize > 0 ) {
                        //Add to result
                        resPage.AppendData( abDataStore, nSize );
                    }
                } while ( nSize > 0 );
                resPage.DownloadComplete( );
            } catch {
                resPage.DownloadErrored( );
                throw;
            } finally {
                if ( hwrResponse != null ) hwrResponse.Close( );
                if ( streamResponse != null ) streamResponse.Close( );
                // Clearing the field makes a later Abort do nothing.
                lock ( m_objLock ) {
                    m_hwrRequest = null;
                }
            }
        }
        /// <summary>
        /// Aborting makes a waiting GetResponse or Read in Fetch throw, which leads to
        /// DownloadErrored.
        /// </summary>
        public void Abort() {
            lock ( m_objLock ) {
                if ( m_hwrRequest != null )
                    m_hwrRequest.Abort();
            }
        }
        #endregion
        #region Support Methods
        /// <summary>
        /// An unparseable location leaves m_wpProxy null, so Fetch sends without a proxy and the
        /// parse is tried again on each call.
        /// </summary>
        private void CheckProxy() {
            if (   (m_strProxyLocation.Length > 0)
                && ( m_wpProxy == null ) ) {
                try {
                    Uri uriProxy = new Uri(m_strProxyLocation);
                    m_wpProxy = new WebProxy( uriProxy );
                    m_wpProxy.Credentials = CredentialCache.DefaultCredentials;
                    m_wpProxy.BypassProxyOnLocal = m_bProxyBypassLocal;
                } catch ( Exception ) {
                }          
            }
        }
        #endregion
    }
}
