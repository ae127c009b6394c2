/*
 * Stand-in for kernel32.dll's file, directory and volume functions that CyClone calls (Win32API.Modules.Kernel32),
 * doing the work on Linux. Built by gcc into libkernel32.so and mapped by SharedLib.dll.config.
 *
 * Strings are UTF-16. Paths lose a "\\?\" prefix ("\\?\UNC\srv\share" becomes "//srv/share") and "\" becomes "/".
 * Failing calls set errno to the Win32 error code, which Mono hands to Marshal.GetLastWin32Error.
 * Handles of CreateFileW are file descriptors; FindFirstFileW handles are allocated search states.
 * Attributes: DIRECTORY, ARCHIVE for files, READONLY when the owner cannot write, HIDDEN for dot names,
 * REPARSE_POINT for symbolic links; creation time is the earlier of the change and modification times (as Mono
 * reports it) and cannot be set. Junctions (mount point reparse points) are symbolic links. Share modes are not
 * enforced and files are sparse without marking. A move delayed until restart is not supported.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef struct { DWORD low, high; } FILETIME;

typedef struct {
    DWORD attributes;
    FILETIME creation, access, write;
    DWORD sizeHigh, sizeLow;
} WIN32_FILE_ATTRIBUTE_DATA;

typedef struct {
    DWORD attributes;
    FILETIME creation, access, write;
    DWORD sizeHigh, sizeLow, reserved0, reserved1;
    WCHAR fileName[260];
    WCHAR alternateFileName[14];
} WIN32_FIND_DATAW;

enum {
    ERROR_INVALID_FUNCTION = 1, ERROR_FILE_NOT_FOUND = 2, ERROR_PATH_NOT_FOUND = 3, ERROR_ACCESS_DENIED = 5,
    ERROR_INVALID_HANDLE = 6, ERROR_NOT_SAME_DEVICE = 17, ERROR_NO_MORE_FILES = 18, ERROR_WRITE_PROTECT = 19,
    ERROR_SHARING_VIOLATION = 32, ERROR_NOT_SUPPORTED = 50, ERROR_FILE_EXISTS = 80, ERROR_INVALID_PARAMETER = 87,
    ERROR_DISK_FULL = 112, ERROR_INSUFFICIENT_BUFFER = 122, ERROR_DIR_NOT_EMPTY = 145, ERROR_ALREADY_EXISTS = 183,
    ERROR_FILENAME_EXCED_RANGE = 206, ERROR_DIRECTORY = 267, ERROR_NOT_A_REPARSE_POINT = 4390,
    ERROR_INVALID_REPARSE_DATA = 4392
};

#define FILE_ATTRIBUTE_READONLY 0x1
#define FILE_ATTRIBUTE_HIDDEN 0x2
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_ARCHIVE 0x20
#define FILE_ATTRIBUTE_REPARSE_POINT 0x400
#define FILE_READ_DATA 0x1
#define FILE_WRITE_DATA 0x2
#define FILE_APPEND_DATA 0x4
#define GENERIC_ALL 0x10000000u
#define GENERIC_WRITE 0x40000000u
#define GENERIC_READ 0x80000000u
#define FILE_FLAG_OPEN_REPARSE_POINT 0x00200000
#define FILE_FLAG_BACKUP_SEMANTICS 0x02000000
#define MOVEFILE_REPLACE_EXISTING 0x1
#define MOVEFILE_DELAY_UNTIL_REBOOT 0x4
#define FSCTL_SET_REPARSE_POINT 0x000900A4
#define FSCTL_GET_REPARSE_POINT 0x000900A8
#define FSCTL_DELETE_REPARSE_POINT 0x000900AC
#define FSCTL_SET_SPARSE 0x000900C4
#define IO_REPARSE_TAG_MOUNT_POINT 0xA0000003u
#define INVALID_HANDLE ((intptr_t)-1)
/* 100-nanosecond intervals between 1601-01-01 and 1970-01-01 */
#define EPOCH_DIFFERENCE 116444736000000000ULL

static int win32_error(int error)
{
    switch (error) {
    case ENOENT: return ERROR_FILE_NOT_FOUND;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case EACCES: case EPERM: case EISDIR: return ERROR_ACCESS_DENIED;
    case EBADF: return ERROR_INVALID_HANDLE;
    case EXDEV: return ERROR_NOT_SAME_DEVICE;
    case EROFS: return ERROR_WRITE_PROTECT;
    case EBUSY: case ETXTBSY: return ERROR_SHARING_VIOLATION;
    case EEXIST: return ERROR_ALREADY_EXISTS;
    case ENOSPC: return ERROR_DISK_FULL;
    case ENOTEMPTY: return ERROR_DIR_NOT_EMPTY;
    case ENAMETOOLONG: return ERROR_FILENAME_EXCED_RANGE;
    default: return ERROR_INVALID_PARAMETER;
    }
}

/* Sets the Win32 error that Mono reads after the call and returns FALSE. */
static BOOL fail(int win32)
{
    errno = win32;
    return 0;
}

static BOOL fail_errno(void)
{
    return fail(win32_error(errno));
}

static char *to_utf8(const WCHAR *s, size_t length)
{
    char *out = malloc(length * 3 + 1), *p = out;
    for (size_t i = 0; i < length; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | c >> 6);
            *p++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char)(0xE0 | c >> 12);
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | c >> 18);
            *p++ = (char)(0x80 | (c >> 12 & 0x3F));
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* Writes at most max - 1 UTF-16 units and a terminator; returns the units written. */
static size_t to_utf16(const char *s, WCHAR *out, size_t max)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0;
    while (*p && n + 1 < max) {
        uint32_t c = *p++;
        if (c >= 0xF0) {
            c = (c & 0x07) << 18 | (p[0] & 0x3F) << 12 | (p[1] & 0x3F) << 6 | (p[2] & 0x3F);
            p += 3;
        } else if (c >= 0xE0) {
            c = (c & 0x0F) << 12 | (p[0] & 0x3F) << 6 | (p[1] & 0x3F);
            p += 2;
        } else if (c >= 0xC0) {
            c = (c & 0x1F) << 6 | (p[0] & 0x3F);
            p += 1;
        }
        if (c >= 0x10000) {
            if (n + 2 >= max)
                break;
            out[n++] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
            out[n++] = (WCHAR)(0xDC00 + ((c - 0x10000) & 0x3FF));
        } else {
            out[n++] = (WCHAR)c;
        }
    }
    out[n] = 0;
    return n;
}

static size_t wlen(const WCHAR *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

/* Strips "\\?\" (and "UNC\" after it) and "\??\", then maps "\" to "/". */
static char *linux_path_n(const char *path)
{
    char *copy = strdup(path), *p = copy;
    if (!strncmp(p, "\\\\?\\", 4) || !strncmp(p, "\\??\\", 4)) {
        p += 4;
        if (!strncasecmp(p, "UNC\\", 4)) {
            p += 2;
            p[0] = p[1] = '/';
        }
    }
    char *out = strdup(p);
    free(copy);
    for (char *c = out; *c; c++)
        if (*c == '\\')
            *c = '/';
    return out;
}

static char *linux_path(const WCHAR *path)
{
    char *utf8 = to_utf8(path, wlen(path));
    char *out = linux_path_n(utf8);
    free(utf8);
    return out;
}

static FILETIME to_filetime(struct timespec t)
{
    uint64_t value = (uint64_t)t.tv_sec * 10000000ULL + (uint64_t)t.tv_nsec / 100 + EPOCH_DIFFERENCE;
    FILETIME ft = { (DWORD)value, (DWORD)(value >> 32) };
    return ft;
}

static struct timespec from_filetime(const FILETIME *ft)
{
    uint64_t value = ((uint64_t)ft->high << 32 | ft->low) - EPOCH_DIFFERENCE;
    struct timespec t = { (time_t)(value / 10000000ULL), (long)(value % 10000000ULL) * 100 };
    return t;
}

/* Fills attributes, times and size of name (relative to dir) without following a final symbolic link. */
static int describe(int dir, const char *name, WIN32_FILE_ATTRIBUTE_DATA *data)
{
    struct stat link, st;
    if (fstatat(dir, name, &link, AT_SYMLINK_NOFOLLOW))
        return -1;
    st = link;
    if (S_ISLNK(link.st_mode))
        fstatat(dir, name, &st, 0);
    const char *base = strrchr(name, '/');
    base = base ? base + 1 : name;

    DWORD attributes = S_ISDIR(st.st_mode) ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_ARCHIVE;
    if (!(st.st_mode & S_IWUSR))
        attributes |= FILE_ATTRIBUTE_READONLY;
    if (base[0] == '.' && strcmp(base, ".") && strcmp(base, ".."))
        attributes |= FILE_ATTRIBUTE_HIDDEN;
    if (S_ISLNK(link.st_mode))
        attributes |= FILE_ATTRIBUTE_REPARSE_POINT;

    uint64_t size = S_ISDIR(st.st_mode) ? 0 : (uint64_t)st.st_size;
    data->attributes = attributes;
    data->creation = to_filetime(st.st_mtim.tv_sec < st.st_ctim.tv_sec ||
        (st.st_mtim.tv_sec == st.st_ctim.tv_sec && st.st_mtim.tv_nsec < st.st_ctim.tv_nsec) ? st.st_mtim : st.st_ctim);
    data->access = to_filetime(st.st_atim);
    data->write = to_filetime(st.st_mtim);
    data->sizeHigh = (DWORD)(size >> 32);
    data->sizeLow = (DWORD)size;
    return 0;
}

intptr_t CreateFileW(const WCHAR *name, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags, intptr_t template)
{
    char *path = linux_path(name);
    struct stat st;
    int exists = !lstat(path, &st);
    int link = exists && S_ISLNK(st.st_mode);
    if (link && !(flags & FILE_FLAG_OPEN_REPARSE_POINT))
        exists = !stat(path, &st);

    int open_flags;
    switch (disposition) {
    case 1: open_flags = O_CREAT | O_EXCL; break;  /* CREATE_NEW */
    case 2: open_flags = O_CREAT | O_TRUNC; break; /* CREATE_ALWAYS */
    case 3: open_flags = 0; break;                 /* OPEN_EXISTING */
    case 4: open_flags = O_CREAT; break;           /* OPEN_ALWAYS */
    case 5: open_flags = O_TRUNC; break;           /* TRUNCATE_EXISTING */
    default: free(path); errno = ERROR_INVALID_PARAMETER; return INVALID_HANDLE;
    }

    int fd;
    if (exists && link && (flags & FILE_FLAG_OPEN_REPARSE_POINT)) {
        fd = open(path, O_PATH | O_NOFOLLOW | O_CLOEXEC);
    } else if (exists && S_ISDIR(st.st_mode)) {
        if (!(flags & FILE_FLAG_BACKUP_SEMANTICS) || disposition == 1 || disposition == 2 || disposition == 5) {
            free(path);
            errno = disposition == 1 ? ERROR_FILE_EXISTS : ERROR_ACCESS_DENIED;
            return INVALID_HANDLE;
        }
        fd = open(path, O_RDONLY | O_DIRECTORY | O_CLOEXEC);
    } else {
        int write = (access & (FILE_WRITE_DATA | FILE_APPEND_DATA | GENERIC_WRITE | GENERIC_ALL)) != 0;
        int read = (access & (FILE_READ_DATA | GENERIC_READ | GENERIC_ALL)) != 0;
        int mode = write ? (read ? O_RDWR : O_WRONLY) : O_RDONLY;
        fd = open(path, mode | open_flags | O_CLOEXEC, 0666);
    }
    int error = errno;
    free(path);
    if (fd < 0) {
        errno = error == EEXIST ? ERROR_FILE_EXISTS : win32_error(error);
        return INVALID_HANDLE;
    }
    /* as Windows does, report that CREATE_ALWAYS or OPEN_ALWAYS found the file */
    errno = exists && (disposition == 2 || disposition == 4) ? ERROR_ALREADY_EXISTS : 0;
    return fd;
}

BOOL GetFileAttributesExW(const WCHAR *name, int level, WIN32_FILE_ATTRIBUTE_DATA *data)
{
    if (level != 0)
        return fail(ERROR_INVALID_PARAMETER);
    char *path = linux_path(name);
    int result = describe(AT_FDCWD, path, data);
    int error = errno;
    free(path);
    return result ? fail(win32_error(error)) : 1;
}

BOOL SetFileAttributesW(const WCHAR *name, DWORD attributes)
{
    char *path = linux_path(name);
    struct stat st;
    int result = stat(path, &st);
    if (!result) {
        mode_t mode = st.st_mode & 07777;
        mode = attributes & FILE_ATTRIBUTE_READONLY ? mode & ~(S_IWUSR | S_IWGRP | S_IWOTH) : mode | S_IWUSR;
        result = chmod(path, mode);
    }
    int error = errno;
    free(path);
    return result ? fail(win32_error(error)) : 1;
}

BOOL SetFileTime(intptr_t handle, const FILETIME *creation, const FILETIME *access, const FILETIME *write)
{
    /* a missing time, or all bits set, leaves that time unchanged; Linux keeps no creation time */
    struct timespec times[2] = { { 0, UTIME_OMIT }, { 0, UTIME_OMIT } };
    if (access && (access->low != 0xFFFFFFFF || access->high != 0xFFFFFFFF))
        times[0] = from_filetime(access);
    if (write && (write->low != 0xFFFFFFFF || write->high != 0xFFFFFFFF))
        times[1] = from_filetime(write);
    return futimens((int)handle, times) ? fail_errno() : 1;
}

BOOL DeleteFileW(const WCHAR *name)
{
    char *path = linux_path(name);
    struct stat st;
    int result = lstat(path, &st);
    if (!result && S_ISDIR(st.st_mode)) {
        free(path);
        return fail(ERROR_ACCESS_DENIED);
    }
    if (!result)
        result = unlink(path);
    int error = errno;
    free(path);
    return result ? fail(win32_error(error)) : 1;
}

BOOL MoveFileExW(const WCHAR *existing, const WCHAR *newName, DWORD flags)
{
    if ((flags & MOVEFILE_DELAY_UNTIL_REBOOT) || !newName)
        return fail(ERROR_NOT_SUPPORTED);
    char *from = linux_path(existing), *to = linux_path(newName);
    struct stat source, target;
    int error = 0;
    if (lstat(from, &source))
        error = win32_error(errno);
    else if (!lstat(to, &target) && strcmp(from, to)) {
        if (!(flags & MOVEFILE_REPLACE_EXISTING))
            error = ERROR_ALREADY_EXISTS;
        else if (S_ISDIR(target.st_mode) || S_ISDIR(source.st_mode))
            error = ERROR_ACCESS_DENIED;
    }
    if (!error && rename(from, to))
        error = win32_error(errno);
    free(from);
    free(to);
    return error ? fail(error) : 1;
}

BOOL CreateDirectoryW(const WCHAR *name, void *security)
{
    char *path = linux_path(name);
    int result = mkdir(path, 0777);
    int error = errno;
    free(path);
    if (result)
        return fail(error == ENOENT ? ERROR_PATH_NOT_FOUND : win32_error(error));
    return 1;
}

BOOL RemoveDirectoryW(const WCHAR *name)
{
    char *path = linux_path(name);
    struct stat st;
    int result = lstat(path, &st);
    /* a junction is removed without its target */
    if (!result)
        result = S_ISLNK(st.st_mode) ? unlink(path) : rmdir(path);
    int error = errno;
    free(path);
    if (result)
        return fail(error == ENOTDIR ? ERROR_DIRECTORY : win32_error(error));
    return 1;
}

typedef struct {
    DIR *dir;
    char *pattern;
} SEARCH;

/* Windows wildcard match, ignoring case: '*' any run, '?' one character, "*.*" everything. */
static int matches(const char *pattern, const char *name)
{
    if (!strcmp(pattern, "*.*") || !strcmp(pattern, "*"))
        return 1;
    for (; *pattern; pattern++, name++) {
        if (*pattern == '*') {
            for (const char *rest = name;; rest++) {
                if (matches(pattern + 1, rest))
                    return 1;
                if (!*rest)
                    return 0;
            }
        }
        if (!*name)
            return 0;
        if (*pattern != '?' && tolower((unsigned char)*pattern) != tolower((unsigned char)*name))
            return 0;
    }
    return !*name;
}

static BOOL next_match(SEARCH *search, WIN32_FIND_DATAW *data)
{
    struct dirent *entry;
    while ((entry = readdir(search->dir))) {
        WIN32_FILE_ATTRIBUTE_DATA info;
        if (!matches(search->pattern, entry->d_name) || describe(dirfd(search->dir), entry->d_name, &info))
            continue;
        memset(data, 0, sizeof(*data));
        data->attributes = info.attributes;
        data->creation = info.creation;
        data->access = info.access;
        data->write = info.write;
        data->sizeHigh = info.sizeHigh;
        data->sizeLow = info.sizeLow;
        to_utf16(entry->d_name, data->fileName, 260);
        return 1;
    }
    return 0;
}

intptr_t FindFirstFileW(const WCHAR *name, WIN32_FIND_DATAW *data)
{
    char *path = linux_path(name);
    char *slash = strrchr(path, '/');
    const char *pattern = slash ? slash + 1 : path;
    const char *directory = slash ? (slash == path ? "/" : path) : ".";
    if (slash)
        *slash = 0;

    DIR *dir = opendir(directory);
    if (!dir) {
        int error = errno;
        free(path);
        errno = error == ENOENT ? ERROR_PATH_NOT_FOUND : win32_error(error);
        return INVALID_HANDLE;
    }
    SEARCH *search = malloc(sizeof(SEARCH));
    search->dir = dir;
    search->pattern = strdup(pattern);
    free(path);
    if (!next_match(search, data)) {
        closedir(dir);
        free(search->pattern);
        free(search);
        errno = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE;
    }
    return (intptr_t)search;
}

BOOL FindNextFileW(intptr_t handle, WIN32_FIND_DATAW *data)
{
    if (!handle || handle == INVALID_HANDLE)
        return fail(ERROR_INVALID_HANDLE);
    return next_match((SEARCH *)handle, data) ? 1 : fail(ERROR_NO_MORE_FILES);
}

BOOL FindClose(intptr_t handle)
{
    if (!handle || handle == INVALID_HANDLE)
        return fail(ERROR_INVALID_HANDLE);
    SEARCH *search = (SEARCH *)handle;
    closedir(search->dir);
    free(search->pattern);
    free(search);
    return 1;
}

static int volume(const WCHAR *name, struct statvfs *vfs)
{
    char *path = name ? linux_path(name) : strdup(".");
    int result = statvfs(*path ? path : ".", vfs);
    int error = errno;
    free(path);
    errno = error;
    return result;
}

BOOL GetDiskFreeSpaceW(const WCHAR *root, DWORD *sectorsPerCluster, DWORD *bytesPerSector, DWORD *freeClusters, DWORD *totalClusters)
{
    struct statvfs vfs;
    if (volume(root, &vfs))
        return fail_errno();
    DWORD sector = vfs.f_frsize % 512 ? (DWORD)vfs.f_frsize : 512;
    if (sectorsPerCluster)
        *sectorsPerCluster = (DWORD)(vfs.f_frsize / sector);
    if (bytesPerSector)
        *bytesPerSector = sector;
    if (freeClusters)
        *freeClusters = vfs.f_bavail > 0xFFFFFFFF ? 0xFFFFFFFF : (DWORD)vfs.f_bavail;
    if (totalClusters)
        *totalClusters = vfs.f_blocks > 0xFFFFFFFF ? 0xFFFFFFFF : (DWORD)vfs.f_blocks;
    return 1;
}

BOOL GetDiskFreeSpaceExW(const WCHAR *directory, uint64_t *freeAvailable, uint64_t *total, uint64_t *totalFree)
{
    struct statvfs vfs;
    if (volume(directory, &vfs))
        return fail_errno();
    if (freeAvailable)
        *freeAvailable = (uint64_t)vfs.f_bavail * vfs.f_frsize;
    if (total)
        *total = (uint64_t)vfs.f_blocks * vfs.f_frsize;
    if (totalFree)
        *totalFree = (uint64_t)vfs.f_bfree * vfs.f_frsize;
    return 1;
}

/* Path of an open descriptor, or NULL. */
static char *handle_path(int fd)
{
    char link[64], *path = malloc(4096);
    snprintf(link, sizeof(link), "/proc/self/fd/%d", fd);
    ssize_t n = readlink(link, path, 4095);
    if (n < 0) {
        free(path);
        return NULL;
    }
    path[n] = 0;
    return path;
}

/* Mount point reparse data: tag, data length, reserved, substitute and print name offsets and lengths, names. */
static BOOL set_reparse_point(const char *path, const unsigned char *in, DWORD size)
{
    if (size < 16 || *(const uint32_t *)in != IO_REPARSE_TAG_MOUNT_POINT)
        return fail(ERROR_INVALID_REPARSE_DATA);
    uint16_t offset = *(const uint16_t *)(in + 8), length = *(const uint16_t *)(in + 10);
    if (16u + offset + length > size)
        return fail(ERROR_INVALID_REPARSE_DATA);
    char *utf8 = to_utf8((const WCHAR *)(in + 16 + offset), length / 2);
    char *target = linux_path_n(utf8);
    free(utf8);

    struct stat st;
    int result = lstat(path, &st);
    if (!result && !S_ISLNK(st.st_mode) && !S_ISDIR(st.st_mode)) {
        free(target);
        return fail(ERROR_DIRECTORY);
    }
    if (!result)
        result = S_ISLNK(st.st_mode) ? unlink(path) : rmdir(path);
    if (!result)
        result = symlink(target, path);
    int error = errno;
    free(target);
    return result ? fail(win32_error(error)) : 1;
}

static BOOL get_reparse_point(const char *path, unsigned char *out, DWORD size, DWORD *returned)
{
    char target[4096];
    ssize_t n = readlink(path, target, sizeof(target) - 1);
    if (n < 0)
        return fail(errno == EINVAL ? ERROR_NOT_A_REPARSE_POINT : win32_error(errno));
    target[n] = 0;

    WCHAR substitute[4100], print[4096];
    substitute[0] = '\\', substitute[1] = '?', substitute[2] = '?', substitute[3] = '\\';
    size_t substituteLength = 4 + to_utf16(target, substitute + 4, 4096);
    size_t printLength = to_utf16(target, print, 4096);
    DWORD total = (DWORD)(16 + (substituteLength + 1 + printLength + 1) * 2);
    if (!out || size < total)
        return fail(ERROR_INSUFFICIENT_BUFFER);
    memset(out, 0, total);
    *(uint32_t *)out = IO_REPARSE_TAG_MOUNT_POINT;
    *(uint16_t *)(out + 4) = (uint16_t)(total - 8);
    *(uint16_t *)(out + 10) = (uint16_t)(substituteLength * 2);
    *(uint16_t *)(out + 12) = (uint16_t)((substituteLength + 1) * 2);
    *(uint16_t *)(out + 14) = (uint16_t)(printLength * 2);
    memcpy(out + 16, substitute, substituteLength * 2);
    memcpy(out + 16 + (substituteLength + 1) * 2, print, printLength * 2);
    if (returned)
        *returned = total;
    return 1;
}

static BOOL delete_reparse_point(const char *path)
{
    struct stat st;
    if (lstat(path, &st))
        return fail_errno();
    if (!S_ISLNK(st.st_mode))
        return fail(ERROR_NOT_A_REPARSE_POINT);
    /* as on Windows, the directory stays, empty */
    if (unlink(path) || mkdir(path, 0777))
        return fail_errno();
    return 1;
}

BOOL DeviceIoControl(intptr_t handle, DWORD code, void *in, DWORD inSize, void *out, DWORD outSize, DWORD *returned, void *overlapped)
{
    struct stat st;
    if (fstat((int)handle, &st))
        return fail_errno();
    if (returned)
        *returned = 0;
    if (code == FSCTL_SET_SPARSE)
        return S_ISREG(st.st_mode) ? 1 : fail(ERROR_INVALID_PARAMETER);
    if (code != FSCTL_SET_REPARSE_POINT && code != FSCTL_GET_REPARSE_POINT && code != FSCTL_DELETE_REPARSE_POINT)
        return fail(ERROR_INVALID_FUNCTION);

    char *path = handle_path((int)handle);
    if (!path)
        return fail(ERROR_INVALID_HANDLE);
    BOOL result = code == FSCTL_SET_REPARSE_POINT ? set_reparse_point(path, in, inSize)
        : code == FSCTL_GET_REPARSE_POINT ? get_reparse_point(path, out, outSize, returned)
        : delete_reparse_point(path);
    int error = errno;
    free(path);
    errno = error;
    return result;
}
