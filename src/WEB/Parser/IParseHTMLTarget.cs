/*
 * Receives callbacks from a ParseHTML instance for the start and end of a parse, each opening tag,
 * inner text and closing tag, plus an IsRunning query.
 */
using GalroRo.Interior.WEB;

namespace GalroRo.Interior.WEB.Parser
{
    public interface IParseHTMLTarget
    {
        void OnBeginParse( ParseHTML phSource );
        void OnEnterTag( ParseHTML phSource, ParseHTML.TagOpen toTag );
        void OnInnerText( ParseHTML phSource, string strText );
        void OnExitTag( ParseHTML phSource, ParseHTML.TagClose tcTag );
        void OnEndParse( ParseHTML phSource );
        bool IsRunning();
    }
}
