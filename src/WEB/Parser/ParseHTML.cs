using System;

namespace GalroRo.Interior.WEB.Parser
{

	// *************************************************************************
	//          HTML PARSING
	// *************************************************************************

	/// <summary>
	/// ParseHTML implements a parser for HTML escape codes. It allows an object
	/// which implements IParseHTMLTarget to receive notices about passed HTML tags
	/// and inner text. The protocol is simple.  Call BeginParse. Call EnterTag for
	/// each opening tag, passing the tag's name, and a collection of parameters.
	/// Call ExitTag for each closing tag, passing the name of the tag. Call InnerText
	/// for any text within a pair of opening and closing tags.
	/// </summary>
	public class ParseHTML
	{
		// *********************************************************************
		// * CLASS DATA

		// Stack of the open tags, each TagOpen provides a ParameterBag
		TagCollection m_chtTagStack;

		// Cache tag strings to IDs
		HTMLTagCache m_htcTagCache;



		// *********************************************************************
		// * ENUMERATIONS
		/// <summary>
		/// Enumerate all known HTML tags
		/// </summary>
		public enum TagID
		{
			Unknown,

			a,
			abbr,
			acronym,
			address,
			area,
			b,
			@base,
			bdo,
			big,
			blockquote,
			body,
			br,
			button,

			caption,
			center,
			cite,
			code,
			col,
			colgroup,
			dd,
			del,
			dfn,
			div,
			dl,
			document,
			dt,
			em,
			fieldset,
			font,
			form,

			h1, h2, h3, h4, h5, h6,
			head,
			hr,
			html,

			i,
			img,
			input,
			ins,
			kbd,
			label,
			legend,
			li,
			link,
			map,
			meta,
			nobr,
			noscript,
			@object,
			ol,
			optgroup,
			option,
			p,
			param,
			pre,
			q,
			samp,
			script,
			select,
			small,
			span,
			strong,
			style,
			sub,
			sup,
			table,
			tbody,
			td,
			textarea,
			tfoot,
			th,
			thead,
			title,
			tr,
			tt,
			u,
			ul,
			@var
		}



		// *********************************************************************
		// * CONSTRUCTORS
		public ParseHTML()
		{
			m_chtTagStack = new TagCollection();
			// Tag names not in TagID map to Unknown, which HasCloseTag treats as needing no close
			// tag, so unknown tags are never pushed onto the stack.
			m_htcTagCache = new HTMLTagCache(TagID.Unknown);
		}


		// *********************************************************************
		// * PROPERTIES
		public TagCollection TagStack { get { return m_chtTagStack; } }


		// *********************************************************************
		// * PUBLIC METHODS
		public bool ProcessPage(string strPageHTML, IParseHTMLTarget phtReceiver)
		{
			// Always returns true; reaching the end of the page and the receiver stopping through
			// IsRunning are not told apart.
			return Process_Direct(strPageHTML, phtReceiver);
		}


		public string GetUnknowTags()
		{
			// Lists only names seen during parses by this instance; the cache is kept across
			// pages, so names from earlier pages are included.
			return m_htcTagCache.GetUnkownTags();
		}



		// *********************************************************************
		// * INTERNAL METHODS
		/// <summary>
		/// Speicalized structure for holding the offset and length that a word occupies
		/// within a section of an HTML file.
		///
		/// Used exclusively by Process_Direct() as a helper.
		/// </summary>
		internal struct WordPos
		{
			public int Offset;
			public int Length;
			public int EndOffset { get { return Offset + Length; } set { Length = value - Offset; } }

			public void Reset() { Offset = 0; Length = 0; }
		}



		/// <summary>
		/// Function to parse segments of the HTML document, sending that data to a refernced
		/// IParseHTMLTarget in a step-by-step manner
		/// </summary>
		private bool Process_Direct(string strPageHTML, IParseHTMLTarget phtReceiver)
		{
			int intLength		= 0;
			int intOffset		= 0;
			int intInner		= 0;
			string strInner		= null;
			bool bClosing	= false;

			string strTagName;
			TagID tiTagName;
			// Every entry is overwritten for each tag, so the array is reused across tags rather
			// than reallocated.
			WordPos[] awpWords = new WordPos[3];		// [0] = tag, [1] = name, [2] = params

			TagOpen toTemporary;
			// One TagOpen is reused for every tag without a close tag, so a receiver that holds it
			// past OnEnterTag sees it change at the next such tag.
			TagOpen toStatic	= new TagOpen(strPageHTML);
			TagClose tcTemporary= new TagClose(strPageHTML);

			// The stack is cleared and bound to this page before any callback, so tags left open
			// by a previous page never show up here.
			m_chtTagStack.BeforeParse(strPageHTML);

			intLength = strPageHTML.Length;

			phtReceiver.OnBeginParse(this);

			while (intOffset < intLength && phtReceiver.IsRunning())
			{
				// Start parsing tag
				if (strPageHTML[intOffset] == '<')
				{
					// Text is reported only when a gap exists since the last tag; the gap is
					// trimmed, so whitespace-only text arrives as an empty string.
					if (intOffset > intInner)
					{
						strInner = strPageHTML.Substring(intInner, intOffset - intInner).Trim();
						phtReceiver.OnInnerText(this, strInner);
					}

					bClosing = false;

					// Tag starts at <
					awpWords[0].Offset = intOffset;

					intOffset++;

					// Check for closing char
					if (intOffset < intLength && strPageHTML[intOffset] == '/')
					{
						intOffset++;
						bClosing = true;
					}

					// Tag Name begins here
					awpWords[1].Offset = intOffset;

					// Move across the Tag Name to the space
					while (intOffset < intLength)
					{
						// A name ends at the first non-alphanumeric char, so "<!--" or "<?xml"
						// gives an empty name that maps to Unknown.
						if (!char.IsLetterOrDigit(strPageHTML[intOffset]))
							break;

						intOffset++;
					}

					// End of the Tag Name start of the whitespace
					awpWords[1].EndOffset = intOffset;
					// Lower-cased before lookup; the cache compares case-insensitively too, so
					// "DIV" and "div" share one entry.
					strTagName = strPageHTML.Substring(awpWords[1].Offset, awpWords[1].Length).ToLower();

					// Cache the Tag Name string
					tiTagName = m_htcTagCache.Parse(strTagName);

					while (intOffset < intLength)
					{
						if (!char.IsWhiteSpace(strPageHTML[intOffset]))
							break;

						intOffset++;
					}

					// Start of the Params
					awpWords[2].Offset = intOffset;

					while (intOffset < intLength)
					{
						// No params were passed
						if (strPageHTML[intOffset] == '>')
							break;

						// A '>' inside a quoted attribute value ends the tag early, because quotes
						// are not tracked.
						intOffset++;
					}

					awpWords[2].EndOffset = intOffset;

					// Skip over the Tag Close ">"; a page that ends inside the tag has none.
					if (intOffset < intLength) intOffset++;

					awpWords[0].EndOffset = intOffset;

					// Take a temporary step past any white space to get the start
					// of our inner tag section
					while (intOffset < intLength)
					{
						if (!char.IsWhiteSpace(strPageHTML[intOffset]))
							break;

						intOffset++;
					}

					// Inner text starts after the whitespace that follows the tag, so the reported
					// text never begins with it.
					intInner = intOffset;


					// Process a tag that doesn't close
					if (!bClosing)
					{
						// Check if this tag needs to be added to the stack

						// Case <BR> has no closing tag, parameters can be changed during
						// event handling, only returns temporary tag
						if (TagHTML.HasCloseTag(tiTagName))
						{
							// Push to stack
							toTemporary = m_chtTagStack.CreatePush();
							// Stacked tags are recycled spares, so a TagOpen kept by the receiver
							// may be reused for a later tag once it is unwound.
							toTemporary.UpdateTag(strTagName, tiTagName, awpWords);
						}
						else
						{
							toStatic.UpdateTag(strTagName, tiTagName, awpWords);
							toTemporary = toStatic;
						}

						phtReceiver.OnEnterTag(this, toTemporary);
					}
					else
					{
						// Process an tag that does close
						// Stack pop and notify listener + reset the stack temp object
						tcTemporary.UpdateTag(strTagName, tiTagName, awpWords);
						// Pops the nearest open tag with the same ID plus every tag above it, so
						// "<b><i></b>" closes both i and b.
						tcTemporary.OpenTag = (TagOpen)m_chtTagStack.PopUnwind(tiTagName);

						// A close tag with no matching open tag is dropped silently; OnExitTag is
						// raised only for matched pairs.
						if (tcTemporary.OpenTag != null) phtReceiver.OnExitTag(this, tcTemporary);
					}
				}
				else
				{
					// Must be an inner text start
					intOffset++;
				}
			}

			// The text after the last tag, or of a page with no tag, is reported at the end.
			if (intLength > intInner && phtReceiver.IsRunning())
			{
				strInner = strPageHTML.Substring(intInner, intLength - intInner).Trim();
				phtReceiver.OnInnerText(this, strInner);
			}

			phtReceiver.OnEndParse(this);
			// Runs after OnEndParse, so the receiver can still read the stack of unclosed tags
			// inside that callback.
			m_chtTagStack.AfterParse();

			return true;
		}



		/// <summary>
		/// Object to process and contain data for each tag
		/// </summary>
		public class TagHTML
		{
			string m_strSource;
			WordPos m_wpTag;

			string m_strName = null;
			TagID m_tiTag = TagID.Unknown;

			/// <summary>
			/// Return the name of the current HTML tag
			/// </summary>
			public string Name { get { return m_strName; } }


			/// <summary>
			/// Return the TagID enumeration value for the specific tag.
			/// </summary>
			public TagID ID { get { return m_tiTag; } }


			/// <summary>
			/// Return the source as it was in the HTML text
			/// </summary>
			public string TagText { get { return GetSourceSection(m_wpTag.Offset, m_wpTag.Length); } }


			/// <summary>
			/// Check if the tag requires a closing tag to function. Many html tags don't
			/// rely on calling a closing tag to function properly, and thus have only
			/// a open tag mechanism i.e. <br>
			///
			/// Tags like <span> require closing elements to function and as such have
			/// a closing tag type i.e. </span>
			///
			/// This function uses the BLACK LIST strategy where I only check where a
			/// close tag is not needed.
			/// </summary>
			public static bool HasCloseTag(TagID tiCheck)
			{
				// Check specificially for common tags that don't need a close tag
				switch(tiCheck)
				{
					// Unknown must stay here; otherwise unrecognised tags would be pushed and
					// could only be popped by a close tag of another unknown name.
					case TagID.Unknown : 
					case TagID.area :
					case TagID.br :
					case TagID.col :
					case TagID.hr :
					case TagID.img :
					case TagID.input :
					case TagID.link :
					case TagID.meta :
					// option is listed as having no close tag, so "</option>" never matches and is
					// ignored.
					case TagID.option :
					case TagID.param:
						return false;
					default:
						break;
				}

				return true;
			}

			internal virtual void UpdateTag(string strName, TagID tiTag, WordPos[] awpWords)
			{
				m_strName = strName;
				m_tiTag = tiTag;
				m_wpTag = awpWords[0];
			}

			internal virtual void Reset()
			{
				m_wpTag.Reset();
				m_strName = null;
				m_tiTag = TagID.Unknown;
			}

			internal WordPos TagPosition { get { return m_wpTag; } }


			protected string GetSourceSection(int intStartPos, int intLength)
			{
				return m_strSource.Substring(intStartPos, intLength);
			}

			// Constructor
			internal TagHTML(string strSource) { m_strSource = strSource; }
		}


		/// <summary>
		/// Object to process and contain data for each open tag
		/// </summary>
		public class TagOpen : TagHTML
		{
			WordPos m_wpParams;

			/// <summary>
			/// Use to allow conversion of raw data to collection, store converted result
			/// </summary>
			ParameterBag m_pbParams	= null;
			bool m_bCompileParams	= true;

			/// <summary>
			/// Return the parameter collection of the tag as it was in the HTML text
			/// </summary>
			public string Parameters { get { return GetSourceSection(m_wpParams.Offset, m_wpParams.Length); } }



			/// <summary>
			/// Return the parameters converted to a name-value collection for easy access, note that only
			/// tags requiring parameters should utilize this field, it allocates an object upon first request
			/// and then reuses said object.
			/// </summary>
			public ParameterBag ParsedParamters
			{
				get
				{
					// Lazy start
					if (m_pbParams == null)
						m_pbParams = new ParameterBag();

					// Check if we should recompile the params
					if (m_bCompileParams)
					{
						// Parsed only on first access after UpdateTag, so tags whose parameters
						// are never read cost no parsing.
						m_pbParams.SetFromParams(Parameters);
						m_bCompileParams = false;
					}

					return m_pbParams;
				}
			}


			/// <summary>
			/// Override the default UpdateTag to support an extra params WordPos
			/// </summary>
			internal override void UpdateTag(string strName, TagID tiTag, WordPos[] awpWords)
			{
				m_wpParams = awpWords[2];
				// Marks the cached bag stale, because a recycled TagOpen keeps the bag from its
				// previous tag.
				m_bCompileParams = true;

				base.UpdateTag(strName, tiTag, awpWords);
			}



			/// <summary>
			/// Override Reset to ensure ParameterBag is also reset
			/// </summary>
			internal override void Reset()
			{
				if (m_pbParams != null)
					m_pbParams.Reset();

				m_wpParams.Reset();
				m_bCompileParams = true;

				base.Reset();
			}


			internal TagOpen(string strSource) : base(strSource) { }
		}



		/// <summary>
		/// Close tag differs from an TagOpen in that it provides a property to get the inner text section
		/// </summary>
		public class TagClose : TagHTML
		{
			TagOpen m_toOpenTag = null;

			public TagOpen OpenTag { get { return m_toOpenTag; } internal set { m_toOpenTag = value; } }


			/// <summary>
			/// Return the inner text section between the open and close tags
			/// </summary>
			public string InnerText
			{
				get
				{
					// The text between the end of the open tag and the start of the close tag;
					// e.g. open tag at 0..6 and close at 11 gives the 5 chars from offset 6.
					return
						(m_toOpenTag != null) ?
							GetSourceSection(m_toOpenTag.TagPosition.EndOffset,
							TagPosition.Offset - m_toOpenTag.TagPosition.EndOffset) :
							string.Empty;
				}
			}


			/// <summary>
			/// Return the outer text section, i.e. the text including the opening and closing tags
			/// </summary>
			public string OuterText
			{
				get
				{
					return
						(m_toOpenTag != null) ?
							GetSourceSection(m_toOpenTag.TagPosition.Offset,
							TagPosition.EndOffset - m_toOpenTag.TagPosition.Offset) :
							string.Empty;
				}
			}



			public bool HasCloseTag()
			{
				return (m_toOpenTag != null);
			}


			internal override void Reset()
			{
				m_toOpenTag = null;

				base.Reset();
			}


			internal TagClose(string strSource) : base(strSource) { }
		}



		/// <summary>
		/// Provides access to the current tags in the stack
		/// </summary>
		public class TagCollection
		{
			string m_strSource = string.Empty;


			/// <summary>
			/// !!! List structure is [bottommost, ..., next, topmost]
			/// </summary>
			System.Collections.Generic.List<TagHTML> m_lstTags	= new System.Collections.Generic.List<TagHTML>();
			System.Collections.Generic.List<TagHTML> m_lstSpares = new System.Collections.Generic.List<TagHTML>();
			

			/// <summary>
			/// Return the current depth of the tag collection
			/// </summary>
			public int Count { get { return m_lstTags.Count; } }



			// Quick check if a tag exists
			public bool Contains(TagID tiFind)
			{
				return (Find(tiFind) != -1);
			}


			/// <summary>
			/// Find a tag enum, note that it is understood that higher tags will be found before lower
			/// tags automatically due to the design of this stack.
			/// </summary>
			public int Find(TagID tiFind)
			{
				// Scans from the top down, so the innermost tag with the ID is found first.
				int intLast = m_lstTags.Count - 1;
				while (intLast >= 0)
				{
					if (m_lstTags[intLast].ID == tiFind)
						return intLast;

					intLast--;
				}

				return -1;
			}


			/// <summary>
			/// Return the tag at the supplied index
			/// </summary>
			public TagHTML this[int intIndex] { get { return m_lstTags[intIndex]; } }



			internal TagCollection() {}


			internal void BeforeParse(string strSource)
			{
				m_strSource = strSource;

				m_lstSpares.Clear();
				m_lstTags.Clear();
			}


			internal void AfterParse()
			{
				m_strSource = string.Empty;

				m_lstSpares.Clear();
				m_lstTags.Clear();
			}


			internal TagOpen CreatePush()
			{
				TagOpen toOpen;

				if (m_lstSpares.Count > 0)
				{
					int intTop = m_lstSpares.Count - 1;

					// Recycles spares last-in first-out; Reset clears the old parameters before
					// reuse.
					toOpen = (TagOpen)m_lstSpares[intTop];
					m_lstSpares.RemoveAt(intTop);

					toOpen.Reset();
				}
				else
					toOpen = new TagOpen(m_strSource);

				m_lstTags.Add(toOpen);

				return toOpen;
			}


			internal TagHTML PopUnwind(TagID tiRemove)
			{
				TagHTML thTagFound	= null;
				int intCurrent		= Find(tiRemove);

				if (intCurrent != -1)
				{
					thTagFound = m_lstTags[intCurrent];
					TagHTML thUnwound;

					// Removes from the top down to the found index inclusive, moving each tag to
					// the spares for CreatePush.
					while (intCurrent < m_lstTags.Count)
					{
						int intLast = m_lstTags.Count - 1;

						thUnwound = m_lstTags[intLast];
						m_lstTags.RemoveAt(intLast);

						m_lstSpares.Add(thUnwound);
					}
				}

				return thTagFound;
			}
		}



		// *********************************************************************
		// * TAG NAME CACHE
		public class HTMLTagCache
		{
			TagID m_enumMissing;

			// Note on overhead performance: this is not a non-generic Hashtable
			// and thus the data types stored in the hash table do not require boxing and unboxing
			// and are strongly typed at runtime (performance gain)
			//
			// Implement HashTable for Strings using Case Insensitive hash approach
			System.Collections.Generic.Dictionary<string, TagID> m_dictLookup =
				new System.Collections.Generic.Dictionary<string, TagID>(System.StringComparer.OrdinalIgnoreCase);



			public HTMLTagCache(TagID enumMissing)
			{
				m_enumMissing = enumMissing;
			}


			// Converts string data to a strict enumerator type via a hashtable cache
			public TagID Parse(string strName)
			{
				// TryGetValue overwrites this on a miss, which is why the missing value is
				// assigned again in the catch.
				TagID tiValue = m_enumMissing;
				
				if(!m_dictLookup.TryGetValue(strName, out tiValue))
				{
					// Parse the full string object as it is indexed
					try
					{
						// Enum.Parse also accepts numeric strings; a name like "<5>" that does not
						// start with a letter is no tag name and stays unknown.
						tiValue = (TagID)System.Enum.Parse(typeof(TagID), strName, true);
						if (!char.IsLetter(strName, 0)) tiValue = m_enumMissing;
					}
					catch(System.ArgumentException)
					{
						// Handle Unknown enum value
						tiValue = m_enumMissing;
					}

					// Misses are cached too, so each unknown name is parsed at most once; the
					// cache grows with every new name seen.
					m_dictLookup.Add(strName, tiValue);
				}

				return tiValue;
			}


			// Dummy method for displaying the currently parsed unknown tags
			public string GetUnkownTags()
			{
				System.Text.StringBuilder sbUnknown = new System.Text.StringBuilder();

				foreach (System.Collections.Generic.KeyValuePair<string, TagID> kvPair in m_dictLookup)
				{
					if (kvPair.Value == m_enumMissing)
					{
						if (sbUnknown.Length > 0)
							sbUnknown.Append(", ");

						sbUnknown.Append(kvPair.Key);
					}
				}

				return sbUnknown.ToString();
			}
		}
	}
}
