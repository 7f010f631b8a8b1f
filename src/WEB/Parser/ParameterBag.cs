using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GalroRo.Interior.WEB.Parser
{
	/// <summary>
	/// The attributes of one HTML tag by name; names match without regard to case.
	/// </summary>
	public class ParameterBag
	{
		// A name, then optionally '=' and a double-quoted, single-quoted or bare value. A lone '/'
		// (as in "<br />") is not a name.
		static readonly Regex s_reParam = new Regex(
			@"(?<name>[^\s=/""'>]+)(\s*=\s*(""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>[^\s""'>]+)))?",
			RegexOptions.Compiled | RegexOptions.ExplicitCapture);

		Dictionary<string, string> m_dictParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Create an empty bag
		/// </summary>
		public ParameterBag()
		{
		}

		/// <summary>
		/// Return the value of the named attribute, or an empty string if the tag has none
		/// </summary>
		public string this[string strName]
		{
			get
			{
				string strValue;
				return m_dictParams.TryGetValue(strName, out strValue) ? strValue : string.Empty;
			}
		}

		/// <summary>
		/// Replace the contents with the attributes in the raw text of a tag's parameters
		/// </summary>
		/// <param name="strParams">Text between the tag name and the closing '&gt;'</param>
		public void SetFromParams(string strParams)
		{
			Reset();

			foreach (Match mParam in s_reParam.Matches(strParams))
			{
				// A repeated name keeps its last value.
				m_dictParams[mParam.Groups["name"].Value] = mParam.Groups["value"].Value;
			}
		}

		/// <summary>
		/// Remove all attributes
		/// </summary>
		public void Reset()
		{
			m_dictParams.Clear();
		}
	}
}
