/*
 * STAND-IN for Windows' wininet.dll, so that NetConnection.HaveNetWork and HaveInternet run
 * under Mono on other systems than Windows. It holds only the two functions that the library
 * calls. The library's build compiles it with gcc into libwininet.so, and
 * GalroRo.Interior.dll.config maps "wininet.dll" to it.
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <netdb.h>
#include <sys/socket.h>
#include <fcntl.h>
#include <poll.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <errno.h>

#define INTERNET_CONNECTION_LAN 0x02
#define CONNECT_TIMEOUT_MS 2000

/* True, with the LAN flag, when a network interface other than loopback is up. */
int InternetGetConnectedState( unsigned int *pFlags, unsigned int uReserved )
{
	struct ifaddrs *pList, *pItem;
	int bUp = 0;

	(void)uReserved;
	if( getifaddrs( &pList ) != 0 )
		return 0;
	for( pItem = pList; pItem != NULL && !bUp; pItem = pItem->ifa_next )
		bUp = ( pItem->ifa_flags & IFF_UP ) && !( pItem->ifa_flags & IFF_LOOPBACK );
	freeifaddrs( pList );

	if( pFlags != NULL )
		*pFlags = bUp ? INTERNET_CONNECTION_LAN : 0;
	return bUp;
}

/* Connects to one address, waiting at most CONNECT_TIMEOUT_MS. */
static int TryConnect( const struct addrinfo *pAddr )
{
	struct pollfd pfdWait;
	int intSocket, intError = 0, bConnected = 0;
	socklen_t slError = sizeof( intError );

	intSocket = socket( pAddr->ai_family, pAddr->ai_socktype, pAddr->ai_protocol );
	if( intSocket < 0 )
		return 0;
	fcntl( intSocket, F_SETFL, fcntl( intSocket, F_GETFL ) | O_NONBLOCK );
	if( connect( intSocket, pAddr->ai_addr, pAddr->ai_addrlen ) == 0 )
		bConnected = 1;
	else if( errno == EINPROGRESS )
	{
		pfdWait.fd = intSocket;
		pfdWait.events = POLLOUT;
		if( poll( &pfdWait, 1, CONNECT_TIMEOUT_MS ) == 1 &&
			getsockopt( intSocket, SOL_SOCKET, SO_ERROR, &intError, &slError ) == 0 && intError == 0 )
			bConnected = 1;
	}
	close( intSocket );
	return bConnected;
}

/* Resolves the URL's host and tries a TCP connection to its port. */
int InternetCheckConnection( const char *szURL, unsigned int *pFlags, unsigned int uReserved )
{
	char szHost[256], szPort[8];
	const char *pStart, *pEnd, *pColon;
	struct addrinfo aiHints, *pList, *pItem;
	int bConnected = 0;
	size_t nLength;

	(void)pFlags;
	(void)uReserved;
	if( szURL == NULL )
		return 0;

	pStart = strstr( szURL, "://" );
	pStart = pStart ? pStart + 3 : szURL;
	pEnd = pStart + strcspn( pStart, "/?#" );
	pColon = memchr( pStart, ':', pEnd - pStart );
	nLength = ( pColon ? pColon : pEnd ) - pStart;
	if( nLength == 0 || nLength >= sizeof( szHost ) )
		return 0;
	memcpy( szHost, pStart, nLength );
	szHost[nLength] = '\0';

	if( pColon && pEnd - pColon - 1 > 0 && pEnd - pColon - 1 < (long)sizeof( szPort ) )
	{
		memcpy( szPort, pColon + 1, pEnd - pColon - 1 );
		szPort[pEnd - pColon - 1] = '\0';
	}
	else
		strcpy( szPort, strncasecmp( szURL, "https:", 6 ) == 0 ? "443" : "80" );

	memset( &aiHints, 0, sizeof( aiHints ) );
	aiHints.ai_family = AF_UNSPEC;
	aiHints.ai_socktype = SOCK_STREAM;
	if( getaddrinfo( szHost, szPort, &aiHints, &pList ) != 0 )
		return 0;
	for( pItem = pList; pItem != NULL && !bConnected; pItem = pItem->ai_next )
		bConnected = TryConnect( pItem );
	freeaddrinfo( pList );
	return bConnected;
}
