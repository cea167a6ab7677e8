/* Stand-in for the app that the watchdog (001_ConsoleApp1) watches: a native program, built as
 * alrorix360.exe, that does nothing and stays running until it is ended. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
