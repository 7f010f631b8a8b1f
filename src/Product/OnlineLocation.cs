using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using GalroRo.Interior.Settings;
using GalroRo.Interior.Text.Common;

namespace GalroRo.Interior.Product
{
	/// <summary>
	/// Encapsulates the product's location on the web, including the current product path.
	/// </summary>
	public class OnlineLocation
	{
		/// <summary>
		/// strKey must be the same key that was passed to EncodeProductLocation to produce the
		/// stored setting.
		/// </summary>
		public OnlineLocation( String strKey, SettingStore ssSource )
		{
			String strProductSecure;

			// Get Protected Setting
			strProductSecure = ssSource.GetValue<String>("Application\\OnlineLocation", String.Empty );

			DecodeProductLocation( strKey, strProductSecure );

		}

		/// <summary>
		/// Returns the domain portion of the URL, including the "http://" prefix
		/// </summary>
		public Uri Domain
		{
			get { return m_uriDomain; }
		}

		/// <summary>
		/// Returns a path to the folder within which the product lives.
		/// </summary>
		public String ProductPath
		{
			get { return m_strProductPath; }
		}

		/// <summary>
		/// Returns the URL to use for opening the product home page.
		/// </summary>
		public String ProductURL
		{
			get 
			{
				if (HaveDomain()) return m_uriDomain.AbsoluteUri + 
										 m_strProductPath;
				else return String.Empty;
			}
		}

		/// <summary>
		/// Returns a path to the folder where feedback is uploaded to.
		/// </summary>
		public String FeedbackPath
		{
			get { return m_strFeedbackPath; }
		}

		/// <summary>
		/// Returns the URL to use for uploading feedback.
		/// </summary>
		public String FeedbackURL
		{
			get 
			{
				if (HaveDomain()) return m_uriDomain.AbsoluteUri + 
										 m_strFeedbackPath;
				else return String.Empty;
			}
		}

		/// <summary>
		/// Returns the URL of the online product website, wrapped in a Html anchor, and with
		/// the specified text as the anchor
		/// </summary>
		/// <param name="strName">The text to use as the anchor</param>
		/// <returns>Anchored URL</returns>
		/// <remarks>If the company URL is not available, this is just returned unadorned</remarks>
		public String MakeCompanyURL( String strName )
		{
			if (HaveDomain()) return "<a href='" + m_uriDomain.AbsoluteUri + "'>" + strName + "</a>";
			else return strName;
		}

		/// <summary>
		/// Returns the URL of of the product home page, wrapped in a Html anchor, and with
		/// the specified text as the anchor
		/// </summary>
		/// <param name="strName">The text to use as the anchor</param>
		/// <returns>Anchored URL</returns>
		/// <remarks>If the company URL is not available, this is just returned unadorned</remarks>
		public String MakeProductURL( String strName )
		{
			if (HaveProductURL()) return "<a href='" + ProductURL + "'>" + strName + "</a>";
			else return strName;
		}

		/// <summary>
		/// Tell if the online product website URL is available.
		/// </summary>
		/// <returns><c>True</c> if the URL is available, <c>false</c> otherwise.</returns>
		public bool HaveDomain()
		{
			// Only an absolute Uri counts.
			return (m_uriDomain != null && m_uriDomain.IsAbsoluteUri);
        }

		/// <summary>
		/// Tell if the product home page URL is available.
		/// </summary>
		/// <returns><c>True</c> if the URL is available, <c>false</c> otherwise.</returns>
		public bool HaveProductURL()
		{
			// Any string the Uri constructor rejects, including the String.Empty returned when
			// there is no domain, counts as unavailable.
			return IsValidURL( ProductURL );
		}

		/// <summary>
		/// Tell if the online error posting URL is available.
		/// </summary>
		/// <returns><c>True</c> if the URL is available, <c>false</c> otherwise.</returns>
		public bool HaveFeedbackURL()
		{
			return IsValidURL( FeedbackURL );
		}

		/// <summary>
		/// Encode the online location information into a product location string.
		/// </summary>
		/// <param name="strKey">The product key to use for encoding.</param>
		/// <param name="strDomain">The online product website domain name.</param>
		/// <param name="strProductPath">The installed manual page for the product.</param>
		/// <param name="strFeedbackPath">The installed path for the feedback history.</param>
		/// <returns>A encoded secure product location string.</returns>
		public String EncodeProductLocation( String strKey, String strDomain, 
			String strProductPath, String strFeedbackPath)
		{
			// Values are URL-encoded so that a ';' or '=' inside a value cannot break the
			// name=value split in DecodeProductLocation. Example:
			// "Domain=http%3a%2f%2fexample.com;ProductPath=...;FeedbackPath=...".
			StringBuilder sbWrite = new StringBuilder();

			sbWrite.Append( "Domain=" );
			sbWrite.Append( HttpUtility.UrlEncode( strDomain ) );
			sbWrite.Append( ";ProductPath=");
			sbWrite.Append( HttpUtility.UrlEncode( strProductPath ) );
			sbWrite.Append( ";FeedbackPath=");
			sbWrite.Append( HttpUtility.UrlEncode( strFeedbackPath ) );
			return sbWrite.ToString().Encrypt( strKey );
		}

		/// <summary>
		/// Decode the product location elements from the settings file.
		/// </summary>
		/// <param name="strKey">The product key to use for decoding.</param>
		/// <param name="strInput">The encoded location string from the settings file.</param>
		private void DecodeProductLocation( String strKey, String strInput )
		{
			// This takes ';'-separated name=value pairs. Unknown names are ignored, a repeated
			// name keeps its last value, and a missing name leaves its field null.
			Regex reItems = new Regex(@"(^|;)(?<item>[^=]*)=(?<value>[^;]*)",
				RegexOptions.ExplicitCapture );
			MatchCollection mcItems;

			mcItems = reItems.Matches( strInput.Decrypt( strKey ) );

			char []acChars = {'\\', '/'};
			foreach (Match mItem in mcItems )
			{
				switch ( mItem.Groups["item"].Value )
				{
					case "Domain":
						// Slashes are trimmed from both ends. A relative or malformed domain makes
						// the Uri constructor throw, and the exception leaves the OnlineLocation
						// constructor.
						m_uriDomain = new Uri( (HttpUtility.UrlDecode( mItem.Groups["value"].Value ).
							Trim(acChars) ));
						break;
					case "ProductPath":
						m_strProductPath = HttpUtility.UrlDecode(mItem.Groups["value"].Value).
							Trim(acChars);
						break;
					case "FeedbackPath":
						m_strFeedbackPath = HttpUtility.UrlDecode(mItem.Groups["value"].Value).
							Trim(acChars);
						break;
				}
			}

		}

		/// <summary>
		/// Determines if a string is a valid URL or not.
		/// </summary>
		/// <param name="strURL">Any string</param>
		/// <returns><c>True</c> if the string is a valid URL, <c>false</c> otherwise.</returns>
		private bool IsValidURL(String strURL)
		{
			try
			{
				// A null, empty, relative or malformed string throws here and gives false.
				new Uri( strURL );
				return true;
			}
			catch (Exception)
			{ 
			}
			return false;
		}



		/// <summary>
		/// The URL to the developer's website. Extracted from the settings file.
		/// </summary>
		private Uri m_uriDomain;
	
		/// <summary>
		/// The installed path for the product manual page. Extracted from the settings file.
		/// </summary>
		private string m_strProductPath; 

		/// <summary>
		/// The installed path for the feedback files. Extracted from the settings file.
		/// </summary>
		private string m_strFeedbackPath; 
	}
}
