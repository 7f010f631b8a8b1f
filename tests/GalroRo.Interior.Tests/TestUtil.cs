using System;
using System.IO;

namespace GalroRo.Interior.Tests
{
	/// <summary>
	/// A folder of its own for one test, removed afterwards.
	/// </summary>
	public sealed class TempDir : IDisposable
	{
		public TempDir()
		{
			Path = System.IO.Path.Combine( System.IO.Path.GetTempPath(), "gri-" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( Path );
		}

		public string Path { get; private set; }

		public string File( string strName )
		{
			return System.IO.Path.Combine( Path, strName );
		}

		public void Dispose()
		{
			try { Directory.Delete( Path, true ); } catch( IOException ) { }
		}
	}
}
