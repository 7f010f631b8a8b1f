/*
 * Collects downloaded bytes in a memory stream and rewinds it when the download completes, so Data
 * reads from the start. A failed download or Dispose closes and drops the stream. DetatchStream
 * hands the rewound stream to the caller, after which this object neither writes to it nor closes
 * it.
 */
using System.IO;
using GalroRo.Interior.WEB;

namespace GalroRo.Interior.WEB.Resource {
	public class ResultBinary : Result
	{
		MemoryStream    m_msBuffer = null;

		public ResultBinary( ) :
			base()
		{
			m_msBuffer = new MemoryStream();
		}

		protected override void Dispose( bool bDisposing )
		{
			if( bDisposing )
			{
				CloseBuffer();
			}
			base.Dispose( bDisposing );
		}

		public MemoryStream Data
		{
			get
			{
				return m_msBuffer;
			}
		}

		/// <summary>
		/// After detaching, Data returns null and appends are ignored; closing the stream is then
		/// up to the caller, since Dispose no longer reaches it.
		/// </summary>
		public MemoryStream DetatchStream()
		{
			MemoryStream msDetatch = m_msBuffer;
			if(m_msBuffer != null) {
				m_msBuffer.Seek(0, SeekOrigin.Begin);
				m_msBuffer = null;
			}
			return msDetatch;
		}

		public void ResetStream()
		{
			if(m_msBuffer != null) {
				m_msBuffer.Seek(0, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Bytes are dropped without error once the stream is detached or closed.
		/// </summary>
		internal override void AppendData( byte[] abReadBuffer, int nRead )
		{
			if(m_msBuffer != null) {
				m_msBuffer.Write(abReadBuffer, 0, nRead);
			}
		}
		internal override void DownloadComplete()
		{
			if(m_msBuffer != null) {
				m_msBuffer.Seek(0, SeekOrigin.Begin);
			}
		}
		internal override void DownloadErrored()
		{
			CloseBuffer();
		}

		void CloseBuffer()
		{
			if(m_msBuffer != null) {
				m_msBuffer.Close();
				m_msBuffer = null;
			}
		}
	} // class ResultBinary
} // namespace GalroRo.Interior.WEB.Resource
