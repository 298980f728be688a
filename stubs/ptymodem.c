/* Stands in for the modem-control lines (RTS, DTR, CTS, DSR) of a real serial port, for the
 * pseudo-terminal that stubs/timer.py offers as the timer's port. Mono's SerialPort.Open sets DTR
 * and RTS with TIOCMGET/TIOCMSET, which a pseudo-terminal refuses (ENOTTY), so the port would not
 * open. Preloaded into Mono, this answers those calls on a pseudo-terminal as a port with every
 * line up would; every other call goes to the C library unchanged.
 * Build: gcc -shared -fPIC -o /tmp/ptymodem.so stubs/ptymodem.c -ldl  (stubs/timer.py does it)
 * Use:   LD_PRELOAD=/tmp/ptymodem.so mono Timing.exe */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real(fd, request, arg);
    if (result < 0 && ENOTTY == errno &&
        (TIOCMGET == request || TIOCMSET == request || TIOCMBIS == request || TIOCMBIC == request))
    {
        if (TIOCMGET == request)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR;
        return 0;
    }
    return result;
}
