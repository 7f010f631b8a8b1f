/*
 * Keeps find and replace settings for a modeless dialog and turns them into a search Regex for a
 * host that listens to SearchAction. Show creates the SearchReplace_Form, raises DialogOpened and
 * then copies the fields into the form. Form_Read copies them back, and Form_ReadUpdate does so
 * only when the form's ChangeVersion differs from the one last synced. GetSearchRegex and raising
 * SearchAction pull the dialog's values first, so handlers read current settings through the
 * properties. The compiled Regex is cached until a setting it depends on changes.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using GalroRo.Interior.Text.Common;


namespace GalroRo.Interior.Forms.Dialogs {
public class SearchReplace
{
	/// <summary>
	/// Up is applied in GetSearchRegex as RegexOptions.RightToLeft.
	/// </summary>
	public enum                                 Direction                             {Up, Down};
	public enum                                 Scope                                 {Document, Selection};
	/// <summary>
	/// Normal escapes the text, WildCard converts it with Search.WildCardToRegexString, and RegEx
	/// keeps it as a pattern with line-break text swapped for Environment.NewLine.
	/// </summary>
	public enum                                 Meathod                               {Normal, WildCard, RegEx};


	/// <summary>
	/// The open dialog, or null when none is shown; Show sets it, and Hide and srfCurrent_Closed
	/// clear it.
	/// </summary>
	private SearchReplace_Form                  srfCurrent                      = null;

	/// <summary>
	/// The form's ChangeVersion at the last Form_Write or Form_Read; -1 while no form is open.
	/// </summary>
	private int                                 nFormVersion                    = -1;

	private String                              strFindWhat                     = String.Empty;
	private String                              strFindWhatMRU                  = String.Empty;

	private Boolean                             bReplaceEnabled                 = false;

	private String                              strReplaceWith                  = String.Empty;
	private String                              strReplaceWithMRU               = String.Empty;

	private Scope                               scopeSearch                     =        Scope.Document;
	/// <summary>
	/// Only stored here; Form_Write and Form_Read do not copy it to or from the form.
	/// </summary>
	private String                              strSearchIn                     = String.Empty;
	private Boolean                             bWholeWordOnly                  =                 false;
	private Boolean                             bMatchCase                      =                 false;
	private Direction                           directionSearch                 =     Direction.Down;
	private Meathod                             meathodSearch                   =       Meathod.Normal;

	/// <summary>
	/// Cached search pattern; Form_Read and the setters of the properties it is built from clear it.
	/// </summary>
	private Regex                               reSearchExp                     =                     null;


	public delegate void                        SearchActionDelegate(Object sender, SearchActionEventArgs saeaArguments);
	public class                                SearchActionEventArgs : EventArgs
	{
		public enum                             Action                                          {FindNext, Replace, ReplaceAll};
		private Action                          actEvent;

		/// <summary>
		/// The constructor is internal, so only this assembly creates these arguments, through the
		/// Fire methods.
		/// </summary>
		internal                                        SearchActionEventArgs(Action actEvent)
		{
			this.actEvent = actEvent;
		}

		public Action                           SearchAction
		{
			get {return actEvent;}
		}
	}


	/// <summary>
	/// Keeps the ArgumentException from the Regex constructor as the inner exception, so the parse
	/// error stays reachable.
	/// </summary>
	public class FindExpressionException : ApplicationException
	{
		public FindExpressionException(String strMessage, ArgumentException expRegex) : base(strMessage,expRegex) {}
	}


	                                            public                                      SearchReplace()
	{
	}


	public Boolean                              IsDialogVisible()
	{
		return (srfCurrent != null && srfCurrent.Visible);
	}


	/// <summary>
	/// Only the first call creates the form; later calls while it exists just activate it.
	/// DialogOpened is raised before Form_Write, so a handler can set FindWhat or other properties
	/// and see them in the new form. Both close handlers are attached before Show, so the settings
	/// are saved and DialogClosed fires however the form closes.
	/// </summary>
	public void                                 Show(Form frmParent)
	{
		if (srfCurrent == null)
		{
			srfCurrent               = new SearchReplace_Form(this);

			srfCurrent.Owner         = frmParent                             ;

			OnDialogOpened(EventArgs.Empty)                                  ;

			Form_Write()                                                     ;

			srfCurrent.Closing      += new System.ComponentModel.CancelEventHandler(srfCurrent_Closing);
			srfCurrent.Closed       += new System.EventHandler(srfCurrent_Closed);
			srfCurrent.Show()                                                ;
		}

		srfCurrent.Activate()                                                ;
	}


	public void                                 Activate()
	{
		if (srfCurrent != null)
		{
			srfCurrent.Activate();
		}
	}


	/// <summary>
	/// Close raises the form's Closing and Closed events, whose handlers save the dialog's values
	/// and raise DialogClosed.
	/// </summary>
	public void                                 Hide()
	{
		if (srfCurrent != null)
		{
			srfCurrent.Close();
		}
		srfCurrent = null;

		nFormVersion = -1;
	}


	public void                                 FireFindNext()
	{
		OnSearchAction(new SearchActionEventArgs(SearchActionEventArgs.Action.FindNext))     ;
	}
	public void                                 FireReplace()
	{
		OnSearchAction(new SearchActionEventArgs(SearchActionEventArgs.Action.Replace))      ;
	}
	public void                                 FireReplaceAll()
	{
		OnSearchAction(new SearchActionEventArgs(SearchActionEventArgs.Action.ReplaceAll))   ;
	}


	public String                               FindWhat
	{
		get {return strFindWhat;}
		set {strFindWhat = value; reSearchExp = null;}
	}
	public String                               FindWhatMRU
	{
		get {return strFindWhatMRU;}
		set
		{
			strFindWhatMRU = value;
			// Setting the MRU list also replaces FindWhat with the entry GetTop returns, so the
			// two stay paired.
			strFindWhat = Windows.MRUList.GetTop(strFindWhatMRU);
			reSearchExp = null;
		}
	}


	/// <summary>
	/// ReplaceEnabled, ReplaceWith, SearchScope and SearchIn leave the cached Regex alone because
	/// neither the pattern nor its options use them.
	/// </summary>
	public Boolean                              ReplaceEnabled
	{
		get {return bReplaceEnabled;}
		set {bReplaceEnabled = value;}
	}
	public String                               ReplaceWith
	{
		get {return strReplaceWith;}
		set {strReplaceWith = value;}
	}
	public String                               ReplaceWithMRU
	{
		get {return strReplaceWithMRU;}
		set
		{
			strReplaceWithMRU = value;
			strReplaceWith    = Windows.MRUList.GetTop(strReplaceWithMRU);
		}
	}
	/// <summary>
	/// Only RegEx mode changes the text. Format.LineBreakExpression is turned into a pattern with
	/// each backslash doubled, so its backslashes match literally. Its matches in the replacement
	/// become Environment.NewLine, and then Regex.Unescape turns escapes such as \t into their
	/// characters. The other modes return ReplaceWith unchanged.
	/// </summary>
	public String                               ReplaceWithExp
	{
		get
		{
			switch (meathodSearch)
			{
				case Meathod.RegEx:
				{
					Regex                       reBreak       = new Regex(Format.LineBreakExpression.Replace(@"\",@"\\"));
					return   Regex.Unescape(reBreak.Replace(strReplaceWith,Environment.NewLine));
				}
				default:
				{
					return strReplaceWith;
				}
			}
		}
	}


	public Scope                                SearchScope
	{
		get {return scopeSearch;}
		set {scopeSearch = value;}
	}
	public String                               SearchIn
	{
		get {return strSearchIn;}
		set {strSearchIn = value;}
	}


	public Boolean                              WholeWordOnly
	{
		get {return bWholeWordOnly;}
		set {bWholeWordOnly = value; reSearchExp = null;}
	}
	public Boolean                              MatchCase
	{
		get {return bMatchCase;}
		set {bMatchCase = value; reSearchExp = null;}
	}


	public Meathod                              SearchMeathod
	{
		get {return meathodSearch;}
		set {meathodSearch = value; reSearchExp = null;}
	}
	public Direction                            SearchDirection
	{
		get {return directionSearch;}
		// Direction clears the cache because Up is built into the Regex as RightToLeft.
		set {directionSearch = value; reSearchExp = null;}
	}


	/// <summary>
	/// Returns the cached Regex when no setting has changed; otherwise it builds the pattern and
	/// options from the current fields.
	/// </summary>
	public Regex                                GetSearchRegex()
	{
		// Pulls the dialog's edits first; when the form's version has moved, Form_Read also drops
		// the cached Regex.
		Form_ReadUpdate();

		if (reSearchExp == null)
		{
			String                              strFindExp       = String.Empty              ;
			RegexOptions                        eoFind           = RegexOptions.Multiline    | 
			                                                       RegexOptions.Compiled        ;

			switch (meathodSearch)
			{
				case Meathod.Normal:
				{
					// Example: FindWhat "a.b" with whole word gives \ba\.b\b, so the dot is
					// literal and the match must sit between word boundaries. WholeWordOnly is
					// applied only in Normal mode. An empty FindWhat gives an empty pattern, which
					// matches at every position.
					if (bWholeWordOnly == true)
						strFindExp = @"\b" +  Regex.Escape(strFindWhat) + @"\b";
					else
						strFindExp = Regex.Escape(strFindWhat);

					break;
				}
				case Meathod.WildCard:
				{
					strFindExp = Search.WildCardToRegexString(strFindWhat);

					break;
				}
				case Meathod.RegEx:
				{
					Regex                       reBreak           = new Regex( Format.LineBreakExpression.Replace(@"\",@"\\") );
					// The rest of FindWhat stays regular-expression syntax; only the line-break
					// text becomes a real newline.
					strFindExp = reBreak.Replace( strFindWhat, Environment.NewLine );

					break;
				}
			}

			// Multiline and Compiled are always set. Case is ignored unless MatchCase is set, and
			// Up searches from the end with RightToLeft.
			if (bMatchCase == false) eoFind |= RegexOptions.IgnoreCase                  ;
			if (directionSearch == Direction.Up) eoFind |= RegexOptions.RightToLeft      ;

			// An invalid pattern leaves reSearchExp null, so the next call tries to build it
			// again, while the caller gets FindExpressionException.
			try { reSearchExp = new Regex(strFindExp, eoFind) ; }
				catch (ArgumentException exRegex) {throw new FindExpressionException("There is an error in the find expression.",exRegex);}
		}


		return reSearchExp                                                                   ;
	}


	public event SearchActionDelegate               SearchAction;
	protected virtual void                          OnSearchAction(SearchActionEventArgs saeaArguments)
	{
		// Without a handler nothing happens, not even the read from the dialog. With one,
		// Form_ReadUpdate runs first, so the handler sees the dialog's current values through the
		// properties.
		if (SearchAction!= null)
		{
			Form_ReadUpdate()                                                                ;

			SearchAction(this,saeaArguments)                                                 ;
		}
	}


	public event EventHandler                       DialogOpened;
	protected virtual void                          OnDialogOpened (EventArgs e)
	{
		if (DialogOpened != null)
		{
			DialogOpened(this,e);
		}
	}
	public event EventHandler                       DialogClosed;
	protected virtual void                          OnDialogClosed (EventArgs e)
	{
		if (DialogClosed != null)
		{
			DialogClosed(this,e);
		}
	}


	private void                                srfCurrent_Closing(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// Clearing Cancel lets the close go ahead, and Form_Read stores the values so the next
		// Show writes them into a new form.
		e.Cancel = false                                     ;
		Form_Read()                                          ;
	}

	private void                                srfCurrent_Closed(object sender, EventArgs e)
	{
		if (srfCurrent != null)
		{
			// Focus goes back to the owner form before the reference is dropped and DialogClosed
			// is raised.
			srfCurrent.Owner.Activate();
		}
		srfCurrent = null;

		OnDialogClosed(System.EventArgs.Empty);
	}

	/// <summary>
	/// True only when a form is open and its ChangeVersion differs from the saved one; with no form
	/// the fields are kept as they are.
	/// </summary>
	private Boolean                             Form_HasChanged()
	{
		if (srfCurrent != null)
			if (nFormVersion != srfCurrent.ChangeVersion)
				return true;

		return false;
	}

	private void                                Form_Write()
	{
		if (srfCurrent != null)
		{
			nFormVersion               = srfCurrent.ChangeVersion                            ;

			srfCurrent.FindWhatMRU     = strFindWhatMRU                                      ;
			srfCurrent.FindWhat        = strFindWhat                                         ;
			srfCurrent.ReplaceWithMRU  = strReplaceWithMRU                                   ;
			srfCurrent.ReplaceWith     = strReplaceWith                                      ;
			srfCurrent.SearchScope     = scopeSearch                                         ;
			srfCurrent.WholeWordOnly   = bWholeWordOnly                                      ;
			srfCurrent.MatchCase       = bMatchCase                                          ;
			srfCurrent.SearchMeathod   = meathodSearch                                       ;
			srfCurrent.SearchDirection = directionSearch                                     ;
		}
	}
	private void                                Form_ReadUpdate()
	{
		if (Form_HasChanged())
		{
			Form_Read();
		}
	}
	/// <summary>
	/// Copies each setting except SearchIn and ReplaceEnabled back from the form and records its
	/// version. It always drops the cached Regex, even when no value changed.
	/// </summary>
	private void                                Form_Read()
	{
		if (srfCurrent != null)
		{
			strFindWhat      = srfCurrent.FindWhat                                           ;
			strFindWhatMRU   = srfCurrent.FindWhatMRU                                        ;
			strReplaceWith   = srfCurrent.ReplaceWith                                        ;
			strReplaceWithMRU= srfCurrent.ReplaceWithMRU                                     ;
			scopeSearch      = srfCurrent.SearchScope                                        ;
			bWholeWordOnly   = srfCurrent.WholeWordOnly                                      ;
			bMatchCase       = srfCurrent.MatchCase                                          ;
			meathodSearch    = srfCurrent.SearchMeathod                                      ;
			directionSearch  = srfCurrent.SearchDirection                                    ;

			nFormVersion     = srfCurrent.ChangeVersion                                      ;

			reSearchExp      = null                                                          ;
		}
	}
}


}
