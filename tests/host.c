/*
 * The program that the ThemeSelector tests start and that the selector restarts: a native
 * program, so that its process shows its own file, which runs with no arguments until it is killed.
 */
#include <unistd.h>

int main(void)
{
    for (;;)
    {
        pause();
    }
}
