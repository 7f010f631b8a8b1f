using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.IO;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing.Printing;

using GalroRo.Interior.Text;


namespace GalroRo.Interior.Forms.Windows {
/// <summary>
/// Static helpers that walk a control tree, fill a LinkLabel from HTML anchors, and put HTML on a
/// data object.
/// </summary>
public class Utility
{
	 /// <summary>
	 /// Counts every control under cntrlRoot, at any depth, that validates and has a non-empty
	 /// error text in errorProvider; cntrlRoot itself is not counted.
	 /// </summary>
	 public static int                    Controls_CountErrored (Control          cntrlRoot    ,
																              ErrorProvider    errorProvider   )
	{
		int                               iErroredControls    = 0                             ;

		// A copy is walked, as GetError may add a child to the parent under Mono.
		foreach (Control cntrlMatch in new System.Collections.ArrayList(cntrlRoot.Controls))
		{
			// Children are counted before the parent is tested, so a container with its own error
			// text adds one on top of its errored children.
			if (cntrlMatch.Controls.Count > 0)
			{
				iErroredControls += Controls_CountErrored(cntrlMatch,errorProvider);
			}

			if (cntrlMatch.CausesValidation && errorProvider.GetError(cntrlMatch).Length > 0)
			{
				iErroredControls++;
			}
		}


		return                            iErroredControls                                        ; 
	}


	 public static void                   Controls_EnableActive (Control          cntrlRoot    ,
																              Boolean          bEnable        )
	{
		foreach (Control cntrlMatch in cntrlRoot.Controls)
		{
			if (cntrlMatch.Controls.Count > 0)
			{
				Controls_EnableActive(cntrlMatch,bEnable);
			}

			// Labels and group boxes keep their state, but their children are still changed by the
			// recursive call above.
			if ((cntrlMatch is Label) == false && (cntrlMatch is GroupBox) == false)
			{
				cntrlMatch.Enabled = bEnable;
			}
		}
	}


	 /// <summary>
	 /// Removes the data bindings of every descendant of cntrlRoot; the bindings of cntrlRoot
	 /// itself are left in place.
	 /// </summary>
	 public static void                   Controls_ClearBindings (Control          cntrlRoot     )
	{
		foreach (Control cntrlMatch in cntrlRoot.Controls)
		{
			if (cntrlMatch.Controls.Count > 0)
			{
				Controls_ClearBindings(cntrlMatch);
			}

			cntrlMatch.DataBindings.Clear();
		}
	}


	 /// <summary>
	 /// Appends strSource to llblTarget with each anchor replaced by its inner text, which becomes
	 /// a link to the href value. With bReset false the text and links are added to what the label
	 /// already holds.
	 /// </summary>
	 public static void                   HTMLToLinkLabel (String         strSource      ,
	                                                       LinkLabel      llblTarget     ,
	                                                       Boolean        bReset          )
	{
		int                               nLastLocation    = 0;


		if (bReset == true)
		{
			llblTarget.Text = String.Empty;
			llblTarget.Links.Clear();
		}


		// The url group stops at the first quote, so hrefs holding a character outside the listed
		// set do not match and stay in the text as raw markup. The name group takes the shortest
		// run up to the first closing tag.
		Regex                             reLink           = new Regex(
	           @"<a[0-9a-z""':#%&\./\?\+=_\-\s]*href\s*=\s*[""|'](?<url>[0-9a-z:#%&\./\?\+=_\-]*)[""|']\s*>\s*(?<name>(.(?!</a>))*.)</a>",
	           RegexOptions.IgnoreCase           |
	           RegexOptions.Multiline            |
	           RegexOptions.ExplicitCapture      |
	           RegexOptions.Compiled)                                                                                             ;


		foreach (Match mRe in reLink.Matches(strSource))
		{
			// nLastLocation is the end of the previous match, so this is the plain text between
			// two anchors. For "ab<a href='x'>cd</a>" it is "ab".
			String                        strText                  = strSource.Substring(nLastLocation,mRe.Index-nLastLocation);

			llblTarget.Text += strText;


			String                        strURL                   = mRe.Groups["url"].Value                                  ;
			String                        strName                  = mRe.Groups["name"].Value                                 ;

			llblTarget.Text += strName                                                                                          ;
			// The link covers the name just appended: in the example the text is "abcd", so the
			// link starts at 4 - 2 = 2 with length 2.
			llblTarget.Links.Add(llblTarget.Text.Length-strName.Length,strName.Length,strURL)                                  ;


			nLastLocation = mRe.Index + mRe.Length                                                                              ;
		}


		// Text after the last anchor, or the whole string when nothing matched.
		String                            strLast          = strSource.Substring(nLastLocation,strSource.Length-nLastLocation);

		llblTarget.Text += strLast                                                                                              ;
	}


	 /// <summary>
	 /// Wraps strHTML in the clipboard HTML format: a header of byte offsets followed by a full
	 /// HTML document whose fragment is marked by comments.
	 /// </summary>
	 public static void                   CopyHtmlToDataObject ( String             strHTML      ,
	                                                             IDataObject        doTarget      )
	{
		// Use UTF8 encoding as we are using an unicode encoding format for the string
		Encoding                          enc           = Encoding.UTF8           ;

		// Create a template string for the actual HTML clipboard data:
		//    Version        : which version of clipboard data format we are using. Currently 0.9 in most cases.
		//    StartHTML      : Where does the actual HTML string, clipped by SourceURL and EndFragment starts
		//    EndHTML        : Where does the actual HTML string, clipped by SourceURL and EndFragment Ends
		//    StartFragment  : Where does the actual HTML part inside the StartHTML and EndHTML start, the part user selected
		//    EndFragment    : Where does the actual HTML part inside the StartHTML and EndHTML End, the part user selected
		String                            strFormatMask =
									"Version:0.9\r\nStartHTML:{0:000000}\r\nEndHTML:{1:000000}\r\nStartFragment:{2:000000}\r\nEndFragment:{3:000000}\r\n"	;

		String                            strHeadStart  =
									("<html>\r\n"                                                                            +
									"<head>\r\n"                                                                              +
									"<meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + enc.WebName + "\">\r\n" +
									"<title>HTML clipboard</title>\r\n"                                                       +
									"</head>\r\n"                                                                             +
									"<body>\r\n"                                                                              +
									"<!--StartFragment-->")                                                                        ;

		String                            strHeadEnd   = "<!--EndFragment-->" + "\r\n"   +
														"</body>\r\n"           +
							                            "</html>\r\n"                      ;

		//  -   StartHTML %06d = position of strHeadStart.
		//  -   EndHTML %06d = position of the end of strHeadEnd.
		//  -   StartFragment %06d = position of strHTML after strHeadStart
		//  -   EndFragment %06d = position of last char of strHTML.

		// Calculate position of variables.
		String                            strHeader        = String.Format ( strFormatMask , 0 , 0 , 0 , 0                                    ); 
		// The offsets are UTF-8 byte counts, not character counts. Formatting the header with
		// zeros gives its real length because every offset is padded to six digits, so the header
		// keeps the same size after the real values are filled in.
		int                               iHeaderByteCount = enc.GetByteCount(strHeader                           ); 
		int                               iStartByteCount  = enc.GetByteCount(strHeadStart                        ); 
		int                               iFragmentByteSize = enc.GetByteCount(strHTML                            );
		int                               iEndByteCount     = enc.GetByteCount(strHeadEnd                         );
		// EndHTML is the size of the whole payload and EndFragment is where strHeadEnd begins. A
		// payload of a million bytes or more would make a field seven digits wide and shift every
		// offset.
		String                            strFinal          =
		            String.Format ( strFormatMask                        ,
		                            iHeaderByteCount                    ,
		                            iHeaderByteCount+iStartByteCount+iFragmentByteSize+iEndByteCount ,
		                            iHeaderByteCount+iStartByteCount    ,
		                            iHeaderByteCount+iStartByteCount+iFragmentByteSize  )              + strHeadStart +
		            strHTML                                              + strHeadEnd                              ;
		// The data goes in as a stream of these exact bytes, so the byte offsets in the header
		// agree with what readers receive.
		MemoryStream                      ms               = new MemoryStream(enc.GetBytes(strFinal));

		// Set the HTML format data object of the HTML data object only. 
		// All applications pickup which type of data from this given data object that they know about.
		doTarget.SetData(DataFormats.Html , ms);
	}
}


}
