/*
 * Stand-in for the modem signals of a real serial port, for LD_PRELOAD.
 * Mono's SerialPort.Open sets RTS through TIOCMGET and TIOCMSET; a pseudo-terminal has no
 * modem signals and answers ENOTTY, so Open throws. Where the kernel answers ENOTTY to those
 * two requests, this lets them succeed: TIOCMGET reads no signals set, TIOCMSET sets nothing.
 * Build: gcc -shared -fPIC -o pty-signals.so pty-signals.c -ldl
 */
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
	if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
	{
		if (request == TIOCMGET)
			*(int *)arg = 0;
		errno = 0;
		return 0;
	}
	return result;
}
