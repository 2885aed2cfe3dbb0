/* Stand-in shim for a serial line: lets Mono open a pseudo-terminal as a serial port. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <asm/ioctls.h>

int ioctl(int fd, unsigned long request, void *arg)
{
    int (*real)(int, unsigned long, void *) = dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, request, arg);
    if (r < 0 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return r;
}
