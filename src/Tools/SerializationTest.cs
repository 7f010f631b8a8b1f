/*
 * Round-trips objects through BinaryFormatter in memory. SerializeBinary leaves the returned
 * stream positioned at its end. DeSerializeBinary rewinds the stream before reading and closes it
 * afterwards, so each stream can be read only once.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using GalroRo.Interior.WEB;

namespace GalroRo.Interior.Tools
{
	public static class SerializationTest
	{
		#region Serialization Code //////////////////////////////////
		public static MemoryStream SerializeBinary(Object request) 
		{
			BinaryFormatter bfFormatter = new BinaryFormatter();

			MemoryStream memStream = new MemoryStream();
			bfFormatter.Serialize(memStream, request);

			return memStream;
		} 

		public static object DeSerializeBinary(MemoryStream memStream)
		{
			// Rewinding is needed because serialization leaves the position at the end of the
			// data.
			memStream.Position = 0;
			BinaryFormatter bfFormatter = new BinaryFormatter();

			object obj = bfFormatter.Deserialize(memStream);
			memStream.Close();

			return obj;
		}

		public static object SerializeDeSerializeBinary(object request)
		{
			return DeSerializeBinary(SerializeBinary(request));
		}
		#endregion
	}
}
