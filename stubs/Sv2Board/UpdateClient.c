/*
 * Stands in for the boards' PCI update-client library (UpdateClient) that Sv2Updater's NativeMethods call.
 *
 * Each board is a folder, <SV2_BOARD_HOME>/board<N> (default: ./boards beside the program), whose root/ is the
 * board's file system. It is made on first use from the template beside this library (Sv2Board/), then
 * board-init.sh writes that board's own identity and firmware version. Commands sent to a board run in bash
 * inside its root: every absolute path in a command is moved under the root, and the board's bin/ (mount, umount,
 * reboot, lspci, systemctl, date, ...; board/sbin, seen as /bin and /sbin) comes first on PATH, so the board answers from its own state and never
 * touches this machine. Settings (read when a board is made):
 *   SV2_BOARD_COUNT     number of boards (default 2)
 *   SV2_BOARD_HOME      folder holding the boards (default ./boards)
 *   SV2_BOARD_PCBS      comma list of PCB numbers per board (default SV2-100-01; the last one repeats)
 *   SV2_BOARD_VERSIONS  comma list of installed firmware versions per board (default 1.00.00.001)
 *   SV2_BOARD_FLASH_SECONDS  time a firmware install takes (default 1)
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <libgen.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

enum { AVSLERR_SUCCESS = 0, AVSLERR_ERROR = 1, AVSLERR_INVALID_BOARD = 2 };
enum { Status_OK = 0, Status_Error = 1, Status_NotConnected = 2 };

static unsigned board_count(void)
{
    const char *value = getenv("SV2_BOARD_COUNT");
    return value && *value ? (unsigned)strtoul(value, NULL, 10) : 2;
}

static void library_dir(char *out, size_t size)
{
    Dl_info info;
    char path[PATH_MAX];
    if (dladdr((void *)library_dir, &info) && info.dli_fname && realpath(info.dli_fname, path))
        snprintf(out, size, "%s", dirname(path));
    else
        snprintf(out, size, ".");
}

/* n-th entry of a comma list, the last entry when the list is shorter, or fallback. */
static void list_item(const char *name, unsigned index, const char *fallback, char *out, size_t size)
{
    const char *list = getenv(name);
    snprintf(out, size, "%s", fallback);
    if (!list || !*list)
        return;
    const char *start = list;
    for (unsigned i = 0;; i++) {
        const char *end = strchr(start, ',');
        size_t length = end ? (size_t)(end - start) : strlen(start);
        if (length > 0)
            snprintf(out, size, "%.*s", (int)length, start);
        if (i == index || !end)
            return;
        start = end + 1;
    }
}

static int shell_quote_ok(const char *path)
{
    return strchr(path, '\'') == NULL;
}

/* Folder of board <index>, made from the template when missing. Returns 0 on success. */
static int board_dir(unsigned index, char *out, size_t size)
{
    if (index >= board_count())
        return -1;
    const char *home = getenv("SV2_BOARD_HOME");
    char homePath[PATH_MAX];
    snprintf(homePath, sizeof homePath, "%s", home && *home ? home : "boards");
    mkdir(homePath, 0755);
    char resolved[PATH_MAX];
    if (!realpath(homePath, resolved))
        return -1;
    snprintf(out, size, "%s/board%u", resolved, index + 1);

    char marker[PATH_MAX + 16];
    snprintf(marker, sizeof marker, "%s/root", out);
    struct stat st;
    if (stat(marker, &st) == 0)
        return 0;

    char lib[PATH_MAX], pcb[64], version[64], command[4 * PATH_MAX + 256];
    library_dir(lib, sizeof lib);
    list_item("SV2_BOARD_PCBS", index, "SV2-100-01", pcb, sizeof pcb);
    list_item("SV2_BOARD_VERSIONS", index, "1.00.00.001", version, sizeof version);
    if (!shell_quote_ok(out) || !shell_quote_ok(lib) || !shell_quote_ok(pcb) || !shell_quote_ok(version))
        return -1;
    snprintf(command, sizeof command, "bash '%s/Sv2Board/board-init.sh' '%s' %u '%s' '%s'", lib, out, index + 1, pcb, version);
    return system(command) == 0 ? 0 : -1;
}

/* Copies a command, moving every absolute path under the board root. */
static char *rewrite_paths(const char *commands, const char *root)
{
    size_t rootLength = strlen(root), count = 1;
    for (const char *p = commands; *p; p++)
        if (*p == '/')
            count++;
    char *out = malloc(strlen(commands) + count * rootLength + 1);
    if (!out)
        return NULL;
    char *w = out;
    for (const char *p = commands; *p; p++) {
        char previous = p == commands ? ' ' : p[-1];
        int startsPath = *p == '/' && strchr(" \t\n;=(\"'`<>&", previous) != NULL;
        /* A lone '/' between quotes is a delimiter argument (cut -d'/'), not the root folder. */
        if (startsPath && (previous == '\'' || previous == '"') && p[1] == previous)
            startsPath = 0;
        if (startsPath && strncmp(p, root, rootLength) != 0) {
            memcpy(w, root, rootLength);
            w += rootLength;
        }
        *w++ = *p;
    }
    *w = '\0';
    return out;
}

/* Runs a batch of commands with bash inside the board; standard output goes to response. */
static int run_on_board(unsigned index, const char *commands, char *response, uint32_t responseSize, uint32_t *responseLength)
{
    char dir[PATH_MAX], root[PATH_MAX + 8], script[PATH_MAX + 32], command[3 * PATH_MAX + 256];
    if (responseLength)
        *responseLength = 0;
    if (board_dir(index, dir, sizeof dir) != 0)
        return Status_NotConnected;
    snprintf(root, sizeof root, "%s/root", dir);

    char *text = rewrite_paths(commands, root);
    if (!text)
        return Status_Error;
    snprintf(script, sizeof script, "%s/command.XXXXXX", dir);
    int fd = mkstemp(script);
    if (fd < 0) {
        free(text);
        return Status_Error;
    }
    FILE *file = fdopen(fd, "w");
    fprintf(file, "%s\n", text);
    fclose(file);
    free(text);

    snprintf(command, sizeof command,
             "cd '%s' && SV2_ROOT='%s' SV2_BOARD='%s' PATH='%s/bin:/usr/bin:/bin:/usr/sbin:/sbin' bash '%s' 2>/dev/null",
             root, root, dir, root, script);
    FILE *pipe = popen(command, "r");
    if (!pipe) {
        unlink(script);
        return Status_Error;
    }
    size_t used = 0;
    char chunk[4096];
    size_t got;
    while ((got = fread(chunk, 1, sizeof chunk, pipe)) > 0) {
        if (response && used < responseSize) {
            size_t take = got < responseSize - used ? got : responseSize - used;
            memcpy(response + used, chunk, take);
        }
        used += got;
    }
    pclose(pipe);
    unlink(script);
    if (responseLength)
        *responseLength = (uint32_t)(used < responseSize ? used : responseSize);
    return Status_OK;
}

static void copy_text(char *out, const char *text)
{
    if (out) {
        memset(out, 0, 32);
        snprintf(out, 32, "%s", text);
    }
}

int avslGetBoardCount(uint32_t *count)
{
    *count = board_count();
    return AVSLERR_SUCCESS;
}

int avslGetBoardInfo(uint32_t index, char *boardName, char *pcbuid, char *busLocation, char *busType, char *driverName,
                     uint32_t *pid, uint32_t *boardState)
{
    char dir[PATH_MAX], serial[64] = "";
    if (board_dir(index, dir, sizeof dir) != 0)
        return AVSLERR_INVALID_BOARD;
    char path[PATH_MAX + 32];
    snprintf(path, sizeof path, "%s/root/etc/device/serial", dir);
    FILE *file = fopen(path, "r");
    if (file) {
        if (fgets(serial, sizeof serial, file))
            serial[strcspn(serial, "\r\n")] = '\0';
        fclose(file);
    }
    char location[32];
    snprintf(location, sizeof location, "0000:%02x:00.0", index + 1);
    copy_text(boardName, "SV2 stand-in board");
    copy_text(pcbuid, serial);
    copy_text(busLocation, location);
    copy_text(busType, "PCIe");
    copy_text(driverName, "sv2board");
    *pid = 0x0550;
    *boardState = 1;
    return AVSLERR_SUCCESS;
}

uint32_t GetDeviceCount(void)
{
    return board_count();
}

int UpdateClient_Connect(uint32_t index)
{
    char dir[PATH_MAX];
    return board_dir(index, dir, sizeof dir) == 0 ? Status_OK : Status_NotConnected;
}

int UpdateClient_RunCommands(uint32_t index, const char *commands, char *response, uint32_t responseSize, uint32_t *responseLength)
{
    return run_on_board(index, commands, response, responseSize, responseLength);
}

int UpdateClient_CopyFile(uint32_t index, const char *localFile, const char *deviceFile)
{
    char dir[PATH_MAX], target[2 * PATH_MAX], folder[2 * PATH_MAX];
    if (board_dir(index, dir, sizeof dir) != 0)
        return Status_NotConnected;
    if (deviceFile[0] != '/')
        return Status_Error;
    snprintf(target, sizeof target, "%s/root%s", dir, deviceFile);
    snprintf(folder, sizeof folder, "%s", target);
    for (char *p = folder + strlen(dir) + 6; *p; p++) {
        if (*p == '/') {
            *p = '\0';
            mkdir(folder, 0755);
            *p = '/';
        }
    }
    FILE *in = fopen(localFile, "rb");
    if (!in)
        return Status_Error;
    FILE *out = fopen(target, "wb");
    if (!out) {
        fclose(in);
        return Status_Error;
    }
    char chunk[65536];
    size_t got;
    int status = Status_OK;
    while ((got = fread(chunk, 1, sizeof chunk, in)) > 0)
        if (fwrite(chunk, 1, got, out) != got)
            status = Status_Error;
    fclose(in);
    if (fclose(out) != 0)
        status = Status_Error;
    return status;
}

int UpdateClient_Reboot(uint32_t index, uint32_t mode)
{
    (void)mode;
    char response[256];
    uint32_t length;
    return run_on_board(index, "/sbin/reboot", response, sizeof response, &length);
}

int Disconnect(uint32_t index)
{
    return index < board_count() ? Status_OK : Status_NotConnected;
}
