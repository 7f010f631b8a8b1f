using System.Text;
using System.Text.RegularExpressions;


namespace GalroRo.Interior.Text.Common
{
	/// <summary>
	/// Converts wildcard text into regular expression, SQL LIKE and view filter forms.
	/// </summary>
	public class Search
	{
		/// <summary>
		/// Creates a regular expression from a wildcard text string.
		/// </summary>
		/// <param name="strExpression">The wildcard expression to compile.</param>
		/// <returns>The compiled regular expression.</returns>
		/// <see cref="WildCardToRegexString"/>
		public static Regex WildcardToRegex( string strExpression )
		{
			// Matching ignores case, and Singleline lets the '.' produced by '*' and '?' also
			// match newlines.
			return new Regex( WildCardToRegexString( strExpression ), 
				RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline );
		}

		/// <summary>
		/// Creates a regular expression from a wildcard text string. Allows the caller to
		/// set the 'open' property of the string being compared to. i.e. if bOpenEnds is
		/// <c>true</c>, a search for 'aa' will match 'aa', 'aaaa', 'xxaaxxxxaaxx' and so
		/// forth.
		/// </summary>
		/// <param name="strExpression">The wildcard expression to compile.</param>
		/// <param name="bOpenEnds">If <c>true</c>, the ends of the target string can be wildcarded.</param>
		/// <param name="bOpenSpaces">If <c>true</c>, spaces internal to the wildcard string will match any
		/// number of spaces in the target string (e.g. 'a b' will match 'a c').</param>
		/// <returns>The compiled regular expression.</returns>
		/// <see cref="WildCardToRegexString"/>
		public static Regex WildcardToRegex( string strExpression, bool bOpenEnds, bool bOpenSpaces )
		{
			return new Regex( WildCardToRegexString( strExpression, bOpenEnds, bOpenSpaces ), 
				RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline );
		}


		/// <summary>
		/// Changes a wildcard string to be a regular expression.
		/// </summary>
		/// <param name="strWildcard">The wildcard string to convert.</param>
		/// <returns>The converted regular expression.</returns>
		///	<remarks>Characters are assumed to be as in a filename wildcard search - "*" represents 
		/// any number of characters, and "?" represents a single character.</remarks>
		/// <see cref="WildCardToRegexString(string, bool, bool)"/>
		public static string WildCardToRegexString( string strWildcard )
		{
			// Ends closed and spaces literal: "a*" gives "^a.*$", which must match the whole
			// target.
			return WildCardToRegexString(strWildcard, false, false);
        }

		/// <summary>
		/// Changes a wildcard string to be a regular expression. Allows the caller to
		/// set the 'open' property of the string being compared to. i.e. if bOpenEnds is
		/// <c>true</c>, a search for 'aa' will match 'aa', 'aaaa', 'xxaaxxxxaaxx' and so
		/// forth.
		/// </summary>
		/// <param name="strWildcard">The wildcard string to convert.</param>
		/// <param name="bOpenEnds">If <c>true</c>, the ends of the target string can be wildcarded.</param>
		/// <param name="bOpenSpaces">If <c>true</c>, spaces internal to the wildcard string will match any
		/// number of spaces in the target string (e.g. 'a b' will match 'a c').</param>
		/// <returns>The converted regular expression.</returns>
		///	<remarks>Characters are assumed to be as in a filename wildcard search - "*" represents 
		/// any number of characters, and "?" represents a single character.</remarks>
		public static string WildCardToRegexString( string strWildcard, bool bOpenEnds, bool bOpenSpaces )
		{
			// An empty pattern matches anything. A null pattern throws here.
			if (strWildcard.Length == 0) return ".*";
			StringBuilder sbExpression = new StringBuilder(strWildcard.Length * 2);
			char c;
			int nWildcardPos = 0;
			// With open ends, "aa" gives "(^|.)*aa($|.)*", so it matches anywhere in the target.
			if (bOpenEnds) sbExpression.Append("(^|.)*");
			else sbExpression.Append("^");
			while (nWildcardPos < strWildcard.Length)
			{
				c = strWildcard[nWildcardPos++];
				switch (c)
				{
					case '*':
						sbExpression.Append( ".*" );
						break;

					case '?':
						sbExpression.Append( '.' );
						break;

					// Every regex metacharacter other than the wildcards is escaped, so it
					// matches itself.
					case '#':
					case '$':
					case '(':
					case ')':
					case '+':
					case '.':
					case '[':
					case ']':
					case '^':
					case '{':
					case '|':
					case '}':
						sbExpression.Append( '\\' );
						sbExpression.Append( c );
						break;

					// Both slash kinds become the class [/\\], so "a/b" also matches "a\b".
					case '/':
					case '\\':
						sbExpression.Append( '[' );
						sbExpression.Append( '/' );
						sbExpression.Append( '\\' );
						sbExpression.Append( '\\' );
						sbExpression.Append( ']' );
						break;

					case ' ':
						if (bOpenSpaces)
						{
							// Only a space that follows a non-space emits ".*\s+", so a run of
							// spaces gives one token: "a  b" gives "^a.*\s+b$". A space at
							// position 0 emits nothing.
							if (nWildcardPos > 1 && strWildcard[nWildcardPos - 2] != ' ') 
								sbExpression.Append(".*\\s+");
						}
						else sbExpression.Append( c );
						break;

					default:
						sbExpression.Append( c );
						break;
				}
			}
			if (bOpenEnds) sbExpression.Append("($|.)*");
			else sbExpression.Append("$");
			return sbExpression.ToString();
        }
		/// <summary>
		/// Changes a wildcard string to be an SQL string. Allows the caller to
		/// set the 'open' property of the string being compared to. i.e. if bOpenEnds is
		/// <c>true</c>, a search for 'aa' will match 'aa', 'aaaa', 'xxaaxxxxaaxx' and so
		/// forth.
		/// </summary>
		/// <param name="strWildcard">The wildcard string to convert.</param>
		/// <param name="bOpenEnds">If <c>true</c>, the ends of the target string can be wildcarded.</param>
		/// <param name="bOpenSpaces">If <c>true</c>, spaces internal to the wildcard string will match any
		/// number of spaces in the target string (e.g. 'a b' will match 'a c').</param>
		/// <returns>The converted SQL expression.</returns>
		///	<remarks>Characters are assumed to be as in a filename wildcard search - "*" represents 
		/// any number of characters, and "?" represents a single character.</remarks>
		public static string WildCardToSQLString( string strWildcard, bool bOpenEnds, 
			bool bOpenSpaces )
		{
			// An empty pattern gives "%", which matches anything under LIKE. The result has no
			// surrounding quotes, although apostrophes are already doubled.
			if (strWildcard.Length == 0) return "%";
			StringBuilder sbExpression = new StringBuilder(strWildcard.Length * 2);
			char c;
			int nWildcardPos = 0;
			if (bOpenEnds) sbExpression.Append("%");
			while (nWildcardPos < strWildcard.Length)
			{
				c = strWildcard[nWildcardPos++];
				switch (c)
				{
					case '*':
						sbExpression.Append('%');
						break;

					case '?':
						sbExpression.Append('_');
						break;

					case '\'':
						sbExpression.Append("''");
						break;

					// Bracketing makes LIKE take these characters literally, e.g. "50%" gives
					// "50[%]".
					case '%':
					case '[':
					case ']':
					case '_':
						sbExpression.Append('[');
						sbExpression.Append(c);
						sbExpression.Append(']');
						break;

					case ' ':
						if (bOpenSpaces)
						{
							// Same run rule as the regex form: "a  b" gives "a% b", and a leading
							// space emits nothing.
							if (nWildcardPos > 1 && strWildcard[nWildcardPos - 2] != ' ') 
								sbExpression.Append("% ");
						}
						else sbExpression.Append(c);
						break;

					default:
						sbExpression.Append(c);
						break;
				}
			}
			if (bOpenEnds) sbExpression.Append("%");
			return sbExpression.ToString();
		}
		/// <summary>
		/// Converts a string for use in a view FILTER, converting to match the use of *.
		/// </summary>
		/// <param name="strSource">The input string.</param>
		/// <param name="bOpenStart">If <c>true</c>, the beginning of the string is treated
		/// as though there is an '*' before it.</param>
		/// <param name="bOpenEnd">If <c>true</c>, the end of the string is treated as though
		/// there is an '*' after it.</param>
		/// <returns>The converted string.</returns>
		/// <remarks>By default, all strings converted have the effect of opening both ends.
		/// The strings are also surrounded by apostrophe's.</remarks>
		public static string EscapeViewFilter( string strSource, bool bOpenStart, bool bOpenEnd)
		{
			// The result is always wrapped in apostrophes. With both ends open, "it's" gives
			// "'*it''s*'".
			StringBuilder sbExpression = new StringBuilder(strSource.Length + 4);
			char c;
			int nSourcePos = 0;
			sbExpression.Append("'");
			if (bOpenStart) sbExpression.Append("*");
			while (nSourcePos < strSource.Length)
			{
				c = strSource[nSourcePos++];
				switch (c)
				{
					case '\'':
						sbExpression.Append("''");
						break;

					// '%', '*', '[' and ']' are bracketed to make them literal. For example, "5*"
					// with closed ends gives "'5[*]'".
					case '%':
					case '*':
					case '[':
					case ']':
						sbExpression.Append('[');
						sbExpression.Append(c);
						sbExpression.Append(']');
						break;

					default:
						sbExpression.Append(c);
						break;
				}
			}
			if (bOpenEnd) sbExpression.Append("*");
			sbExpression.Append("'");
			return sbExpression.ToString();
        }

		/// <summary>
		/// Escapes a regular expression so it preserves its wildcard characters literally.
		/// </summary>
		/// <param name="strSource">The input string to escape.</param>
		/// <returns>The updated string.</returns>
		/// <remarks>This doesn't check for wildcards already escaped.</remarks>
		public static string EscapeRegex( string strSource )
		{
			// Each listed character gets one backslash in front, e.g. "a.b(1)" gives "a\.b\(1\)".
			// Every other character is copied unchanged.
			StringBuilder sbExpression = new StringBuilder(strSource.Length);
			char c;
			int nSourcePos = 0;

			while (nSourcePos < strSource.Length)
			{
				c = strSource[nSourcePos++];
				switch (c)
				{
					case '\t':
					case '\n':
					case '\r':
					case '#':
					case '$':
					case '(':
					case ')':
					case '*':
					case '+':
					case '.':
					case '?':
					case '[':
					case '\\':
					case ']':
					case '^':
					case '{':
					case '|':
					case '}':
						sbExpression.Append('\\');
						break;
				}
				sbExpression.Append(c);
			}
			return sbExpression.ToString();
        }
	}
}
