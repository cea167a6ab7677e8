/* Stand-in for Windows' wininet.dll as VelveNex's MCSListener calls it: InternetGetConnectedState
 * answers from this machine's network interfaces, connected when one besides loopback is up with an
 * address. */
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <stddef.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *description, int reserved)
{
    (void)reserved;
    struct ifaddrs *all, *a;
    int connected = 0;
    if (getifaddrs(&all) != 0)
        return 0;
    for (a = all; a && !connected; a = a->ifa_next)
        connected = a->ifa_addr && (a->ifa_flags & IFF_UP) && !(a->ifa_flags & IFF_LOOPBACK)
            && (a->ifa_addr->sa_family == AF_INET || a->ifa_addr->sa_family == AF_INET6);
    freeifaddrs(all);
    if (description)
        *description = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
