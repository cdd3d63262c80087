/* Stand-in shim for the tests' serial device: socat's pseudo-terminal pair stands in for a serial
 * port, and Mono's SerialPort sets and reads the modem-control lines with ioctls that a
 * pseudo-terminal refuses ("Inappropriate ioctl for device"). Preloaded (LD_PRELOAD), it lets just
 * those ioctls succeed, as on a port with no lines wired; every other call is the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, request, arg);
    if (r < 0 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg) *(int *)arg = 0;
        return 0;
    }
    return r;
}
