/* Stand-in for a real serial port's modem-control lines, loaded with LD_PRELOAD.
 * Mono's SerialPort sets DTR/RTS with TIOCMGET/TIOCMSET, which a pseudo-terminal refuses
 * with ENOTTY; here those calls answer success (TIOCMGET: no line set).
 * Every other call passes through unchanged. Build: gcc -shared -fPIC -o ptyline.so ptyline.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return rc;
}
