/*
 * Stand-in for libNativeSleep.so, the device's small native helper that 010 NorreTraUtils.sleep_ms
 * declares ([DllImport("libNativeSleep.so", EntryPoint = "sleep_ms")], void sleep_ms(int)) and that
 * ShowIPOnStartUp and the telnet server call on Unix: it blocks the calling thread for the given
 * number of milliseconds.
 */
#include <errno.h>
#include <time.h>

__attribute__((visibility("default"))) void sleep_ms(int milliseconds)
{
    struct timespec ts;
    if (milliseconds <= 0)
        return;
    ts.tv_sec = milliseconds / 1000;
    ts.tv_nsec = (long)(milliseconds % 1000) * 1000000L;
    /* a signal may cut the wait short: sleep the time that is left */
    while (nanosleep(&ts, &ts) == -1 && errno == EINTR)
        ;
}
