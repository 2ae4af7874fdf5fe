/* Stand-in for a USB serial port's modem lines on a pty: an LD_PRELOAD library so that Mono's SerialPort,
   which sets DTR/RTS when it opens a port, can open the isoPod stand-in's pty (stubs/isopod/device). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r == -1 && errno == ENOTTY && (req == TIOCMBIS || req == TIOCMBIC || req == TIOCMGET || req == TIOCMSET)) {
        if (req == TIOCMGET)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        return 0;
    }
    return r;
}
