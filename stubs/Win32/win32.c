/*
 * Stand-in for the Windows DLLs that src/Util/Win32.cs calls (user32, kernel32, shlwapi, shell32)
 * and for the two host programs driven through them (Winamp and LightJockey) and Windows Explorer.
 * It is not the Windows code: it is built from this one file into libuser32.so, libkernel32.so,
 * libshlwapi.so and libshell32.so beside the exe, where Mono looks for "user32.dll" and so on.
 *
 * PELRELIA_WINAMP_PLAYLIST=<file.m3u>  FindWindow("Winamp v1.x") finds a player of that playlist.
 * PELRELIA_LIGHTJOCKEY=1 or "<sequence name>:<steps>"  FindWindow("TLJMainForm") finds LightJockey.
 * The host stand-ins and Explorer log what they are asked to do to stderr.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/uio.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef void *HWND;

#define WM_COPYDATA 0x004A
#define WM_COMMAND 0x0111
#define WM_USER 0x0400
#define MF_BYPOSITION 0x0400
#define FILE_ATTRIBUTE_DIRECTORY 0x10

/* Window handles of the stand-in windows, above the range of X window ids Mono uses. */
#define H_WINAMP ((HWND)0x70000001)
#define H_LJ_MAIN ((HWND)0x70000010)
#define H_LJ_BAR ((HWND)0x70000011)
#define H_LJ_PANEL ((HWND)0x70000012)
#define H_LJ_SEQUENCE ((HWND)0x70000013)
#define H_LJ_MENU ((HWND)0x70000014)

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int64_t now_ms(void) {
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* ---------------------------------------------------------------- Winamp */

static struct {
    int loaded, count, index, status, volume, shuffle;
    char **files;
    int *seconds;          /* -1 when #EXTINF gives no length */
    int64_t offset, since; /* position = offset (+ now - since while playing) */
    char *name;            /* file name buffer below 2 GB: its address goes back as an int */
} wa;

static int winamp_load(void) {
    const char *m3u = getenv("PELRELIA_WINAMP_PLAYLIST");
    if (wa.loaded) return wa.loaded > 0;
    wa.loaded = -1;
    FILE *f = m3u && *m3u ? fopen(m3u, "r") : NULL;
    if (!f) return 0;
    char line[4096], dir[4096];
    snprintf(dir, sizeof dir, "%s", m3u);
    char *slash = strrchr(dir, '/');
    if (slash) slash[1] = 0; else dir[0] = 0;
    int len = -1;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, "#EXTINF:", 8) == 0) len = atoi(line + 8);
        if (line[0] == '#' || line[0] == 0) continue;
        wa.files = realloc(wa.files, (wa.count + 1) * sizeof *wa.files);
        wa.seconds = realloc(wa.seconds, (wa.count + 1) * sizeof *wa.seconds);
        char *path = malloc(strlen(dir) + strlen(line) + 1);
        sprintf(path, "%s%s", line[0] == '/' ? "" : dir, line);
        wa.files[wa.count] = path;
        wa.seconds[wa.count++] = len;
        len = -1;
    }
    fclose(f);
    int flags = MAP_PRIVATE | MAP_ANONYMOUS;
#ifdef MAP_32BIT
    flags |= MAP_32BIT;
#endif
    wa.name = mmap(NULL, 4096, PROT_READ | PROT_WRITE, flags, -1, 0);
    if (wa.name == MAP_FAILED) return 0;
    wa.volume = 255;
    wa.loaded = 1;
    fprintf(stderr, "Winamp: %d tracks from %s\n", wa.count, m3u);
    return 1;
}

static int64_t winamp_position(void) {
    int64_t pos = wa.offset + (wa.status == 1 ? now_ms() - wa.since : 0);
    /* At the end of a track the next one starts; after the last the player stops. */
    while (wa.status == 1 && wa.seconds[wa.index] > 0 && pos >= wa.seconds[wa.index] * 1000LL) {
        pos -= wa.seconds[wa.index] * 1000LL;
        if (wa.index + 1 >= wa.count) {
            wa.status = 0;
            pos = 0;
        } else {
            wa.index++;
        }
        wa.offset = pos;
        wa.since = now_ms();
    }
    return wa.status == 0 ? 0 : pos;
}

static void winamp_start(int index, int status) {
    wa.index = index;
    wa.status = status;
    wa.offset = 0;
    wa.since = now_ms();
}

static intptr_t winamp_message(unsigned msg, int wp, int lp) {
    if (wa.count == 0) return msg == WM_USER && lp == 122 && wp == -666 ? wa.volume : 0;
    winamp_position();
    if (msg == WM_COMMAND) {
        switch (wp) {
        case 40045: /* play: resumes when paused, else starts the track from the top */
            if (wa.status == 3) {
                wa.status = 1;
                wa.since = now_ms();
            } else {
                winamp_start(wa.index, 1);
            }
            fprintf(stderr, "Winamp: play %d %s\n", wa.index, wa.files[wa.index]);
            break;
        case 40046: /* pause toggles */
            if (wa.status == 1) {
                wa.offset = winamp_position();
                wa.status = 3;
            } else if (wa.status == 3) {
                wa.status = 1;
                wa.since = now_ms();
            }
            fprintf(stderr, "Winamp: pause -> %d\n", wa.status);
            break;
        case 40047:
            winamp_start(wa.index, 0);
            fprintf(stderr, "Winamp: stop\n");
            break;
        case 40044:
        case 40048:
            winamp_start(wp == 40048 ? (wa.index + 1 < wa.count ? wa.index + 1 : wa.index)
                                     : (wa.index > 0 ? wa.index - 1 : 0), wa.status);
            fprintf(stderr, "Winamp: %s -> %d\n", wp == 40048 ? "next" : "prev", wa.index);
            break;
        }
        return 0;
    }
    if (msg != WM_USER) return 0;
    switch (lp) {
    case 104: return wa.status;
    case 105:
        if (wp == 1) return wa.seconds[wa.index];
        return wa.status == 0 ? -1 : winamp_position();
    case 106:
        if (wa.status == 0) return -1;
        wa.offset = wp < 0 ? 0 : wp;
        wa.since = now_ms();
        fprintf(stderr, "Winamp: seek %d\n", wp);
        return 0;
    case 121:
        if (wp >= 0 && wp < wa.count) winamp_start(wp, wa.status);
        return 0;
    case 122:
        if (wp != -666) wa.volume = wp < 0 ? 0 : wp > 255 ? 255 : wp;
        return wa.volume;
    case 124: return wa.count;
    case 125: return wa.index;
    case 211:
        if (wp < 0 || wp >= wa.count) return 0;
        snprintf(wa.name, 4096, "%s", wa.files[wp]);
        return (intptr_t)wa.name;
    case 250: return wa.shuffle;
    case 252: wa.shuffle = wp != 0; return 0;
    }
    return 0;
}

/* ---------------------------------------------------------------- LightJockey */

static struct {
    int loaded, step, steps, fade;
    char name[256];
} lj;

static int lj_load(void) {
    const char *v = getenv("PELRELIA_LIGHTJOCKEY");
    if (!v || !*v) return 0;
    if (!lj.loaded) {
        const char *colon = strrchr(v, ':');
        if (colon) {
            snprintf(lj.name, sizeof lj.name, "%.*s", (int)(colon - v), v);
            lj.steps = atoi(colon + 1);
        } else {
            strcpy(lj.name, "01 Sequence");
            lj.steps = 16;
        }
        lj.step = 1;
        lj.fade = 1;
        lj.loaded = 1;
    }
    return 1;
}

static intptr_t lj_message(HWND h, unsigned msg, intptr_t wp, intptr_t lp) {
    if (h == H_LJ_SEQUENCE && msg == WM_COMMAND && (int)wp == 143) {
        lj.fade = !lj.fade;
        fprintf(stderr, "LightJockey: fade %s\n", lj.fade ? "on" : "off");
        return 0;
    }
    if (h != H_LJ_MAIN) return 0;
    switch (msg) {
    case 2526: /* ready; with wParam 1 the version v2.2 build 5 */
        return (int)wp == 1 ? 0x02020500 : 1;
    case 0x7EE:
        switch ((int)wp) {
        case 0x31: lj.step = lj.step % lj.steps + 1; break;
        case 0x32: lj.step = lj.step > 1 ? lj.step - 1 : lj.steps; break;
        case 0x41: lj.step = 1; break;
        case 0x42: lj.step = lj.steps; break;
        }
        fprintf(stderr, "LightJockey: step 0x%x -> %d/%d\n", (int)wp, lj.step, lj.steps);
        return 0;
    case 1149:
        fprintf(stderr, "LightJockey: trigger sequence %d direction 0x%x\n", (int)lp, (int)wp);
        return 0;
    case WM_COPYDATA: {
        struct { uintptr_t dwData; DWORD cbData; const uint8_t *lpData; } *cds = (void *)lp;
        fprintf(stderr, "LightJockey: copy data 0x%lx, %u bytes", (unsigned long)cds->dwData, cds->cbData);
        if (cds->dwData == 0x10a && cds->cbData == 18)
            for (int i = 0; i < 9; i++)
                if (cds->lpData[i]) fprintf(stderr, " master %d=%d", i, cds->lpData[9 + i]);
        fprintf(stderr, "\n");
        return 1;
    }
    }
    fprintf(stderr, "LightJockey: message %u (%d, %d)\n", msg, (int)wp, (int)lp);
    return 0;
}

/* ---------------------------------------------------------------- windows */

static int is_fake(HWND h) {
    if (h == H_WINAMP) return wa.loaded > 0;
    return lj_load() && h >= H_LJ_MAIN && h <= H_LJ_SEQUENCE;
}

static const char *caption(HWND h, char *buf, size_t size) {
    if (h == H_WINAMP) return "Winamp";
    if (h == H_LJ_MAIN) return "LightJockey";
    if (h == H_LJ_SEQUENCE) snprintf(buf, size, "SEQUENCE [%04d %s]", 1, lj.name);
    else if (h == H_LJ_PANEL) snprintf(buf, size, "%d:%d", lj.step, lj.steps);
    else buf[0] = 0;
    return buf;
}

static HWND find(HWND parent, const char *cls, const char *name) {
    HWND h = NULL;
    if (!cls) return NULL;
    if (!parent && strcmp(cls, "Winamp v1.x") == 0 && winamp_load()) h = H_WINAMP;
    else if (!lj_load()) return NULL;
    else if (!parent && strcmp(cls, "TLJMainForm") == 0) h = H_LJ_MAIN;
    else if (!parent && strcmp(cls, "TSequenceForm") == 0) h = H_LJ_SEQUENCE;
    else if (parent == H_LJ_MAIN && strcmp(cls, "TSCControlBar") == 0) h = H_LJ_BAR;
    else if (parent == H_LJ_BAR && strcmp(cls, "TPanel") == 0) h = H_LJ_PANEL;
    char buf[300];
    if (h && name && strcmp(name, caption(h, buf, sizeof buf)) != 0) h = NULL;
    return h;
}

HWND FindWindowA(const char *cls, const char *name) {
    pthread_mutex_lock(&lock);
    HWND h = find(NULL, cls, name);
    pthread_mutex_unlock(&lock);
    return h;
}

HWND FindWindowExA(HWND parent, HWND after, const char *cls, const char *name) {
    if (after || !parent) return NULL;
    pthread_mutex_lock(&lock);
    HWND h = find(parent, cls, name);
    pthread_mutex_unlock(&lock);
    return h;
}

BOOL IsWindow(HWND h) {
    return is_fake(h);
}

/* Messages to other windows (Mono's own, e.g. WM_VSCROLL to a text box) do nothing. */
intptr_t SendMessageA(HWND h, unsigned msg, intptr_t wp, intptr_t lp) {
    intptr_t r = 0;
    pthread_mutex_lock(&lock);
    if (h == H_WINAMP && wa.loaded > 0) r = winamp_message(msg, (int)wp, (int)lp);
    else if (is_fake(h)) r = lj_message(h, msg, msg == WM_COPYDATA ? wp : (int)wp, msg == WM_COPYDATA ? lp : (int)lp);
    pthread_mutex_unlock(&lock);
    return r;
}

int GetWindowTextA(HWND h, char *text, int max) {
    char buf[300];
    if (max <= 0) return 0;
    pthread_mutex_lock(&lock);
    snprintf(text, max, "%s", is_fake(h) ? caption(h, buf, sizeof buf) : "");
    pthread_mutex_unlock(&lock);
    return strlen(text);
}

HWND GetMenu(HWND h) {
    return h == H_LJ_SEQUENCE && is_fake(h) ? H_LJ_MENU : NULL;
}

int GetMenuStringA(HWND menu, unsigned item, char *text, int max, unsigned flags) {
    if (menu != H_LJ_MENU || item != 0 || !(flags & MF_BYPOSITION) || max <= 0) return 0;
    snprintf(text, max, "%s", lj.fade ? "&Disable Fade" : "&Enable Fade");
    return strlen(text);
}

DWORD GetWindowThreadProcessId(HWND h, DWORD *pid) {
    int fake = is_fake(h);
    if (pid) *pid = fake ? (DWORD)getpid() : 0;
    return fake ? (DWORD)gettid() : 0;
}

BOOL LockWindowUpdate(HWND h) {
    return 1;
}

/* ---------------------------------------------------------------- processes */

/* A process handle is the process id; its memory is copied directly when it is this process
   (the Winamp stand-in lives here), else read with process_vm_readv. */
void *OpenProcess(DWORD access, BOOL inherit, DWORD pid) {
    return pid != 0 && kill((pid_t)pid, 0) == 0 ? (void *)(uintptr_t)pid : NULL;
}

BOOL ReadProcessMemory(void *process, const void *address, void *buffer, int size, size_t *read) {
    struct iovec local = { buffer, (size_t)size }, remote = { (void *)address, (size_t)size };
    if (process && size > 0 && (pid_t)(uintptr_t)process == getpid()) {
        memcpy(buffer, address, (size_t)size);
        if (read) *read = (size_t)size;
        return 1;
    }
    ssize_t n = process && size > 0 ? process_vm_readv((pid_t)(uintptr_t)process, &local, 1, &remote, 1, 0) : -1;
    if (read) *read = n > 0 ? (size_t)n : 0;
    return n > 0;
}

BOOL CloseHandle(void *h) {
    return h != NULL;
}

/* ---------------------------------------------------------------- keyboard (US layout) */

/* Virtual key, scan code, character, character with Shift. */
static const struct { unsigned char vk, scan; char plain, shifted; } keys[] = {
    {0x08, 0x0E, '\b', '\b'}, {0x09, 0x0F, '\t', '\t'}, {0x0D, 0x1C, '\r', '\r'}, {0x1B, 0x01, 0x1B, 0x1B},
    {0x20, 0x39, ' ', ' '},
    {'0', 0x0B, '0', ')'}, {'1', 0x02, '1', '!'}, {'2', 0x03, '2', '@'}, {'3', 0x04, '3', '#'},
    {'4', 0x05, '4', '$'}, {'5', 0x06, '5', '%'}, {'6', 0x07, '6', '^'}, {'7', 0x08, '7', '&'},
    {'8', 0x09, '8', '*'}, {'9', 0x0A, '9', '('},
    {'A', 0x1E, 'a', 'A'}, {'B', 0x30, 'b', 'B'}, {'C', 0x2E, 'c', 'C'}, {'D', 0x20, 'd', 'D'},
    {'E', 0x12, 'e', 'E'}, {'F', 0x21, 'f', 'F'}, {'G', 0x22, 'g', 'G'}, {'H', 0x23, 'h', 'H'},
    {'I', 0x17, 'i', 'I'}, {'J', 0x24, 'j', 'J'}, {'K', 0x25, 'k', 'K'}, {'L', 0x26, 'l', 'L'},
    {'M', 0x32, 'm', 'M'}, {'N', 0x31, 'n', 'N'}, {'O', 0x18, 'o', 'O'}, {'P', 0x19, 'p', 'P'},
    {'Q', 0x10, 'q', 'Q'}, {'R', 0x13, 'r', 'R'}, {'S', 0x1F, 's', 'S'}, {'T', 0x14, 't', 'T'},
    {'U', 0x16, 'u', 'U'}, {'V', 0x2F, 'v', 'V'}, {'W', 0x11, 'w', 'W'}, {'X', 0x2D, 'x', 'X'},
    {'Y', 0x15, 'y', 'Y'}, {'Z', 0x2C, 'z', 'Z'},
    {0x60, 0x52, '0', '0'}, {0x61, 0x4F, '1', '1'}, {0x62, 0x50, '2', '2'}, {0x63, 0x51, '3', '3'},
    {0x64, 0x4B, '4', '4'}, {0x65, 0x4C, '5', '5'}, {0x66, 0x4D, '6', '6'}, {0x67, 0x47, '7', '7'},
    {0x68, 0x48, '8', '8'}, {0x69, 0x49, '9', '9'}, {0x6A, 0x37, '*', '*'}, {0x6B, 0x4E, '+', '+'},
    {0x6D, 0x4A, '-', '-'}, {0x6E, 0x53, '.', '.'}, {0x6F, 0x35, '/', '/'},
    {0xBA, 0x27, ';', ':'}, {0xBB, 0x0D, '=', '+'}, {0xBC, 0x33, ',', '<'}, {0xBD, 0x0C, '-', '_'},
    {0xBE, 0x34, '.', '>'}, {0xBF, 0x35, '/', '?'}, {0xC0, 0x29, '`', '~'}, {0xDB, 0x1A, '[', '{'},
    {0xDC, 0x2B, '\\', '|'}, {0xDD, 0x1B, ']', '}'}, {0xDE, 0x28, '\'', '"'}, {0xE2, 0x56, '\\', '|'},
    /* keys without a character */
    {0x10, 0x2A, 0, 0}, {0x11, 0x1D, 0, 0}, {0x12, 0x38, 0, 0}, {0x14, 0x3A, 0, 0},
    {0x21, 0x49, 0, 0}, {0x22, 0x51, 0, 0}, {0x23, 0x4F, 0, 0}, {0x24, 0x47, 0, 0},
    {0x25, 0x4B, 0, 0}, {0x26, 0x48, 0, 0}, {0x27, 0x4D, 0, 0}, {0x28, 0x50, 0, 0},
    {0x2D, 0x52, 0, 0}, {0x2E, 0x53, 0, 0},
    {0x70, 0x3B, 0, 0}, {0x71, 0x3C, 0, 0}, {0x72, 0x3D, 0, 0}, {0x73, 0x3E, 0, 0},
    {0x74, 0x3F, 0, 0}, {0x75, 0x40, 0, 0}, {0x76, 0x41, 0, 0}, {0x77, 0x42, 0, 0},
    {0x78, 0x43, 0, 0}, {0x79, 0x44, 0, 0}, {0x7A, 0x57, 0, 0}, {0x7B, 0x58, 0, 0},
};

static int key_index(unsigned vk) {
    for (size_t i = 0; i < sizeof keys / sizeof *keys; i++)
        if (keys[i].vk == vk) return i;
    return -1;
}

unsigned MapVirtualKeyA(unsigned code, unsigned type) {
    int i = key_index(code);
    return type == 0 && i >= 0 ? keys[i].scan : 0; /* MAPVK_VK_TO_VSC only */
}

/* Key states: bit 0x80 down, bit 0x01 toggled. Modifiers and Caps Lock come from the X display. */
BOOL GetKeyboardState(unsigned char *state) {
    static Display *dpy;
    static int tried;
    static const struct { KeySym sym; unsigned char vk, side; } mods[] = {
        {XK_Shift_L, 0x10, 0xA0}, {XK_Shift_R, 0x10, 0xA1}, {XK_Control_L, 0x11, 0xA2},
        {XK_Control_R, 0x11, 0xA3}, {XK_Alt_L, 0x12, 0xA4}, {XK_Alt_R, 0x12, 0xA5},
    };
    memset(state, 0, 256);
    pthread_mutex_lock(&lock);
    if (!tried) {
        tried = 1;
        dpy = XOpenDisplay(NULL);
    }
    if (dpy) {
        char map[32];
        XkbStateRec st;
        XQueryKeymap(dpy, map);
        for (size_t i = 0; i < sizeof mods / sizeof *mods; i++) {
            KeyCode kc = XKeysymToKeycode(dpy, mods[i].sym);
            if (kc && (map[kc / 8] & (1 << (kc % 8)))) state[mods[i].vk] = state[mods[i].side] = 0x80;
        }
        if (XkbGetState(dpy, XkbUseCoreKbd, &st) == Success && (st.locked_mods & LockMask)) state[0x14] |= 0x01;
    }
    pthread_mutex_unlock(&lock);
    return 1;
}

int ToUnicode(unsigned vk, unsigned scan, const unsigned char *state, uint16_t *buf, int size, unsigned flags) {
    int i = key_index(vk);
    if (i < 0 || !keys[i].plain || size <= 0) return 0;
    int shift = state[0x10] & 0x80, ctrl = state[0x11] & 0x80, alt = state[0x12] & 0x80;
    char c = shift ? keys[i].shifted : keys[i].plain;
    if (isalpha((unsigned char)c) && (state[0x14] & 1)) c = shift ? tolower(c) : toupper(c);
    if (ctrl && alt) return 0;
    if (ctrl) {
        if (!isalpha((unsigned char)c)) return 0;
        c = toupper(c) - '@'; /* Ctrl+A is 0x01 */
    }
    buf[0] = (unsigned char)c;
    if (size > 1) buf[1] = 0;
    return 1;
}

/* ---------------------------------------------------------------- shlwapi */

/* Length of the root of a path: "/", "C:\" or "\\server\share\". */
static size_t root_length(const char *p) {
    if (p[0] == '/') return 1;
    if (isalpha((unsigned char)p[0]) && p[1] == ':') return p[2] == '\\' || p[2] == '/' ? 3 : 2;
    if (p[0] == '\\' && p[1] == '\\') {
        const char *s = strchr(p + 2, '\\');
        s = s ? strchr(s + 1, '\\') : NULL;
        return s ? (size_t)(s - p + 1) : strlen(p);
    }
    return 0;
}

static int is_sep(char c) {
    return c == '/' || c == '\\';
}

/* Components compare without case on Windows paths and with case on Unix paths. */
static int same(const char *a, const char *b, size_t n, int nocase) {
    return nocase ? strncasecmp(a, b, n) == 0 : strncmp(a, b, n) == 0;
}

BOOL PathRelativePathToA(char *out, const char *from, DWORD fromAttr, const char *to, DWORD toAttr) {
    if (!out || !from || !to) return 0;
    out[0] = 0;
    size_t rootFrom = root_length(from), rootTo = root_length(to);
    int nocase = from[0] != '/';
    char sep = nocase ? '\\' : '/';
    if (rootFrom == 0 || rootFrom != rootTo || !same(from, to, rootFrom, nocase)) return 0;
    /* A file's own name is not part of the folder it is relative to. */
    size_t fromEnd = strlen(from);
    if (!(fromAttr & FILE_ATTRIBUTE_DIRECTORY))
        while (fromEnd > rootFrom && !is_sep(from[fromEnd - 1])) fromEnd--;
    while (fromEnd > rootFrom && is_sep(from[fromEnd - 1])) fromEnd--;
    /* Common leading components. */
    size_t f = rootFrom, t = rootTo;
    for (;;) {
        size_t fl = strcspn(from + f, "/\\"), tl = strcspn(to + t, "/\\");
        if (f >= fromEnd || fl == 0 || fl != tl || !same(from + f, to + t, fl, nocase)) break;
        f += fl;
        t += tl;
        while (f < fromEnd && is_sep(from[f])) f++;
        while (is_sep(to[t])) t++;
    }
    char result[260];
    size_t n = 0;
    int ups = 0;
    for (size_t i = f; i < fromEnd;) {
        while (i < fromEnd && is_sep(from[i])) i++;
        if (i >= fromEnd) break;
        ups++;
        i += strcspn(from + i, "/\\");
    }
    if (ups == 0) n += snprintf(result, sizeof result, ".");
    for (int i = 0; i < ups && n < sizeof result; i++) n += snprintf(result + n, sizeof result - n, i ? "%c.." : "..", sep);
    if (to[t] && n < sizeof result) n += snprintf(result + n, sizeof result - n, "%c%s", sep, to + t);
    if (n >= sizeof result) return 0;
    for (size_t i = 0; i < n; i++)
        if (is_sep(result[i])) result[i] = sep;
    strcpy(out, result);
    return 1;
}

/* ---------------------------------------------------------------- shell32 */

/* Windows Explorer stand-in: says which folder it was asked to open. */
intptr_t ShellExecuteA(HWND hwnd, const char *op, const char *file, const char *params, const char *dir, int show) {
    fprintf(stderr, "Explorer: %s %s\n", op ? op : "open", file ? file : "");
    return 42; /* above 32 means success */
}
