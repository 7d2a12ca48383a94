/* Stand-in for a serial device's control lines (DTR, RTS), loaded with LD_PRELOAD.
 * Mono's SerialPort.Open sets DTR/RTS with ioctl TIOCMGET/TIOCMSET, which a
 * pseudo-terminal refuses with ENOTTY. For a pty this file answers those two
 * requests itself, keeping the line bits per descriptor, and writes a line for
 * each change of DTR (the CW key line): "DTR on|off <milliseconds>", to the file
 * named by SERIAL_LINES_LOG, or to stderr when it is unset.
 * Build: gcc -shared -fPIC -o stubs/serial_lines.so stubs/serial_lines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/ioctl.h>
#include <time.h>
#include <unistd.h>

static int lines[1024];

static void log_dtr(int on)
{
    struct timespec now;
    const char *path = getenv("SERIAL_LINES_LOG");
    FILE *out = path ? fopen(path, "a") : stderr;
    if (!out)
        return;
    clock_gettime(CLOCK_MONOTONIC, &now);
    fprintf(out, "DTR %s %lld\n", on ? "on" : "off", (long long)now.tv_sec * 1000 + now.tv_nsec / 1000000);
    if (path)
        fclose(out);
    else
        fflush(out);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && fd >= 0 && fd < 1024 && isatty(fd))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = lines[fd];
            return 0;
        }
        if (request == TIOCMSET)
        {
            int bits = *(int *)arg;
            if ((bits ^ lines[fd]) & TIOCM_DTR)
                log_dtr(bits & TIOCM_DTR);
            lines[fd] = bits;
            return 0;
        }
    }
    return result;
}
