/* Stand-in help for the serial port driver: an LD_PRELOAD library for Mono's
 * System.IO.Ports.SerialPort on a pseudo terminal (socat PTY), which has no modem lines.
 * When the real ioctl fails, TIOCMBIS/TIOCMBIC/TIOCMSET (set RTS/DTR) succeed doing nothing
 * and TIOCMGET answers DSR, CTS and CD on. Every other call goes to the real ioctl unchanged.
 * It does not emulate line signals or baud rates. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r;
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    r = real(fd, request, arg);
    if (r == -1 && (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET))
        return 0;
    if (r == -1 && request == TIOCMGET && arg) {
        *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        return 0;
    }
    return r;
}
