/*
 * Exposes buffered text either as a string or written to a TextWriter.
 */
using System.IO;

namespace GalroRo.Interior.Logging.Formater
{
    public interface IMessageBuffer
    {
        string GetBuffer();
        void OutputBuffer( TextWriter twTarget );
    }
}
