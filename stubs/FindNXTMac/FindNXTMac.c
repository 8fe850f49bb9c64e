/* Stands in for FindNXTMac.dll, the launcher's native helper that reads and changes the macOS hardware acceleration
   setting (getHardwareAccelerationSetting / setHardwareAccelerationSetting). The setting is kept in the file
   $HOME/.findnxtmac-hardware-acceleration ("1" on, "0" off; on when the file is missing).
   Built with gcc into the launcher's output folder as libFindNXTMac.so. */
#include <stdio.h>
#include <stdlib.h>

static const char *setting_path(char *buffer, size_t size)
{
    const char *home = getenv("HOME");
    snprintf(buffer, size, "%s/.findnxtmac-hardware-acceleration", home ? home : ".");
    return buffer;
}

int getHardwareAccelerationSetting(void)
{
    char path[4096];
    int value = 1;
    FILE *file = fopen(setting_path(path, sizeof path), "r");
    if (file) {
        if (fscanf(file, "%d", &value) != 1)
            value = 1;
        fclose(file);
    }
    printf("FindNXTMac: hardware acceleration is %s\n", value ? "on" : "off");
    fflush(stdout);
    return value;
}

/* Returns 0 when the setting was stored. */
int setHardwareAccelerationSetting(int zeroOffOneOn)
{
    char path[4096];
    FILE *file = fopen(setting_path(path, sizeof path), "w");
    if (!file)
        return -1;
    fprintf(file, "%d\n", zeroOffOneOn ? 1 : 0);
    if (fclose(file) != 0)
        return -1;
    printf("FindNXTMac: hardware acceleration set %s\n", zeroOffOneOn ? "on" : "off");
    fflush(stdout);
    return 0;
}
