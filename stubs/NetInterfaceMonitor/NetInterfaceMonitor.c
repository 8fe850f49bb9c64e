/*
 * Stand-in for libNetInterfaceMonitor, the device's native library that Utilities.Device's
 * NetInterfaceMonitor loads through NativeMethods: StartMonitoringIPChangesV6(callback) and
 * StopMonitoringIPChanges(). It listens to the kernel's IPv4 and IPv6 address notifications (a
 * netlink route socket opened in the caller's network namespace) and calls the callback, from a
 * thread of its own, with an InterfaceChangeValue for each address added (ADD, with the address)
 * or removed (DELETE) on an interface; eventMark counts the notifications.
 */
#include <arpa/inet.h>
#include <errno.h>
#include <linux/netlink.h>
#include <linux/rtnetlink.h>
#include <net/if.h>
#include <poll.h>
#include <pthread.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

/* NativeMethods.OperationType */
enum { OPERATION_ADD = 0, OPERATION_DELETE = 1 };

/* NativeMethods.InterfaceChangeValue: int, enum (int), ByValTStr 32, ByValTStr 64 */
typedef struct {
    int eventMark;
    int operation;
    char interfaceName[32];
    char ipAddress[64];
} InterfaceChangeValue;

typedef void (*OnIPChange)(InterfaceChangeValue *value);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t monitor;
static int running;
static int netlinkSocket = -1;
static int stopPipe[2] = { -1, -1 };
static OnIPChange callback;
static int eventMark;

static void report(struct nlmsghdr *header)
{
    struct ifaddrmsg *address = NLMSG_DATA(header);
    struct rtattr *attribute = IFA_RTA(address);
    int length = IFA_PAYLOAD(header);
    void *local = NULL, *peer = NULL;
    const char *label = NULL;
    InterfaceChangeValue value;

    for (; RTA_OK(attribute, length); attribute = RTA_NEXT(attribute, length)) {
        if (attribute->rta_type == IFA_LOCAL)
            local = RTA_DATA(attribute);
        else if (attribute->rta_type == IFA_ADDRESS)
            peer = RTA_DATA(attribute);
        else if (attribute->rta_type == IFA_LABEL)
            label = RTA_DATA(attribute);
    }
    /* IPv4 gives the interface's own address in IFA_LOCAL, IPv6 in IFA_ADDRESS */
    if (local == NULL)
        local = peer;
    if (local == NULL)
        return;

    memset(&value, 0, sizeof value);
    value.eventMark = eventMark++;
    value.operation = header->nlmsg_type == RTM_NEWADDR ? OPERATION_ADD : OPERATION_DELETE;
    if (label != NULL)
        strncpy(value.interfaceName, label, sizeof value.interfaceName - 1);
    else if (if_indextoname(address->ifa_index, value.interfaceName) == NULL)
        return;
    inet_ntop(address->ifa_family, local, value.ipAddress, sizeof value.ipAddress);
    callback(&value);
}

static void *run(void *unused)
{
    char buffer[8192];
    struct pollfd waits[2] = { { netlinkSocket, POLLIN, 0 }, { stopPipe[0], POLLIN, 0 } };
    (void)unused;

    for (;;) {
        ssize_t received;
        struct nlmsghdr *header;

        if (poll(waits, 2, -1) < 0) {
            if (errno == EINTR)
                continue;
            break;
        }
        if (waits[1].revents)
            break;
        received = recv(netlinkSocket, buffer, sizeof buffer, 0);
        if (received < 0) {
            if (errno == EINTR || errno == ENOBUFS)
                continue;
            break;
        }
        for (header = (struct nlmsghdr *)buffer; NLMSG_OK(header, received); header = NLMSG_NEXT(header, received))
            if (header->nlmsg_type == RTM_NEWADDR || header->nlmsg_type == RTM_DELADDR)
                report(header);
    }
    return NULL;
}

/* 0 when monitoring started, a negative errno otherwise (-EBUSY when already started). */
__attribute__((visibility("default"))) int StartMonitoringIPChangesV6(OnIPChange ipChangeCallback)
{
    struct sockaddr_nl local;
    int result = 0;

    if (ipChangeCallback == NULL)
        return -EINVAL;
    pthread_mutex_lock(&lock);
    if (running) {
        pthread_mutex_unlock(&lock);
        return -EBUSY;
    }
    memset(&local, 0, sizeof local);
    local.nl_family = AF_NETLINK;
    local.nl_groups = RTMGRP_IPV4_IFADDR | RTMGRP_IPV6_IFADDR;
    netlinkSocket = socket(AF_NETLINK, SOCK_RAW | SOCK_CLOEXEC, NETLINK_ROUTE);
    if (netlinkSocket < 0 || bind(netlinkSocket, (struct sockaddr *)&local, sizeof local) < 0
        || pipe(stopPipe) < 0) {
        result = -errno;
    } else {
        callback = ipChangeCallback;
        result = -pthread_create(&monitor, NULL, run, NULL);
    }
    if (result == 0) {
        running = 1;
    } else {
        if (netlinkSocket >= 0)
            close(netlinkSocket);
        if (stopPipe[0] >= 0) {
            close(stopPipe[0]);
            close(stopPipe[1]);
        }
        netlinkSocket = stopPipe[0] = stopPipe[1] = -1;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* Stops the monitoring thread; no callback is made after it returns. */
__attribute__((visibility("default"))) void StopMonitoringIPChanges(void)
{
    pthread_mutex_lock(&lock);
    if (running) {
        (void)!write(stopPipe[1], "", 1);
        pthread_join(monitor, NULL);
        close(netlinkSocket);
        close(stopPipe[0]);
        close(stopPipe[1]);
        netlinkSocket = stopPipe[0] = stopPipe[1] = -1;
        running = 0;
    }
    pthread_mutex_unlock(&lock);
}
