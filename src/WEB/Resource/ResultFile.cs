using System.IO;

namespace GalroRo.Interior.WEB.Resource
{
	/// <summary>
	/// Writes a download straight to a file on disk and removes that file if the download fails.
	/// </summary>
	public class ResultFile : Result
	{
		private string m_strFileName;
		private FileStream m_fsOutput = null;

		public ResultFile( string strFileName )
		{
			m_strFileName = strFileName;
			// The file is opened for writing, replacing any old content, while other readers may
			// still read it. The stream stays open until completion, failure or disposal.
			m_fsOutput = new FileStream( m_strFileName, FileMode.Create, FileAccess.Write, FileShare.Read );
		}

		/// <summary>
		/// Only managed disposal closes the stream. The finaliser path leaves the FileStream to its
		/// own cleanup.
		/// </summary>
		protected override void Dispose( bool bDisposing )
		{
			if( bDisposing )
				CloseFile();

			base.Dispose( bDisposing );
		}

		public string FileName { get { return m_strFileName; } }

		/// <summary>
		/// Once the file is closed, later data is silently dropped rather than throwing.
		/// </summary>
		internal override void AppendData( byte[] abReadBuffer, int nRead )
		{
			if( m_fsOutput != null )
				m_fsOutput.Write( abReadBuffer, 0, nRead );
		}

		internal override void DownloadComplete()
		{
			CloseFile();
		}

		/// <summary>
		/// The stream must be closed before deleting. Otherwise the open handle from this object
		/// keeps Windows from removing the file.
		/// </summary>
		internal override void DownloadErrored()
		{
			CloseFile();
			File.Delete( m_strFileName );
		}


		#region Utility Functions
		/// <summary>
		/// Safe to call repeatedly. Nulling the field makes the second and later calls do nothing,
		/// and it stops further writes.
		/// </summary>
		private void CloseFile()
		{
			if( m_fsOutput != null )
			{
				m_fsOutput.Close();
				m_fsOutput = null;
			}
		}
		#endregion
	}
}
