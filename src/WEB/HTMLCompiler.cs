using System;
using System.IO;
using System.Web.UI;

namespace GalroRo.Interior.WEB
	{
		/// <summary>
		/// Helper for writing HTML into a string buffer
		/// </summary>
		public class HTMLCompiler
			{
				/// <summary>
				/// Both writers share one buffer; text written to Output appears in GetBody.
				/// </summary>
				System.Web.UI.HtmlTextWriter m_htwOutput;
				System.IO.StringWriter m_swBuffer;

				/// <summary>
				/// Create an HTML writer wrapper
				/// </summary>
				public HTMLCompiler()
					{
						m_swBuffer = new StringWriter();
						m_htwOutput = new HtmlTextWriter(m_swBuffer);
					}

				/// <summary>
				/// Writer to send output to
				/// </summary>
				public HtmlTextWriter Output
					{
						get
							{
								return m_htwOutput;
							}
					}
				/// <summary>
				/// Get the current contents of the wrapper.  Call once you are done!
				/// </summary>
				/// <returns>HTML written so far</returns>
				public String GetBody()
					{
						// Returns text already passed to the StringWriter; output still buffered
						// inside Output may be missing.
						return m_swBuffer.ToString();
					}
			}
	}
