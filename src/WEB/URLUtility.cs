using System;
using System.Text.RegularExpressions;


namespace GalroRo.Interior.WEB
	{
		/// <summary>
		/// URL parsing and cleanup helpers
		/// </summary>
		public static class URLUtility
			{
				/// <summary>
				/// Create a URL from a plain URL including hosts file reference, without the prefix
				/// </summary>
				/// <param name="strURL">URL to load</param>
				/// <returns>Valid URL or null if the parse failed</returns>
				public static Uri ParseURL(String strURL)
					{
						Uri uURL = null;

						//Cleanup URL
						strURL = URLUtility.CleanString(strURL);

						//Make a URL out of the current URL
						try
						{
							// A string the Uri parser already accepts, such as one with a scheme,
							// is used as is.
							uURL = new Uri(strURL);
						}
						catch (Exception)
						{
							uURL = null;
						}

						if (uURL == null)
							{
								//Unless the OS supports the URL directly, assume its a site and add http; ie. windows.com => http://windows.com
								try
								{
									uURL = new Uri("http://" + strURL);
								}
								catch (Exception)
								{
									uURL = null;
								}
							}

						return uURL;
					}

				/// <summary>
				/// Collapse white space and trim spaces, double quotes, quotes and / from the ends of strings
				/// </summary>
				/// <param name="strOriginal">String to clean</param>
				/// <returns>Cleaned string</returns>
				public static String CleanString(String strOriginal)
					{
						String strLine;

						// Any run of whitespace, tabs and newlines included, becomes one space
						// before trimming.
						Regex reDoubleSpace = new Regex(@"\s+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

						Char[] achBadChars = new char[] { ' ', '"', '\'', '/' };

						strLine = reDoubleSpace.Replace(strOriginal, " ");

						// Trims from both ends, so "'/path/'" becomes "path".
						return strLine.Trim(achBadChars);
					}

				/// <summary>
				/// Convert a relative URL into an explicit URL
				/// </summary>
				/// <param name="strHostPageURL">Host page's URL</param>
				/// <param name="strURL">URL in the page</param>
				/// <returns>Passed in URL or the explicit URL</returns>
				public static String MakeFullURL(String strHostPageURL, String strURL)
					{
						try
						{
							//Check for URL Variables
							if (strURL.StartsWith("?"))
								{
									//Create a URL from the host's URL
									Uri uriHostURL = new Uri(strHostPageURL);

									//if the host's URL contains variables or a fragment, remove them from our URL and add the variables from "strUrl"
									return strHostPageURL.Substring(0, strHostPageURL.Length - uriHostURL.Query.Length - uriHostURL.Fragment.Length) + strURL;
								}
							else
								{
									//Convert URL into a URL object
									Uri uriTargetURL;
									try
									{
										// An already absolute URL is returned normalised. A link that
										// starts with '/' is resolved against the host page below, as
										// Mono reads it as an absolute file path.
										if (!strURL.StartsWith("/"))
											{
												uriTargetURL = new Uri(strURL);

												return uriTargetURL.AbsoluteUri;
											}
									}
									catch (Exception)
									{
									}

									//If not, then its either badly constructed, or a relative URL.
									//So resolve it against the current page's URL
									if (Uri.TryCreate(new Uri(strHostPageURL), strURL, out uriTargetURL))
										{
											return uriTargetURL.AbsoluteUri;
										}
								}
						}
						catch
						{
						}

						//otherwise the URL is not parsable or absolutable, return the passed in string
						return strURL;
					}

				/// <summary>
				/// Check if a URL is a valid http: or https: URL
				/// </summary>
				/// <param name="strURL">URL to check</param>
				/// <returns>True if the URL is an absolute http or https URL</returns>
				public static bool IsValidURL(string strURL)
					{
						try
						{
							Uri uResult;
							if (Uri.TryCreate(strURL, UriKind.Absolute, out uResult))
								{
									// Other absolute schemes, such as ftp or file, return false.
									return uResult.Scheme == Uri.UriSchemeHttp || uResult.Scheme == Uri.UriSchemeHttps;
								}
						}
						catch
						{
						}

						return false;
					}
			}
	}
