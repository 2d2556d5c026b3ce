/*
 * Stand-in for the Windows system library kernel32, for Linux: only the functions the library's
 * DllImports call, doing their work with POSIX calls. The build copies it under each file name
 * the DllImports use (kernel32.dll, Kernel32.dll, Kernel32.so).
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

static __thread int last_error;

/* Copies count bytes; the areas may overlap. */
void RtlMoveMemory(void *target, const void *source, int count)
{
    memmove(target, source, (size_t) count);
}

/* Opens an existing file for reading: a file descriptor as the handle, -1 when it fails. */
intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                    uint32_t disposition, uint32_t flags, void *template_file)
{
    int fd = open(name, O_RDONLY);
    if (fd < 0) {
        last_error = errno;
        return -1;
    }
    return fd;
}

void CloseHandle(intptr_t handle)
{
    close((int) handle);
}

int GetLastError(void)
{
    return last_error;
}

/*
 * Makes "<path>/<first 3 chars of prefix><4 hex digits>.TMP". With unique 0 it tries numbers until
 * it creates a new empty file, and returns the number; otherwise it only forms the name with that
 * number. 0 means failure, GetLastError tells why.
 */
unsigned int GetTempFileName(const char *path, const char *prefix, unsigned int unique, char *name)
{
    unsigned int start = unique ? unique : ((unsigned int) getpid() ^ (unsigned int) time(NULL));
    for (unsigned int i = 0; i < 0x10000; i++) {
        unsigned int number = ((start + i) & 0xFFFF) ? (start + i) & 0xFFFF : 1;
        sprintf(name, "%s%s%.3s%04X.TMP", path,
                (path[0] && path[strlen(path) - 1] == '/') ? "" : "/", prefix, number);
        if (unique) {
            return unique;
        }
        int fd = open(name, O_CREAT | O_EXCL | O_WRONLY, 0644);
        if (fd >= 0) {
            close(fd);
            return number;
        }
        if (errno != EEXIST) {
            last_error = errno;
            return 0;
        }
    }
    last_error = EEXIST;
    return 0;
}
