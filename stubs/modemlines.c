/* Stand-in for a UART's modem lines: an LD_PRELOAD shim so that Mono's SerialPort.Open works on a
   pseudo-terminal. A pty refuses TIOCMGET with ENOTTY; here that call answers "no lines set" (an
   idle UART) instead. Every other call goes through to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && request == TIOCMGET) {
        *(int *)arg = 0;
        return 0;
    }
    return result;
}
