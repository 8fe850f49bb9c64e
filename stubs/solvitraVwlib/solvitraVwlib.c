/*
 * Stand-in for the video-wall boards and their native library solvitraVwlib (libsolvitraVwlib.so),
 * which 009 NorreTra.VideoWall.Native declares in src/VWLib/VwLib.cs and 010/016 call.
 *
 * A plain device and renderer stand-in: it draws nothing and talks to no hardware. It keeps the
 * state of the boards, outputs, displays, inputs, video/audio streams, windows, images,
 * transitions, IP streams, H.264 encoders, file outputs, desktop captures, previews, network
 * adapters and audio links in memory, checks each call's arguments against the library's status
 * codes, and returns what was set. Entry points, argument layouts and struct layouts follow 009's
 * declarations (cdecl; Ansi strings; BOOL as 32-bit int; enums as 32-bit int).
 *
 * Settings (environment variables, read by VwApi_Init):
 *   VWLIB_BOARDS   comma-separated boards, each "PRODUCT" or "PRODUCT:SERIAL"; default one board
 *                  "MURA-IPX-O"; set to an empty string for no board.
 *   VWLIB_OUTPUTS  outputs (and displays) per board, default 4.
 *   VWLIB_INPUTS   physical inputs per board, default 2.
 *   VWLIB_INPUT_MODE  signal on every physical input, "WIDTHxHEIGHT@HZ" (default 1920x1080@60),
 *                  or "none" for no signal.
 *
 * Timed behaviour (transitions, asynchronous events, frame counters) runs on one worker thread
 * started by VwApi_Init; callbacks are called from that thread, never under the library lock.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <pthread.h>
#include <time.h>
#include <unistd.h>
#include <errno.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <sys/stat.h>
#include <sys/sysinfo.h>
#ifdef __linux__
#include <netpacket/packet.h>
#endif

#define EXPORT __attribute__((visibility("default")))

/* ---- VwStatus (009 VwTypes.cs) ---- */
typedef int32_t VwStatus;
enum {
    VW_OK = 0, VW_FAIL = -1, VW_INVALID_PARAM = -2, VW_NOT_INITIALIZED = -5, VW_OUT_OF_MEMORY = -6,
    VW_OUT_OF_RESOURCES = -7, VW_NOT_IMPLEMENTED = -8, VW_FILE_NOT_FOUND = -10, VW_INVALID_ID = -11,
    VW_INVALID_INDEX = -12, VW_BUFFER_TOO_SMALL = -14, VW_OUT_OF_RANGE = -15, VW_NOT_AVAILABLE = -16,
    VW_BUSY = -18, VW_ALREADY_INITIALIZED = -103, VW_SDK_VERSION_NOT_SUPPORTED = -105,
    VW_INVALID_SOURCE = -106, VW_INVALID_BUFFER_FORMAT = -107, VW_NO_SIGNAL = -109,
    VW_INCOMPATIBLE_PARAM = -110, VW_ALREADY_STARTED = -111, VW_SOURCE_NOT_STARTED = -113,
    VW_INVALID_FRAME_RATE = -114, VW_ALREADY_CONNECTED = -201,
    VW_BAD_TRANS_EFFECT_VALUE_TYPE = -301, VW_TRANS_CIRCULAR_CONDITION = -302,
    VW_TRANS_IN_PROGRESS = -303, VW_TRANS_NOT_IN_PROGRESS = -305, VW_TRANS_NOT_PAUSED = -306,
    VW_TRANS_DEP_DESTROYED = -307, VW_RTSP_FOLDER_NAME_CONFLICT = -401, VW_URL_NOT_READY = -402,
    VW_MAX_BIT_RATE_OUT_OF_RANGE = -501, VW_TARGET_BIT_RATE_OUT_OF_RANGE = -502,
    VW_FRAME_SIZE_OUT_OF_RANGE = -503, VW_INVALID_BIT_DEPTH = -504,
    VW_INVALID_CHROMA_SUB_SAMPLING = -505, VW_INVALID_QP = -506, VW_INVALID_GOP = -507
};

/* ---- VwDeviceType (009 VwLib.cs) ---- */
enum {
    DT_HOST = 1, DT_BOARD = 2, DT_NET_ADAPTER = 4, DT_VIDEO_STREAM = 5, DT_WINDOW = 7, DT_AV_IN = 9,
    DT_AV_OUT = 10, DT_IMAGE = 11, DT_DESK_CAP = 12, DT_PREVIEW = 13, DT_TRANS = 14,
    DT_IP_STREAM_IN = 17, DT_FILE_OUT = 20, DT_H264_ENC = 25, DT_IP_STREAM_OUT = 26, DT_DISPLAY = 27,
    DT_AUDIO_STREAM = 29, DT_AUDIO_LINK = 30 /* no VwDeviceType value is declared for audio links */
};

/* ---- structs, laid out as 009 marshals them ---- */
typedef struct { uint8_t uiCrB, uiCbG, uiYR, uiAlpha; } VwColor32;
typedef struct { int32_t eBkgFlags; VwColor32 oBkgColor; } VwLibOptions;
typedef struct { uint32_t uX, uY; } VwPoint;
typedef struct { float fX, fY; } VwPointF;
typedef struct { uint32_t uWidth, uHeight; } VwSize;
typedef struct { float fWidth, fHeight; } VwSizeF;
typedef struct { uint32_t uiNum, uiDenum; } VwRatio;
typedef struct { int32_t iLeft, iTop, iRight, iBottom; } VwRect;
typedef struct { float fLeft, fTop, fRight, fBottom; } VwRectF;
typedef struct { uint32_t uiWidth, uiHeight, uiRefresh; int32_t eScanOrder; } VwVideoMode;
typedef struct { VwSize oResolution; VwRatio oRefresh; int32_t eScanOrder; } VwVideoMode2;
typedef struct {
    uint32_t uiHActive, uiVActive, uiPixelClock_kHz, uiHFPorch, uiHSync, uiHBPorch, uiVFPorch,
             uiVSync, uiVBPorch;
    int32_t eHSyncPolarity, eVSyncPolarity;
} VwVideoTimings;
typedef struct {
    VwVideoMode2 oMode; VwVideoTimings oTimings; int32_t eColorSpace, eChromaSubsampling, eColorDepth;
} VwVideoParams;
typedef struct {
    VwSize oResolution; VwRatio oFrameRate; uint32_t hSrcID; int32_t eSrcRegionMode; VwRectF oSrcRegion;
    int32_t eRateControlMode; uint32_t uiTargetBitRate, uiMaxBitRate; int32_t iMinQP, iMaxQP;
    int32_t eEncodeMode, eProfile; uint32_t uiIPeriod, uiPPeriod; int32_t eBitDepth, eChromaSubSampling;
    uint32_t uiReserved0;
} VwH264EncParams;
typedef struct {
    uint32_t uiWidth, uiHeight, uiPitchBytes; int32_t ePixelFormat;
    uint32_t auiExtraPlaneOffset[2], auiExtraPlanePitchBytes[2];
} VwImageBufFmt;
typedef struct { char szUrl[2048]; } VwIpConnectionConfig;
typedef struct { uint32_t uiAttemptCount, uiAttemptDelay, uiStartDelay; } VwIpRecoveryConfig;
typedef struct {
    char szProductName[32], szSerialNumber[32], szPCBNumber[32], szFirmwareVersion[64],
         szHardwareRevision[32];
    uint32_t uiBoardNumber;
} VwBoardInfo;
typedef struct {
    char szIpv4Address[16], szIpv4BroadcastAddress[16], szIpv4Gateway[16], szIpv4NetMask[16];
    char szIpv6Address[46], szIpv6NetMask[46], szIpv6Gateway[46];
} VwNetAdapterIpConfig;
typedef struct { char AdapterName[128], DnsName[256], MacAddress[24]; uint32_t NetworkSpeedLimit; } VwNetAdapterNetConfig;

typedef int32_t (*VwEventCallbackFn)(void *pvUserData, uint32_t hID, int32_t eEvent, int32_t eStatus);

/* ---- enum values used in checks ---- */
#define H264_AUTO 0x0FFFFFFFu /* the controller's "automatic" value for encoder settings */
enum { TS_INVALID = 0, TS_NOT_STARTED = 1, TS_PENDING = 2, TS_IN_PROGRESS = 3, TS_FINISHED = 4, TS_PAUSED = 5, TS_INTERRUPTED = 6 };
enum { TE_STARTED = 1, TE_FINISHED = 2, TE_INTERRUPTED = 4, TE_PAUSED = 8, TE_RESUMED = 16 };
enum { VT_INVALID = 0, VT_UINT32 = 2, VT_ID = 3, VT_ENUM = 4, VT_FLOAT = 5 };
enum { ENC_UNKNOWN = 0, ENC_READY = 1, ENC_ENCODING = 2 };
enum { FO_READY = 1, FO_WRITING = 2, FO_ERROR = 3 };
enum { SO_READY = 1, SO_STREAMING = 3 };
enum { IPC_DISCONNECTED = 1, IPC_CONNECTED = 2 };

#define MAX_OBJS 4096
#define MAX_EFFECTS 32
#define MAX_MODES 8

typedef struct Obj {
    int used;
    uint32_t id;
    int type;
    uint32_t parent;        /* parent device (board, window, stream owner) */
    uint32_t index;         /* connector index / board number */
    uint64_t created_ms;
    union {
        struct { char product[32], serial[32]; } board;
        struct {
            VwVideoParams active; int connected, enabled; VwPoint pos;
        } out;
        struct { int rendering; } disp;
        struct { uint32_t stream, audio; int connector; } avin;
        struct {
            int active; VwVideoMode mode; uint64_t active_since; uint32_t audio;
            float brightness, contrast, saturation, hue, delay; int deinterlacing; int rotation;
            uint32_t decim_num, decim_den; int color_decim; int prescale; uint32_t pre_w, pre_h;
            int region_mode; VwRectF region; int pixfmt;
        } vs;
        struct { uint32_t video; } aus;
        struct {
            uint32_t source, alt_source; VwColor32 alt_bkg; VwPointF pos; VwSizeF dim; VwSize native_res;
            float alpha, brightness, saturation, hue, contrast, rot_angle; VwPointF rot_center;
            int blending, scaling, filtering, zattr, border_style, region_mode;
            VwColor32 bkg, border_color, color_key[3]; VwRectF border_size, region;
            void *native; int native_flags; uint64_t source_since;
        } win;
        struct { VwImageBufFmt fmt; uint8_t *data; size_t size; } img;
        struct {
            uint32_t window; int start_cond, end_cond; uint32_t start_other, end_other;
            float start_off, end_off, duration; int status; uint64_t begin_ms, end_ms, paused_ms;
            int started_once; int action; intptr_t action_param;
            int enabled[MAX_EFFECTS]; uint32_t u_start[MAX_EFFECTS], u_end[MAX_EFFECTS];
            float f_start[MAX_EFFECTS], f_end[MAX_EFFECTS];
        } tr;
        struct {
            uint32_t video, audio; int status; VwIpConnectionConfig cfg; int recovery;
            VwIpRecoveryConfig rec; uint32_t extra_latency;
        } ipin;
        struct {
            int protocol; uint32_t source; uint16_t rtsp_port, base_port; char dest[64];
            char folder[128]; uint8_t ttl; int status;
        } ipout;
        struct { VwH264EncParams p; int status; } enc;
        struct {
            int format; char path[1024], name[256], user[128], pass[128]; uint32_t source, split;
            int status; FILE *file; uint64_t start_ms;
        } fo;
        struct { VwRect rect; uint32_t cursor; } dc;
        struct { VwImageBufFmt fmt; uint32_t source; } pv;
        struct { char name[128]; VwNetAdapterIpConfig ip; uint32_t dhcp; char mac[24]; uint32_t speed; } na;
        struct { uint32_t source; float volume; } al;
    } u;
} Obj;

typedef struct { VwEventCallbackFn fn; void *user; uint32_t id; int32_t ev, st; } Event;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static int g_init;
static VwLibOptions g_opts;
static Obj g_objs[MAX_OBJS];
static uint32_t g_serial;
static uint32_t g_zlist[MAX_OBJS]; /* window ids, bottom first */
static int g_zcount;
static pthread_t g_thread, g_deliver;
static int g_thread_run, g_delivering;
static uintptr_t g_generation; /* a worker left running by a release from a callback ends at the next init */
static Event g_events[512];
static int g_ev_head, g_ev_count;

/* event callbacks: transitions, ip in, ip out, h264, file out, video stream, audio stream */
typedef struct { VwEventCallbackFn fn; uint32_t mask; void *user; } Callback;
static Callback cb_trans, cb_ipin, cb_ipout, cb_enc, cb_fo, cb_vs, cb_aus;

static uint64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000u + (uint64_t)(ts.tv_nsec / 1000000);
}

#define LOCK() pthread_mutex_lock(&g_lock)
#define UNLOCK() pthread_mutex_unlock(&g_lock)
#define RET(x) do { VwStatus r__ = (x); UNLOCK(); return r__; } while (0)
#define ENTER() do { LOCK(); if (!g_init) RET(VW_NOT_INITIALIZED); } while (0)
#define CHECKPTR(p) do { if (!(p)) RET(VW_INVALID_PARAM); } while (0)

static Obj *find(uint32_t id)
{
    if (id == 0) return NULL;
    for (int i = 0; i < MAX_OBJS; i++)
        if (g_objs[i].used && g_objs[i].id == id) return &g_objs[i];
    return NULL;
}

static Obj *find_t(uint32_t id, int type)
{
    Obj *o = find(id);
    return (o && o->type == type) ? o : NULL;
}

static Obj *alloc_obj(int type, uint32_t parent)
{
    for (int i = 0; i < MAX_OBJS; i++) {
        if (!g_objs[i].used) {
            Obj *o = &g_objs[i];
            memset(o, 0, sizeof(*o));
            o->used = 1;
            o->type = type;
            g_serial = (g_serial + 1) & 0xFFFFFFu;
            if (g_serial == 0) g_serial = 1;
            o->id = ((uint32_t)type << 24) | g_serial;
            o->parent = parent;
            o->created_ms = now_ms();
            return o;
        }
    }
    return NULL;
}

static uint32_t count_t(int type)
{
    uint32_t n = 0;
    for (int i = 0; i < MAX_OBJS; i++) if (g_objs[i].used && g_objs[i].type == type) n++;
    return n;
}

static Obj *nth_t(int type, uint32_t index)
{
    for (int i = 0; i < MAX_OBJS; i++)
        if (g_objs[i].used && g_objs[i].type == type && index-- == 0) return &g_objs[i];
    return NULL;
}

static void queue_event(Callback *cb, uint32_t event_bit, uint32_t id, int32_t ev, int32_t st)
{
    if (!cb->fn || !(cb->mask & event_bit) || g_ev_count >= (int)(sizeof g_events / sizeof g_events[0])) return;
    Event *e = &g_events[(g_ev_head + g_ev_count++) % (int)(sizeof g_events / sizeof g_events[0])];
    e->fn = cb->fn; e->user = cb->user; e->id = id; e->ev = ev; e->st = st;
}

static VwStatus put_str(const char *s, char *buf, uint32_t len, uint32_t *actual)
{
    uint32_t need = (uint32_t)strlen(s) + 1;
    if (actual) *actual = need;
    if (!buf) return VW_OK;             /* length query */
    if (len < need) return VW_BUFFER_TOO_SMALL;
    memcpy(buf, s, need);
    return VW_OK;
}

static void copy_str(char *dst, size_t size, const char *src)
{
    if (!src) src = "";
    strncpy(dst, src, size - 1);
    dst[size - 1] = 0;
}

/* ---- video modes offered by every output (CEA-861 / VESA timings) ---- */
typedef struct { uint32_t w, h, num, den, clk, hfp, hs, hbp, vfp, vs, vbp; } ModeDef;
static const ModeDef g_modes[MAX_MODES] = {
    {1920, 1080, 60, 1, 148500, 88, 44, 148, 4, 5, 36},
    {3840, 2160, 60, 1, 594000, 176, 88, 296, 8, 10, 72},
    {3840, 2160, 30, 1, 297000, 176, 88, 296, 8, 10, 72},
    {1920, 1200, 60, 1, 154000, 48, 32, 80, 3, 6, 26},
    {1920, 1080, 50, 1, 148500, 528, 44, 148, 4, 5, 36},
    {1280, 720, 60, 1, 74250, 110, 40, 220, 5, 5, 20},
    {1280, 1024, 60, 1, 108000, 48, 112, 248, 1, 3, 38},
    {1024, 768, 60, 1, 65000, 24, 136, 160, 3, 6, 29},
};

static void mode_params(int i, VwVideoParams *p)
{
    const ModeDef *m = &g_modes[i];
    memset(p, 0, sizeof(*p));
    p->oMode.oResolution.uWidth = m->w;
    p->oMode.oResolution.uHeight = m->h;
    p->oMode.oRefresh.uiNum = m->num;
    p->oMode.oRefresh.uiDenum = m->den;
    p->oMode.eScanOrder = 0;
    p->oTimings.uiHActive = m->w;
    p->oTimings.uiVActive = m->h;
    p->oTimings.uiPixelClock_kHz = m->clk;
    p->oTimings.uiHFPorch = m->hfp; p->oTimings.uiHSync = m->hs; p->oTimings.uiHBPorch = m->hbp;
    p->oTimings.uiVFPorch = m->vfp; p->oTimings.uiVSync = m->vs; p->oTimings.uiVBPorch = m->vbp;
    p->oTimings.eHSyncPolarity = 1;
    p->oTimings.eVSyncPolarity = 1;
    p->eColorSpace = 1;        /* RGB */
    p->eChromaSubsampling = 444;
    p->eColorDepth = 8;
}

/* ---- setup from the settings ---- */
static const char *env_or(const char *name, const char *def)
{
    const char *v = getenv(name);
    return v ? v : def;
}

static uint32_t env_uint(const char *name, uint32_t def, uint32_t max)
{
    const char *v = getenv(name);
    if (!v || !*v) return def;
    unsigned long n = strtoul(v, NULL, 10);
    return n > max ? max : (uint32_t)n;
}

static void add_net_adapters(uint32_t parent)
{
    struct ifaddrs *list = NULL, *ifa;
    if (getifaddrs(&list) != 0) list = NULL;
    /* one adapter per interface with an IPv4 address; loopback only when it is the only one */
    for (int pass = 0; pass < 2; pass++) {
        for (ifa = list; ifa; ifa = ifa->ifa_next) {
            if (!ifa->ifa_addr || ifa->ifa_addr->sa_family != AF_INET) continue;
            int loop = (ifa->ifa_flags & IFF_LOOPBACK) != 0;
            if (loop != pass) continue;
            Obj *dup = NULL;
            for (int i = 0; i < MAX_OBJS && !dup; i++)
                if (g_objs[i].used && g_objs[i].type == DT_NET_ADAPTER && !strcmp(g_objs[i].u.na.name, ifa->ifa_name)) dup = &g_objs[i];
            if (dup) continue;
            Obj *o = alloc_obj(DT_NET_ADAPTER, parent);
            if (!o) break;
            copy_str(o->u.na.name, sizeof o->u.na.name, ifa->ifa_name);
            inet_ntop(AF_INET, &((struct sockaddr_in *)ifa->ifa_addr)->sin_addr, o->u.na.ip.szIpv4Address, 16);
            if (ifa->ifa_netmask)
                inet_ntop(AF_INET, &((struct sockaddr_in *)ifa->ifa_netmask)->sin_addr, o->u.na.ip.szIpv4NetMask, 16);
            if ((ifa->ifa_flags & IFF_BROADCAST) && ifa->ifa_broadaddr)
                inet_ntop(AF_INET, &((struct sockaddr_in *)ifa->ifa_broadaddr)->sin_addr, o->u.na.ip.szIpv4BroadcastAddress, 16);
            o->u.na.speed = 1000;
            char path[256];
            snprintf(path, sizeof path, "/sys/class/net/%s/speed", ifa->ifa_name);
            FILE *f = fopen(path, "r");
            if (f) { int s = 0; if (fscanf(f, "%d", &s) == 1 && s > 0) o->u.na.speed = (uint32_t)s; fclose(f); }
        }
        if (count_t(DT_NET_ADAPTER) > 0) break;
    }
    for (ifa = list; ifa; ifa = ifa->ifa_next) {
        if (!ifa->ifa_addr) continue;
        for (int i = 0; i < MAX_OBJS; i++) {
            Obj *o = &g_objs[i];
            if (!o->used || o->type != DT_NET_ADAPTER || strcmp(o->u.na.name, ifa->ifa_name)) continue;
            if (ifa->ifa_addr->sa_family == AF_INET6 && !o->u.na.ip.szIpv6Address[0]) {
                inet_ntop(AF_INET6, &((struct sockaddr_in6 *)ifa->ifa_addr)->sin6_addr, o->u.na.ip.szIpv6Address, 46);
                if (ifa->ifa_netmask)
                    inet_ntop(AF_INET6, &((struct sockaddr_in6 *)ifa->ifa_netmask)->sin6_addr, o->u.na.ip.szIpv6NetMask, 46);
            }
#ifdef __linux__
            if (ifa->ifa_addr->sa_family == AF_PACKET) {
                struct sockaddr_ll *ll = (struct sockaddr_ll *)ifa->ifa_addr;
                if (ll->sll_halen == 6)
                    snprintf(o->u.na.mac, sizeof o->u.na.mac, "%02X-%02X-%02X-%02X-%02X-%02X", ll->sll_addr[0], ll->sll_addr[1],
                             ll->sll_addr[2], ll->sll_addr[3], ll->sll_addr[4], ll->sll_addr[5]);
            }
#endif
        }
    }
    if (list) freeifaddrs(list);
}

static void add_video_stream(Obj *owner, const VwVideoMode *mode, int active)
{
    Obj *vs = alloc_obj(DT_VIDEO_STREAM, owner->id);
    Obj *as = alloc_obj(DT_AUDIO_STREAM, owner->id);
    if (!vs || !as) return;
    vs->u.vs.active = active;
    vs->u.vs.mode = *mode;
    vs->u.vs.active_since = now_ms();
    vs->u.vs.audio = as->id;
    vs->u.vs.contrast = 1.0f;
    vs->u.vs.saturation = 1.0f;
    vs->u.vs.decim_num = vs->u.vs.decim_den = 1;
    vs->u.vs.pixfmt = 3; /* UYVY */
    as->u.aus.video = vs->id;
    if (owner->type == DT_AV_IN) { owner->u.avin.stream = vs->id; owner->u.avin.audio = as->id; }
    else { owner->u.ipin.video = vs->id; owner->u.ipin.audio = as->id; }
}

static void setup_devices(void)
{
    Obj *host = alloc_obj(DT_HOST, 0);
    uint32_t outs = env_uint("VWLIB_OUTPUTS", 4, 16), ins = env_uint("VWLIB_INPUTS", 2, 16);
    VwVideoMode in_mode = {1920, 1080, 60, 0};
    int in_active = 1;
    const char *m = env_or("VWLIB_INPUT_MODE", "1920x1080@60");
    if (!strcasecmp(m, "none")) in_active = 0;
    else sscanf(m, "%ux%u@%u", &in_mode.uiWidth, &in_mode.uiHeight, &in_mode.uiRefresh);

    char boards[1024];
    copy_str(boards, sizeof boards, env_or("VWLIB_BOARDS", "MURA-IPX-O"));
    uint32_t board_no = 0, display_x = 0, first_board = 0;
    char *save = NULL;
    for (char *tok = strtok_r(boards, ",", &save); tok; tok = strtok_r(NULL, ",", &save)) {
        while (*tok == ' ') tok++;
        if (!*tok) continue;
        Obj *b = alloc_obj(DT_BOARD, host ? host->id : 0);
        if (!b) break;
        char *serial = strchr(tok, ':');
        if (serial) *serial++ = 0;
        copy_str(b->u.board.product, sizeof b->u.board.product, tok);
        if (serial && *serial) copy_str(b->u.board.serial, sizeof b->u.board.serial, serial);
        else snprintf(b->u.board.serial, sizeof b->u.board.serial, "VW%08u", board_no + 1);
        b->index = board_no++;
        if (!first_board) first_board = b->id;
        /* one display per board: the desktop its outputs show, side by side */
        Obj *d = alloc_obj(DT_DISPLAY, b->id);
        if (d) { d->index = b->index; d->u.disp.rendering = 1; }
        for (uint32_t i = 0; i < outs; i++) {
            Obj *o = alloc_obj(DT_AV_OUT, b->id);
            if (!o) break;
            o->index = i;
            mode_params(0, &o->u.out.active);
            o->u.out.connected = 1;
            o->u.out.enabled = 1;
            o->u.out.pos.uX = display_x;
            display_x += o->u.out.active.oMode.oResolution.uWidth;
        }
        for (uint32_t i = 0; i < ins; i++) {
            Obj *in = alloc_obj(DT_AV_IN, b->id);
            if (!in) break;
            in->index = i;
            in->u.avin.connector = (i % 2) ? 6 /* DP */ : 4 /* HDMI */;
            add_video_stream(in, &in_mode, in_active);
        }
    }
    add_net_adapters(first_board ? first_board : (host ? host->id : 0));
}

/* ---- windows: z order ---- */
static void z_remove(uint32_t id)
{
    for (int i = 0; i < g_zcount; i++)
        if (g_zlist[i] == id) { memmove(&g_zlist[i], &g_zlist[i + 1], (size_t)(g_zcount - i - 1) * sizeof(uint32_t)); g_zcount--; return; }
}

static int z_index(uint32_t id)
{
    for (int i = 0; i < g_zcount; i++) if (g_zlist[i] == id) return i;
    return -1;
}

static void z_insert(uint32_t id, int pos)
{
    if (pos < 0) pos = 0;
    if (pos > g_zcount) pos = g_zcount;
    memmove(&g_zlist[pos + 1], &g_zlist[pos], (size_t)(g_zcount - pos) * sizeof(uint32_t));
    g_zlist[pos] = id;
    g_zcount++;
}

/* a window's place among the always-on-top windows is kept above all the others */
static void z_normalize(void)
{
    uint32_t tmp[MAX_OBJS];
    int n = 0;
    for (int top = 0; top < 2; top++)
        for (int i = 0; i < g_zcount; i++) {
            Obj *w = find_t(g_zlist[i], DT_WINDOW);
            if (w && (w->u.win.zattr == 1) == top) tmp[n++] = g_zlist[i];
        }
    memcpy(g_zlist, tmp, (size_t)n * sizeof(uint32_t));
    g_zcount = n;
}

static Obj *new_window(uint32_t parent)
{
    Obj *w = alloc_obj(DT_WINDOW, parent);
    if (!w) return NULL;
    w->u.win.dim.fWidth = 320;
    w->u.win.dim.fHeight = 240;
    w->u.win.alpha = 1.0f;
    w->u.win.contrast = w->u.win.saturation = 1.0f;
    w->u.win.blending = 1; /* SOLID */
    z_insert(w->id, g_zcount);
    z_normalize();
    return w;
}

static void destroy_obj(Obj *o);
static void unset_source_everywhere(uint32_t id);

static void destroy_window(Obj *w)
{
    for (int i = 0; i < MAX_OBJS; i++) {
        Obj *o = &g_objs[i];
        if (!o->used) continue;
        if (o->type == DT_WINDOW && o->parent == w->id) destroy_window(o);
        else if (o->type == DT_TRANS && o->u.tr.window == w->id) o->u.tr.window = 0;
    }
    unset_source_everywhere(w->id);
    z_remove(w->id);
    w->used = 0;
}

static void unset_source_everywhere(uint32_t id)
{
    for (int i = 0; i < MAX_OBJS; i++) {
        Obj *o = &g_objs[i];
        if (!o->used) continue;
        if (o->type == DT_WINDOW) { if (o->u.win.source == id) o->u.win.source = 0; if (o->u.win.alt_source == id) o->u.win.alt_source = 0; }
        if (o->type == DT_PREVIEW && o->u.pv.source == id) o->u.pv.source = 0;
        if (o->type == DT_H264_ENC && o->u.enc.p.hSrcID == id) o->u.enc.p.hSrcID = 0;
        if (o->type == DT_FILE_OUT && o->u.fo.source == id) o->u.fo.source = 0;
        if (o->type == DT_IP_STREAM_OUT && o->u.ipout.source == id) o->u.ipout.source = 0;
        if (o->type == DT_AUDIO_LINK && o->u.al.source == id) o->u.al.source = 0;
    }
}

static void file_out_finish(Obj *f);

static void destroy_obj(Obj *o)
{
    if (!o || !o->used) return;
    switch (o->type) {
    case DT_WINDOW: destroy_window(o); return;
    case DT_IMAGE: free(o->u.img.data); break;
    case DT_FILE_OUT: file_out_finish(o); break;
    case DT_IP_STREAM_IN: destroy_obj(find(o->u.ipin.video)); destroy_obj(find(o->u.ipin.audio)); break;
    default: break;
    }
    unset_source_everywhere(o->id);
    o->used = 0;
}

/* a device a window, preview or encoder may show */
static int is_video_source(const Obj *o)
{
    return o->type == DT_VIDEO_STREAM || o->type == DT_IMAGE || o->type == DT_DESK_CAP || o->type == DT_DISPLAY ||
           o->type == DT_WINDOW;
}

/* ---- transitions ---- */
static int effect_type(int e)
{
    if (e == 1 || e == 22) return VT_ID;
    if (e == 2) return VT_UINT32;
    if (e == 10 || e == 15 || e == 23) return VT_ENUM;
    if ((e >= 3 && e <= 9) || (e >= 11 && e <= 14) || e == 16 || (e >= 26 && e <= 29)) return VT_FLOAT;
    return VT_INVALID;
}

static void trans_apply_end(Obj *t)
{
    Obj *w = find_t(t->u.tr.window, DT_WINDOW);
    if (!w) return;
    for (int e = 1; e < MAX_EFFECTS; e++) {
        if (!t->u.tr.enabled[e]) continue;
        float f = t->u.tr.f_end[e];
        uint32_t u = t->u.tr.u_end[e];
        switch (e) {
        case 1: if (!u || find(u)) { w->u.win.source = u; w->u.win.source_since = now_ms(); } break;
        case 2: memcpy(&w->u.win.bkg, &u, 4); break;
        case 3: w->u.win.pos.fX = f; break;
        case 4: w->u.win.pos.fY = f; break;
        case 5: w->u.win.dim.fWidth = f; break;
        case 6: w->u.win.dim.fHeight = f; break;
        case 7: w->u.win.rot_angle = f; break;
        case 8: w->u.win.rot_center.fX = f; break;
        case 9: w->u.win.rot_center.fY = f; break;
        case 10: w->u.win.region_mode = (int)u; break;
        case 11: w->u.win.region.fLeft = f; break;
        case 12: w->u.win.region.fTop = f; break;
        case 13: w->u.win.region.fRight = f; break;
        case 14: w->u.win.region.fBottom = f; break;
        case 15: w->u.win.blending = (int)u; break;
        case 16: w->u.win.alpha = f; break;
        case 26: w->u.win.brightness = f; break;
        case 27: w->u.win.saturation = f; break;
        case 28: w->u.win.hue = f; break;
        case 29: w->u.win.contrast = f; break;
        default: break;
        }
    }
    if (t->u.tr.enabled[23]) {
        Obj *other = find_t(t->u.tr.enabled[22] ? t->u.tr.u_end[22] : 0, DT_WINDOW);
        int rel = (int)t->u.tr.u_end[23];
        if (rel == 2 || rel == 3 || other) {
            z_remove(w->id);
            int oi = other ? z_index(other->id) : 0;
            z_insert(w->id, rel == 0 ? oi + 1 : rel == 1 ? oi : rel == 2 ? g_zcount : 0);
            z_normalize();
        }
    }
}

static void trans_begin(Obj *t, uint64_t at)
{
    t->u.tr.status = TS_IN_PROGRESS;
    t->u.tr.begin_ms = at;
    t->u.tr.end_ms = at + (uint64_t)(t->u.tr.duration * 1000.0f);
    t->u.tr.started_once = 1;
    queue_event(&cb_trans, TE_STARTED, t->id, TE_STARTED, VW_OK);
}

static VwStatus trans_start(Obj *t)
{
    if (t->u.tr.status == TS_IN_PROGRESS || t->u.tr.status == TS_PENDING || t->u.tr.status == TS_PAUSED)
        return VW_TRANS_IN_PROGRESS;
    if (t->u.tr.start_cond != 0 && !find_t(t->u.tr.start_other, DT_TRANS)) return VW_TRANS_DEP_DESTROYED;
    if (t->u.tr.end_cond != 0 && !find_t(t->u.tr.end_other, DT_TRANS)) return VW_TRANS_DEP_DESTROYED;
    t->u.tr.started_once = 0;
    if (t->u.tr.start_cond == 0 && t->u.tr.start_off <= 0) trans_begin(t, now_ms());
    else { t->u.tr.status = TS_PENDING; t->u.tr.begin_ms = 0; }
    return VW_OK;
}

static void trans_tick(uint64_t now)
{
    for (int i = 0; i < MAX_OBJS; i++) {
        Obj *t = &g_objs[i];
        if (!t->used || t->type != DT_TRANS) continue;
        if (t->u.tr.status == TS_PENDING) {
            uint64_t at = 0;
            if (t->u.tr.start_cond == 0) at = t->u.tr.begin_ms ? t->u.tr.begin_ms : (t->u.tr.begin_ms = now + (uint64_t)(t->u.tr.start_off * 1000.0f));
            else {
                Obj *o = find_t(t->u.tr.start_other, DT_TRANS);
                if (!o) { t->u.tr.status = TS_INTERRUPTED; queue_event(&cb_trans, TE_INTERRUPTED, t->id, TE_INTERRUPTED, VW_TRANS_DEP_DESTROYED); continue; }
                if (t->u.tr.start_cond == 1 && o->u.tr.started_once) at = o->u.tr.begin_ms;
                if (t->u.tr.start_cond == 2 && o->u.tr.status == TS_FINISHED) at = o->u.tr.end_ms;
                if (at) at += (uint64_t)(t->u.tr.start_off > 0 ? t->u.tr.start_off * 1000.0f : 0);
            }
            if (at && now >= at) trans_begin(t, at);
        }
    }
    for (int i = 0; i < MAX_OBJS; i++) {
        Obj *t = &g_objs[i];
        if (!t->used || t->type != DT_TRANS || t->u.tr.status != TS_IN_PROGRESS) continue;
        int done = 0;
        if (t->u.tr.end_cond == 0) done = now >= t->u.tr.end_ms;
        else {
            Obj *o = find_t(t->u.tr.end_other, DT_TRANS);
            uint64_t off = (uint64_t)(t->u.tr.end_off > 0 ? t->u.tr.end_off * 1000.0f : 0);
            if (!o) done = 1;
            else if (t->u.tr.end_cond == 1 && o->u.tr.started_once) done = now >= o->u.tr.begin_ms + off;
            else if (t->u.tr.end_cond == 2 && o->u.tr.status == TS_FINISHED) done = now >= o->u.tr.end_ms + off;
        }
        if (!done) continue;
        t->u.tr.end_ms = now;
        t->u.tr.status = TS_FINISHED;
        trans_apply_end(t);
        queue_event(&cb_trans, TE_FINISHED, t->id, TE_FINISHED, VW_OK);
        if (t->u.tr.action == 1) trans_begin(t, now);
        else if (t->u.tr.action == 2) {
            Obj *o = find_t((uint32_t)t->u.tr.action_param, DT_TRANS);
            if (o && o != t) trans_start(o);
        }
    }
}

/* ---- worker thread: timed state and event delivery ---- */
typedef struct { Event ev[64]; int n; } Batch;

static void *deliver(void *arg)
{
    Batch *b = arg;
    for (int i = 0; i < b->n; i++) b->ev[i].fn(b->ev[i].user, b->ev[i].id, b->ev[i].ev, b->ev[i].st);
    return NULL;
}

static void *worker(void *arg)
{
    uintptr_t generation = (uintptr_t)arg;
    for (;;) {
        Batch b;
        b.n = 0;
        LOCK();
        if (!g_thread_run || generation != g_generation) { UNLOCK(); break; }
        trans_tick(now_ms());
        while (g_ev_count > 0 && b.n < 64) {
            b.ev[b.n++] = g_events[g_ev_head];
            g_ev_head = (g_ev_head + 1) % (int)(sizeof g_events / sizeof g_events[0]);
            g_ev_count--;
        }
        UNLOCK();
        /* callbacks run on a short-lived thread: a managed runtime attaches the thread that calls it
         * and, at exit, waits for attached threads that are still alive */
        if (b.n > 0) {
            pthread_t t;
            LOCK();
            int ok = pthread_create(&t, NULL, deliver, &b) == 0;
            if (ok && generation == g_generation) { g_deliver = t; g_delivering = 1; }
            UNLOCK();
            if (ok) pthread_join(t, NULL);
            LOCK();
            if (generation == g_generation) g_delivering = 0;
            UNLOCK();
        }
        usleep(10000);
    }
    return NULL;
}

/* =========================================================================================== */
/* VwApi                                                                                        */

EXPORT VwStatus VwApi_Init(uint32_t uiSdkVersion, VwLibOptions *poLibOptions)
{
    LOCK();
    /* nested inits are counted: each caller's VwApi_Release ends only its own use */
    if (g_init) { g_init++; RET(VW_ALREADY_INITIALIZED); }
    if (uiSdkVersion == 0 || uiSdkVersion > 104) RET(VW_SDK_VERSION_NOT_SUPPORTED);
    CHECKPTR(poLibOptions);
    memset(g_objs, 0, sizeof g_objs);
    g_zcount = 0;
    g_ev_head = g_ev_count = 0;
    g_opts = *poLibOptions;
    setup_devices();
    g_thread_run = 1;
    g_generation++;
    if (pthread_create(&g_thread, NULL, worker, (void *)g_generation) != 0) { g_thread_run = 0; RET(VW_OUT_OF_RESOURCES); }
    g_init = 1;
    RET(VW_OK);
}

EXPORT VwStatus VwApi_Release(void)
{
    ENTER();
    if (--g_init > 0) RET(VW_OK);
    g_init = 0;
    g_thread_run = 0;
    pthread_t t = g_thread;
    /* released from a callback: the worker waits for that callback, so it is left to end alone */
    int from_worker = pthread_equal(t, pthread_self()) || (g_delivering && pthread_equal(g_deliver, pthread_self()));
    UNLOCK();
    if (!from_worker) pthread_join(t, NULL);
    else pthread_detach(t);
    LOCK();
    for (int i = 0; i < MAX_OBJS; i++) if (g_objs[i].used) destroy_obj(&g_objs[i]);
    memset(&cb_trans, 0, sizeof(Callback)); memset(&cb_ipin, 0, sizeof(Callback)); memset(&cb_ipout, 0, sizeof(Callback));
    memset(&cb_enc, 0, sizeof(Callback)); memset(&cb_fo, 0, sizeof(Callback)); memset(&cb_vs, 0, sizeof(Callback));
    memset(&cb_aus, 0, sizeof(Callback));
    g_ev_count = 0;
    g_zcount = 0;
    RET(VW_OK);
}

EXPORT VwStatus VwApi_SetLibOptions(VwLibOptions *poLibOptions, int32_t eFlags)
{
    ENTER();
    CHECKPTR(poLibOptions);
    if (eFlags & ~1) RET(VW_INVALID_PARAM);
    if (eFlags & 1) g_opts.oBkgColor = poLibOptions->oBkgColor;
    RET(VW_OK);
}

EXPORT VwStatus VwApi_GetLibOptions(VwLibOptions *poLibOptions)
{
    ENTER();
    CHECKPTR(poLibOptions);
    *poLibOptions = g_opts;
    RET(VW_OK);
}

/* generic count / id by index */
static VwStatus get_count(int type, uint32_t *count)
{
    ENTER();
    CHECKPTR(count);
    *count = count_t(type);
    RET(VW_OK);
}

static VwStatus get_id(int type, uint32_t index, uint32_t *id)
{
    ENTER();
    CHECKPTR(id);
    Obj *o = nth_t(type, index);
    if (!o) RET(VW_INVALID_INDEX);
    *id = o->id;
    RET(VW_OK);
}

static VwStatus get_parent(int type, uint32_t id, uint32_t *parent)
{
    ENTER();
    CHECKPTR(parent);
    Obj *o = find_t(id, type);
    if (!o) RET(VW_INVALID_ID);
    *parent = o->parent;
    RET(VW_OK);
}

static VwStatus destroy_t(int type, uint32_t id)
{
    ENTER();
    Obj *o = find_t(id, type);
    if (!o) RET(VW_INVALID_ID);
    destroy_obj(o);
    RET(VW_OK);
}

static VwStatus set_callback(Callback *cb, VwEventCallbackFn fn, uint32_t mask, void *user)
{
    ENTER();
    cb->fn = fn;
    cb->mask = fn ? mask : 0;
    cb->user = user;
    RET(VW_OK);
}

/* the board a new encoder, stream or file goes on: 0 means the first board */
static Obj *device_or_first(uint32_t hDevice)
{
    if (hDevice == 0) return nth_t(DT_BOARD, 0) ? nth_t(DT_BOARD, 0) : nth_t(DT_HOST, 0);
    Obj *d = find(hDevice);
    return (d && (d->type == DT_BOARD || d->type == DT_HOST)) ? d : NULL;
}

EXPORT VwStatus VwDevice_GetType(uint32_t hDeviceID, int32_t *peType)
{
    ENTER();
    CHECKPTR(peType);
    Obj *o = find(hDeviceID);
    if (!o) RET(VW_INVALID_ID);
    *peType = o->type == DT_AUDIO_LINK ? 0 : o->type;
    RET(VW_OK);
}

EXPORT VwStatus VwDebugInfo_GetData(int32_t eDebugData, uint32_t *pvIn, uint32_t *pvOut)
{
    ENTER();
    CHECKPTR(pvIn); CHECKPTR(pvOut);
    if (eDebugData < 1 || eDebugData > 5) RET(VW_INVALID_PARAM);
    if (!find_t(*pvIn, DT_VIDEO_STREAM)) RET(VW_INVALID_ID);
    *pvOut = 0; /* the stand-in drops no frames */
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwBoard                                                                                      */

EXPORT VwStatus VwBoard_GetCount(uint32_t *count) { return get_count(DT_BOARD, count); }
EXPORT VwStatus VwBoard_GetID(uint32_t index, uint32_t *id) { return get_id(DT_BOARD, index, id); }

EXPORT VwStatus VwBoard_GetInfo(uint32_t boardID, VwBoardInfo *info)
{
    ENTER();
    CHECKPTR(info);
    Obj *b = find_t(boardID, DT_BOARD);
    if (!b) RET(VW_INVALID_ID);
    memset(info, 0, sizeof(*info));
    copy_str(info->szProductName, sizeof info->szProductName, b->u.board.product);
    copy_str(info->szSerialNumber, sizeof info->szSerialNumber, b->u.board.serial);
    snprintf(info->szPCBNumber, sizeof info->szPCBNumber, "PCB-%04u", b->index + 1);
    copy_str(info->szFirmwareVersion, sizeof info->szFirmwareVersion, "1.0.0 (stand-in)");
    copy_str(info->szHardwareRevision, sizeof info->szHardwareRevision, "A");
    info->uiBoardNumber = b->index;
    RET(VW_OK);
}

EXPORT VwStatus VwBoard_GetTemperature(uint32_t boardID, float *temp)
{
    ENTER();
    CHECKPTR(temp);
    if (!find_t(boardID, DT_BOARD)) RET(VW_INVALID_ID);
    *temp = 45.0f;
    RET(VW_OK);
}

EXPORT VwStatus VwBoard_IsPerfCounterAvailable(uint32_t boardID, int32_t counter, int32_t *available)
{
    ENTER();
    CHECKPTR(available);
    if (!find_t(boardID, DT_BOARD)) RET(VW_INVALID_ID);
    if (counter < 0 || counter > 2) RET(VW_INVALID_PARAM);
    *available = 1;
    RET(VW_OK);
}

EXPORT VwStatus VwBoard_GetPerfCounter(uint32_t boardID, int32_t counter, float *value)
{
    ENTER();
    CHECKPTR(value);
    if (!find_t(boardID, DT_BOARD)) RET(VW_INVALID_ID);
    if (counter == 0) {
        double load[1] = {0};
        long cpus = sysconf(_SC_NPROCESSORS_ONLN);
        if (getloadavg(load, 1) < 1) load[0] = 0;
        *value = (float)(load[0] * 100.0 / (cpus > 0 ? cpus : 1));
        if (*value > 100.0f) *value = 100.0f;
    } else if (counter == 1) {
        struct sysinfo si;
        *value = (sysinfo(&si) == 0 && si.totalram) ? (float)(100.0 * (double)(si.totalram - si.freeram) / (double)si.totalram) : 0.0f;
    } else if (counter == 2) {
        uint32_t n = 0;
        for (int i = 0; i < MAX_OBJS; i++)
            if (g_objs[i].used && g_objs[i].type == DT_H264_ENC && g_objs[i].u.enc.status == ENC_ENCODING) n++;
        *value = n * 25.0f > 100.0f ? 100.0f : n * 25.0f;
    } else RET(VW_INVALID_PARAM);
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwAvOut and VwDisplay                                                                        */

EXPORT VwStatus VwAvOut_GetCount(uint32_t *count) { return get_count(DT_AV_OUT, count); }
EXPORT VwStatus VwAvOut_GetID(uint32_t index, uint32_t *id) { return get_id(DT_AV_OUT, index, id); }

#define OUT_OR_FAIL(o, id) Obj *o = find_t(id, DT_AV_OUT); if (!o) RET(VW_INVALID_ID)

EXPORT VwStatus VwAvOut_GetConnectorIndex(uint32_t id, uint32_t *index)
{
    ENTER(); CHECKPTR(index); OUT_OR_FAIL(o, id);
    *index = o->index;
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_GetConnectorType(uint32_t id, int32_t *type)
{
    ENTER(); CHECKPTR(type); OUT_OR_FAIL(o, id);
    *type = 4; /* HDMI */
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_GetConnectionStatus(uint32_t id, uint32_t *connected)
{
    ENTER(); CHECKPTR(connected); OUT_OR_FAIL(o, id);
    *connected = (uint32_t)o->u.out.connected;
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_SetPosition(uint32_t id, VwPoint *pos)
{
    ENTER(); CHECKPTR(pos); OUT_OR_FAIL(o, id);
    o->u.out.pos = *pos;
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_GetPosition(uint32_t id, VwPoint *pos)
{
    ENTER(); CHECKPTR(pos); OUT_OR_FAIL(o, id);
    *pos = o->u.out.pos;
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_GetActiveVideoParameters(uint32_t id, VwVideoParams *p)
{
    ENTER(); CHECKPTR(p); OUT_OR_FAIL(o, id);
    /* an output switched off (VwAvOut_SetState 0, e.g. outside a smaller output layout) drives no mode */
    if (!o->u.out.connected || !o->u.out.enabled) RET(VW_NO_SIGNAL);
    *p = o->u.out.active;
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_SetActiveVideoParameters(uint32_t id, VwVideoParams *p)
{
    ENTER(); CHECKPTR(p); OUT_OR_FAIL(o, id);
    /* Forced timings (ForceMode) give the mode: the active area, and the refresh from the pixel clock over the totals. */
    if (p->oMode.oResolution.uWidth == 0 && p->oMode.oResolution.uHeight == 0) {
        const VwVideoTimings *t = &p->oTimings;
        p->oMode.oResolution.uWidth = t->uiHActive; p->oMode.oResolution.uHeight = t->uiVActive;
        if (p->oMode.oRefresh.uiNum == 0 || p->oMode.oRefresh.uiDenum == 0) {
            p->oMode.oRefresh.uiNum = t->uiPixelClock_kHz * 1000u;
            p->oMode.oRefresh.uiDenum = (t->uiHActive + t->uiHFPorch + t->uiHSync + t->uiHBPorch) * (t->uiVActive + t->uiVFPorch + t->uiVSync + t->uiVBPorch);
        }
    }
    if (p->oMode.oResolution.uWidth == 0 || p->oMode.oResolution.uHeight == 0 || p->oMode.oResolution.uWidth > 8192 ||
        p->oMode.oResolution.uHeight > 8192 || p->oMode.oRefresh.uiNum == 0 || p->oMode.oRefresh.uiDenum == 0)
        RET(VW_INVALID_PARAM);
    if (p->oMode.eScanOrder < 0 || p->oMode.eScanOrder > 2) RET(VW_INVALID_PARAM);
    o->u.out.active = *p;
    o->u.out.enabled = 1; /* setting a mode drives the output again after VwAvOut_SetState(0) */
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_GetVideoParametersCount(uint32_t id, uint32_t *count)
{
    ENTER(); CHECKPTR(count); OUT_OR_FAIL(o, id);
    *count = o->u.out.connected ? MAX_MODES : 0;
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_EnumVideoParameters(uint32_t id, uint32_t modeIndex, VwVideoParams *p)
{
    ENTER(); CHECKPTR(p); OUT_OR_FAIL(o, id);
    if (!o->u.out.connected || modeIndex >= MAX_MODES) RET(VW_INVALID_INDEX);
    mode_params((int)modeIndex, p);
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_GetOptimalVideoParameters(uint32_t id, VwVideoParams *p)
{
    ENTER(); CHECKPTR(p); OUT_OR_FAIL(o, id);
    if (!o->u.out.connected) RET(VW_NO_SIGNAL);
    mode_params(0, p);
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_GetState(uint32_t id, uint32_t *enabled)
{
    ENTER(); CHECKPTR(enabled); OUT_OR_FAIL(o, id);
    *enabled = (uint32_t)o->u.out.enabled;
    RET(VW_OK);
}

EXPORT VwStatus VwAvOut_SetState(uint32_t id, uint32_t enabled)
{
    ENTER(); OUT_OR_FAIL(o, id);
    if (enabled > 1) RET(VW_INVALID_PARAM);
    o->u.out.enabled = (int)enabled;
    RET(VW_OK);
}

EXPORT VwStatus VwDisplay_GetCount(uint32_t *count) { return get_count(DT_DISPLAY, count); }
EXPORT VwStatus VwDisplay_GetID(uint32_t index, uint32_t *id) { return get_id(DT_DISPLAY, index, id); }

/* the union of the driven outputs of the display's board (or of every board for 0) */
static int outputs_rect(uint32_t board, VwRect *r)
{
    int first = 1;
    memset(r, 0, sizeof(*r));
    for (int i = 0; i < MAX_OBJS; i++) {
        Obj *o = &g_objs[i];
        if (!o->used || o->type != DT_AV_OUT || !o->u.out.enabled || !o->u.out.connected || (board && o->parent != board)) continue;
        int32_t l = (int32_t)o->u.out.pos.uX, t = (int32_t)o->u.out.pos.uY;
        int32_t rr = l + (int32_t)o->u.out.active.oMode.oResolution.uWidth, b = t + (int32_t)o->u.out.active.oMode.oResolution.uHeight;
        if (first) { r->iLeft = l; r->iTop = t; r->iRight = rr; r->iBottom = b; first = 0; continue; }
        if (l < r->iLeft) r->iLeft = l;
        if (t < r->iTop) r->iTop = t;
        if (rr > r->iRight) r->iRight = rr;
        if (b > r->iBottom) r->iBottom = b;
    }
    return !first;
}

EXPORT VwStatus VwDisplay_GetCoordinates(uint32_t id, VwRectF *r)
{
    ENTER(); CHECKPTR(r);
    Obj *d = find_t(id, DT_DISPLAY);
    if (!d) RET(VW_INVALID_ID);
    VwRect rect;
    outputs_rect(d->parent, &rect);
    r->fLeft = (float)rect.iLeft;
    r->fTop = (float)rect.iTop;
    r->fRight = (float)rect.iRight;
    r->fBottom = (float)rect.iBottom;
    RET(VW_OK);
}

EXPORT VwStatus VwDisplay_GetDescription(uint32_t id, char *description, uint32_t length, uint32_t *actual)
{
    ENTER();
    Obj *d = find_t(id, DT_DISPLAY);
    if (!d) RET(VW_INVALID_ID);
    Obj *b = find(d->parent);
    char text[160];
    snprintf(text, sizeof text, "%s display %u", b ? b->u.board.product : "Display", d->index + 1);
    RET(put_str(text, description, length, actual));
}

EXPORT VwStatus VwDisplay_GetRenderingState(uint32_t id, uint32_t *rendering)
{
    ENTER(); CHECKPTR(rendering);
    Obj *d = find_t(id, DT_DISPLAY);
    if (!d) RET(VW_INVALID_ID);
    VwRect rect;
    *rendering = (d->u.disp.rendering && outputs_rect(d->parent, &rect)) ? 1 : 0;
    RET(VW_OK);
}

EXPORT VwStatus VwDisplay_SetRenderingState(uint32_t id, uint32_t rendering)
{
    ENTER();
    Obj *d = find_t(id, DT_DISPLAY);
    if (!d) RET(VW_INVALID_ID);
    if (rendering > 1) RET(VW_INVALID_PARAM);
    d->u.disp.rendering = (int)rendering;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwAvIn, VwVideoStream, VwAudioStream                                                         */

EXPORT VwStatus VwAvIn_GetCount(uint32_t *count) { return get_count(DT_AV_IN, count); }
EXPORT VwStatus VwAvIn_GetID(uint32_t index, uint32_t *id) { return get_id(DT_AV_IN, index, id); }
EXPORT VwStatus VwAvIn_GetParentDevice(uint32_t id, uint32_t *dev) { return get_parent(DT_AV_IN, id, dev); }

#define IN_OR_FAIL(o, id) Obj *o = find_t(id, DT_AV_IN); if (!o) RET(VW_INVALID_ID)

EXPORT VwStatus VwAvIn_GetVideoStream(uint32_t id, uint32_t *stream)
{
    ENTER(); CHECKPTR(stream); IN_OR_FAIL(o, id);
    *stream = o->u.avin.stream;
    RET(VW_OK);
}

EXPORT VwStatus VwAvIn_GetAudioStream(uint32_t id, uint32_t *stream)
{
    ENTER(); CHECKPTR(stream); IN_OR_FAIL(o, id);
    *stream = o->u.avin.audio;
    RET(VW_OK);
}

EXPORT VwStatus VwAvIn_GetConnectorIndex(uint32_t id, uint32_t *index)
{
    ENTER(); CHECKPTR(index); IN_OR_FAIL(o, id);
    *index = o->index;
    RET(VW_OK);
}

EXPORT VwStatus VwAvIn_GetConnectorType(uint32_t id, int32_t *type)
{
    ENTER(); CHECKPTR(type); IN_OR_FAIL(o, id);
    *type = o->u.avin.connector;
    RET(VW_OK);
}

/* 009 declares the description as "ref StringBuilder", which crosses as a pointer to the buffer
 * pointer */
EXPORT VwStatus VwAvIn_GetDescription(uint32_t id, char **description, uint32_t length, uint32_t *actual)
{
    ENTER(); IN_OR_FAIL(o, id);
    char text[64];
    snprintf(text, sizeof text, "Input %u (%s)", o->index + 1, o->u.avin.connector == 6 ? "DisplayPort" : "HDMI");
    RET(put_str(text, description ? *description : NULL, length, actual));
}

EXPORT VwStatus VwVideoStream_GetCount(uint32_t *count) { return get_count(DT_VIDEO_STREAM, count); }
EXPORT VwStatus VwVideoStream_GetID(uint32_t index, uint32_t *id) { return get_id(DT_VIDEO_STREAM, index, id); }
EXPORT VwStatus VwVideoStream_GetParentDevice(uint32_t id, uint32_t *dev) { return get_parent(DT_VIDEO_STREAM, id, dev); }
EXPORT VwStatus VwVideoStream_SetEventCallback(VwEventCallbackFn fn, uint32_t events, void *user) { return set_callback(&cb_vs, fn, events, user); }

#define VS_OR_FAIL(o, id) Obj *o = find_t(id, DT_VIDEO_STREAM); if (!o) RET(VW_INVALID_ID)

EXPORT VwStatus VwVideoStream_GetStatus(uint32_t id, int32_t *status)
{
    ENTER(); CHECKPTR(status); VS_OR_FAIL(o, id);
    *status = o->u.vs.active ? 1 : 0;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_GetVideoMode(uint32_t id, VwVideoMode *mode)
{
    ENTER(); CHECKPTR(mode); VS_OR_FAIL(o, id);
    if (!o->u.vs.active) { memset(mode, 0, sizeof(*mode)); RET(VW_NO_SIGNAL); }
    *mode = o->u.vs.mode;
    RET(VW_OK);
}

/* 009 passes the audio stream ID by value, so nothing can be written back: the call only checks
 * that the ID is this stream's audio stream */
EXPORT VwStatus VwVideoStream_GetAudioStream(uint32_t id, uint32_t hAudioID)
{
    ENTER(); VS_OR_FAIL(o, id);
    RET(o->u.vs.audio == hAudioID ? VW_OK : VW_INVALID_ID);
}

static VwStatus vs_set_float(uint32_t id, int which, float v)
{
    static const float lo[] = {-1.0f, 0.0f, 0.0f, -180.0f, 0.0f}, hi[] = {1.0f, 2.0f, 2.0f, 180.0f, 10.0f};
    ENTER(); VS_OR_FAIL(o, id);
    if (!(v >= lo[which] && v <= hi[which])) RET(VW_OUT_OF_RANGE);
    float *f[] = {&o->u.vs.brightness, &o->u.vs.contrast, &o->u.vs.saturation, &o->u.vs.hue, &o->u.vs.delay};
    *f[which] = v;
    RET(VW_OK);
}

static VwStatus vs_get_float(uint32_t id, int which, float *v)
{
    ENTER(); CHECKPTR(v); VS_OR_FAIL(o, id);
    float f[] = {o->u.vs.brightness, o->u.vs.contrast, o->u.vs.saturation, o->u.vs.hue, o->u.vs.delay};
    *v = f[which];
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_SetBrightness(uint32_t id, float v) { return vs_set_float(id, 0, v); }
EXPORT VwStatus VwVideoStream_GetBrightness(uint32_t id, float *v) { return vs_get_float(id, 0, v); }
EXPORT VwStatus VwVideoStream_SetContrast(uint32_t id, float v) { return vs_set_float(id, 1, v); }
EXPORT VwStatus VwVideoStream_GetContrast(uint32_t id, float *v) { return vs_get_float(id, 1, v); }
EXPORT VwStatus VwVideoStream_SetSaturation(uint32_t id, float v) { return vs_set_float(id, 2, v); }
EXPORT VwStatus VwVideoStream_GetSaturation(uint32_t id, float *v) { return vs_get_float(id, 2, v); }
EXPORT VwStatus VwVideoStream_SetHue(uint32_t id, float v) { return vs_set_float(id, 3, v); }
EXPORT VwStatus VwVideoStream_GetHue(uint32_t id, float *v) { return vs_get_float(id, 3, v); }
EXPORT VwStatus VwVideoStream_SetDelay(uint32_t id, float v) { return vs_set_float(id, 4, v); }
EXPORT VwStatus VwVideoStream_GetDelay(uint32_t id, float *v) { return vs_get_float(id, 4, v); }

EXPORT VwStatus VwVideoStream_SetDeinterlacing(uint32_t id, int32_t mode)
{
    ENTER(); VS_OR_FAIL(o, id);
    if (mode < 0 || mode > 5) RET(VW_INVALID_PARAM);
    o->u.vs.deinterlacing = mode;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_GetDeinterlacing(uint32_t id, int32_t *mode)
{
    ENTER(); CHECKPTR(mode); VS_OR_FAIL(o, id);
    *mode = o->u.vs.deinterlacing;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_SetFrameDecimation(uint32_t id, uint32_t num, uint32_t den)
{
    ENTER(); VS_OR_FAIL(o, id);
    if (num == 0 || den == 0 || num > den) RET(VW_INVALID_PARAM);
    o->u.vs.decim_num = num; o->u.vs.decim_den = den;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_GetFrameDecimation(uint32_t id, uint32_t *num, uint32_t *den)
{
    ENTER(); CHECKPTR(num); CHECKPTR(den); VS_OR_FAIL(o, id);
    *num = o->u.vs.decim_num; *den = o->u.vs.decim_den;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_SetColorDecimation(uint32_t id, int32_t enable)
{
    ENTER(); VS_OR_FAIL(o, id);
    o->u.vs.color_decim = enable != 0;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_GetColorDecimation(uint32_t id, int32_t *enable)
{
    ENTER(); CHECKPTR(enable); VS_OR_FAIL(o, id);
    *enable = o->u.vs.color_decim;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_SetPrescaling(uint32_t id, int32_t enable, uint32_t w, uint32_t h)
{
    ENTER(); VS_OR_FAIL(o, id);
    if (enable && (w < 16 || h < 16 || w > 8192 || h > 8192)) RET(VW_OUT_OF_RANGE);
    o->u.vs.prescale = enable != 0;
    o->u.vs.pre_w = enable ? w : 0;
    o->u.vs.pre_h = enable ? h : 0;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_GetPrescaling(uint32_t id, int32_t *enable, uint32_t *w, uint32_t *h)
{
    ENTER(); CHECKPTR(enable); CHECKPTR(w); CHECKPTR(h); VS_OR_FAIL(o, id);
    *enable = o->u.vs.prescale; *w = o->u.vs.pre_w; *h = o->u.vs.pre_h;
    RET(VW_OK);
}

static int region_ok(int mode, const VwRectF *r)
{
    if (mode < 0 || mode > 2) return 0;
    if (mode == 0) return 1;
    if (r->fLeft < 0 || r->fTop < 0 || r->fRight < 0 || r->fBottom < 0) return 0;
    return mode != 2 || (r->fLeft <= 1.0f && r->fTop <= 1.0f && r->fRight <= 1.0f && r->fBottom <= 1.0f);
}

EXPORT VwStatus VwVideoStream_SetSrcRegion(uint32_t id, int32_t mode, VwRectF *r)
{
    ENTER(); CHECKPTR(r); VS_OR_FAIL(o, id);
    if (!region_ok(mode, r)) RET(VW_INVALID_PARAM);
    o->u.vs.region_mode = mode; o->u.vs.region = *r;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_GetSrcRegion(uint32_t id, int32_t *mode, VwRectF *r)
{
    ENTER(); CHECKPTR(mode); CHECKPTR(r); VS_OR_FAIL(o, id);
    *mode = o->u.vs.region_mode; *r = o->u.vs.region;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_SetRotation(uint32_t id, uint32_t rotation)
{
    ENTER(); VS_OR_FAIL(o, id);
    if (rotation > 3) RET(VW_INVALID_PARAM);
    o->u.vs.rotation = (int)rotation;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_GetRotation(uint32_t id, uint32_t *rotation)
{
    ENTER(); CHECKPTR(rotation); VS_OR_FAIL(o, id);
    *rotation = (uint32_t)o->u.vs.rotation;
    RET(VW_OK);
}

/* frames a stream has delivered since its signal came up, at its refresh rate and decimation */
static uint32_t vs_frames(const Obj *o)
{
    if (!o->u.vs.active) return 0;
    uint64_t ms = now_ms() - o->u.vs.active_since;
    return (uint32_t)(ms * o->u.vs.mode.uiRefresh * o->u.vs.decim_num / (1000u * o->u.vs.decim_den));
}

EXPORT VwStatus VwVideoStream_GetCapturedFrameCount(uint32_t id, uint32_t *count)
{
    ENTER(); CHECKPTR(count); VS_OR_FAIL(o, id);
    *count = vs_frames(o);
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_GetFrameCount(uint32_t id, uint32_t *transferred, uint32_t *dropped)
{
    ENTER(); CHECKPTR(transferred); CHECKPTR(dropped); VS_OR_FAIL(o, id);
    *transferred = vs_frames(o);
    *dropped = 0;
    RET(VW_OK);
}

EXPORT VwStatus VwVideoStream_GetNativePixelFormat(uint32_t id, int32_t *fmt)
{
    ENTER(); CHECKPTR(fmt); VS_OR_FAIL(o, id);
    if (!o->u.vs.active) RET(VW_NO_SIGNAL);
    *fmt = o->u.vs.pixfmt;
    RET(VW_OK);
}

EXPORT VwStatus VwAudioStream_GetCount(uint32_t *count) { return get_count(DT_AUDIO_STREAM, count); }
EXPORT VwStatus VwAudioStream_GetID(uint32_t index, uint32_t *id) { return get_id(DT_AUDIO_STREAM, index, id); }
EXPORT VwStatus VwAudioStream_GetParentDevice(uint32_t id, uint32_t *dev) { return get_parent(DT_AUDIO_STREAM, id, dev); }
EXPORT VwStatus VwAudioStream_SetEventCallback(VwEventCallbackFn fn, uint32_t events, void *user) { return set_callback(&cb_aus, fn, events, user); }

EXPORT VwStatus VwAudioStream_GetStatus(uint32_t id, int32_t *status)
{
    ENTER(); CHECKPTR(status);
    Obj *a = find_t(id, DT_AUDIO_STREAM);
    if (!a) RET(VW_INVALID_ID);
    Obj *v = find_t(a->u.aus.video, DT_VIDEO_STREAM);
    *status = (v && v->u.vs.active) ? 1 : 0;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwAudioLink                                                                                  */

EXPORT VwStatus VwAudioLink_Create(uint32_t *id)
{
    ENTER(); CHECKPTR(id);
    Obj *a = alloc_obj(DT_AUDIO_LINK, 0);
    if (!a) RET(VW_OUT_OF_RESOURCES);
    a->u.al.volume = 1.0f;
    *id = a->id;
    RET(VW_OK);
}

EXPORT VwStatus VwAudioLink_Destroy(uint32_t id) { return destroy_t(DT_AUDIO_LINK, id); }
EXPORT VwStatus VwAudioLink_GetCount(uint32_t *count) { return get_count(DT_AUDIO_LINK, count); }
EXPORT VwStatus VwAudioLink_GetID(uint32_t index, uint32_t *id) { return get_id(DT_AUDIO_LINK, index, id); }

EXPORT VwStatus VwAudioLink_SetSource(uint32_t id, uint32_t source)
{
    ENTER();
    Obj *a = find_t(id, DT_AUDIO_LINK);
    if (!a) RET(VW_INVALID_ID);
    if (source) {
        Obj *s = find(source);
        if (!s) RET(VW_INVALID_ID);
        if (s->type != DT_AUDIO_STREAM) RET(VW_INVALID_SOURCE);
    }
    a->u.al.source = source;
    RET(VW_OK);
}

EXPORT VwStatus VwAudioLink_GetSource(uint32_t id, uint32_t *source)
{
    ENTER(); CHECKPTR(source);
    Obj *a = find_t(id, DT_AUDIO_LINK);
    if (!a) RET(VW_INVALID_ID);
    *source = a->u.al.source;
    RET(VW_OK);
}

EXPORT VwStatus VwAudioLink_SetVolume(uint32_t id, float volume)
{
    ENTER();
    Obj *a = find_t(id, DT_AUDIO_LINK);
    if (!a) RET(VW_INVALID_ID);
    if (!(volume >= 0.0f && volume <= 1.0f)) RET(VW_OUT_OF_RANGE);
    a->u.al.volume = volume;
    RET(VW_OK);
}

EXPORT VwStatus VwAudioLink_GetVolume(uint32_t id, float *volume)
{
    ENTER(); CHECKPTR(volume);
    Obj *a = find_t(id, DT_AUDIO_LINK);
    if (!a) RET(VW_INVALID_ID);
    *volume = a->u.al.volume;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwWindow                                                                                     */

#define WIN_OR_FAIL(w, id) Obj *w = find_t(id, DT_WINDOW); if (!w) RET(VW_INVALID_ID)

EXPORT VwStatus VwWindow_Create(uint32_t *id)
{
    ENTER(); CHECKPTR(id);
    Obj *w = new_window(0);
    if (!w) RET(VW_OUT_OF_RESOURCES);
    *id = w->id;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_CreateSub(uint32_t *id, uint32_t parent)
{
    ENTER(); CHECKPTR(id);
    if (!find_t(parent, DT_WINDOW)) RET(VW_INVALID_ID);
    Obj *w = new_window(parent);
    if (!w) RET(VW_OUT_OF_RESOURCES);
    *id = w->id;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_CreateFromNativeHandle(uint32_t *id, void *handle, int32_t flags)
{
    ENTER(); CHECKPTR(id); CHECKPTR(handle);
    if (flags & ~7) RET(VW_INVALID_PARAM);   /* ALPHA_CHANNEL, MANUAL_RES_CTRL, VISIBLE (009's VwWindowCreateNativeFlag) */
    Obj *w = new_window(0);
    if (!w) RET(VW_OUT_OF_RESOURCES);
    w->u.win.native = handle;
    w->u.win.native_flags = flags;
    *id = w->id;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_Destroy(uint32_t id) { return destroy_t(DT_WINDOW, id); }
EXPORT VwStatus VwWindow_GetCount(uint32_t *count) { return get_count(DT_WINDOW, count); }
EXPORT VwStatus VwWindow_GetID(uint32_t index, uint32_t *id) { return get_id(DT_WINDOW, index, id); }

EXPORT VwStatus VwWindow_SetSource(uint32_t id, uint32_t source)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (source) {
        Obj *s = find(source);
        if (!s) RET(VW_INVALID_ID);
        if (!is_video_source(s) || s->id == id) RET(VW_INVALID_SOURCE);
    }
    w->u.win.source = source;
    w->u.win.source_since = now_ms();
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_GetSource(uint32_t id, uint32_t *source)
{
    ENTER(); CHECKPTR(source); WIN_OR_FAIL(w, id);
    *source = w->u.win.source;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetAltSource(uint32_t id, uint32_t source, VwColor32 bkg)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (source) {
        Obj *s = find(source);
        if (!s) RET(VW_INVALID_ID);
        if (!is_video_source(s) || s->id == id) RET(VW_INVALID_SOURCE);
    }
    w->u.win.alt_source = source;
    w->u.win.alt_bkg = bkg;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetPosition(uint32_t id, VwPointF *pos)
{
    ENTER(); CHECKPTR(pos); WIN_OR_FAIL(w, id);
    w->u.win.pos = *pos;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetDimension(uint32_t id, VwSizeF *dim)
{
    ENTER(); CHECKPTR(dim); WIN_OR_FAIL(w, id);
    if (!(dim->fWidth >= 0.0f && dim->fHeight >= 0.0f)) RET(VW_INVALID_PARAM);
    w->u.win.dim = *dim;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_GetDimension(uint32_t id, VwSizeF *dim)
{
    ENTER(); CHECKPTR(dim); WIN_OR_FAIL(w, id);
    *dim = w->u.win.dim;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetNativeRes(uint32_t id, VwSize *res)
{
    ENTER(); CHECKPTR(res); WIN_OR_FAIL(w, id);
    if (!w->u.win.native) RET(VW_NOT_AVAILABLE);
    if (!(w->u.win.native_flags & 2)) RET(VW_INCOMPATIBLE_PARAM); /* needs MANUAL_RES_CTRL */
    if (res->uWidth == 0 || res->uHeight == 0) RET(VW_INVALID_PARAM);
    w->u.win.native_res = *res;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_GetNativeRes(uint32_t id, VwSize *res)
{
    ENTER(); CHECKPTR(res); WIN_OR_FAIL(w, id);
    if (!w->u.win.native) RET(VW_NOT_AVAILABLE);
    if (w->u.win.native_res.uWidth) *res = w->u.win.native_res;
    else { res->uWidth = (uint32_t)w->u.win.dim.fWidth; res->uHeight = (uint32_t)w->u.win.dim.fHeight; }
    RET(VW_OK);
}

static VwStatus win_set_float(uint32_t id, int which, float v)
{
    static const float lo[] = {-1.0f, 0.0f, -180.0f, 0.0f, 0.0f}, hi[] = {1.0f, 2.0f, 180.0f, 2.0f, 1.0f};
    ENTER(); WIN_OR_FAIL(w, id);
    if (!(v >= lo[which] && v <= hi[which])) RET(VW_OUT_OF_RANGE);
    float *f[] = {&w->u.win.brightness, &w->u.win.saturation, &w->u.win.hue, &w->u.win.contrast, &w->u.win.alpha};
    *f[which] = v;
    RET(VW_OK);
}

static VwStatus win_get_float(uint32_t id, int which, float *v)
{
    ENTER(); CHECKPTR(v); WIN_OR_FAIL(w, id);
    float f[] = {w->u.win.brightness, w->u.win.saturation, w->u.win.hue, w->u.win.contrast, w->u.win.alpha};
    *v = f[which];
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetBrightness(uint32_t id, float v) { return win_set_float(id, 0, v); }
EXPORT VwStatus VwWindow_GetBrightness(uint32_t id, float *v) { return win_get_float(id, 0, v); }
EXPORT VwStatus VwWindow_SetSaturation(uint32_t id, float v) { return win_set_float(id, 1, v); }
EXPORT VwStatus VwWindow_GetSaturation(uint32_t id, float *v) { return win_get_float(id, 1, v); }
EXPORT VwStatus VwWindow_SetHue(uint32_t id, float v) { return win_set_float(id, 2, v); }
EXPORT VwStatus VwWindow_GetHue(uint32_t id, float *v) { return win_get_float(id, 2, v); }
EXPORT VwStatus VwWindow_SetContrast(uint32_t id, float v) { return win_set_float(id, 3, v); }
EXPORT VwStatus VwWindow_GetContrast(uint32_t id, float *v) { return win_get_float(id, 3, v); }
EXPORT VwStatus VwWindow_SetAlpha(uint32_t id, float v) { return win_set_float(id, 4, v); }

EXPORT VwStatus VwWindow_SetBkgColor(uint32_t id, VwColor32 color)
{
    ENTER(); WIN_OR_FAIL(w, id);
    w->u.win.bkg = color;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetFiltering(uint32_t id, int32_t filtering)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (filtering < 0 || filtering > 2) RET(VW_INVALID_PARAM);
    w->u.win.filtering = filtering;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetBlending(uint32_t id, int32_t blending)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (!(blending == 0 || blending == 1 || blending == 2 || blending == 8 || blending == 0xa || blending == 0x10 || blending == 0x12))
        RET(VW_INVALID_PARAM);
    w->u.win.blending = blending;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetSrcRegion(uint32_t id, int32_t mode, VwRectF *r)
{
    ENTER(); CHECKPTR(r); WIN_OR_FAIL(w, id);
    if (!region_ok(mode, r)) RET(VW_INVALID_PARAM);
    w->u.win.region_mode = mode;
    w->u.win.region = *r;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetZOrder(uint32_t id, int32_t relation, uint32_t other)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (relation < 0 || relation > 3) RET(VW_INVALID_PARAM);
    int oi = 0;
    if (relation <= 1) {
        if (!find_t(other, DT_WINDOW)) RET(VW_INVALID_ID);
        if (other == id) RET(VW_INVALID_PARAM);
    }
    z_remove(id);
    if (relation <= 1) oi = z_index(other);
    z_insert(id, relation == 0 ? oi + 1 : relation == 1 ? oi : relation == 2 ? g_zcount : 0);
    z_normalize();
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_GetZOrder(uint32_t id, uint32_t *z)
{
    ENTER(); CHECKPTR(z); WIN_OR_FAIL(w, id);
    *z = (uint32_t)z_index(id);
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetZOrderAttribute(uint32_t id, uint32_t attr)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (attr > 1) RET(VW_INVALID_PARAM);
    w->u.win.zattr = (int)attr;
    z_normalize();
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_GetZOrderAttribute(uint32_t id, uint32_t *attr)
{
    ENTER(); CHECKPTR(attr); WIN_OR_FAIL(w, id);
    *attr = (uint32_t)w->u.win.zattr;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetBorderColor(uint32_t id, VwColor32 color)
{
    ENTER(); WIN_OR_FAIL(w, id);
    w->u.win.border_color = color;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetBorderSize(uint32_t id, VwRectF *size)
{
    ENTER(); CHECKPTR(size); WIN_OR_FAIL(w, id);
    if (size->fLeft < 0 || size->fTop < 0 || size->fRight < 0 || size->fBottom < 0) RET(VW_INVALID_PARAM);
    w->u.win.border_size = *size;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetBorderStyle(uint32_t id, int32_t style)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (style < 0 || style > 2) RET(VW_INVALID_PARAM);
    w->u.win.border_style = style;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetColorKey(uint32_t id, int32_t key, VwColor32 color)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (key < 0 || key > 2) RET(VW_INVALID_PARAM);
    w->u.win.color_key[key] = color;
    RET(VW_OK);
}

/* 009 declares the window ID of this getter by ref, so it arrives as a pointer */
EXPORT VwStatus VwWindow_GetColorKey(uint32_t *pid, int32_t key, VwColor32 *color)
{
    ENTER(); CHECKPTR(pid); CHECKPTR(color); WIN_OR_FAIL(w, *pid);
    if (key < 0 || key > 2) RET(VW_INVALID_PARAM);
    *color = w->u.win.color_key[key];
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetScaling(uint32_t id, int32_t scaling)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (scaling < 0 || scaling > 2) RET(VW_INVALID_PARAM);
    w->u.win.scaling = scaling;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_GetScaling(uint32_t id, int32_t *scaling)
{
    ENTER(); CHECKPTR(scaling); WIN_OR_FAIL(w, id);
    *scaling = w->u.win.scaling;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetRotAngle(uint32_t id, float angle)
{
    ENTER(); WIN_OR_FAIL(w, id);
    if (!(angle >= -360.0f && angle <= 360.0f)) RET(VW_OUT_OF_RANGE);
    w->u.win.rot_angle = angle;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_GetRotAngle(uint32_t id, float *angle)
{
    ENTER(); CHECKPTR(angle); WIN_OR_FAIL(w, id);
    *angle = w->u.win.rot_angle;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_SetRotCenter(uint32_t id, VwPointF *c)
{
    ENTER(); CHECKPTR(c); WIN_OR_FAIL(w, id);
    w->u.win.rot_center = *c;
    RET(VW_OK);
}

EXPORT VwStatus VwWindow_GetRotCenter(uint32_t id, VwPointF *c)
{
    ENTER(); CHECKPTR(c); WIN_OR_FAIL(w, id);
    *c = w->u.win.rot_center;
    RET(VW_OK);
}

/* frames rendered since the window got its source, at the refresh rate of the first output */
EXPORT VwStatus VwWindow_GetRenderedFrameCount(uint32_t id, uint32_t *count)
{
    ENTER(); CHECKPTR(count); WIN_OR_FAIL(w, id);
    Obj *o = nth_t(DT_AV_OUT, 0);
    uint64_t hz = o ? o->u.out.active.oMode.oRefresh.uiNum / (o->u.out.active.oMode.oRefresh.uiDenum ? o->u.out.active.oMode.oRefresh.uiDenum : 1) : 60;
    *count = w->u.win.source ? (uint32_t)((now_ms() - w->u.win.source_since) * hz / 1000u) : 0;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwImage and VwPreview                                                                        */

/* bytes per pixel of the packed formats, 0 for planar ones, -1 for unknown */
static int pixel_bytes(int32_t fmt)
{
    if (fmt == 1 || fmt == 2 || fmt == 5 || fmt == 6 || (fmt >= 10 && fmt <= 15) || (fmt >= 26 && fmt <= 41)) return 4;
    if (fmt == 3 || fmt == 4) return 2;
    if ((fmt >= 7 && fmt <= 9) || (fmt >= 16 && fmt <= 25) || (fmt >= 42 && fmt <= 65)) return 0;
    return -1;
}

static VwStatus check_fmt(const VwImageBufFmt *f)
{
    int bpp = pixel_bytes(f->ePixelFormat);
    if (bpp < 0) return VW_INVALID_BUFFER_FORMAT;
    if (f->uiWidth == 0 || f->uiHeight == 0 || f->uiWidth > 16384 || f->uiHeight > 16384) return VW_INVALID_PARAM;
    if (f->uiPitchBytes < f->uiWidth * (uint32_t)(bpp ? bpp : 1)) return VW_INVALID_BUFFER_FORMAT;
    return VW_OK;
}

EXPORT VwStatus VwImage_Create(uint32_t *id, VwImageBufFmt *fmt, const void *data)
{
    ENTER(); CHECKPTR(id); CHECKPTR(fmt);
    VwStatus s = check_fmt(fmt);
    if (s != VW_OK) RET(s);
    Obj *img = alloc_obj(DT_IMAGE, 0);
    if (!img) RET(VW_OUT_OF_RESOURCES);
    img->u.img.fmt = *fmt;
    memset(img->u.img.fmt.auiExtraPlaneOffset, 0, 4 * sizeof(uint32_t)); /* only the first plane is kept */
    img->u.img.size = (size_t)fmt->uiPitchBytes * fmt->uiHeight; /* the first plane */
    img->u.img.data = calloc(1, img->u.img.size);
    if (!img->u.img.data) { img->used = 0; RET(VW_OUT_OF_MEMORY); }
    if (data) memcpy(img->u.img.data, data, img->u.img.size);
    *id = img->id;
    RET(VW_OK);
}

EXPORT VwStatus VwImage_Destroy(uint32_t id) { return destroy_t(DT_IMAGE, id); }

EXPORT VwStatus VwImage_Update(uint32_t id, const void *data, const VwRect *dirty, uint32_t dirtyCount)
{
    ENTER(); CHECKPTR(data);
    Obj *img = find_t(id, DT_IMAGE);
    if (!img) RET(VW_INVALID_ID);
    if (dirtyCount && !dirty) RET(VW_INVALID_PARAM);
    int bpp = pixel_bytes(img->u.img.fmt.ePixelFormat);
    uint32_t pitch = img->u.img.fmt.uiPitchBytes, w = img->u.img.fmt.uiWidth, h = img->u.img.fmt.uiHeight;
    if (!dirtyCount || !bpp) { memcpy(img->u.img.data, data, img->u.img.size); RET(VW_OK); }
    for (uint32_t i = 0; i < dirtyCount; i++) {
        const VwRect *r = &dirty[i];
        if (r->iLeft < 0 || r->iTop < 0 || r->iRight > (int32_t)w || r->iBottom > (int32_t)h || r->iLeft > r->iRight || r->iTop > r->iBottom)
            RET(VW_OUT_OF_RANGE);
    }
    for (uint32_t i = 0; i < dirtyCount; i++) {
        const VwRect *r = &dirty[i];
        for (int32_t y = r->iTop; y < r->iBottom; y++) {
            size_t off = (size_t)y * pitch + (size_t)r->iLeft * (size_t)bpp;
            memcpy(img->u.img.data + off, (const uint8_t *)data + off, (size_t)(r->iRight - r->iLeft) * (size_t)bpp);
        }
    }
    RET(VW_OK);
}

EXPORT VwStatus VwPreview_Create(uint32_t *id, VwImageBufFmt *fmt)
{
    ENTER(); CHECKPTR(id); CHECKPTR(fmt);
    VwStatus s = check_fmt(fmt);
    if (s != VW_OK) RET(s);
    if (!pixel_bytes(fmt->ePixelFormat)) RET(VW_INVALID_BUFFER_FORMAT);
    Obj *p = alloc_obj(DT_PREVIEW, 0);
    if (!p) RET(VW_OUT_OF_RESOURCES);
    p->u.pv.fmt = *fmt;
    *id = p->id;
    RET(VW_OK);
}

EXPORT VwStatus VwPreview_Destroy(uint32_t id) { return destroy_t(DT_PREVIEW, id); }

EXPORT VwStatus VwPreview_SetSource(uint32_t id, uint32_t source)
{
    ENTER();
    Obj *p = find_t(id, DT_PREVIEW);
    if (!p) RET(VW_INVALID_ID);
    if (source) {
        Obj *s = find(source);
        if (!s) RET(VW_INVALID_ID);
        if (!is_video_source(s)) RET(VW_INVALID_SOURCE);
    }
    p->u.pv.source = source;
    RET(VW_OK);
}

/* a frame of the source: an image of the same size and format is copied, anything else is black */
EXPORT VwStatus VwPreview_GetFrame(uint32_t id, void *dest, int32_t flags)
{
    ENTER(); CHECKPTR(dest);
    Obj *p = find_t(id, DT_PREVIEW);
    if (!p) RET(VW_INVALID_ID);
    if (flags < 0 || flags > 1) RET(VW_INVALID_PARAM);
    Obj *s = find(p->u.pv.source);
    if (!s) RET(VW_SOURCE_NOT_STARTED);
    size_t size = (size_t)p->u.pv.fmt.uiPitchBytes * p->u.pv.fmt.uiHeight;
    if (s->type == DT_IMAGE && s->u.img.fmt.uiWidth == p->u.pv.fmt.uiWidth && s->u.img.fmt.uiHeight == p->u.pv.fmt.uiHeight &&
        s->u.img.fmt.ePixelFormat == p->u.pv.fmt.ePixelFormat && s->u.img.fmt.uiPitchBytes == p->u.pv.fmt.uiPitchBytes)
        memcpy(dest, s->u.img.data, size);
    else if (s->type == DT_VIDEO_STREAM && !s->u.vs.active) RET(VW_NO_SIGNAL);
    else memset(dest, 0, size);
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwTrans                                                                                      */

#define TR_OR_FAIL(t, id) Obj *t = find_t(id, DT_TRANS); if (!t) RET(VW_INVALID_ID)

EXPORT VwStatus VwTrans_Create(uint32_t *id)
{
    ENTER(); CHECKPTR(id);
    Obj *t = alloc_obj(DT_TRANS, 0);
    if (!t) RET(VW_OUT_OF_RESOURCES);
    t->u.tr.status = TS_NOT_STARTED;
    *id = t->id;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_Destroy(uint32_t id) { return destroy_t(DT_TRANS, id); }
EXPORT VwStatus VwTrans_GetCount(uint32_t *count) { return get_count(DT_TRANS, count); }
EXPORT VwStatus VwTrans_GetID(uint32_t index, uint32_t *id) { return get_id(DT_TRANS, index, id); }
EXPORT VwStatus VwTrans_SetEventCallback(VwEventCallbackFn fn, uint32_t events, void *user) { return set_callback(&cb_trans, fn, events, user); }

EXPORT VwStatus VwTrans_SetWindow(uint32_t id, uint32_t window)
{
    ENTER(); TR_OR_FAIL(t, id);
    if (window && !find_t(window, DT_WINDOW)) RET(VW_INVALID_ID);
    if (t->u.tr.status == TS_IN_PROGRESS || t->u.tr.status == TS_PAUSED) RET(VW_TRANS_IN_PROGRESS);
    t->u.tr.window = window;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_GetWindow(uint32_t id, uint32_t *window)
{
    ENTER(); CHECKPTR(window); TR_OR_FAIL(t, id);
    *window = t->u.tr.window;
    RET(VW_OK);
}

static VwStatus trans_set_cond(uint32_t id, int end, int32_t cond, uint32_t other, float offset)
{
    ENTER(); TR_OR_FAIL(t, id);
    if (cond < 0 || cond > 2 || !(offset >= 0.0f || cond == 0)) RET(VW_INVALID_PARAM);
    if (cond != 0) {
        if (!find_t(other, DT_TRANS)) RET(VW_INVALID_ID);
        /* a chain of start conditions that comes back to this transition never starts */
        for (uint32_t o = other; o && !end; ) {
            if (o == id) RET(VW_TRANS_CIRCULAR_CONDITION);
            Obj *x = find_t(o, DT_TRANS);
            o = (x && x->u.tr.start_cond != 0) ? x->u.tr.start_other : 0;
        }
        if (end && other == id) RET(VW_TRANS_CIRCULAR_CONDITION);
    }
    if (end) { t->u.tr.end_cond = cond; t->u.tr.end_other = cond ? other : 0; t->u.tr.end_off = offset; }
    else { t->u.tr.start_cond = cond; t->u.tr.start_other = cond ? other : 0; t->u.tr.start_off = offset; }
    RET(VW_OK);
}

static VwStatus trans_get_cond(uint32_t id, int end, int32_t *cond, uint32_t *other, float *offset)
{
    ENTER(); CHECKPTR(cond); CHECKPTR(other); CHECKPTR(offset); TR_OR_FAIL(t, id);
    *cond = end ? t->u.tr.end_cond : t->u.tr.start_cond;
    *other = end ? t->u.tr.end_other : t->u.tr.start_other;
    *offset = end ? t->u.tr.end_off : t->u.tr.start_off;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_SetStart(uint32_t id, int32_t c, uint32_t o, float off) { return trans_set_cond(id, 0, c, o, off); }
EXPORT VwStatus VwTrans_GetStart(uint32_t id, int32_t *c, uint32_t *o, float *off) { return trans_get_cond(id, 0, c, o, off); }
EXPORT VwStatus VwTrans_SetEnd(uint32_t id, int32_t c, uint32_t o, float off) { return trans_set_cond(id, 1, c, o, off); }
EXPORT VwStatus VwTrans_GetEnd(uint32_t id, int32_t *c, uint32_t *o, float *off) { return trans_get_cond(id, 1, c, o, off); }

EXPORT VwStatus VwTrans_SetDuration(uint32_t id, float duration)
{
    ENTER(); TR_OR_FAIL(t, id);
    if (!(duration >= 0.0f && duration <= 86400.0f)) RET(VW_OUT_OF_RANGE);
    t->u.tr.duration = duration;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_Start(uint32_t id)
{
    ENTER(); TR_OR_FAIL(t, id);
    RET(trans_start(t));
}

EXPORT VwStatus VwTrans_Stop(uint32_t id)
{
    ENTER(); TR_OR_FAIL(t, id);
    if (t->u.tr.status != TS_IN_PROGRESS && t->u.tr.status != TS_PENDING && t->u.tr.status != TS_PAUSED)
        RET(VW_TRANS_NOT_IN_PROGRESS);
    t->u.tr.status = TS_INTERRUPTED;
    queue_event(&cb_trans, TE_INTERRUPTED, t->id, TE_INTERRUPTED, VW_OK);
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_Pause(uint32_t id)
{
    ENTER(); TR_OR_FAIL(t, id);
    if (t->u.tr.status != TS_IN_PROGRESS) RET(VW_TRANS_NOT_IN_PROGRESS);
    t->u.tr.status = TS_PAUSED;
    t->u.tr.paused_ms = now_ms();
    queue_event(&cb_trans, TE_PAUSED, t->id, TE_PAUSED, VW_OK);
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_Resume(uint32_t id)
{
    ENTER(); TR_OR_FAIL(t, id);
    if (t->u.tr.status != TS_PAUSED) RET(VW_TRANS_NOT_PAUSED);
    t->u.tr.end_ms += now_ms() - t->u.tr.paused_ms;
    t->u.tr.status = TS_IN_PROGRESS;
    queue_event(&cb_trans, TE_RESUMED, t->id, TE_RESUMED, VW_OK);
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_GetStatus(uint32_t id, int32_t *status)
{
    ENTER(); CHECKPTR(status); TR_OR_FAIL(t, id);
    *status = t->u.tr.status;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_GetEffectValueType(int32_t effect, int32_t *type)
{
    ENTER(); CHECKPTR(type);
    if (effect <= 0 || effect >= MAX_EFFECTS || effect_type(effect) == VT_INVALID) RET(VW_INVALID_PARAM);
    *type = effect_type(effect);
    RET(VW_OK);
}

#define EFFECT_OR_FAIL(e, vt) do { if ((e) <= 0 || (e) >= MAX_EFFECTS || effect_type(e) == VT_INVALID) RET(VW_INVALID_PARAM); \
    if (effect_type(e) != (vt)) RET(VW_BAD_TRANS_EFFECT_VALUE_TYPE); } while (0)

EXPORT VwStatus VwTrans_SetEffectState(uint32_t id, int32_t effect, uint32_t enable)
{
    ENTER(); TR_OR_FAIL(t, id);
    if (effect <= 0 || effect >= MAX_EFFECTS || effect_type(effect) == VT_INVALID) RET(VW_INVALID_PARAM);
    t->u.tr.enabled[effect] = enable != 0;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_GetEffectState(uint32_t id, int32_t effect, uint32_t *enable)
{
    ENTER(); CHECKPTR(enable); TR_OR_FAIL(t, id);
    if (effect <= 0 || effect >= MAX_EFFECTS || effect_type(effect) == VT_INVALID) RET(VW_INVALID_PARAM);
    *enable = (uint32_t)t->u.tr.enabled[effect];
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_SetEffectValueUint(uint32_t id, int32_t e, uint32_t start, uint32_t end)
{
    ENTER(); TR_OR_FAIL(t, id); EFFECT_OR_FAIL(e, VT_UINT32);
    t->u.tr.u_start[e] = start; t->u.tr.u_end[e] = end;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_GetEffectValueUint(uint32_t id, int32_t e, uint32_t *start, uint32_t *end)
{
    ENTER(); CHECKPTR(start); CHECKPTR(end); TR_OR_FAIL(t, id); EFFECT_OR_FAIL(e, VT_UINT32);
    *start = t->u.tr.u_start[e]; *end = t->u.tr.u_end[e];
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_SetEffectValueEnum(uint32_t id, int32_t e, uint32_t value)
{
    ENTER(); TR_OR_FAIL(t, id); EFFECT_OR_FAIL(e, VT_ENUM);
    t->u.tr.u_end[e] = value;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_GetEffectValueEnum(uint32_t id, int32_t e, uint32_t *value)
{
    ENTER(); CHECKPTR(value); TR_OR_FAIL(t, id); EFFECT_OR_FAIL(e, VT_ENUM);
    *value = t->u.tr.u_end[e];
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_SetEffectValueID(uint32_t id, int32_t e, uint32_t value)
{
    ENTER(); TR_OR_FAIL(t, id); EFFECT_OR_FAIL(e, VT_ID);
    if (value && !find(value)) RET(VW_INVALID_ID);
    t->u.tr.u_end[e] = value;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_GetEffectValueID(uint32_t id, int32_t e, uint32_t *value)
{
    ENTER(); CHECKPTR(value); TR_OR_FAIL(t, id); EFFECT_OR_FAIL(e, VT_ID);
    *value = t->u.tr.u_end[e];
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_SetEffectValueFloat(uint32_t id, int32_t e, float start, float end)
{
    ENTER(); TR_OR_FAIL(t, id); EFFECT_OR_FAIL(e, VT_FLOAT);
    if (e == 16 && !(start >= 0.0f && start <= 1.0f && end >= 0.0f && end <= 1.0f)) RET(VW_OUT_OF_RANGE);
    t->u.tr.f_start[e] = start; t->u.tr.f_end[e] = end;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_GetEffectValueFloat(uint32_t id, int32_t e, float *start, float *end)
{
    ENTER(); CHECKPTR(start); CHECKPTR(end); TR_OR_FAIL(t, id); EFFECT_OR_FAIL(e, VT_FLOAT);
    *start = t->u.tr.f_start[e]; *end = t->u.tr.f_end[e];
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_SetCompletionAction(uint32_t id, int32_t action, intptr_t param)
{
    ENTER(); TR_OR_FAIL(t, id);
    if (action < 0 || action > 2) RET(VW_INVALID_PARAM);
    if (action == 2 && !find_t((uint32_t)param, DT_TRANS)) RET(VW_INVALID_ID);
    t->u.tr.action = action;
    t->u.tr.action_param = param;
    RET(VW_OK);
}

EXPORT VwStatus VwTrans_GetCompletionAction(uint32_t id, int32_t *action, intptr_t *param)
{
    ENTER(); CHECKPTR(action); CHECKPTR(param); TR_OR_FAIL(t, id);
    *action = t->u.tr.action;
    *param = t->u.tr.action_param;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwIpStreamIn                                                                                 */

#define IPIN_OR_FAIL(o, id) Obj *o = find_t(id, DT_IP_STREAM_IN); if (!o) RET(VW_INVALID_ID)

EXPORT VwStatus VwIpStreamIn_Create(uint32_t *id, uint32_t hDevice)
{
    ENTER(); CHECKPTR(id);
    Obj *dev = device_or_first(hDevice);
    if (!dev) RET(VW_INVALID_ID);
    Obj *s = alloc_obj(DT_IP_STREAM_IN, dev->id);
    if (!s) RET(VW_OUT_OF_RESOURCES);
    VwVideoMode none = {0, 0, 0, 0};
    add_video_stream(s, &none, 0);
    s->u.ipin.status = IPC_DISCONNECTED;
    s->u.ipin.rec.uiAttemptCount = 0xFFFFFFFFu;
    s->u.ipin.rec.uiAttemptDelay = 1000;
    *id = s->id;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamIn_Destroy(uint32_t id) { return destroy_t(DT_IP_STREAM_IN, id); }
EXPORT VwStatus VwIpStreamIn_GetCount(uint32_t *count) { return get_count(DT_IP_STREAM_IN, count); }
EXPORT VwStatus VwIpStreamIn_GetID(uint32_t index, uint32_t *id) { return get_id(DT_IP_STREAM_IN, index, id); }
EXPORT VwStatus VwIpStreamIn_GetParentDevice(uint32_t id, uint32_t *dev) { return get_parent(DT_IP_STREAM_IN, id, dev); }
EXPORT VwStatus VwIpStreamIn_SetEventCallback(VwEventCallbackFn fn, uint32_t events, void *user) { return set_callback(&cb_ipin, fn, events, user); }

EXPORT VwStatus VwIpStreamIn_GetVideoStream(uint32_t id, uint32_t *stream)
{
    ENTER(); CHECKPTR(stream); IPIN_OR_FAIL(o, id);
    *stream = o->u.ipin.video;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamIn_GetAudioStream(uint32_t id, uint32_t *stream)
{
    ENTER(); CHECKPTR(stream); IPIN_OR_FAIL(o, id);
    *stream = o->u.ipin.audio;
    RET(VW_OK);
}

/* a stream address the boards can open: an RTSP/RTP/UDP/HTTP/SRT URL with a host, or SDP text */
static int url_ok(const char *url)
{
    static const char *schemes[] = {"rtsp://", "rtsps://", "rtp://", "udp://", "http://", "https://", "srt://"};
    if (!strncasecmp(url, "v=0", 3)) return 1;
    for (size_t i = 0; i < sizeof schemes / sizeof schemes[0]; i++) {
        size_t n = strlen(schemes[i]);
        if (!strncasecmp(url, schemes[i], n)) {
            const char *host = url + n;
            const char *at = strchr(host, '@');
            const char *slash = strchr(host, '/');
            if (at && (!slash || at < slash)) host = at + 1;
            return *host && *host != '/' && *host != ':';
        }
    }
    return 0;
}

EXPORT VwStatus VwIpStreamIn_Connect(uint32_t id, VwIpConnectionConfig *cfg, uint32_t timeout, uint32_t flags)
{
    (void)timeout;
    ENTER(); CHECKPTR(cfg); IPIN_OR_FAIL(o, id);
    char url[2048];
    memcpy(url, cfg->szUrl, sizeof url);
    url[sizeof url - 1] = 0;
    if (!url_ok(url)) RET(VW_INVALID_PARAM);
    o->u.ipin.cfg = *cfg;
    o->u.ipin.cfg.szUrl[sizeof url - 1] = 0;
    o->u.ipin.status = IPC_CONNECTED;
    Obj *vs = find_t(o->u.ipin.video, DT_VIDEO_STREAM);
    if (vs) {
        VwVideoMode m = {1920, 1080, 30, 0};
        vs->u.vs.mode = m;
        vs->u.vs.active = 1;
        vs->u.vs.active_since = now_ms();
        vs->u.vs.pixfmt = 7; /* NV12 */
        queue_event(&cb_vs, 4 | 8, vs->id, 4 | 8, VW_OK);
    }
    /* the connection result is reported through the event callback */
    queue_event(&cb_ipin, 1, id, 1, VW_OK);
    (void)flags;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamIn_Disconnect(uint32_t id, uint32_t timeout, uint32_t flags)
{
    (void)timeout;
    ENTER(); IPIN_OR_FAIL(o, id);
    int was = o->u.ipin.status == IPC_CONNECTED;
    o->u.ipin.status = IPC_DISCONNECTED;
    Obj *vs = find_t(o->u.ipin.video, DT_VIDEO_STREAM);
    if (vs && vs->u.vs.active) { vs->u.vs.active = 0; queue_event(&cb_vs, 4, vs->id, 4, VW_OK); }
    if (was && (flags & 1)) queue_event(&cb_ipin, 2, id, 2, VW_OK);
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamIn_GetConnectionConfig(uint32_t id, VwIpConnectionConfig *cfg)
{
    ENTER(); CHECKPTR(cfg); IPIN_OR_FAIL(o, id);
    *cfg = o->u.ipin.cfg;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamIn_GetConnectionStatus(uint32_t id, int32_t *status)
{
    ENTER(); CHECKPTR(status); IPIN_OR_FAIL(o, id);
    *status = o->u.ipin.status;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamIn_SetAutoRecoveryConfig(uint32_t id, int32_t enable, VwIpRecoveryConfig *cfg)
{
    ENTER(); IPIN_OR_FAIL(o, id);
    if (enable && !cfg) RET(VW_INVALID_PARAM);
    o->u.ipin.recovery = enable != 0;
    if (cfg) o->u.ipin.rec = *cfg;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamIn_GetAutoRecoveryConfig(uint32_t id, int32_t *enable, VwIpRecoveryConfig *cfg)
{
    ENTER(); CHECKPTR(enable); CHECKPTR(cfg); IPIN_OR_FAIL(o, id);
    *enable = o->u.ipin.recovery;
    *cfg = o->u.ipin.rec;
    RET(VW_OK);
}

#define MAX_EXTRA_LATENCY 5000u

EXPORT VwStatus VwIpStreamIn_SetExtraLatency(uint32_t id, uint32_t latency)
{
    ENTER(); IPIN_OR_FAIL(o, id);
    if (latency > MAX_EXTRA_LATENCY) RET(VW_OUT_OF_RANGE);
    o->u.ipin.extra_latency = latency;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamIn_GetExtraLatency(uint32_t id, uint32_t *latency)
{
    ENTER(); CHECKPTR(latency); IPIN_OR_FAIL(o, id);
    *latency = o->u.ipin.extra_latency;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamIn_GetMaxExtraLatency(uint32_t *latency)
{
    ENTER(); CHECKPTR(latency);
    *latency = MAX_EXTRA_LATENCY;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwH264Enc                                                                                    */

#define ENC_OR_FAIL(e, id) Obj *e = find_t(id, DT_H264_ENC); if (!e) RET(VW_INVALID_ID)

EXPORT VwStatus VwH264Enc_Create(uint32_t *id, uint32_t hDevice)
{
    ENTER(); CHECKPTR(id);
    Obj *dev = device_or_first(hDevice);
    if (!dev || dev->type != DT_BOARD) RET(VW_INVALID_ID);
    Obj *e = alloc_obj(DT_H264_ENC, dev->id);
    if (!e) RET(VW_OUT_OF_RESOURCES);
    VwH264EncParams *p = &e->u.enc.p;
    p->oResolution.uWidth = p->oResolution.uHeight = H264_AUTO;
    p->oFrameRate.uiNum = H264_AUTO; p->oFrameRate.uiDenum = 1;
    p->uiTargetBitRate = p->uiMaxBitRate = H264_AUTO;
    p->iMinQP = p->iMaxQP = (int32_t)H264_AUTO;
    p->uiIPeriod = p->uiPPeriod = H264_AUTO;
    p->eBitDepth = 8;
    p->eChromaSubSampling = 420;
    e->u.enc.status = ENC_READY;
    *id = e->id;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_GetCount(uint32_t *count) { return get_count(DT_H264_ENC, count); }
EXPORT VwStatus VwH264Enc_GetID(uint32_t index, uint32_t *id) { return get_id(DT_H264_ENC, index, id); }
EXPORT VwStatus VwH264Enc_GetParentDevice(uint32_t id, uint32_t *dev) { return get_parent(DT_H264_ENC, id, dev); }
EXPORT VwStatus VwH264Enc_SetEventCallback(VwEventCallbackFn fn, uint32_t events, void *user) { return set_callback(&cb_enc, fn, events, user); }

EXPORT VwStatus VwH264Enc_Destroy(uint32_t id)
{
    ENTER(); ENC_OR_FAIL(e, id);
    destroy_obj(e);
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetResolution(uint32_t id, VwSize *res)
{
    ENTER(); CHECKPTR(res); ENC_OR_FAIL(e, id);
    int autow = res->uWidth == H264_AUTO, autoh = res->uHeight == H264_AUTO;
    if ((!autow && (res->uWidth < 64 || res->uWidth > 4096 || res->uWidth % 16)) ||
        (!autoh && (res->uHeight < 64 || res->uHeight > 4096 || res->uHeight % 2)))
        RET(VW_FRAME_SIZE_OUT_OF_RANGE);
    e->u.enc.p.oResolution = *res;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetSource(uint32_t id, uint32_t source)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (source) {
        Obj *s = find(source);
        if (!s) RET(VW_INVALID_ID);
        if (s->type != DT_VIDEO_STREAM && s->type != DT_DESK_CAP && s->type != DT_DISPLAY && s->type != DT_WINDOW)
            RET(VW_INVALID_SOURCE);
    }
    if (e->u.enc.status == ENC_ENCODING) RET(VW_BUSY);
    e->u.enc.p.hSrcID = source;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetSrcRegion(uint32_t id, int32_t mode, VwRectF *r)
{
    ENTER(); CHECKPTR(r); ENC_OR_FAIL(e, id);
    if (!region_ok(mode, r)) RET(VW_INVALID_PARAM);
    e->u.enc.p.eSrcRegionMode = mode;
    e->u.enc.p.oSrcRegion = *r;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetRateControlMode(uint32_t id, int32_t mode)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (mode < 0 || mode > 2) RET(VW_INVALID_PARAM);
    e->u.enc.p.eRateControlMode = mode;
    RET(VW_OK);
}

static int bitrate_ok(uint32_t b) { return b == H264_AUTO || (b >= 100000 && b <= 200000000); }

EXPORT VwStatus VwH264Enc_SetTargetBitRate(uint32_t id, uint32_t rate)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (!bitrate_ok(rate)) RET(VW_TARGET_BIT_RATE_OUT_OF_RANGE);
    e->u.enc.p.uiTargetBitRate = rate;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetMaxBitRate(uint32_t id, uint32_t rate)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (!bitrate_ok(rate)) RET(VW_MAX_BIT_RATE_OUT_OF_RANGE);
    e->u.enc.p.uiMaxBitRate = rate;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetQP(uint32_t id, int32_t minQP, int32_t maxQP)
{
    ENTER(); ENC_OR_FAIL(e, id);
    int amin = minQP == (int32_t)H264_AUTO, amax = maxQP == (int32_t)H264_AUTO;
    if ((!amin && (minQP < 0 || minQP > 51)) || (!amax && (maxQP < 0 || maxQP > 51)) || (!amin && !amax && minQP > maxQP))
        RET(VW_INVALID_QP);
    e->u.enc.p.iMinQP = minQP;
    e->u.enc.p.iMaxQP = maxQP;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetEncodeMode(uint32_t id, int32_t mode)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (mode < 0 || mode > 3) RET(VW_INVALID_PARAM);
    e->u.enc.p.eEncodeMode = mode;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetProfile(uint32_t id, int32_t profile)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (!(profile == 0 || profile == 66 || profile == 77 || profile == 100 || profile == 110 || profile == 122 || profile == 244 || profile == 44))
        RET(VW_INVALID_PARAM);
    e->u.enc.p.eProfile = profile;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetGopStructure(uint32_t id, uint32_t iPeriod, uint32_t pPeriod)
{
    ENTER(); ENC_OR_FAIL(e, id);
    int ai = iPeriod == H264_AUTO, ap = pPeriod == H264_AUTO;
    if ((!ai && iPeriod == 0) || (!ap && pPeriod == 0) || (!ai && !ap && pPeriod > iPeriod)) RET(VW_INVALID_GOP);
    e->u.enc.p.uiIPeriod = iPeriod;
    e->u.enc.p.uiPPeriod = pPeriod;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetBitDepth(uint32_t id, int32_t depth)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (depth != 8 && depth != 10) RET(VW_INVALID_BIT_DEPTH);
    e->u.enc.p.eBitDepth = depth;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetChromaSubsampling(uint32_t id, int32_t chroma)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (chroma != 420 && chroma != 422 && chroma != 444) RET(VW_INVALID_CHROMA_SUB_SAMPLING);
    e->u.enc.p.eChromaSubSampling = chroma;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_SetFrameRate(uint32_t id, VwRatio *rate)
{
    ENTER(); CHECKPTR(rate); ENC_OR_FAIL(e, id);
    if (rate->uiNum != H264_AUTO && (rate->uiNum == 0 || rate->uiDenum == 0 || (double)rate->uiNum / rate->uiDenum > 120.0))
        RET(VW_INVALID_FRAME_RATE);
    e->u.enc.p.oFrameRate = *rate;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_GetParams(uint32_t id, VwH264EncParams *p)
{
    ENTER(); CHECKPTR(p); ENC_OR_FAIL(e, id);
    *p = e->u.enc.p;
    RET(VW_OK);
}

/* the automatic values resolved against the source: its size and rate, bit rates from the pixel
 * rate, QP 18..42, a one-second GOP */
EXPORT VwStatus VwH264Enc_GetResolvedParams(uint32_t id, VwH264EncParams *p)
{
    ENTER(); CHECKPTR(p); ENC_OR_FAIL(e, id);
    *p = e->u.enc.p;
    Obj *s = find(p->hSrcID);
    uint32_t sw = 1920, sh = 1080, hz = 60;
    if (s && s->type == DT_VIDEO_STREAM && s->u.vs.active) { sw = s->u.vs.mode.uiWidth; sh = s->u.vs.mode.uiHeight; hz = s->u.vs.mode.uiRefresh; }
    if (p->oResolution.uWidth == H264_AUTO) p->oResolution.uWidth = sw;
    if (p->oResolution.uHeight == H264_AUTO) p->oResolution.uHeight = sh;
    if (p->oFrameRate.uiNum == H264_AUTO) { p->oFrameRate.uiNum = hz; p->oFrameRate.uiDenum = 1; }
    uint64_t rate = (uint64_t)p->oResolution.uWidth * p->oResolution.uHeight * p->oFrameRate.uiNum / p->oFrameRate.uiDenum / 10;
    if (rate < 100000) rate = 100000;
    if (rate > 200000000) rate = 200000000;
    if (p->uiTargetBitRate == H264_AUTO) p->uiTargetBitRate = (uint32_t)rate;
    if (p->uiMaxBitRate == H264_AUTO) p->uiMaxBitRate = p->uiTargetBitRate;
    if (p->iMinQP == (int32_t)H264_AUTO) p->iMinQP = 18;
    if (p->iMaxQP == (int32_t)H264_AUTO) p->iMaxQP = 42;
    if (p->uiIPeriod == H264_AUTO) p->uiIPeriod = p->oFrameRate.uiNum / p->oFrameRate.uiDenum;
    if (p->uiPPeriod == H264_AUTO) p->uiPPeriod = 1;
    if (p->eProfile == 0) p->eProfile = 100;
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_Start(uint32_t id)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (e->u.enc.status == ENC_ENCODING) RET(VW_ALREADY_STARTED);
    Obj *s = find(e->u.enc.p.hSrcID);
    if (!s) RET(VW_INVALID_SOURCE);
    if (s->type == DT_VIDEO_STREAM && !s->u.vs.active) RET(VW_NO_SIGNAL);
    e->u.enc.status = ENC_ENCODING;
    queue_event(&cb_enc, 1, id, 1, VW_OK);
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_Stop(uint32_t id)
{
    ENTER(); ENC_OR_FAIL(e, id);
    if (e->u.enc.status == ENC_ENCODING) {
        e->u.enc.status = ENC_READY;
        queue_event(&cb_enc, 1, id, 1, VW_OK);
    }
    RET(VW_OK);
}

EXPORT VwStatus VwH264Enc_GetStatus(uint32_t id, int32_t *status)
{
    ENTER(); CHECKPTR(status); ENC_OR_FAIL(e, id);
    *status = e->u.enc.status;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwFileOut: MP4 files                                                                         */

#define FO_OR_FAIL(f, id) Obj *f = find_t(id, DT_FILE_OUT); if (!f) RET(VW_INVALID_ID)

static void be32(uint8_t *p, uint32_t v) { p[0] = (uint8_t)(v >> 24); p[1] = (uint8_t)(v >> 16); p[2] = (uint8_t)(v >> 8); p[3] = (uint8_t)v; }

/* closes a file being written with a movie header holding its duration */
static void file_out_finish(Obj *f)
{
    if (!f->u.fo.file) return;
    uint8_t moov[8 + 108];
    memset(moov, 0, sizeof moov);
    be32(moov, sizeof moov); memcpy(moov + 4, "moov", 4);
    uint8_t *mvhd = moov + 8;
    be32(mvhd, 108); memcpy(mvhd + 4, "mvhd", 4);
    be32(mvhd + 20, 1000);                                           /* timescale: ms */
    be32(mvhd + 24, (uint32_t)(now_ms() - f->u.fo.start_ms));        /* duration */
    be32(mvhd + 28, 0x00010000);                                     /* rate 1.0 */
    mvhd[32] = 1;                                                    /* volume 1.0 */
    be32(mvhd + 44, 0x00010000); be32(mvhd + 60, 0x00010000); be32(mvhd + 76, 0x40000000); /* matrix */
    be32(mvhd + 104, 1);                                             /* next track id */
    fwrite(moov, 1, sizeof moov, f->u.fo.file);
    fclose(f->u.fo.file);
    f->u.fo.file = NULL;
}

EXPORT VwStatus VwFileOut_Create(uint32_t *id, int32_t format, const char *path, const char *name, uint32_t hDevice)
{
    ENTER(); CHECKPTR(id); CHECKPTR(path); CHECKPTR(name);
    if (format != 1) RET(VW_INVALID_PARAM);
    if (!*name || strchr(name, '/') || strlen(path) >= 1024 || strlen(name) >= 200) RET(VW_INVALID_PARAM);
    struct stat st;
    if (stat(*path ? path : ".", &st) != 0 || !S_ISDIR(st.st_mode)) RET(VW_FILE_NOT_FOUND);
    Obj *dev = device_or_first(hDevice);
    if (!dev) RET(VW_INVALID_ID);
    Obj *f = alloc_obj(DT_FILE_OUT, dev->id);
    if (!f) RET(VW_OUT_OF_RESOURCES);
    f->u.fo.format = format;
    copy_str(f->u.fo.path, sizeof f->u.fo.path, path);
    copy_str(f->u.fo.name, sizeof f->u.fo.name, name);
    f->u.fo.status = FO_READY;
    *id = f->id;
    RET(VW_OK);
}

EXPORT VwStatus VwFileOut_Destroy(uint32_t id) { return destroy_t(DT_FILE_OUT, id); }
EXPORT VwStatus VwFileOut_GetCount(uint32_t *count) { return get_count(DT_FILE_OUT, count); }
EXPORT VwStatus VwFileOut_GetID(uint32_t index, uint32_t *id) { return get_id(DT_FILE_OUT, index, id); }
EXPORT VwStatus VwFileOut_GetParentDevice(uint32_t id, uint32_t *dev) { return get_parent(DT_FILE_OUT, id, dev); }
EXPORT VwStatus VwFileOut_SetEventCallback(VwEventCallbackFn fn, uint32_t events, void *user) { return set_callback(&cb_fo, fn, events, user); }

EXPORT VwStatus VwFileOut_GetFormat(uint32_t id, int32_t *format)
{
    ENTER(); CHECKPTR(format); FO_OR_FAIL(f, id);
    *format = f->u.fo.format;
    RET(VW_OK);
}

EXPORT VwStatus VwFileOut_GetFilePath(uint32_t id, char *buf, uint32_t len, uint32_t *actual)
{
    ENTER(); FO_OR_FAIL(f, id);
    RET(put_str(f->u.fo.path, buf, len, actual));
}

EXPORT VwStatus VwFileOut_GetFileName(uint32_t id, char *buf, uint32_t len, uint32_t *actual)
{
    ENTER(); FO_OR_FAIL(f, id);
    RET(put_str(f->u.fo.name, buf, len, actual));
}

EXPORT VwStatus VwFileOut_SetVideoSource(uint32_t id, uint32_t source)
{
    ENTER(); FO_OR_FAIL(f, id);
    if (source) {
        Obj *s = find(source);
        if (!s) RET(VW_INVALID_ID);
        if (s->type != DT_H264_ENC) RET(VW_INVALID_SOURCE);
    }
    if (f->u.fo.status == FO_WRITING) RET(VW_BUSY);
    f->u.fo.source = source;
    RET(VW_OK);
}

EXPORT VwStatus VwFileOut_GetVideoSource(uint32_t id, uint32_t *source)
{
    ENTER(); CHECKPTR(source); FO_OR_FAIL(f, id);
    *source = f->u.fo.source;
    RET(VW_OK);
}

EXPORT VwStatus VwFileOut_SetUsername(uint32_t id, const char *user)
{
    ENTER(); FO_OR_FAIL(f, id);
    copy_str(f->u.fo.user, sizeof f->u.fo.user, user);
    RET(VW_OK);
}

EXPORT VwStatus VwFileOut_SetPassword(uint32_t id, const char *pass)
{
    ENTER(); FO_OR_FAIL(f, id);
    copy_str(f->u.fo.pass, sizeof f->u.fo.pass, pass);
    RET(VW_OK);
}

EXPORT VwStatus VwFileOut_SetFileSplitLength(uint32_t id, uint32_t seconds)
{
    ENTER(); FO_OR_FAIL(f, id);
    f->u.fo.split = seconds;
    RET(VW_OK);
}

EXPORT VwStatus VwFileOut_GetFileSplitLength(uint32_t id, uint32_t *seconds)
{
    ENTER(); CHECKPTR(seconds); FO_OR_FAIL(f, id);
    *seconds = f->u.fo.split;
    RET(VW_OK);
}

/* writes PATH/NAME.mp4: a file-type box and a media-data box now, the movie header on stop */
EXPORT VwStatus VwFileOut_Start(uint32_t id)
{
    ENTER(); FO_OR_FAIL(f, id);
    if (f->u.fo.status == FO_WRITING) RET(VW_ALREADY_STARTED);
    Obj *enc = find_t(f->u.fo.source, DT_H264_ENC);
    if (!enc) RET(VW_INVALID_SOURCE);
    if (enc->u.enc.status != ENC_ENCODING) RET(VW_SOURCE_NOT_STARTED);
    char file[1400];
    snprintf(file, sizeof file, "%s%s%s.mp4", f->u.fo.path, (*f->u.fo.path && f->u.fo.path[strlen(f->u.fo.path) - 1] != '/') ? "/" : "",
             f->u.fo.name);
    f->u.fo.file = fopen(file, "wb");
    if (!f->u.fo.file) { f->u.fo.status = FO_ERROR; RET(VW_FILE_NOT_FOUND); }
    static const uint8_t ftyp[32] = {0, 0, 0, 32, 'f', 't', 'y', 'p', 'i', 's', 'o', 'm', 0, 0, 2, 0,
                                     'i', 's', 'o', 'm', 'i', 's', 'o', '2', 'a', 'v', 'c', '1', 'm', 'p', '4', '1'};
    static const uint8_t mdat[8] = {0, 0, 0, 8, 'm', 'd', 'a', 't'};
    fwrite(ftyp, 1, sizeof ftyp, f->u.fo.file);
    fwrite(mdat, 1, sizeof mdat, f->u.fo.file);
    fflush(f->u.fo.file);
    f->u.fo.start_ms = now_ms();
    f->u.fo.status = FO_WRITING;
    queue_event(&cb_fo, 1, id, 1, VW_OK);
    RET(VW_OK);
}

EXPORT VwStatus VwFileOut_Stop(uint32_t id)
{
    ENTER(); FO_OR_FAIL(f, id);
    if (f->u.fo.status == FO_WRITING) {
        file_out_finish(f);
        f->u.fo.status = FO_READY;
        queue_event(&cb_fo, 1, id, 1, VW_OK);
    }
    RET(VW_OK);
}

EXPORT VwStatus VwFileOut_GetStatus(uint32_t id, int32_t *status)
{
    ENTER(); CHECKPTR(status); FO_OR_FAIL(f, id);
    *status = f->u.fo.status;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwIpStreamOut                                                                                */

#define OUTS_OR_FAIL(s, id) Obj *s = find_t(id, DT_IP_STREAM_OUT); if (!s) RET(VW_INVALID_ID)

EXPORT VwStatus VwIpStreamOut_Create(uint32_t *id, int32_t protocol, uint32_t hDevice)
{
    ENTER(); CHECKPTR(id);
    if (protocol < 1 || protocol > 3) RET(VW_INVALID_PARAM);
    Obj *dev = device_or_first(hDevice);
    if (!dev) RET(VW_INVALID_ID);
    Obj *s = alloc_obj(DT_IP_STREAM_OUT, dev->id);
    if (!s) RET(VW_OUT_OF_RESOURCES);
    s->u.ipout.protocol = protocol;
    s->u.ipout.rtsp_port = 554;
    s->u.ipout.base_port = 5004;
    s->u.ipout.ttl = 1;
    s->u.ipout.status = SO_READY;
    snprintf(s->u.ipout.folder, sizeof s->u.ipout.folder, "stream%u", s->id & 0xFFFFFFu);
    *id = s->id;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamOut_Destroy(uint32_t id) { return destroy_t(DT_IP_STREAM_OUT, id); }
EXPORT VwStatus VwIpStreamOut_GetCount(uint32_t *count) { return get_count(DT_IP_STREAM_OUT, count); }
EXPORT VwStatus VwIpStreamOut_GetID(uint32_t index, uint32_t *id) { return get_id(DT_IP_STREAM_OUT, index, id); }
EXPORT VwStatus VwIpStreamOut_GetParentDevice(uint32_t id, uint32_t *dev) { return get_parent(DT_IP_STREAM_OUT, id, dev); }
EXPORT VwStatus VwIpStreamOut_SetEventCallback(VwEventCallbackFn fn, uint32_t events, void *user) { return set_callback(&cb_ipout, fn, events, user); }

EXPORT VwStatus VwIpStreamOut_SetVideoSource(uint32_t id, uint32_t source)
{
    ENTER(); OUTS_OR_FAIL(s, id);
    if (source) {
        Obj *src = find(source);
        if (!src) RET(VW_INVALID_ID);
        if (src->type != DT_H264_ENC) RET(VW_INVALID_SOURCE);
    }
    if (s->u.ipout.status == SO_STREAMING) RET(VW_BUSY);
    s->u.ipout.source = source;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamOut_GetVideoSource(uint32_t id, uint32_t *source)
{
    ENTER(); CHECKPTR(source); OUTS_OR_FAIL(s, id);
    *source = s->u.ipout.source;
    RET(VW_OK);
}

static VwStatus ipout_set_port(uint32_t id, int base, uint16_t port)
{
    ENTER(); OUTS_OR_FAIL(s, id);
    if (port == 0 || (base && (port & 1))) RET(VW_INVALID_PARAM); /* RTP base ports are even */
    if (s->u.ipout.status == SO_STREAMING) RET(VW_BUSY);
    if (base) s->u.ipout.base_port = port; else s->u.ipout.rtsp_port = port;
    RET(VW_OK);
}

static VwStatus ipout_get_port(uint32_t id, int base, uint16_t *port)
{
    ENTER(); CHECKPTR(port); OUTS_OR_FAIL(s, id);
    *port = base ? s->u.ipout.base_port : s->u.ipout.rtsp_port;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamOut_SetRtspPort(uint32_t id, uint16_t port) { return ipout_set_port(id, 0, port); }
EXPORT VwStatus VwIpStreamOut_GetRtspPort(uint32_t id, uint16_t *port) { return ipout_get_port(id, 0, port); }
EXPORT VwStatus VwIpStreamOut_SetBasePort(uint32_t id, uint16_t port) { return ipout_set_port(id, 1, port); }
EXPORT VwStatus VwIpStreamOut_GetBasePort(uint32_t id, uint16_t *port) { return ipout_get_port(id, 1, port); }

EXPORT VwStatus VwIpStreamOut_SetDestinationAddress(uint32_t id, const char *address)
{
    ENTER(); CHECKPTR(address); OUTS_OR_FAIL(s, id);
    struct in_addr a4;
    struct in6_addr a6;
    if (*address && inet_pton(AF_INET, address, &a4) != 1 && inet_pton(AF_INET6, address, &a6) != 1) RET(VW_INVALID_PARAM);
    copy_str(s->u.ipout.dest, sizeof s->u.ipout.dest, address);
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamOut_GetDestinationAddress(uint32_t id, char *buf, uint32_t len, uint32_t *actual)
{
    ENTER(); OUTS_OR_FAIL(s, id);
    RET(put_str(s->u.ipout.dest, buf, len, actual));
}

EXPORT VwStatus VwIpStreamOut_SetFolderName(uint32_t id, const char *folder)
{
    ENTER(); CHECKPTR(folder); OUTS_OR_FAIL(s, id);
    if (!*folder || strlen(folder) >= sizeof s->u.ipout.folder || strpbrk(folder, " /?#")) RET(VW_INVALID_PARAM);
    for (int i = 0; i < MAX_OBJS; i++) {
        Obj *o = &g_objs[i];
        if (o->used && o != s && o->type == DT_IP_STREAM_OUT && o->u.ipout.rtsp_port == s->u.ipout.rtsp_port &&
            !strcmp(o->u.ipout.folder, folder))
            RET(VW_RTSP_FOLDER_NAME_CONFLICT);
    }
    copy_str(s->u.ipout.folder, sizeof s->u.ipout.folder, folder);
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamOut_GetFolderName(uint32_t id, char *buf, uint32_t len, uint32_t *actual)
{
    ENTER(); OUTS_OR_FAIL(s, id);
    RET(put_str(s->u.ipout.folder, buf, len, actual));
}

EXPORT VwStatus VwIpStreamOut_SetMulticastTTL(uint32_t id, uint8_t ttl)
{
    ENTER(); OUTS_OR_FAIL(s, id);
    if (ttl == 0) RET(VW_INVALID_PARAM);
    s->u.ipout.ttl = ttl;
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamOut_GetMulticastTTL(uint32_t id, uint8_t *ttl)
{
    ENTER(); CHECKPTR(ttl); OUTS_OR_FAIL(s, id);
    *ttl = s->u.ipout.ttl;
    RET(VW_OK);
}

/* the URL a client opens: RTSP on this machine's first adapter, RTP/TS at the destination */
EXPORT VwStatus VwIpStreamOut_GetUrl(uint32_t id, char *buf, uint32_t len, uint32_t *actual)
{
    ENTER(); OUTS_OR_FAIL(s, id);
    if (s->u.ipout.status != SO_STREAMING) { if (actual) *actual = 0; RET(VW_URL_NOT_READY); }
    char url[512];
    Obj *na = nth_t(DT_NET_ADAPTER, 0);
    const char *host = (na && na->u.na.ip.szIpv4Address[0]) ? na->u.na.ip.szIpv4Address : "localhost";
    if (s->u.ipout.protocol == 1) snprintf(url, sizeof url, "rtsp://%s:%u/%s", host, s->u.ipout.rtsp_port, s->u.ipout.folder);
    else snprintf(url, sizeof url, "%s://%s:%u", s->u.ipout.protocol == 2 ? "rtp" : "udp", s->u.ipout.dest[0] ? s->u.ipout.dest : host,
                  s->u.ipout.base_port);
    RET(put_str(url, buf, len, actual));
}

EXPORT VwStatus VwIpStreamOut_Start(uint32_t id)
{
    ENTER(); OUTS_OR_FAIL(s, id);
    if (s->u.ipout.status == SO_STREAMING) RET(VW_ALREADY_STARTED);
    Obj *enc = find_t(s->u.ipout.source, DT_H264_ENC);
    if (!enc) RET(VW_INVALID_SOURCE);
    if (s->u.ipout.protocol != 1 && !s->u.ipout.dest[0]) RET(VW_INVALID_PARAM);
    s->u.ipout.status = SO_STREAMING;
    queue_event(&cb_ipout, 1, id, 1, VW_OK);
    queue_event(&cb_ipout, 2, id, 2, VW_OK);
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamOut_Stop(uint32_t id)
{
    ENTER(); OUTS_OR_FAIL(s, id);
    if (s->u.ipout.status == SO_STREAMING) {
        s->u.ipout.status = SO_READY;
        queue_event(&cb_ipout, 1, id, 1, VW_OK);
    }
    RET(VW_OK);
}

EXPORT VwStatus VwIpStreamOut_GetStatus(uint32_t id, int32_t *status)
{
    ENTER(); CHECKPTR(status); OUTS_OR_FAIL(s, id);
    *status = s->u.ipout.status;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwDeskCap                                                                                    */

/* the desktop: the union of the driven outputs */
static VwRect desktop_rect(void)
{
    VwRect r;
    outputs_rect(0, &r);
    return r;
}

EXPORT VwStatus VwDeskCap_Create(uint32_t *id)
{
    ENTER(); CHECKPTR(id);
    Obj *d = alloc_obj(DT_DESK_CAP, 0);
    if (!d) RET(VW_OUT_OF_RESOURCES);
    d->u.dc.rect = desktop_rect();
    d->u.dc.cursor = 1;
    *id = d->id;
    RET(VW_OK);
}

EXPORT VwStatus VwDeskCap_Destroy(uint32_t id) { return destroy_t(DT_DESK_CAP, id); }
EXPORT VwStatus VwDeskCap_GetCount(uint32_t *count) { return get_count(DT_DESK_CAP, count); }
EXPORT VwStatus VwDeskCap_GetID(uint32_t index, uint32_t *id) { return get_id(DT_DESK_CAP, index, id); }

EXPORT VwStatus VwDeskCap_SetRect(uint32_t id, VwRect *r)
{
    ENTER(); CHECKPTR(r);
    Obj *d = find_t(id, DT_DESK_CAP);
    if (!d) RET(VW_INVALID_ID);
    if (r->iRight <= r->iLeft || r->iBottom <= r->iTop) RET(VW_INVALID_PARAM);
    VwRect desk = desktop_rect();
    if (r->iLeft < desk.iLeft || r->iTop < desk.iTop || r->iRight > desk.iRight || r->iBottom > desk.iBottom) RET(VW_OUT_OF_RANGE);
    d->u.dc.rect = *r;
    RET(VW_OK);
}

EXPORT VwStatus VwDeskCap_GetRect(uint32_t id, VwRect *r)
{
    ENTER(); CHECKPTR(r);
    Obj *d = find_t(id, DT_DESK_CAP);
    if (!d) RET(VW_INVALID_ID);
    *r = d->u.dc.rect;
    RET(VW_OK);
}

EXPORT VwStatus VwDeskCap_SetCursorVisibility(uint32_t id, uint32_t visible)
{
    ENTER();
    Obj *d = find_t(id, DT_DESK_CAP);
    if (!d) RET(VW_INVALID_ID);
    if (visible > 1) RET(VW_INVALID_PARAM);
    d->u.dc.cursor = visible;
    RET(VW_OK);
}

EXPORT VwStatus VwDeskCap_GetCursorVisibility(uint32_t id, uint32_t *visible)
{
    ENTER(); CHECKPTR(visible);
    Obj *d = find_t(id, DT_DESK_CAP);
    if (!d) RET(VW_INVALID_ID);
    *visible = d->u.dc.cursor;
    RET(VW_OK);
}

/* =========================================================================================== */
/* VwNetAdapter: the machine's own interfaces                                                   */

#define NA_OR_FAIL(n, id) Obj *n = find_t(id, DT_NET_ADAPTER); if (!n) RET(VW_INVALID_ID)

EXPORT VwStatus VwNetAdapter_GetCount(uint32_t *count) { return get_count(DT_NET_ADAPTER, count); }
EXPORT VwStatus VwNetAdapter_GetID(uint32_t index, uint32_t *id) { return get_id(DT_NET_ADAPTER, index, id); }
EXPORT VwStatus VwNetAdapter_GetParentDevice(uint32_t id, uint32_t *dev) { return get_parent(DT_NET_ADAPTER, id, dev); }

EXPORT VwStatus VwNetAdapter_GetIpConfig(uint32_t id, VwNetAdapterIpConfig *cfg, uint32_t *dhcp)
{
    ENTER(); CHECKPTR(cfg); CHECKPTR(dhcp); NA_OR_FAIL(n, id);
    *cfg = n->u.na.ip;
    *dhcp = n->u.na.dhcp;
    RET(VW_OK);
}

/* kept in memory only: the stand-in does not reconfigure the machine */
EXPORT VwStatus VwNetAdapter_SetIpConfig(uint32_t id, VwNetAdapterIpConfig *cfg, uint32_t dhcp)
{
    ENTER(); CHECKPTR(cfg); NA_OR_FAIL(n, id);
    if (dhcp > 1) RET(VW_INVALID_PARAM);
    VwNetAdapterIpConfig c = *cfg;
    char *v4[] = {c.szIpv4Address, c.szIpv4BroadcastAddress, c.szIpv4Gateway, c.szIpv4NetMask};
    char *v6[] = {c.szIpv6Address, c.szIpv6NetMask, c.szIpv6Gateway};
    struct in_addr a4;
    struct in6_addr a6;
    for (int i = 0; i < 4; i++) { v4[i][15] = 0; if (!dhcp && *v4[i] && inet_pton(AF_INET, v4[i], &a4) != 1) RET(VW_INVALID_PARAM); }
    for (int i = 0; i < 3; i++) { v6[i][45] = 0; if (!dhcp && *v6[i] && inet_pton(AF_INET6, v6[i], &a6) != 1) RET(VW_INVALID_PARAM); }
    if (!dhcp && !*c.szIpv4Address) RET(VW_INVALID_PARAM);
    if (!dhcp) n->u.na.ip = c;
    n->u.na.dhcp = dhcp;
    RET(VW_OK);
}

EXPORT VwStatus VwNetAdapter_GetNetConfig(uint32_t id, VwNetAdapterNetConfig *cfg)
{
    ENTER(); CHECKPTR(cfg); NA_OR_FAIL(n, id);
    memset(cfg, 0, sizeof(*cfg));
    copy_str(cfg->AdapterName, sizeof cfg->AdapterName, n->u.na.name);
    if (gethostname(cfg->DnsName, sizeof cfg->DnsName - 1) != 0) cfg->DnsName[0] = 0;
    copy_str(cfg->MacAddress, sizeof cfg->MacAddress, n->u.na.mac);
    cfg->NetworkSpeedLimit = n->u.na.speed;
    RET(VW_OK);
}
