/*
 * 替代品：让 Mono 6.8 的 SerialPort 能打开伪终端（socat 建的虚拟串口）的预加载库。
 * Mono 打开串口时总要设置 DTR 和 RTS，而伪终端对 TIOCMGET / TIOCMSET 回答 ENOTTY，
 * Mono 就抛出 IOException（"Inappropriate ioctl for device"）。
 * 这里包装 ioctl：只在 TIOCMGET / TIOCMSET / TIOCMBIS / TIOCMBIC 以 ENOTTY 失败时当作成功，
 * 并回答没有任何调制解调器信号线。真正的串口（ttyS、ttyUSB）不需要它。
 * 编译：gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
 * 使用：LD_PRELOAD=$PWD/stubs/ptyshim.so mono ...
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *) = 0;
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (real_ioctl == 0)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        errno = 0;
        return 0;
    }
    return result;
}
