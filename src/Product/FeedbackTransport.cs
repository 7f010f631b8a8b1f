using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.Security;
using System.Security.Principal;
using System.Web;


namespace GalroRo.Interior.Product
{
	/// <summary>
	/// Sends feedback to the error gathering website, and error reports by mail.
	/// </summary>
	public class FeedbackTransport
	{
		/// <summary>
		/// Uploads a feedback message and its content to the error gathering website
		/// </summary>
		/// <param name="strDestination">The URL to post the feedback to</param>
		/// <param name="strMessage">The message to send</param>
		/// <param name="strContent">The content to upload</param>
		/// <param name="strFrom">The sender of the feedback</param>
		/// <returns>The trimmed response returned by the website</returns>
		public static String Upload( String strDestination, String strMessage, 
			String strContent, String strFrom )
		{
			String strResult = String.Empty;

			HttpWebRequest reqUpload = (HttpWebRequest)WebRequest.Create(strDestination);
			HttpWebResponse resUpload = null;
			StringBuilder sbMessage = new StringBuilder();
			StreamWriter swOutput = null;
			StreamReader srInput = null;

			try 
			{
				Process procCurrent = Process.GetCurrentProcess();

				sbMessage.Append("Application=");
				sbMessage.Append( System.Web.HttpUtility.UrlEncode( procCurrent.ProcessName ) );
				sbMessage.Append("&Version=");
				sbMessage.Append( System.Web.HttpUtility.UrlEncode( 
					procCurrent.MainModule.FileVersionInfo.ProductVersion ) );
				sbMessage.Append("&Message=");
				sbMessage.Append( System.Web.HttpUtility.UrlEncode( strMessage ) );
				sbMessage.Append("&From=");
				sbMessage.Append( System.Web.HttpUtility.UrlEncode( strFrom ) );
				sbMessage.Append("&Content=");
				sbMessage.Append( System.Web.HttpUtility.UrlEncode( strContent ) );
			
				reqUpload.Method = "POST";
				reqUpload.ContentType = "application/x-www-form-urlencoded";
				// ContentLength counts chars. It equals the byte count only because the writer
				// below uses ASCII, one byte per char.
				reqUpload.ContentLength = sbMessage.Length;
				
				reqUpload.Proxy = WebProxy.GetDefaultProxy();
				// The proxy is sent the current Windows user's credentials.
				reqUpload.Proxy.Credentials = CredentialCache.DefaultCredentials;

				swOutput = new StreamWriter(reqUpload.GetRequestStream(), Encoding.ASCII);
				swOutput.Write( sbMessage );
					
				swOutput.Flush();
				// These closes happen on the normal path. The finally block repeats them for the
				// exception path, and a second Close has no effect.
				swOutput.Close();

				resUpload = (HttpWebResponse)reqUpload.GetResponse();

				srInput = new StreamReader(resUpload.GetResponseStream());
				strResult = srInput.ReadToEnd().Trim();

				srInput.Close();
				resUpload.Close();
			}
			finally
			{
				if (swOutput != null) swOutput.Close();
				if (srInput != null) srInput.Close();
				if (resUpload != null) resUpload.Close();
			}

			return strResult;
		}
		/// <summary>
		/// Uploads error description to the error gathering website by email.
		/// </summary>
		/// <param name="strServer">The server to use for SMT</param>
		/// <param name="strDestination">The target destination of the error</param>
		/// <param name="erSend">The error report containing the report information</param>
		public static void Send( String strServer, String strDestination, ErrorReport erSend )
		{
			// Any failure, such as a bad address or an unreachable server, is swallowed, so the
			// caller gets no sign that nothing was sent.
			try
			{
				MailMessage mmReport = new MailMessage();
				SmtpClient scClient = new SmtpClient(strServer);

				mmReport.To.Add( strDestination );
				// Spaces in the user name are replaced so the name forms one address part.
				mmReport.From = new MailAddress(Environment.UserName.Replace(' ','_') + "@home.com");
				mmReport.Subject = "Error in application '" + 
					Process.GetCurrentProcess().ProcessName + "'";
				mmReport.Body = erSend.Compile();
				mmReport.IsBodyHtml = true;

				scClient.Credentials = CredentialCache.DefaultNetworkCredentials;
				scClient.Send( mmReport );
			}
			catch (Exception)
			{
			}
			
		}
	}
}
