/* Stands in for user32.dll's InvalidateRect under Mono on X11, where a control's Handle is its X window id:
   clearing the window with exposures makes Mono repaint it. A zero hwnd does nothing, and X errors (a window
   already closed) are ignored. Built by 002_libGIS/libGIS.csproj; libGIS.dll.config maps user32.dll to it. */
#include <pthread.h>

typedef struct _XDisplay Display;
typedef struct { int type; Display *display; unsigned long resourceid, serial; unsigned char error_code, request_code, minor_code; } XErrorEvent;
typedef int (*XErrorHandler)(Display *, XErrorEvent *);
extern Display *XOpenDisplay(const char *name);
extern int XClearArea(Display *display, unsigned long window, int x, int y, unsigned int width, unsigned int height, int exposures);
extern int XSync(Display *display, int discard);
extern XErrorHandler XSetErrorHandler(XErrorHandler handler);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;

static int ignore(Display *d, XErrorEvent *e) { return 0; }

int InvalidateRect(void *hwnd, void *rect, int erase)
{
	XErrorHandler previous;
	if (!hwnd)
		return 0;
	pthread_mutex_lock(&lock);
	if (!display)
		display = XOpenDisplay(0);
	if (display) {
		previous = XSetErrorHandler(ignore);
		XClearArea(display, (unsigned long)hwnd, 0, 0, 0, 0, 1);
		XSync(display, 0);
		XSetErrorHandler(previous);
	}
	pthread_mutex_unlock(&lock);
	return display != 0;
}
