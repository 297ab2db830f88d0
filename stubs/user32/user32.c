/* Stand-in for the few Windows API (user32.dll) functions that OledSafe calls through DllImport,
 * for running under Mono on X11, where a window handle is an X window id. Built into
 * libuser32.dll.so, which Mono finds for "user32.dll":
 *   gcc -shared -fPIC -o libuser32.dll.so user32.c -lX11 */
#include <X11/Xlib.h>

typedef struct { int left, top, right, bottom; } RECT;

static Display *display;
static int window_long;

static int ignore_error(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }

/* Reads a window's attributes, with BadWindow ignored for a window that is gone. */
static int attributes(unsigned long window, XWindowAttributes *a)
{
    int found;
    int (*previous)(Display *, XErrorEvent *);
    if (!display && !(display = XOpenDisplay(NULL))) return 0;
    previous = XSetErrorHandler(ignore_error);
    found = XGetWindowAttributes(display, (Window)window, a);
    XSetErrorHandler(previous);
    return found;
}

int SetProcessDPIAware(void) { return 1; }
int SetProcessDpiAwarenessContext(void *value) { (void)value; return 1; }

int IsWindow(unsigned long window)
{
    XWindowAttributes a;
    return attributes(window, &a) != 0;
}

int GetClientRect(unsigned long window, RECT *rect)
{
    XWindowAttributes a;
    rect->left = rect->top = rect->right = rect->bottom = 0;
    if (!attributes(window, &a)) return 0;
    rect->right = a.width;
    rect->bottom = a.height;
    return 1;
}

int GetWindowLong(unsigned long window, int index) { (void)window; (void)index; return window_long; }

int SetWindowLong(unsigned long window, int index, int value)
{
    int previous = window_long;
    (void)window; (void)index;
    window_long = value;
    return previous;
}

/* Leaves the window where it is: a Mono window put inside a foreign X window stalls Mono's
 * message loop when that window is destroyed. */
void *SetParent(unsigned long child, unsigned long parent) { (void)child; (void)parent; return 0; }
