/*
 * Stand-in for the Windows DLLs that the programs call through DllImport (netapi32, kernel32,
 * advapi32, mpr, winspool.drv, userenv, user32, wtsapi32, shlwapi, PELTAZODriver).
 * Not Windows: each function does its work on this machine, or on the plain-text files of the
 * data folder ($WIN32STUB_DATA, default stubs/win32/data). build.sh makes one shared library
 * and links it under each name that Mono probes for.
 * Strings of CharSet.Auto and Ansi arrive as UTF-8; Unicode ones are UTF-16LE (uint16_t).
 * errno carries the Win32 error code for SetLastError=true.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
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
