/* Stands in for the modem-control lines (DTR, RTS, CTS, DSR, CD) of a serial line, which a
   pseudo-terminal lacks: the TIOCM* ioctls a pty refuses with ENOTTY are answered from one word of
   line state instead. Preloaded (LD_PRELOAD) into the test host only, so the serial-port tests can
   run SerialPortWrapper.Enable, which raises DTR and RTS, against one end of a socat pty pair. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    int result = real(fd, request, arg);
    if (result != -1 || errno != ENOTTY)
        return result;
    switch (request)
    {
    case TIOCMGET: *(int *)arg = lines; return 0;
    case TIOCMSET: lines = *(int *)arg; return 0;
    case TIOCMBIS: lines |= *(int *)arg; return 0;
    case TIOCMBIC: lines &= ~*(int *)arg; return 0;
    default: return result;
    }
}
