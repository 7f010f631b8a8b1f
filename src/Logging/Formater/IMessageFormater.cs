/*
 * Declares a message lifecycle: OpenMessage takes a category and AdditionalInfo flags, Write and
 * WriteLine add plain text or MessageBuilder content, and CloseMessage ends the message.
 */
namespace GalroRo.Interior.Logging.Formater
{
    public interface IMessageFormater : IMessageBuffer
    {
        void OpenMessage( string strCategory, AdditionalInfo aiExtraInfo );
        bool IsMessageOpen();

        void Write( string strText );
        void Write( MessageBuilder mbMessage );
        void WriteLine( string strMessage );
        void WriteLine( MessageBuilder mbMessage );

        void CloseMessage();
    }
}
