using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace GalroRo.Interior.WEB
{
	/// <summary>
	/// Network and internet availability checks. Some use wininet interop and one uses managed ping
	/// only.
	/// </summary>
	public static class NetConnection
	{
		#region Interop
		/// <summary>
		/// Connection state flags returned by the InternetGetConnectedState method
		/// </summary>
		public enum InetConnStateFlags
		{
			/// <summary>
			/// Local system uses a modem to connect to the Internet. 
			/// </summary>
			INTERNET_CONNECTION_MODEM = 1,     
			/// <summary>
			/// Local system uses a local area network to connect to the Internet.
			/// </summary>
			INTERNET_CONNECTION_LAN = 0x02,
			/// <summary>
			/// Local system is connected to the Internet through a proxy. 
			/// </summary>
			INTERNET_CONNECTION_PROXY = 0x04, 
			/// <summary>
			/// Local system's modem is busy with a non-Internet connection. 
			/// </summary>
			INTERNET_CONNECTION_MODEM_BUSY = 0x08,
			/// <summary>
			/// Local system is in offline mode. 
			/// </summary>
			INTERNET_CONNECTION_OFFLINE = 0x20,
			/// <summary>
			/// Local system has a valid connection to the Internet, but it might or might not be currently connected.
			/// </summary>
			INTERNET_CONNECTION_CONFIGURED = 0x40
		}

		/// <summary>
		/// The returned data is of type 
		/// <see cref="InetConnStateFlags"/>
		/// </summary>
		[DllImport("wininet.dll")]
		public extern static bool InternetGetConnectedState(ref InetConnStateFlags connected, uint reserved);

		/// <summary>
		/// Flags for for the InetCheckConnection method
		/// </summary>
		public enum InetCheckConnFlags
		{
			/// <summary>
			/// Forces a connection attempt.
			/// </summary>
			FLAG_ICC_FORCE_CONNECTION = 1,
		}

		/// <summary>
		/// Checks for connection from system
		/// </summary>
		/// <param name="strURL">URL to check</param>
		/// <param name="connected">A reference to InetCheckConnFlags</param>
		/// <param name="reserved">Must be 0</param>
		[DllImport("wininet.dll")]
		public extern static bool InternetCheckConnection( string strURL, ref InetCheckConnFlags connected, uint reserved);
		#endregion

		#region Network Connection Functions
		/// <summary>
		/// Determines if the local system is functioning and has network access
		/// </summary>
		public static bool HaveNetWork()
		{
			// The starting value is only a placeholder, because the call overwrites the flags.
			// Only the boolean result is used here.
			InetConnStateFlags flags = InetConnStateFlags.INTERNET_CONNECTION_OFFLINE;
			return InternetGetConnectedState( ref flags, 0 );
		}

		/// <summary>
		/// Determines whether the local system has an active internet connection
		/// by determining if download from microsoft.com is possible
		/// </summary>
		public static bool HaveInternet()
		{
			// This flag makes wininet actually try to connect instead of relying on cached state,
			// so the call can block while the attempt runs.
			InetCheckConnFlags flags = InetCheckConnFlags.FLAG_ICC_FORCE_CONNECTION;
			return InternetCheckConnection( "http://www.microsoft.com", ref flags, 0 );
		}


		/// <summary>
		/// Alternate function replacing HaveInternet function that does not require interop
		/// </summary>
		/// <returns></returns>
		public static bool GetIsInternetConnectionAvailable()
		{
			// Start off with a negative response
			bool bConnectionActive = false;

			// If no interface is up, return false at once without spending ping timeouts.
			if( !NetworkInterface.GetIsNetworkAvailable() )
				return bConnectionActive;

			// List of Addresses to ping
			// We'll ping multiple hostnames to see if the Internet connection is online and responding

			string[] strHosts = { "www.google.com", "www.microsoft.com", "www.vendor.example" };

			// A host whose ping throws, such as a name that cannot be resolved, is skipped and the
			// next one is tried.
			try
			{
				// Create the ping sender
				using( Ping pinger = new Ping() )
				{
					// Quick ping to Address to see if the Internet connection is returning a value

					// Add each address to the ping list
					foreach( string strHost in strHosts )
					{
						// Ping Internet IP to see they are online (300 millisecond timeout)
						PingReply preply;
						try { preply = pinger.Send( strHost, 300 ); }
						catch( PingException e ) { Trace.WriteLine( e.Message ); continue; }
						// Check the response
						if( preply.Status == IPStatus.Success )
						{
							// One successful reply is enough. Stopping here means the worst case
							// is about 300 ms per host, only when every host fails.
							bConnectionActive = true;
							break;
						}
					}
				}

			}
			catch( Exception e )
			{
				// Error handling
				Trace.WriteLine( e.Message );
			}
			// Default
			return bConnectionActive;
		}
		#endregion
	}
}
