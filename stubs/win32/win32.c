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
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/utsname.h>
#include <unistd.h>

extern char **environ;

typedef uint16_t WCHAR;

static const char *data_dir(void)
{
    const char *d = getenv("WIN32STUB_DATA");
    return d && *d ? d : ".";
}

/* Data file `name` of the data folder, opened with fopen's mode; NULL when it can't be. */
static FILE *open_data(const char *name, const char *mode)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", data_dir(), name);
    return fopen(path, mode);
}

/* First line of data file `name`, or `def` when the file is missing or empty. */
static void read_line(const char *name, const char *def, char *out, size_t len)
{
    FILE *f = open_data(name, "r");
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

/* ---- handles: tokens and files are pointers to a HANDLE_DATA ---- */

#define HANDLE_MAGIC 0x57333248u
enum { H_TOKEN = 1, H_FILE, H_FIND, H_SNAPSHOT, H_PROCESS };

typedef struct {
    uint32_t magic;
    int kind;
    int fd;          /* H_FILE */
    int rid;         /* H_TOKEN: the account */
    char name[256];  /* H_TOKEN: user; H_FIND: pattern folder */
    void *data;      /* H_FIND: DIR*; H_SNAPSHOT: process list */
    int pos;
} HANDLE_DATA;

static HANDLE_DATA *new_handle(int kind)
{
    HANDLE_DATA *h = calloc(1, sizeof *h);
    h->magic = HANDLE_MAGIC;
    h->kind = kind;
    h->fd = -1;
    return h;
}

static HANDLE_DATA *as_handle(void *p, int kind)
{
    HANDLE_DATA *h = p;
    return h && p != (void *)-1 && h->magic == HANDLE_MAGIC && (!kind || h->kind == kind) ? h : NULL;
}

void *GetCurrentProcess(void)
{
    return (void *)-1;
}

int CloseHandle(void *p)
{
    HANDLE_DATA *h = as_handle(p, 0);
    if (!h)
        return p == (void *)-1;
    if (h->fd >= 0)
        close(h->fd);
    h->magic = 0;
    free(h->data);
    free(h);
    return 1;
}

/* ---- advapi32: accounts of data/accounts, one "name:password" a line; the n-th has the
 * relative id 1000 + n and the SID S-1-5-21-1000-2000-3000-<rid> ---- */

/* The rid of the account named user (case-insensitive), or, with user NULL, of the rid wanted;
 * -1 when there is none. Its name and password into name and pw (len bytes each) when given. */
static int find_account(const char *user, int wanted, char *name, char *pw, size_t len)
{
    char line[512];
    int rid = -1, n = 0;
    FILE *f = open_data("accounts", "r");
    while (f && rid < 0 && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *colon = strchr(line, ':');
        if (!colon)
            continue;
        *colon = 0;
        if (user ? !strcasecmp(line, user) : 1000 + n == wanted) {
            rid = 1000 + n;
            if (name)
                snprintf(name, len, "%s", line);
            if (pw)
                snprintf(pw, len, "%s", colon + 1);
        }
        n++;
    }
    if (f)
        fclose(f);
    return rid;
}

/* This machine, "." and the workgroup are the local account database. */
static int is_local_domain(const char *domain)
{
    char host[256], group[256];
    gethostname(host, sizeof host);
    read_line("workgroup", "WORKGROUP", group, sizeof group);
    return !domain || !*domain || !strcmp(domain, ".") || !strcasecmp(domain, host) || !strcasecmp(domain, group);
}

int LogonUser(const char *user, const char *domain, const char *password, int type, int provider, void **token)
{
    char pw[256];
    int rid = user ? find_account(user, 0, NULL, pw, sizeof pw) : -1;
    *token = NULL;
    if (rid < 0 || !is_local_domain(domain) || strcmp(pw, password ? password : "")) {
        errno = 1326; /* ERROR_LOGON_FAILURE */
        return 0;
    }
    HANDLE_DATA *h = new_handle(H_TOKEN);
    h->rid = rid;
    snprintf(h->name, sizeof h->name, "%s", user);
    *token = h;
    return 1;
}

static const uint32_t SID_SUBS[4] = { 21, 1000, 2000, 3000 };

int LookupAccountName(const char *system, const char *account, uint8_t *sid, uint32_t *cbSid,
                      char *domain, uint32_t *cchDomain, int *use)
{
    char host[256];
    const char *slash = account ? strrchr(account, '\\') : NULL;
    const char *user = slash ? slash + 1 : account;
    int rid = user ? find_account(user, 0, NULL, NULL, 0) : -1;
    gethostname(host, sizeof host);
    if (rid < 0) {
        errno = 1332; /* ERROR_NONE_MAPPED */
        return 0;
    }
    if (!sid || *cbSid < 28 || *cchDomain < strlen(host) + 1) {
        *cbSid = 28;
        *cchDomain = strlen(host) + 1;
        errno = 122;
        return 0;
    }
    sid[0] = 1;                 /* revision */
    sid[1] = 5;                 /* sub-authorities */
    memset(sid + 2, 0, 6);
    sid[7] = 5;                 /* NT authority */
    for (int i = 0; i < 5; i++) {
        uint32_t v = i < 4 ? SID_SUBS[i] : (uint32_t)rid;
        memcpy(sid + 8 + 4 * i, &v, 4);
    }
    *cbSid = 28;
    strcpy(domain, host);
    *cchDomain = strlen(host);
    *use = 1; /* SidTypeUser */
    return 1;
}

/* "S-1-<authority>-<sub>..." in memory that Marshal.FreeHGlobal (free) releases. */
int ConvertSidToStringSid(const uint8_t *sid, char **out)
{
    if (!sid || sid[0] != 1) {
        errno = 1337; /* ERROR_INVALID_SID */
        return 0;
    }
    char *s = malloc(16 + 11 * sid[1]);
    int n = sprintf(s, "S-1-%u", sid[7]);
    for (int i = 0; i < sid[1]; i++) {
        uint32_t v;
        memcpy(&v, sid + 8 + 4 * i, 4);
        n += sprintf(s + n, "-%u", v);
    }
    *out = s;
    return 1;
}

/* ---- advapi32: the thread's identity, as recorded here (the process keeps its own) ---- */

static __thread int thread_rid = -1;

int ImpersonateLoggedOnUser(void *token)
{
    HANDLE_DATA *h = as_handle(token, H_TOKEN);
    if (!h) {
        errno = 6; /* ERROR_INVALID_HANDLE */
        return 0;
    }
    thread_rid = h->rid;
    return 1;
}

int RevertToSelf(void)
{
    thread_rid = -1;
    return 1;
}

/* ---- kernel32: files, over this machine's file system (backslashes become slashes) ---- */

static int win32_error(int e, int path_error)
{
    switch (e) {
    case ENOENT: case ENOTDIR: return path_error;
    case EEXIST: return 183;         /* ERROR_ALREADY_EXISTS */
    case EACCES: case EPERM: return 5;
    case ENOTEMPTY: return 145;      /* ERROR_DIR_NOT_EMPTY */
    case EXDEV: return 17;           /* ERROR_NOT_SAME_DEVICE */
    default: return 31;              /* ERROR_GEN_FAILURE */
    }
}

static int fail(int error)
{
    errno = error;
    return 0;
}

#define GENERIC_WRITE 0x40000000u
#define INVALID_HANDLE ((void *)-1)

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *sa, uint32_t disposition,
                 uint32_t flags, void *tmpl)
{
    char path[4096];
    int mode = access & GENERIC_WRITE ? O_WRONLY : O_RDONLY;
    unix_path(name, path, sizeof path);
    if (disposition == 1) mode |= O_CREAT | O_EXCL;      /* CREATE_NEW */
    else if (disposition == 2) mode |= O_CREAT | O_TRUNC; /* CREATE_ALWAYS */
    int fd = open(path, mode, 0644);
    if (fd < 0) {
        errno = errno == EEXIST ? 80 : win32_error(errno, disposition == 3 ? 2 : 3);
        return INVALID_HANDLE;
    }
    HANDLE_DATA *h = new_handle(H_FILE);
    h->fd = fd;
    return h;
}

int ReadFile(void *file, uint8_t *buf, uint32_t len, uint32_t *done, void *overlapped)
{
    HANDLE_DATA *h = as_handle(file, H_FILE);
    ssize_t n = h ? read(h->fd, buf, len) : -1;
    *done = n > 0 ? (uint32_t)n : 0;
    return n < 0 ? fail(h ? win32_error(errno, 2) : 6) : 1;
}

int WriteFile(void *file, const uint8_t *buf, uint32_t len, uint32_t *done, void *overlapped)
{
    HANDLE_DATA *h = as_handle(file, H_FILE);
    ssize_t n = h ? write(h->fd, buf, len) : -1;
    *done = n > 0 ? (uint32_t)n : 0;
    return n < 0 ? fail(h ? win32_error(errno, 2) : 6) : 1;
}

int FlushFileBuffers(void *file)
{
    HANDLE_DATA *h = as_handle(file, H_FILE);
    return h && fsync(h->fd) == 0 ? 1 : fail(6);
}

#define FILE_ATTRIBUTE_DIRECTORY 0x10u
#define FILE_ATTRIBUTE_NORMAL 0x80u

static uint32_t attributes(const struct stat *st)
{
    return S_ISDIR(st->st_mode) ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
}

uint32_t GetFileAttributes(const char *name)
{
    char path[4096];
    struct stat st;
    unix_path(name, path, sizeof path);
    if (stat(path, &st) != 0) {
        errno = win32_error(errno, errno == ENOENT ? 2 : 3);
        return 0xFFFFFFFFu;
    }
    return attributes(&st);
}

typedef struct {
    uint32_t dwFileAttributes;
    uint32_t ftCreationTime[2], ftLastAccessTime[2], ftLastWriteTime[2];
    uint32_t nFileSizeHigh, nFileSizeLow, dwReserved0, dwReserved1;
    char cFileName[260];
    char cAlternateFileName[14];
} WIN32_FIND_DATAA;

/* Seconds since 1970 as a FILETIME (100 ns since 1601). */
static void filetime(time_t t, uint32_t ft[2])
{
    uint64_t v = ((uint64_t)t + 11644473600ull) * 10000000ull;
    ft[0] = (uint32_t)v;
    ft[1] = (uint32_t)(v >> 32);
}

/* Fills the entry after the handle's position; 0 at the end. */
static int next_entry(HANDLE_DATA *h, WIN32_FIND_DATAA *data)
{
    struct dirent *d;
    while ((d = readdir((DIR *)h->data))) {
        char full[8192];
        struct stat st;
        snprintf(full, sizeof full, "%s/%s", h->name, d->d_name);
        if (stat(full, &st) != 0)
            continue;
        memset(data, 0, sizeof *data);
        data->dwFileAttributes = attributes(&st);
        filetime(st.st_ctime, data->ftCreationTime);
        filetime(st.st_atime, data->ftLastAccessTime);
        filetime(st.st_mtime, data->ftLastWriteTime);
        data->nFileSizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
        data->nFileSizeLow = (uint32_t)st.st_size;
        snprintf(data->cFileName, sizeof data->cFileName, "%s", d->d_name);
        return 1;
    }
    return 0;
}

/* "<folder>\*" lists the folder. */
void *FindFirstFile(const char *pattern, WIN32_FIND_DATAA *data)
{
    HANDLE_DATA *h = new_handle(H_FIND);
    unix_path(pattern, h->name, sizeof h->name);
    char *star = strrchr(h->name, '/');
    if (star)
        *star = 0;
    DIR *dir = opendir(h->name);
    if (!dir) {
        errno = win32_error(errno, 3);
        free(h);
        return INVALID_HANDLE;
    }
    h->data = dir;
    if (!next_entry(h, data)) {
        closedir(dir);
        free(h);
        errno = 18; /* ERROR_NO_MORE_FILES */
        return INVALID_HANDLE;
    }
    return h;
}

int FindNextFile(void *find, WIN32_FIND_DATAA *data)
{
    HANDLE_DATA *h = as_handle(find, H_FIND);
    return h && next_entry(h, data) ? 1 : fail(18);
}

int FindClose(void *find)
{
    HANDLE_DATA *h = as_handle(find, H_FIND);
    if (!h)
        return fail(6);
    closedir((DIR *)h->data);
    h->data = NULL;
    return CloseHandle(h);
}

int CreateDirectory(const char *name, void *sa)
{
    char path[4096];
    unix_path(name, path, sizeof path);
    return mkdir(path, 0755) == 0 ? 1 : fail(win32_error(errno, 3));
}

int RemoveDirectory(const char *name)
{
    char path[4096];
    unix_path(name, path, sizeof path);
    return rmdir(path) == 0 ? 1 : fail(win32_error(errno, 2));
}

int DeleteFile(const char *name)
{
    char path[4096];
    unix_path(name, path, sizeof path);
    return unlink(path) == 0 ? 1 : fail(win32_error(errno, 2));
}

int MoveFile(const char *from, const char *to)
{
    char a[4096], b[4096];
    struct stat st;
    unix_path(from, a, sizeof a);
    unix_path(to, b, sizeof b);
    if (stat(a, &st) != 0)
        return fail(win32_error(errno, 2));
    if (stat(b, &st) == 0)
        return fail(183);
    return rename(a, b) == 0 ? 1 : fail(win32_error(errno, 3));
}

int CopyFile(const char *from, const char *to, int fail_if_exists)
{
    char a[4096], b[4096], buf[8192];
    unix_path(from, a, sizeof a);
    unix_path(to, b, sizeof b);
    int in = open(a, O_RDONLY);
    if (in < 0)
        return fail(win32_error(errno, 2));
    int out = open(b, O_WRONLY | O_CREAT | (fail_if_exists ? O_EXCL : O_TRUNC), 0644);
    if (out < 0) {
        int e = errno == EEXIST ? 80 : win32_error(errno, 3);
        close(in);
        return fail(e);
    }
    ssize_t n;
    while ((n = read(in, buf, sizeof buf)) > 0)
        if (write(out, buf, n) != n)
            break;
    close(in);
    close(out);
    return 1;
}

/* ---- userenv: a profile is the folder profiles/<user> of the data folder ---- */

int GetUserProfileDirectory(void *token, char *dir, int *size)
{
    HANDLE_DATA *h = as_handle(token, H_TOKEN);
    char path[4096];
    if (!h)
        return fail(6);
    snprintf(path, sizeof path, "%s/profiles/%s", data_dir(), h->name);
    if ((int)strlen(path) + 1 > *size) {
        *size = strlen(path) + 1;
        return fail(122);
    }
    strcpy(dir, path);
    return 1;
}

/* ---- mpr: network drives, recorded one line each in mpr.log of the data folder ---- */

typedef struct {
    uint32_t dwScope, dwType, dwDisplayType, dwUsage;
    char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCEA;

static void record(const char *what, const char *a, const char *b)
{
    FILE *f = open_data("mpr.log", "a");
    if (f) {
        fprintf(f, "%s %s %s\n", what, a ? a : "", b ? b : "");
        fclose(f);
    }
}

int WNetAddConnection2(NETRESOURCEA *res, const char *password, const char *user, uint32_t flags)
{
    record("add", res->lpLocalName, res->lpRemoteName);
    return 0;
}

int WNetCancelConnection2(const char *name, uint32_t flags, int force)
{
    record("cancel", name, NULL);
    return 0;
}

/* ---- winspool: printers (data/printers: "name<TAB>port<TAB>driver") and ports (data/ports:
 * "name<TAB>monitor<TAB>description<TAB>type"), level 2, UTF-16 strings after the array ---- */

#define MAX_ROWS 64

/* Splits each line of a data file into up to 4 tab-separated fields; the row count. */
static int read_rows(const char *name, char rows[MAX_ROWS][4][256])
{
    char line[1024];
    int n = 0;
    FILE *f = open_data(name, "r");
    while (f && n < MAX_ROWS && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!*line)
            continue;
        char *p = line;
        for (int i = 0; i < 4; i++) {
            size_t len = strcspn(p, "\t");
            snprintf(rows[n][i], 256, "%.*s", (int)len, p);
            p += len + (p[len] ? 1 : 0);
        }
        n++;
    }
    if (f)
        fclose(f);
    return n;
}

/* Lays out count records of `size` bytes with the first 3 fields as string pointers at the
 * offsets given, strings after them, and the 4th as a number at type_offset unless that is -1;
 * the two-call sizing of EnumPrinters and EnumPorts. */
static int enum_records(const char *file, size_t size, const int *offsets, int type_offset,
                        uint8_t *buf, uint32_t len, uint32_t *needed, uint32_t *count)
{
    static char rows[MAX_ROWS][4][256];
    int n = read_rows(file, rows);
    size_t total = n * size;
    for (int r = 0; r < n; r++)
        for (int i = 0; i < 3; i++)
            total += (strlen(rows[r][i]) + 1) * sizeof(WCHAR);
    *needed = total;
    *count = 0;
    if (!buf || len < total)
        return fail(122);
    memset(buf, 0, total);
    WCHAR *strings = (WCHAR *)(buf + n * size);
    for (int r = 0; r < n; r++) {
        for (int i = 0; i < 3; i++) {
            memcpy(buf + r * size + offsets[i], &strings, sizeof strings);
            strings += utf8_to_utf16(rows[r][i], strings, 256) + 1;
        }
        if (type_offset >= 0)
            *(uint32_t *)(buf + r * size + type_offset) = atoi(rows[r][3]);
    }
    *count = n;
    return 1;
}

int EnumPrinters(uint32_t flags, void *name, uint32_t level, uint8_t *buf, uint32_t len, uint32_t *needed, uint32_t *count)
{
    /* PRINTER_INFO_2: pPrinterName at 8, pPortName at 24, pDriverName at 32; 136 bytes */
    static const int offsets[] = { 8, 24, 32 };
    return enum_records("printers", 136, offsets, -1, buf, len, needed, count);
}

int EnumPorts(const char *server, uint32_t level, uint8_t *buf, uint32_t len, uint32_t *needed, uint32_t *count)
{
    /* PORT_INFO_2: pPortName 0, pMonitorName 8, pDescription 16, fPortType 24; 32 bytes */
    static const int offsets[] = { 0, 8, 16 };
    return enum_records("ports", 32, offsets, 24, buf, len, needed, count);
}

/* ---- kernel32 toolhelp and the process token: this machine's processes from /proc ---- */

typedef struct {
    uint32_t dwSize, cntUsage, th32ProcessID;
    uintptr_t th32DefaultHeapID;
    uint32_t th32ModuleID, cntThreads, th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[260];
} PROCESSENTRY32A;

static int is_pid(const struct dirent *d)
{
    return d->d_name[0] >= '1' && d->d_name[0] <= '9';
}

void *CreateToolhelp32Snapshot(uint32_t flags, uint32_t pid)
{
    HANDLE_DATA *h = new_handle(H_SNAPSHOT);
    struct dirent **list;
    int n = scandir("/proc", &list, is_pid, by_number);
    int *pids = calloc(n > 0 ? n + 1 : 1, sizeof *pids);
    for (int i = 0; i < n; i++) {
        pids[i] = atoi(list[i]->d_name);
        free(list[i]);
    }
    if (n > 0)
        free(list);
    h->data = pids;
    h->rid = n > 0 ? n : 0;
    return h;
}

static int next_process(void *snapshot, PROCESSENTRY32A *e)
{
    HANDLE_DATA *h = as_handle(snapshot, H_SNAPSHOT);
    while (h && h->pos < h->rid) {
        int pid = ((int *)h->data)[h->pos++];
        char path[64], comm[260] = "";
        snprintf(path, sizeof path, "/proc/%d/comm", pid);
        FILE *f = fopen(path, "r");
        if (!f)
            continue;
        if (!fgets(comm, sizeof comm, f))
            comm[0] = 0;
        fclose(f);
        comm[strcspn(comm, "\n")] = 0;
        uint32_t size = e->dwSize;
        memset(e, 0, sizeof *e);
        e->dwSize = size;
        e->th32ProcessID = pid;
        snprintf(e->szExeFile, sizeof e->szExeFile, "%s", comm);
        return 1;
    }
    return fail(18);
}

int Process32First(void *snapshot, PROCESSENTRY32A *e)
{
    HANDLE_DATA *h = as_handle(snapshot, H_SNAPSHOT);
    if (h)
        h->pos = 0;
    return next_process(snapshot, e);
}

int Process32Next(void *snapshot, PROCESSENTRY32A *e)
{
    return next_process(snapshot, e);
}

/* The Linux session of the process. */
int ProcessIdToSessionId(uint32_t pid, uint32_t *session)
{
    pid_t s = getsid(pid);
    if (s < 0)
        return fail(87);
    *session = s;
    return 1;
}

void *OpenProcess(uint32_t access, int inherit, uint32_t pid)
{
    char path[64];
    struct stat st;
    snprintf(path, sizeof path, "/proc/%u", pid);
    if (stat(path, &st) != 0) {
        errno = 87;
        return NULL;
    }
    HANDLE_DATA *h = new_handle(H_PROCESS);
    h->rid = st.st_uid;
    return h;
}

/* The token of a process is its Unix user (uid in rid, SID S-1-22-1-<uid>); of
 * GetCurrentProcess, this process's. */
int OpenProcessToken(void *process, uint32_t access, void **token)
{
    HANDLE_DATA *p = as_handle(process, H_PROCESS);
    if (!p && process != (void *)-1)
        return fail(6);
    HANDLE_DATA *h = new_handle(H_TOKEN);
    h->rid = p ? p->rid : (int)getuid();
    h->pos = 1; /* a Unix user, not an account of data/accounts */
    *token = h;
    return 1;
}

static void make_sid(uint8_t *sid, uint8_t authority, int count, const uint32_t *subs)
{
    memset(sid, 0, 8);
    sid[0] = 1;
    sid[1] = count;
    sid[7] = authority;
    memcpy(sid + 8, subs, 4 * count);
}

/* TokenUser (1): TOKEN_USER { SID_AND_ATTRIBUTES { PSID, DWORD } } with the SID after it. */
int GetTokenInformation(void *token, int cls, uint8_t *buf, int len, int *needed)
{
    HANDLE_DATA *h = as_handle(token, H_TOKEN);
    if (!h || cls != 1)
        return fail(87);
    *needed = 16 + 28;
    if (!buf || len < *needed)
        return fail(122);
    uint8_t *sid = buf + 16;
    memcpy(buf, &sid, sizeof sid);
    memset(buf + 8, 0, 8);
    if (h->pos) {
        uint32_t subs[2] = { 1, (uint32_t)h->rid };
        make_sid(sid, 22, 2, subs);
    } else {
        uint32_t subs[5] = { SID_SUBS[0], SID_SUBS[1], SID_SUBS[2], SID_SUBS[3], (uint32_t)h->rid };
        make_sid(sid, 5, 5, subs);
    }
    return 1;
}

/* S-1-22-1-<uid>: the Unix user; S-1-5-21-1000-2000-3000-<rid>: an account of data/accounts. */
int LookupAccountSid(const char *system, const uint8_t *sid, char *name, uint32_t *cchName,
                     char *domain, uint32_t *cchDomain, int *use)
{
    char user[512] = "", host[256];
    uint32_t last;
    gethostname(host, sizeof host);
    memcpy(&last, sid + 8 + 4 * (sid[1] - 1), 4);
    if (sid[7] == 22) {
        struct passwd *pw = getpwuid(last);
        snprintf(user, sizeof user, "%s", pw ? pw->pw_name : "");
    } else {
        find_account(NULL, last, user, NULL, sizeof user);
    }
    if (!*user)
        return fail(1332);
    if (*cchName <= strlen(user) || *cchDomain <= strlen(host)) {
        *cchName = strlen(user) + 1;
        *cchDomain = strlen(host) + 1;
        return fail(122);
    }
    strcpy(name, user);
    strcpy(domain, host);
    *cchName = strlen(user);
    *cchDomain = strlen(host);
    *use = 1;
    return 1;
}

/* ---- shlwapi: the program of an extension, from data/assoc ("<.ext><TAB><program>") ---- */

static size_t utf16_to_utf8(const WCHAR *s, char *out, size_t max)
{
    size_t n = 0;
    for (; s && *s && n + 4 < max; s++) {
        uint32_t c = *s;
        if (c >= 0xd800 && c < 0xdc00 && s[1]) { c = 0x10000 + ((c - 0xd800) << 10) + (s[1] - 0xdc00); s++; }
        if (c < 0x80) out[n++] = c;
        else if (c < 0x800) { out[n++] = 0xc0 | c >> 6; out[n++] = 0x80 | (c & 0x3f); }
        else if (c < 0x10000) { out[n++] = 0xe0 | c >> 12; out[n++] = 0x80 | ((c >> 6) & 0x3f); out[n++] = 0x80 | (c & 0x3f); }
        else { out[n++] = 0xf0 | c >> 18; out[n++] = 0x80 | ((c >> 12) & 0x3f); out[n++] = 0x80 | ((c >> 6) & 0x3f); out[n++] = 0x80 | (c & 0x3f); }
    }
    out[n] = 0;
    return n;
}

uint32_t AssocQueryString(uint32_t flags, uint32_t str, const WCHAR *assoc, const WCHAR *extra, WCHAR *out, uint32_t *cch)
{
    static char rows[MAX_ROWS][4][256];
    char ext[256];
    WCHAR program[512];
    utf16_to_utf8(assoc, ext, sizeof ext);
    int n = read_rows("assoc", rows);
    for (int r = 0; r < n; r++) {
        if (strcasecmp(rows[r][0], ext))
            continue;
        uint32_t len = utf8_to_utf16(rows[r][1], program, 512);
        if (!out || *cch <= len) {
            *cch = len + 1;
            return out ? 0x8007007Au : 1; /* E_POINTER-like: too small; S_FALSE: the size */
        }
        memcpy(out, program, (len + 1) * sizeof(WCHAR));
        *cch = len + 1;
        return 0;
    }
    return 0x80070483u; /* HRESULT_FROM_WIN32(ERROR_NO_ASSOCIATION) */
}

/* ---- user32, PELTAZODriver: one window station and desktop, whose DACL changes are only
 * counted ---- */

void *OpenWindowStation(const char *name, int inherit, uint32_t access)
{
    return new_handle(H_PROCESS);
}

void *OpenDesktop(const char *name, uint32_t flags, int inherit, uint32_t access)
{
    return new_handle(H_PROCESS);
}

int CloseWindowStation(void *h) { return CloseHandle(h); }
int CloseDesktop(void *h) { return CloseHandle(h); }

int AddDacl(void *token, void *winsta, void *desk)
{
    record("adddacl", "winsta0", "default");
    return as_handle(token, H_TOKEN) ? 1 : fail(6);
}

int RemoveDacl(void *token, void *winsta, void *desk)
{
    record("removedacl", "winsta0", "default");
    return 1;
}

/* ---- userenv and CreateProcessAsUser: the user's environment, a spawned command line ---- */

int CreateEnvironmentBlock(WCHAR **env, void *token, int inherit)
{
    HANDLE_DATA *h = as_handle(token, H_TOKEN);
    char vars[2048];
    if (!h)
        return fail(6);
    int n = snprintf(vars, sizeof vars, "USERNAME=%s|USERPROFILE=%s/profiles/%s|PATH=%s|",
                     h->name, data_dir(), h->name, getenv("PATH") ? getenv("PATH") : "/usr/bin:/bin");
    WCHAR *block = calloc(n + 2, sizeof(WCHAR));
    utf8_to_utf16(vars, block, n + 2);
    for (int i = 0; i < n; i++)
        if (block[i] == '|')
            block[i] = 0;
    *env = block;
    return 1;
}

int DestroyEnvironmentBlock(WCHAR *env)
{
    free(env);
    return 1;
}

typedef struct {
    void *hProcess, *hThread;
    uint32_t dwProcessId, dwThreadId;
} PROCESS_INFORMATION_;

/* Splits a command line into argv as Windows programs do: blanks separate, quotes group, 2n
 * backslashes before a quote give n and the quote groups, 2n+1 give n and a literal quote. */
static void split_cmdline(const char *s, char **argv, int max, char *o)
{
    int n = 0;
    while (n < max - 1) {
        while (*s == ' ' || *s == '\t')
            s++;
        if (!*s)
            break;
        argv[n++] = o;
        int quoted = 0;
        while (*s && (quoted || (*s != ' ' && *s != '\t'))) {
            int bs = 0;
            while (*s == '\\') {
                bs++;
                s++;
            }
            if (*s == '"') {
                for (int i = 0; i < bs / 2; i++)
                    *o++ = '\\';
                if (bs % 2)
                    *o++ = '"';
                else
                    quoted = !quoted;
                s++;
            } else {
                for (int i = 0; i < bs; i++)
                    *o++ = '\\';
                if (*s && (quoted || (*s != ' ' && *s != '\t')))
                    *o++ = *s++;
            }
        }
        *o++ = 0;
    }
    argv[n] = NULL;
}

/* Runs the command line's program with its arguments split as on Windows (no shell), with the
 * UTF-16 environment block; the new process's real id. */
int CreateProcessAsUser(void *token, const char *app, const char *cmdline, void *pa, void *ta, int inherit,
                        uint32_t flags, const WCHAR *env, const char *dir, void *si, PROCESS_INFORMATION_ *pi)
{
    if (!as_handle(token, H_TOKEN))
        return fail(6);
    char *envp[64], *argv[256], args[8192];
    if (strlen(cmdline) >= sizeof args)
        return fail(206); /* ERROR_FILENAME_EXCED_RANGE */
    split_cmdline(cmdline, argv, 256, args);
    if (!argv[0])
        return fail(2);
    int n = 0;
    for (const WCHAR *p = env; p && *p && n < 63; p++) {
        char var[2048];
        utf16_to_utf8(p, var, sizeof var);
        envp[n++] = strdup(var);
        while (*p)
            p++;
    }
    envp[n] = NULL;
    pid_t pid = fork();
    if (pid == 0) {
        setsid();
        execve(argv[0], argv, env ? envp : environ);
        _exit(127);
    }
    for (int i = 0; i < n; i++)
        free(envp[i]);
    if (pid < 0)
        return fail(8);
    HANDLE_DATA *hp = new_handle(H_PROCESS), *ht = new_handle(H_PROCESS);
    hp->rid = ht->rid = pid;
    pi->hProcess = hp;
    pi->hThread = ht;
    pi->dwProcessId = pi->dwThreadId = pid;
    return 1;
}
