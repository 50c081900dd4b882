/* Stand-in for Windows' User32.dll, so that the solvers' progress reports run on Linux:
   SendMessage with WM_SETTEXT prints the window handle and the text on standard output, where
   STA4-CAD would show it in its window. Not part of the library; Windows has the real one. */
#include <stdint.h>
#include <stdio.h>

#define WM_SETTEXT 12

int SendMessage(intptr_t window, int32_t message, intptr_t wparam, const char *text)
{
    if (message == WM_SETTEXT) {
        printf("window %ld: %s\n", (long)window, text);
        fflush(stdout);
    }
    return 1;
}
