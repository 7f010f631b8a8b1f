using System;

namespace GalroRo.Interior.WEB.Parser
{
	/// <summary>
	/// This class is designed as a front end for an
	/// instance of ParseHTML.  It contains events that
	/// expose the ParseHTML source and give information
	/// about the HTML being processed.
	/// </summary>
	public class ParseHTMLEvents : IParseHTMLTarget
	{
		// Event firing
		#region Event Publishing

        // The signature of these delegates is explicit and not custom
        // EventHandler and EventArgs
        public delegate void BodyTextEventHandler( object sender, string strText );
        /// <summary>
        /// Both tag handlers pass the ParseHTML tag objects straight through, so subscribers see
        /// exactly what the parser produced.
        /// </summary>
        public delegate void EnterTagEventHandler( Object sender, ParseHTML.TagOpen toTag );
        public delegate void ExitTagEventHandler( Object sender, ParseHTML.TagClose tcTag );
        /// <summary>
        /// Fires as ProcessPage begins.
        /// </summary>
        public event EventHandler		BeginParse;

		/// <summary>
		/// Fires as a tag's opening begins.
		/// </summary>
        public event EnterTagEventHandler  EnterTag;

		/// <summary>
		/// Fires for text found inside tags and body.
		/// </summary>
        public event BodyTextEventHandler         BodyText;
        
		/// <summary>
		/// Fires as a tag closes.
		/// </summary>
        public event ExitTagEventHandler    ExitTag;
        /// <summary>
		/// Fires as ProcessPage ends.
		/// </summary>
        public event EventHandler		EndParse;
		#endregion
		#region Firing of Events
		
		/// <summary>
		/// This should fire when ProcessPage begins.
		/// </summary>
		public virtual void OnBeginParse(ParseHTML phSource)
		{
			// FireEvents for everyone who registered as an event
			if(BeginParse != null) 
				BeginParse(phSource, EventArgs.Empty);
		}

		/// <summary>
		/// Called when an opening tag is detected by the low level
		/// ParseHTML. 
		/// </summary>
		/// <param name="toTag">
		/// Information about the tag that we are entering.
		/// </param>
		public virtual void OnEnterTag(ParseHTML phSource,ParseHTML.TagOpen toTag)
		{
			// FireEvents for everyone who registered as an event
			if(EnterTag != null) 
				EnterTag(phSource, toTag);
		}

		/// <summary>
		/// This is called whenever the ParseHTML cracker comes across text 
		/// between tags. Fires the BodyText event to all subscribers.
		/// </summary>
		/// <param name="strText">Text encountered within the tag.</param>
		public virtual void OnInnerText(ParseHTML phSource, string strText)
		{
			// FireEvents for everyone who registered as an event
			if(BodyText != null) 
				BodyText(phSource, strText);
		}

		/// <summary>
		/// This is called whenever a closing tag is encountered.
		/// Fires the ExitTag event to all subscribers.
		/// </summary>
		/// <param name="tcTag">Information about the closing tag.</param>
		public virtual void OnExitTag(ParseHTML phSource,ParseHTML.TagClose tcTag)
		{
			// FireEvents for everyone who registered as an event
			if(ExitTag != null) 
				ExitTag(phSource, tcTag);
		}

		/// <summary>
		/// Called when the end of the page is being
		/// crawled. Fires the EndParse event to all subscribers.
		/// </summary>
		public virtual void OnEndParse(ParseHTML phSource)
		{
			// FireEvents for everyone who registered as an event
			if(EndParse != null) 
				EndParse(phSource, EventArgs.Empty);
		}

		/// <summary>
		/// Tells the ParseHTML cracker to keep processing.
		/// </summary>
		/// <returns>true</returns>
		public virtual bool IsRunning()
		{
			// Always true, so the parser never stops early on this target's behalf; a subclass can
			// override this to cut a page short.
			return(true);
		}

		#endregion
		// Members
		private ParseHTML m_phParser = new ParseHTML();
		/// <summary>
		/// Gives access to the tag stack stored in the ParseHTML
		/// cracker.
		/// </summary>
		public ParseHTML.TagCollection TagStack
		{
			// The stack belongs to the parser and is returned as is, so a caller reads the live
			// state during the events.
			get
			{return(m_phParser.TagStack);}
		}

		/// <summary>
		/// This function withdraws the key elements of a page
		/// and publishes them in the form of events defined
		/// in this object. 
		/// </summary>
		/// <returns></returns>
		public Boolean ProcessPage(String strPageHTML)
		{
			// Passes this object as the target, so the parser calls back into the On methods
			// above, and through them the public events.
			return(m_phParser.ProcessPage(strPageHTML,this));
		}
	}
}
