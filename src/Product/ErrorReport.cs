/*
 * Builds one HTML page that describes an exception, the machine it happened on and the process
 * that raised it. The constructor captures the exception and the current process. Compile then has
 * the private section writers append to one StringBuilder in a fixed order: head and stylesheet,
 * error table, machine table, process and module table, then the closing tags. The section writers
 * only append; they rely on the opening call for the html and body start tags, so only Compile
 * yields a whole page. Environment values are read when Compile runs, not at construction.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Principal;



namespace GalroRo.Interior.Product
{
	/// <summary>
	/// Contains information compiled for an error report.
	/// </summary>
	public class ErrorReport
	{

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="expErrorSend">An exception build the report for</param>
		public ErrorReport( Exception expErrorSend )
		{
			m_expErrorSend = expErrorSend;
			// The process is captured here, so the Process property and the process table describe
			// the process that created the report.
			m_procError = Process.GetCurrentProcess();
		}

		public Process Process
		{ 
			get { return m_procError; }
		}

		/// <summary>
		/// Compiles the message for sending from the member variables.
		/// </summary>
		/// <returns>The compiled message as a string</returns>
		public String Compile()
		{
			// One builder is shared by every section writer, and the order of the calls below is
			// the order of the sections in the page.
			StringBuilder sbBody = new StringBuilder();

			OpenErrorMessage( sbBody );

			CompileErrorInfo(sbBody);
			CompileMachineInfo(sbBody);
			CompileProcessInfo(sbBody);

			// Closes the body and html tags opened by OpenErrorMessage, so any new section must be
			// appended before this call.
			CloseErrorMessage( sbBody );

			return sbBody.ToString();
        }

		/// <summary>
		/// Builds start of error message
		/// </summary>
		/// <param name="sbBody">Message body</param>
        private void OpenErrorMessage( StringBuilder sbBody )
		{
			sbBody.Append("<html>\r\n");
			sbBody.Append("<head>\r\n");
			// The charset is only declared here; the returned string carries no encoding, so this
			// matters only to whatever later turns it into bytes.
			sbBody.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">\r\n");
			sbBody.Append("<title>AppInstance Error Report</title>\r\n");
			sbBody.Append("<style>\r\n");
			sbBody.Append("body { font-size: 10pt; font-family: arial}\r\n");
			sbBody.Append("a{ font-weight: bold; font-size: 10pt; color: #000040; font-family: arial}\r\n");
			sbBody.Append("table { font-size: 10pt; margin: 1px; vertical-align: top; font-family: arial; text-align: left}\r\n");
			sbBody.Append("tr { font-size: 10pt; vertical-align: top; font-family: arial; text-align: left}\r\n");
			sbBody.Append("td { font-size: 10pt; vertical-align: top; font-family: arial; text-align: left}\r\n");
			// The Label and Section classes are used by the TD CLASS attributes in the section
			// tables below.
			sbBody.Append(".Label { border: mediumpurple 1px solid; font-weight: bold; font-size: 10pt; background-color: lavender; text-align: left}\r\n");
			sbBody.Append(".DataLeft { border-right: medium none; padding-right: 2pt; border-top: medium none; padding-left: 2pt; font-size: 9pt; border-left: medium none; padding-top: 1pt; border-bottom: medium none; text-align: left}\r\n");
			sbBody.Append(".Section { border: #330066 1px outset; font-weight: bold; font-size: medium; color: white; background-color: darkslateblue}\r\n");
			sbBody.Append("</style>\r\n");
			sbBody.Append("</head>\r\n");
			sbBody.Append("<body bgcolor=\"FFFFFF\">\r\n");
		}

		/// <summary>
		/// Adds the error information to the error report.
		/// </summary>
		/// <param name="sbBody">Message body</param>
		private void CompileErrorInfo( StringBuilder sbBody )
		{
			sbBody.Append("<TABLE WIDTH=100% CELLPADDING=1 CELLSPACING=1>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Section\" COLSPAN=2>Error Information</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">Exception</TD><TD>");
			sbBody.Append( m_expErrorSend.GetType().FullName );
			sbBody.Append("</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">Error</TD><TD>");
			sbBody.Append( m_expErrorSend.Message );
			sbBody.Append("</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">Source</TD><TD>");
			// A null Source is skipped, which leaves an empty cell so the row still has both
			// cells.
			if (m_expErrorSend.Source != null) sbBody.Append( m_expErrorSend.Source );
			sbBody.Append("</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">Stack Trace</TD><TD>\r\n");
			if (m_expErrorSend.StackTrace != null)
			{
				// We process the stack trace into a list.
				char[] acWhiteSpace = {'\r', '\n', ' ', '\t' };
				// Splitting on '\n' alone leaves a trailing '\r' on each line. The Trim below
				// removes it along with leading spaces and tabs, so "   at A.B()\r" becomes "at
				// A.B()", and lines left empty get no list item.
				String[] astrStack = m_expErrorSend.StackTrace.Split('\n');
				sbBody.Append("<UL>\r\n");
				String strLine;
				foreach (String strIn in astrStack )
				{
					strLine = strIn.Trim(acWhiteSpace);
					if (strLine.Length > 0)
					{
						sbBody.Append("<LI>");
						sbBody.Append( strLine );
						sbBody.Append("</LI>\r\n");
					}
				}
				sbBody.Append("</UL>\r\n");
			}

			// Closes the stack trace row whether or not a trace existed, so an exception that was
			// never thrown shows an empty cell.
			sbBody.Append("</TD></TR>\r\n");
			if (m_expErrorSend.InnerException != null)
			{
				sbBody.Append("<TR><TD CLASS=\"Label\">Inner Exception</TD><TD>");
				// The inner exception's ToString gives its type, message and stack trace, plus any
				// deeper inner exceptions, as one block of text with no list formatting.
				sbBody.Append( m_expErrorSend.InnerException.ToString() );
				sbBody.Append("</TD></TR>\r\n");
			}
			sbBody.Append("</TABLE>\r\n");
		}

		/// <summary>
		/// Adds machine information to the error report.
		/// </summary>
		/// <param name="sbBody">Message body</param>
		private void CompileMachineInfo( StringBuilder sbBody )
		{
			sbBody.Append("<TABLE WIDTH=100% CELLPADDING=1 CELLSPACING=1>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Section\" COLSPAN=2>Machine Information</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">User Name</TD><TD>");
			sbBody.Append( Environment.UserName );
			sbBody.Append("</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">User Domain Name</TD><TD>");
			sbBody.Append( Environment.UserDomainName );
			sbBody.Append("</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">Machine Name</TD><TD>");
			sbBody.Append( Environment.MachineName );
            sbBody.Append("</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">OS Version</TD><TD>");
			// OSVersion and Version are objects, so Append writes their ToString text.
			sbBody.Append( Environment.OSVersion );
			sbBody.Append("</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">.NET Version</TD><TD>");
			sbBody.Append( Environment.Version );
			sbBody.Append("</TD></TR>\r\n");
			sbBody.Append("</TABLE>\r\n");
		}

		/// <summary>
		/// Adds process information to the error report.
		/// </summary>
		/// <param name="sbBody">Message body</param>
		private void CompileProcessInfo( StringBuilder sbBody )
		{
			sbBody.Append("<TABLE WIDTH=100% CELLPADDING=1 CELLSPACING=1>\r\n");
			// The span is three because the module rows below have three columns; the single-value
			// rows use COLSPAN=2 on their value cell to fill the same width.
			sbBody.Append("<TR><TD CLASS=\"Section\" COLSPAN=3>Process Information</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">Process Name</TD><TD COLSPAN=2>\r\n");
			sbBody.Append( m_procError.ProcessName );
			sbBody.Append("</TD></TR>\r\n");
			sbBody.Append("<TR><TD CLASS=\"Label\">Command Line</TD><TD COLSPAN=2>\r\n");
			sbBody.Append( Environment.CommandLine );
			sbBody.Append("</TD></TR>\r\n");

			// Show Loaded Modules
			sbBody.Append("<TR><TD CLASS=\"Section\" COLSPAN=3>Modules Loaded</TD></TR>\r\n");
			sbBody.Append("<TR>\r\n");
			sbBody.Append("<TD CLASS=\"Label\">Name</TD>\r\n");
			sbBody.Append("<TD CLASS=\"Label\">Path</TD>\r\n");
			sbBody.Append("<TD CLASS=\"Label\">Version</TD>\r\n");
			sbBody.Append("</TR>\r\n");
			// Writes one row per loaded module: the module name in bold, then its full file path
			// and its file version.
			foreach(ProcessModule pmModule in m_procError.Modules)
			{
				sbBody.Append("<TR>\r\n");
				sbBody.Append("<TD><B>");
				sbBody.Append( pmModule.ModuleName );
				sbBody.Append("</B></TD>\r\n");
				sbBody.Append("<TD>");
				sbBody.Append( pmModule.FileName );
				sbBody.Append("</TD>\r\n");
				sbBody.Append("<TD>");
				// Appending a null FileVersion adds nothing, which leaves the version cell empty.
				sbBody.Append( pmModule.FileVersionInfo.FileVersion );
				sbBody.Append("</TD>\r\n");
				sbBody.Append("</TR>\r\n");
			}
			sbBody.Append("</TABLE>\r\n");
		}

		/// <summary>
		/// Closes HTML message.
		/// </summary>
		/// <param name="sbBody">Message body</param>
		private void CloseErrorMessage( StringBuilder sbBody )
		{
			sbBody.Append("</body>\r\n");
			sbBody.Append("</html>\r\n");

		}

		/// <summary>
		/// The exception to send in the error report.
		/// </summary>
		private Exception m_expErrorSend;

		/// <summary>
		/// The process attached to the error report.
		/// </summary>
		private Process m_procError;

	}
}
