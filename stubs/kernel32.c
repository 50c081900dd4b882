/* Stand-in for Windows' kernel32.dll, so that norrilor.fileapi runs on Linux: the five file
   calls the library makes, over POSIX files. Not part of the library; Windows has the real one.
   A '\' in a path is a separator. A handle is a pointer, not a small integer, so that Mono's
   SafeFileHandle finalizer never closes a file of Mono's own that reuses the number. */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define OPEN_ALWAYS 4
#define INVALID_HANDLE_VALUE ((intptr_t)-1)

typedef struct { int fd; } file;

static int fd_of(intptr_t handle)
{
    return handle == 0 || handle == INVALID_HANDLE_VALUE ? -1 : ((file *)handle)->fd;
}

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                    uint32_t disposition, uint32_t flags, void *template_file)
{
    char *path = strdup(name);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    int mode = (access & GENERIC_READ) && (access & GENERIC_WRITE) ? O_RDWR
             : (access & GENERIC_WRITE) ? O_WRONLY : O_RDONLY;
    if (disposition == OPEN_ALWAYS)
        mode |= O_CREAT;
    int fd = open(path, mode, 0644);
    free(path);
    if (fd < 0)
        return INVALID_HANDLE_VALUE;
    file *f = malloc(sizeof *f);
    f->fd = fd;
    return (intptr_t)f;
}

int ReadFile(intptr_t handle, void *buffer, uint32_t size, uint32_t *done, void *overlapped)
{
    int fd = fd_of(handle);
    uint32_t total = 0;
    while (fd >= 0 && total < size) {
        ssize_t n = read(fd, (char *)buffer + total, size - total);
        if (n < 0)
            return 0;
        if (n == 0)
            break;
        total += n;
    }
    *done = total;
    return fd >= 0;
}

int WriteFile(intptr_t handle, const void *buffer, uint32_t size, uint32_t *done, void *overlapped)
{
    int fd = fd_of(handle);
    uint32_t total = 0;
    while (fd >= 0 && total < size) {
        ssize_t n = write(fd, (const char *)buffer + total, size - total);
        if (n <= 0)
            return 0;
        total += n;
    }
    *done = total;
    return fd >= 0;
}

/* FILE_BEGIN and FILE_CURRENT are 0 and 1, as SEEK_SET and SEEK_CUR. */
uint32_t SetFilePointer(intptr_t handle, int32_t distance, int32_t *distance_high, uint32_t method)
{
    int fd = fd_of(handle);
    off_t at = fd < 0 ? -1 : lseek(fd, distance, (int)method);
    return at < 0 ? 0xFFFFFFFFu : (uint32_t)at;
}

int CloseHandle(intptr_t handle)
{
    int fd = fd_of(handle);
    if (fd < 0)
        return 0;
    close(fd);
    free((file *)handle);
    return 1;
}
