/*
 * Stand-in for the Win32 functions that xDefrag calls (kernel32, user32, advapi32, shell32),
 * for running under Mono on Linux. One library, loaded under each DLL's name; see README.md.
 * Each function does the real work it can here and sets errno where Windows sets its last error.
 */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <linux/fiemap.h>
#include <linux/fs.h>

#define FSCTL_GET_RETRIEVAL_POINTERS 0x00090073
#define ERROR_INVALID_FUNCTION 1
#define ERROR_HANDLE_EOF 38
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MORE_DATA 234
#define SHGFI_DISPLAYNAME 0x200
#define SHGFI_TYPENAME 0x400

struct extent { uint64_t logical, physical, length; };

/* The file's extents from FIEMAP, physically adjacent ones joined as filefrag counts them. */
static int read_extents(int fd, struct extent **list, int *count)
{
    enum { BATCH = 256 };
    struct fiemap *map = calloc(1, sizeof(struct fiemap) + BATCH * sizeof(struct fiemap_extent));
    uint64_t start = 0;
    int last = 0;
    *list = NULL;
    *count = 0;
    while (!last) {
        map->fm_start = start;
        map->fm_length = FIEMAP_MAX_OFFSET - start;
        map->fm_flags = FIEMAP_FLAG_SYNC;
        map->fm_extent_count = BATCH;
        if (ioctl(fd, FS_IOC_FIEMAP, map) < 0) {
            free(map);
            return -1;
        }
        if (map->fm_mapped_extents == 0)
            break;
        for (unsigned i = 0; i < map->fm_mapped_extents; i++) {
            struct fiemap_extent *e = &map->fm_extents[i];
            struct extent *prev = *count ? &(*list)[*count - 1] : NULL;
            if (prev && prev->physical + prev->length == e->fe_physical) {
                prev->length = e->fe_logical + e->fe_length - prev->logical;
            } else {
                *list = realloc(*list, (*count + 1) * sizeof(struct extent));
                (*list)[(*count)++] = (struct extent){ e->fe_logical, e->fe_physical, e->fe_length };
            }
            last = e->fe_flags & FIEMAP_EXTENT_LAST;
            start = e->fe_logical + e->fe_length;
        }
    }
    free(map);
    return 0;
}

void *GetCurrentProcess(void)
{
    return (void *)(intptr_t)-1;
}

/* Only FSCTL_GET_RETRIEVAL_POINTERS; clusters are the file system's blocks. Under Mono the
 * handle is the file descriptor. */
int DeviceIoControl(void *device, uint32_t code, void *in, uint32_t in_size, void *out,
                    uint32_t out_size, uint32_t *returned, void *overlapped)
{
    int fd = (int)(intptr_t)device;
    int block_size, count, first, n, capacity;
    int64_t vcn;
    struct extent *list;
    (void)overlapped;
    *returned = 0;
    if (code != FSCTL_GET_RETRIEVAL_POINTERS) {
        errno = ERROR_INVALID_FUNCTION;
        return 0;
    }
    if (in_size < sizeof(int64_t) || out_size < 32) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(&vcn, in, sizeof vcn);
    if (ioctl(fd, FIGETBSZ, &block_size) < 0 || read_extents(fd, &list, &count) < 0)
        return 0;

    for (first = 0; first < count; first++)
        if ((int64_t)((list[first].logical + list[first].length + block_size - 1) / block_size) > vcn)
            break;
    if (first == count) {
        free(list);
        errno = ERROR_HANDLE_EOF;
        return 0;
    }

    capacity = (out_size - 16) / 16;
    n = count - first < capacity ? count - first : capacity;
    unsigned char *buffer = out;
    uint32_t extent_count = n;
    int64_t starting_vcn = list[first].logical / block_size;
    memset(buffer, 0, 16);
    memcpy(buffer, &extent_count, 4);
    memcpy(buffer + 8, &starting_vcn, 8);
    for (int i = 0; i < n; i++) {
        struct extent *e = &list[first + i];
        int64_t pair[2] = { (int64_t)((e->logical + e->length + block_size - 1) / block_size),
                            (int64_t)(e->physical / block_size) };
        memcpy(buffer + 16 + 16 * i, pair, 16);
    }
    *returned = 16 + 16 * n;
    free(list);
    if (first + n < count) {
        errno = ERROR_MORE_DATA;
        return 0;
    }
    return 1;
}

/* Shuts nothing down: says what was asked. */
int ExitWindowsEx(int flags, int reserved)
{
    (void)reserved;
    printf("ExitWindowsEx: flags 0x%x requested; stand-in, nothing is shut down\n", flags);
    fflush(stdout);
    return 1;
}

int LookupPrivilegeValue(const char *system_name, const char *name, int64_t *luid)
{
    (void)system_name;
    (void)name;
    *luid = 1;
    return 1;
}

int OpenProcessToken(void *process, int access, void **token)
{
    (void)access;
    *token = process;
    return 1;
}

int AdjustTokenPrivileges(void *token, int disable_all, void *new_state, int length,
                          void *previous_state, void *return_length)
{
    (void)token; (void)disable_all; (void)new_state; (void)length;
    (void)previous_state; (void)return_length;
    return 1;
}

/* SHFILEINFO as Mono lays it out: szDisplayName at 16, szTypeName at 276, 360 bytes. */
intptr_t SHGetFileInfo(const char *path, int attributes, unsigned char *info, unsigned size, unsigned flags)
{
    struct stat st;
    char name[260];
    size_t length;
    (void)attributes;
    memset(info, 0, size);
    if (stat(path, &st) < 0)
        return 0;

    /* The item's own name: the last part of the path. */
    snprintf(name, sizeof name, "%s", path);
    for (length = strlen(name); length > 1 && (name[length - 1] == '/' || name[length - 1] == '\\'); )
        name[--length] = 0;
    const char *base = name;
    for (const char *p = name; *p; p++)
        if ((*p == '/' || *p == '\\') && p[1])
            base = p + 1;
    if (flags & SHGFI_DISPLAYNAME)
        snprintf((char *)info + 16, 260, "%s", base);

    /* What Windows says for a type that no program has registered. */
    if (flags & SHGFI_TYPENAME) {
        char *type = (char *)info + 276;
        const char *dot = strrchr(base, '.');
        if (S_ISDIR(st.st_mode))
            snprintf(type, 80, "File folder");
        else if (!dot || !dot[1])
            snprintf(type, 80, "File");
        else {
            snprintf(type, 75, "%s", dot + 1);
            for (char *p = type; *p; p++)
                *p = toupper((unsigned char)*p);
            strcat(type, " File");
        }
    }
    return 1;
}
