/*
 * Stand-in for kernel32.dll's GetTickCount64 on Linux: milliseconds since boot, from the monotonic
 * clock. 016's FrameRateUpdater imports it from "kernel32.dll"; NorreTra.VideowallController.dll.config
 * maps that one entry to this library under Mono.
 */
#include <stdint.h>
#include <time.h>

uint64_t GetTickCount64(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint64_t)now.tv_sec * 1000u + (uint64_t)(now.tv_nsec / 1000000);
}
