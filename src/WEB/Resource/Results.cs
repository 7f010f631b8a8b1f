using System;
using System.Text;
using System.Security.Cryptography;

using GalroRo.Interior.WEB.Parser;

namespace GalroRo.Interior.WEB.Resource
	{
		/// <summary>
		/// HTTP Response base class.  Given all response in chunks depending on the sucsess of the request
		/// </summary>
		public class ResultText : Result
			{
				private Encoding m_encDecode;
				private Decoder m_decDecode;
				private StringBuilder m_sbBuffer;
				/// <summary>
				/// Counts appended chunks; only the first is checked for a byte order mark.
				/// </summary>
				private Int32 m_intBlock = 0;

				/// <summary>
				/// Create a response wrapper
				/// </summary>
				public ResultText()
					{
						m_encDecode = Encoding.UTF8;
						m_sbBuffer = new StringBuilder();
					}

				/// <summary>
				/// Close any buffers
				/// </summary>
				/// <param name="bDisposing">Dispose all resources</param>
				protected override void Dispose(bool bDisposing)
					{
						if (bDisposing)
							{
								CloseBuffer();
							}

						base.Dispose(bDisposing);
					}

				/// <summary>
				/// POinter to the result in the internal buffer; null once the download errored or
				/// the result was disposed.
				/// </summary>
				public String Page
					{
						get
							{
								return (m_sbBuffer != null) ? m_sbBuffer.ToString() : null;
							}
					}

				/// <summary>
				/// Add data to the page buffer
				/// </summary>
				/// <param name="abReadBuffer">Buffer with new data</param>
				/// <param name="nRead">Number of chars to read from buffer</param>
				internal override void AppendData(Byte[] abReadBuffer, Int32 nRead)
					{
						if (m_sbBuffer != null)
							{
								//Read data into the buffer
								int intBufferMove = 0;

								if (m_intBlock == 0)
									{
										// The BOM is detected once and skipped; its length is the
										// offset into the first chunk only.
										m_encDecode = GetBufferEncoding(abReadBuffer, out intBufferMove);
										// One decoder is kept across chunks so a multi-byte
										// character split between reads decodes correctly.
										m_decDecode = m_encDecode.GetDecoder();
									}

								Char[] achChunk = new Char[m_decDecode.GetCharCount(abReadBuffer, intBufferMove, nRead - intBufferMove)];
								m_decDecode.GetChars(abReadBuffer, intBufferMove, nRead - intBufferMove, achChunk, 0);
								m_sbBuffer.Append(achChunk);

								m_intBlock++;
							}
					}

				/// <summary>
				/// Process result
				/// </summary>
				internal override void DownloadComplete()
					{
						// Data after an error or dispose has no buffer, so the page is not
						// processed.
						if (m_sbBuffer != null)
							{
								ProcessResult();
							}
					}

				internal override void DownloadErrored()
					{
						//Simply close the buffer and ignore the data
						CloseBuffer();
					}

				/// <summary>
				/// Process the buffered page
				/// </summary>
				protected virtual void ProcessResult()
					{
					}

				private void CloseBuffer()
					{
						if (m_sbBuffer != null)
							{
								//Clear the buffer
								m_sbBuffer.Length = 0;

								//Close buffer
								m_sbBuffer = null;
							}
					}

				/// <summary>
				/// Check a buffer for a byte order mark
				/// </summary>
				/// <param name="abSource">Buffer to check</param>
				/// <param name="intLength">Length to trim</param>
				/// <returns>The correct encoding</returns>
				public static Encoding GetBufferEncoding(byte[] abSource, out int intLength)
					{
						Encoding encOut = null;
						// UTF-32's preamble starts with the UTF-16 little-endian mark, so UTF-32 is
						// tested before Unicode.
						Encoding[] aencList = new Encoding[]{Encoding.UTF8,
																				Encoding.UTF32,
																				Encoding.Unicode,
																				Encoding.BigEndianUnicode};

						intLength = 0;
						foreach (Encoding encTest in aencList)
							{
								Byte[] abTest = encTest.GetPreamble();
								bool bFind = (abTest.Length > 0);
								for (int intTest = 0; (bFind) && (intTest < abTest.Length); intTest++)
									{
										// Assumes the source holds at least as many bytes as the
										// preamble; a shorter first chunk can index past its end.
										bFind = abTest[intTest] == abSource[intTest];
									}

								if (bFind)
									{
										encOut = encTest;
										intLength = abTest.Length;
										break;
									}
							}

						//No BOM found, so assume the system default encoding.
						if (encOut == null)
							{
								// With no BOM the page decodes with the system ANSI code page, not
								// UTF-8.
								encOut = Encoding.Default;
							}

						return encOut;
					}
			}

		/// <summary>
		/// WEB Page with stripped resources
		/// </summary>
		public class ResultPage : ResultText, IParseHTMLTarget
			{
				private String m_strHeader = String.Empty;
				private String m_strBody = String.Empty;
				private String m_strTitle = String.Empty;
				private String m_strDescription = String.Empty;
				private String m_strIconPath = String.Empty;

				/// <summary>
				/// Create a new WEB page object
				/// </summary>
				public ResultPage()
					{
					}

				/// <summary>
				/// Address bar text
				/// </summary>
				public String Header
					{
						get
							{
								return m_strHeader;
							}
					}

				/// <summary>
				/// Main window text
				/// </summary>
				public String Body
					{
						get
							{
								return m_strBody;
							}
					}

				/// <summary>
				/// Page title text
				/// </summary>
				public String Title
					{
						get
							{
								return m_strTitle;
							}
					}

				/// <summary>
				/// Certified page description
				/// </summary>
				public String Description
					{
						get
							{
								return m_strDescription;
							}
					}

				/// <summary>
				/// Page icon file location
				/// </summary>
				public String IconPath
					{
						get
							{
								if (String.IsNullOrEmpty(m_strIconPath))
									{
										Uri uriPage = new Uri(ResponseURL);
										m_strIconPath = uriPage.GetLeftPart(UriPartial.Authority) + "/favicon.ico";
									}
								return m_strIconPath;
							}
					}

				/// <summary>
				/// Crate a page digest from the body
				/// </summary>
				/// <returns>Body digest</returns>
				public String CreateDigest()
					{
						return CreateDigest(Body);
					}

				/// <summary>
				/// Compute a digest for the WEB page
				/// </summary>
				/// <param name="strWEBPage">WEB page text to digest</param>
				/// <returns>Digest</returns>
				/// <remarks>From: http://support.microsoft.com/kb/307020 </remarks>
				public static String CreateDigest(String strWEBPage)
					{
						// Create a new StringBuilder
						StringBuilder sbHash = new StringBuilder();

						// Create an instance of the CryptoServiceProvider object
						// for computing the message digest.
						MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();

						// Convert the input string to a byte array and compute
						// the hash
						byte[] abPackage = System.Text.Encoding.ASCII.GetBytes(strWEBPage);
						byte[] abHash = md5Hash.ComputeHash(abPackage);

						// Loop through each byte of the hashed data and 
						// format each one as a hexadecimal string:
						for (int i = 0; i < abHash.Length; i++)
							{
								// Upper case hex, two digits per byte: 32 characters for MD5.
								sbHash.Append(abHash[i].ToString("X2"));
							}
						// Return the MD5 hash as a string
						return sbHash.ToString();
					}

				/// <summary>
				/// Read HTML to create status
				/// </summary>
				protected override void ProcessResult()
					{
						//Try to read something from the page
						ParseHTML phParser = new ParseHTML();

						phParser.ProcessPage(Page, this);
					}

				#region IParseHTMLTarget interface

				/// <summary>
				/// Start to parse a web page, for initialisation
				/// </summary>
				/// <param name="phSource">Source context</param>
				public void OnBeginParse(ParseHTML phSource)
					{
					}

				/// <summary>
				/// Note a new tag has been encountered
				/// </summary>
				/// <param name="phSource">Source context</param>
				/// <param name="toTag">New tag</param>
				public void OnEnterTag(ParseHTML phSource, ParseHTML.TagOpen toTag)
					{
						ParameterBag pbTemp;

						switch (toTag.ID)
							{
								case ParseHTML.TagID.meta:
									pbTemp = toTag.ParsedParamters;
									// Only the description meta tag is kept; a later one replaces
									// an earlier one.
									switch (pbTemp["name"].ToLower())
										{
											case "description":
												m_strDescription = URLUtility.CleanString(pbTemp["content"]);
												break;
										}
									break;
								case ParseHTML.TagID.link:
									pbTemp = toTag.ParsedParamters;
									switch (pbTemp["rel"].ToLower())
										{
											case "icon":
											case "shortcut icon":
												// Relative icon links are made absolute against the
												// page URL.
												m_strIconPath = URLUtility.MakeFullURL(ResponseURL, pbTemp["href"]);
												break;
										}
									break;
							}
					}

				/// <summary>
				/// Raw content of a tag
				/// </summary>
				/// <param name="phSource">Source context</param>
				/// <param name="strText">Raw inner text</param>
				/// <remarks>Inner text may be parsed and handed back to subsequent tags as a stream</remarks>
				public void OnInnerText(ParseHTML phSource, string strText)
					{
					}

				/// <summary>
				/// Retire content of a parsed tag
				/// </summary>
				/// <param name="phSource">Source context</param>
				/// <param name="tcTag">Completed tag's inner text</param>
				public void OnExitTag(ParseHTML phSource, ParseHTML.TagClose tcTag)
					{
						switch (tcTag.ID)
							{
								case ParseHTML.TagID.title:
									m_strTitle = URLUtility.CleanString(tcTag.InnerText);
									break;
								case ParseHTML.TagID.body:
									// Body keeps the raw inner text without whitespace cleanup,
									// unlike Title.
									m_strBody = tcTag.InnerText;
									break;
							}
					}

				/// <summary>
				/// Complete the page, for cleanup
				/// </summary>
				/// <param name="phSource">Source context</param>
				public void OnEndParse(ParseHTML phSource)
					{
					}

				/// <summary>
				/// Check if the task is still active
				/// </summary>
				/// <returns>
				/// <b>True</b> to continue parsing.<br />
				/// <b>False</b> to stop parsing.
				/// </returns>
				public bool IsRunning()
					{
						// Disposing the result stops parsing early.
						return !this.Disposed;
					}
				#endregion
			}
	}
