/*
 * Stand-in for the Windows DLLs that the programs call through DllImport (netapi32, kernel32,
 * advapi32, mpr, winspool.drv, userenv, user32, wtsapi32, shlwapi, PELTAZODriver).
 * Not Windows: each function does its work on this machine, or on the plain-text files of the
 * data folder ($WIN32STUB_DATA, default stubs/win32/data). build.sh makes one shared library
 * and links it under each name that Mono probes for.
 * Strings of CharSet.Auto and Ansi arrive as UTF-8; Unicode ones are UTF-16LE (uint16_t).
 * errno carries the Win32 error code for SetLastError=true.
 */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/utsname.h>
#include <unistd.h>

typedef uint16_t WCHAR;

static const char *data_dir(void)
{
    const char *d = getenv("WIN32STUB_DATA");
    return d && *d ? d : ".";
}

/* First line of data file `name`, or `def` when the file is missing or empty. */
static void read_line(const char *name, const char *def, char *out, size_t len)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", data_dir(), name);
    FILE *f = fopen(path, "r");
    out[0] = 0;
    if (f) {
        if (!fgets(out, (int)len, f))
            out[0] = 0;
        fclose(f);
    }
    out[strcspn(out, "\r\n")] = 0;
    if (!out[0])
        snprintf(out, len, "%s", def);
}

/* UTF-8 to UTF-16LE, for the strings the C# code reads with PtrToStringUni. */
static size_t utf8_to_utf16(const char *s, WCHAR *out, size_t max)
{
    size_t n = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p && n + 2 < max) {
        uint32_t c = *p++;
        if (c >= 0xf0) { c = (c & 7) << 18; c |= (*p++ & 0x3f) << 12; c |= (*p++ & 0x3f) << 6; c |= *p++ & 0x3f; }
        else if (c >= 0xe0) { c = (c & 15) << 12; c |= (*p++ & 0x3f) << 6; c |= *p++ & 0x3f; }
        else if (c >= 0xc0) { c = (c & 31) << 6; c |= *p++ & 0x3f; }
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xd800 | (c >> 10); out[n++] = 0xdc00 | (c & 0x3ff); }
        else out[n++] = (WCHAR)c;
    }
    out[n] = 0;
    return n;
}

/* ---- netapi32 ---- */

typedef struct {
    uint32_t platform_id;
    WCHAR *computername;
    WCHAR *langroup;
    uint32_t ver_major;
    uint32_t ver_minor;
} WKSTA_INFO_100;

/* Level 100: this host's name and the workgroup from data/workgroup; one block, freed by
 * NetApiBufferFree. */
uint32_t NetWkstaGetInfo(void *server, uint32_t level, void **buf)
{
    char host[256], group[256];
    if (level != 100) {
        errno = 124;
        return 124; /* ERROR_INVALID_LEVEL */
    }
    gethostname(host, sizeof host);
    host[sizeof host - 1] = 0;
    read_line("workgroup", "WORKGROUP", group, sizeof group);
    WKSTA_INFO_100 *info = calloc(1, sizeof *info + 2 * 256 * sizeof(WCHAR));
    info->platform_id = 500;
    info->computername = (WCHAR *)(info + 1);
    info->langroup = info->computername + 256;
    utf8_to_utf16(host, info->computername, 256);
    utf8_to_utf16(group, info->langroup, 256);
    info->ver_major = 6;
    info->ver_minor = 1;
    *buf = info;
    return 0;
}

uint32_t NetApiBufferFree(void *buf)
{
    free(buf);
    return 0;
}

/* Backslashes of a Windows path to slashes, into out. */
static void unix_path(const char *in, char *out, size_t len)
{
    size_t i;
    for (i = 0; in[i] && i + 1 < len; i++)
        out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = 0;
}

/* ---- advapi32: the event log, read from Mono's local event log folder ---- */

typedef struct { char name[256]; } EVENTLOG;

/* The folder of MONO_EVENTLOG_TYPE=local:<dir>; NULL when the event log is not kept in files. */
static const char *eventlog_dir(void)
{
    const char *t = getenv("MONO_EVENTLOG_TYPE");
    return t && !strncmp(t, "local:", 6) && t[6] ? t + 6 : NULL;
}

void *OpenEventLog(const char *server, const char *source)
{
    if (!eventlog_dir() || !source || !*source) {
        errno = 2; /* ERROR_FILE_NOT_FOUND */
        return NULL;
    }
    EVENTLOG *h = calloc(1, sizeof *h);
    snprintf(h->name, sizeof h->name, "%s", source);
    return h;
}

static int by_number(const struct dirent **a, const struct dirent **b)
{
    return atoi((*a)->d_name) - atoi((*b)->d_name);
}

static int is_entry(const struct dirent *d)
{
    size_t n = strlen(d->d_name);
    return n > 4 && !strcmp(d->d_name + n - 4, ".log");
}

/* Copies each entry of the log, oldest first, into a new file; fails when the file exists. */
int BackupEventLog(void *handle, const char *file)
{
    EVENTLOG *h = handle;
    char path[4096], logdir[4096];
    struct dirent **list = NULL;
    unix_path(file, path, sizeof path);
    int out = open(path, O_WRONLY | O_CREAT | O_EXCL, 0644);
    if (out < 0) {
        errno = errno == EEXIST ? 183 : errno == ENOENT ? 3 : 5;
        return 0;
    }
    snprintf(logdir, sizeof logdir, "%s/%s", eventlog_dir(), h->name);
    int n = scandir(logdir, &list, is_entry, by_number);
    for (int i = 0; i < n; i++) {
        char entry[8192], buf[8192];
        snprintf(entry, sizeof entry, "%s/%s", logdir, list[i]->d_name);
        FILE *in = fopen(entry, "rb");
        size_t r;
        while (in && (r = fread(buf, 1, sizeof buf, in)) > 0)
            if (write(out, buf, r) < 0)
                break;
        if (in)
            fclose(in);
        if (write(out, "\n\n", 2) < 0)
            break;
        free(list[i]);
    }
    free(list);
    close(out);
    return 1;
}

int CloseEventLog(void *handle)
{
    free(handle);
    return 1;
}

/* ---- kernel32: the version of this machine's kernel, on the NT platform ---- */

typedef struct {
    int32_t dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    char szCSDVersion[128];
    int16_t wServicePackMajor, wServicePackMinor, wSuiteMask;
    uint8_t wProductType, wReserved;
} OSVERSIONINFOEXA;

int GetVersionExA(OSVERSIONINFOEXA *vi)
{
    struct utsname u;
    int size = vi->dwOSVersionInfoSize;
    if ((size != 148 && size != 156) || uname(&u) != 0) {
        errno = 122; /* ERROR_INSUFFICIENT_BUFFER */
        return 0;
    }
    memset(vi, 0, size);
    vi->dwOSVersionInfoSize = size;
    sscanf(u.release, "%d.%d.%d", &vi->dwMajorVersion, &vi->dwMinorVersion, &vi->dwBuildNumber);
    vi->dwPlatformId = 2; /* VER_PLATFORM_WIN32_NT */
    return 1;
}

/* No edition here: PRODUCT_UNDEFINED. */
int GetProductInfo(int major, int minor, int spmajor, int spminor, uint32_t *type)
{
    *type = 0;
    return 1;
}
