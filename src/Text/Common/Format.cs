using System;
using System.Text;
using System.Windows.Forms;

using System.Text.RegularExpressions;

namespace GalroRo.Interior.Text.Common
{
	/// <summary>
	/// Contains a set of methods for performing formatting on strings.
	/// </summary>
	public class Format
	{
	
		
		/// <summary>
		/// Returns a human readable representation of a byte
		/// </summary>
		/// <param name="bOut">The byte to convert to string</param>
		/// <returns>The human readable version of the byte - ascii 32+ are returned
		/// as the character, less than 32, as a 2 character hex value</returns>
		public static string ByteToString( byte bOut )
		{
			// Values 0 to 31 come back as two uppercase hex digits with no quotes, e.g. 10 gives
			// "0A". Values from 32 up come back quoted, e.g. 65 gives "'A'". Values above 127 are
			// cast straight to the char with the same code.
			if (bOut < 32) return bOut.ToString("X2");
			else return "'" + ((char)bOut).ToString() + "'";
		}

		/// <summary>
		/// Converts a string to 'Title' case. This means that the first letter in every
		/// word will be converted to uppercase.
		/// </summary>
		/// <param name="strInput">Source string.</param>
		/// <returns>The adjusted string.</returns>
		/// <remarks>Word boundaries are defined by any non-alphanumeric character other 
		/// than an apostrophe</remarks>
		public static string CaseTitle( string strInput )
		{
            // Null and empty input both give String.Empty, so callers never get null back.
            if (strInput == null || strInput.Length == 0) return String.Empty;
			StringBuilder sbOut = new StringBuilder(strInput);
			char cThis;
			bool bFirstInWord = true;
			for (int n = 0; n < sbOut.Length; n++)
			{
				cThis = sbOut[n];
				// Any character other than a letter, a digit or an apostrophe starts a new word.
				// Keeping the apostrophe inside the word turns "don't" into "Don't", not "Don'T".
				if (!char.IsLetterOrDigit(cThis) && cThis != '\'')  bFirstInWord = true;
				else
				{
					// Unlike CaseCapitalise, the rest of each word is lowered, so "hELLO wORLD"
					// becomes "Hello World".
					if (bFirstInWord)
					{
						sbOut[n] = char.ToUpper(cThis);
						bFirstInWord = false;
					}
					else sbOut[n] = char.ToLower(cThis);
				}
			}        

			return sbOut.ToString();
        }

		/// <summary>
		/// Converts a string to 'Capitalise' case. This means that the first letter in every
		/// word will be converted to uppercase.
		/// </summary>
		/// <param name="strInput">Source string.</param>
		/// <returns>The adjusted string.</returns>
		/// <remarks>Word boundaries are defined by any non-alphanumeric character other 
		/// than an apostrophe</remarks>
		public static string CaseCapitalise( string strInput )
		{
			if (strInput == null || strInput.Length == 0) return String.Empty;
			StringBuilder sbOut = new StringBuilder(strInput);
			char cThis;
			bool bFirstInWord = true;
			for (int n = 0; n < sbOut.Length; n++)
			{
				cThis = sbOut[n];
				// Only the first character of each word changes and the rest is left as it is, so
				// "mcDONALD" becomes "McDONALD". A word that starts with a digit spends its
				// capital on the digit, so "3rd" stays "3rd".
				if (!char.IsLetterOrDigit(cThis) && cThis != '\'') bFirstInWord = true;
				else if (bFirstInWord)
				{
					sbOut[n] = char.ToUpper(cThis);
					bFirstInWord = false;
				}
			}
			return sbOut.ToString();
        }

		/// <summary>
		/// Converts a string to 'sentence' case. This means that the first letter of every
		/// sentence will be converted to uppercase, and the rest of the sentence to lowercase.
		/// </summary>
		/// <param name="strInput">Source string.</param>
		/// <returns>The adjusted string.</returns>
		/// <remarks>Sentence boundaries are defined by the '.' character - an ellipsis is
		/// treated as one sentence boundary. </remarks>
		public static string CaseSentence( string strInput )
		{
			if (strInput == null || strInput.Length == 0) return String.Empty;
			StringBuilder sbOut = new StringBuilder(strInput);
			char cThis;
			bool bFirstInSentence = true;
			for (int n = 0; n < sbOut.Length; n++)
			{
				cThis = sbOut[n];
				// Only '.' ends a sentence; '!' and '?' do not. Non-letters neither set nor clear
				// the flag, so "x. 3 apples" gives "X. 3 Apples".
				if (cThis == '.') bFirstInSentence = true;
				else if (Char.IsLetter(cThis))
				{
					if (bFirstInSentence)
					{
						sbOut[n] = char.ToUpper(cThis);
						bFirstInSentence = false;
					}
					else sbOut[n] = char.ToLower(cThis);
				}
			}
			return sbOut.ToString();
        }

		/// <summary>
		/// Adds an indent to the beginning of every line in a string
		/// </summary>
		/// <param name="strInput">Source string.</param>
		/// <returns>The string with each line prearranged by one tabstop.</returns>
		/// <remarks>The tab character is a single tab.</remarks>
		public static string BlockIndent( string strInput )
		{
			if (strInput == null || strInput.Length == 0) return String.Empty;
			StringBuilder sbOut = new StringBuilder();
			bool bNewLine = true;
			for (int n = 0; n < strInput.Length; n++)
			{
				// Every '\r' and '\n' is copied unchanged and arms the indent again, so a CRLF
				// counts once and empty lines get no tab: "a\r\n\r\nb" becomes "\ta\r\n\r\n\tb".
				if (strInput[n] == '\r' || strInput[n] == '\n') bNewLine = true;
				else if (bNewLine) 
				{
					sbOut.Append('\t');
					bNewLine = false;
				}
				sbOut.Append(strInput[n]);
					
			}
			return sbOut.ToString();
        }

		/// <summary>
		/// Removes an indent from the beginning of every line in a string.
		/// </summary>
		/// <param name="strInput">Source string.</param>
		/// <returns>The string with each line unindented by one tabstop.</returns>
		/// <remarks>The tab character is a single tab. This method is different from
		/// simply removing the first tab from every line in the string as any leading
		/// spaces within the string will also be removed. For example consider this string:
		/// <pre>\tThis is Line 1, containing an indent\r\n
		///\t\tThis is a heavily indented line indeed.</pre>
		/// If processed by BlockOutdent, the string will become:
		/// <pre>This is Line 1, containing an indent\r\n
		///\tThis is a heavily indented line indeed.</pre>
		/// </remarks>
		public static string BlockOutdent( string strInput )
		{
			if (strInput == null || strInput.Length == 0) return String.Empty;
			StringBuilder sbOut = new StringBuilder();
			int nCount = 0;
			for (int n = 0; n < strInput.Length; n++)
			{
				// nCount is 1 on the first character of each line, because a line break resets it
				// to 0. Only a tab at that first position is dropped. Later tabs, including a
				// second leading tab, are kept, and spaces are always copied.
				nCount++;
				if (strInput[n] == '\r' || strInput[n] == '\n') nCount = 0;
				if (strInput[n] == '\t')
				{
					if (nCount > 1) sbOut.Append('\t');
				}
				else sbOut.Append(strInput[n]);
					
			}
			return sbOut.ToString();
        }

		/// <summary>
		/// Extracts a single word from a position in a text string, using the given 
		/// list of extra characters
		/// </summary>
		/// <param name="strInput">The whole string</param>
		/// <param name="nStartPos">The starting position</param>
		/// <param name="acExtras">Array of extra characters</param>
		/// <remarks>The array acExtras can be null if only using letters. If acExtras is not null,
		/// then it also can not be empty (i.e. has a size of zero)</remarks>
		public static string ExtractWord( string strInput, int nStartPos, char[] acExtras )
		{
			return ExtractWord( strInput, nStartPos, acExtras, acExtras ); 
		}

		/// <summary>
		/// Extracts a single word from a position in a text string, using the 
		/// given list of pre- and post- extra characters
		/// </summary>
		/// <param name="strInput">The whole string</param>
		/// <param name="nStartPos">The starting position</param>
		/// <param name="acPreExtras">Pre-character extras</param>
		/// <param name="acPostExtras">Post-character extras</param>
		/// <remarks>The arrays acPres and acPosts are allowed to be null if the only string
		/// matters are alphanumeric. If they are not null, then they also can not be empty</remarks>
		public static string ExtractWord( string strInput, int nStartPos, char[] acPreExtras, 
			char[] acPostExtras )
		{
			if (strInput == null || strInput.Length == 0) return String.Empty; 

			char c;
			int nStart = nStartPos;
			// A start position past the end scans back from the last character and ends the
			// word at the end of the text.
			int nEnd = Math.Min( strInput.Length, nStartPos );
			
			nStart = Math.Min( strInput.Length - 1, nStart);
			// Find start of word.
			for (; nStart >= 0; nStart--)
			{
				c = strInput[nStart];
				// The scan stops on the first character that is not part of the word and steps
				// forward one, onto the word's first character. If the scan runs off the front,
				// nStart is -1 and is clamped to 0 below.
				if (!char.IsLetterOrDigit(c) && (acPreExtras == null || Array.IndexOf( acPreExtras, c ) == -1))
				{
					nStart++;
					break;
				}
			}
			nStart = Math.Max( 0, nStart );
		
			// Find end of word.
			for (; nEnd < strInput.Length; nEnd++)
			{
				// The end scan starts at nStartPos itself. In "foo bar" with position 3, the space
				// stops both scans: nStart becomes 4 and nEnd stays 3.
				c = strInput[nEnd];
				if (!char.IsLetterOrDigit(c) && (acPostExtras == null || Array.IndexOf( acPostExtras, c ) == -1)) 
					break;
			}
			// This keeps the length from going negative, so the example above returns an empty
			// string instead of throwing.
			nEnd = Math.Max( nStart, nEnd );
			return strInput.Substring(nStart, nEnd - nStart);
        }
		/// <summary>
		/// Fixes improper CR formatting
		/// </summary>
		/// <param name="strIn">Input string</param>
		/// <returns>Return string</returns>
		public static String RepairCRFormat(String strIn)
		{
			// Every lone CR, lone LF and CRLF becomes CRLF, e.g. "a\nb\rc" becomes "a\r\nb\r\nc".
			return LineBreak.Replace(strIn,"\r\n");
		}

		/// <summary>
		/// Returns a regular expression to look for soft line breaks, a single CR, LF, or CRLF
		/// </summary>
		public static Regex LineBreak
		{
			get 
			{
				// The regex is built on first use and then cached. Nothing locks here, so two
				// threads can each build one, and the later assignment stands. ExplicitCapture
				// keeps the unnamed groups from capturing, so Regex.Split does not return the
				// break characters as extra items.
				if (reLineSplit == null) reLineSplit =  new Regex(LineBreakExpression, 
					RegexOptions.Compiled  | RegexOptions.ExplicitCapture );
				return reLineSplit;
			}
		}
		/// <summary>
		/// Expression for line breaks
		/// </summary>
		public static string LineBreakExpression
		{
			// \r\n is listed first so a CRLF pair matches as one break. The lookarounds stop a
			// lone \r or \n from matching half of a pair.
			get { return @"\r\n|(\r(?!\n))|((?<!\r)\n)|(^)\n|\r($)"; }
		}

		/// <summary>
		/// Compiled re for split
		/// </summary>
		static Regex reLineSplit;	
	}
}
