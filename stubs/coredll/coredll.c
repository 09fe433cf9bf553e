/*
 * Stand-in for Windows CE's coredll windowing, built by gcc into libcoredll.so: a table of
 * windows, each with a callback. SendMessage calls the window's callback at once and returns
 * its result; after DestroyWindow, messages to that window go nowhere. MoveWindow sets the
 * rectangle that GetWindowRect answers. This table cannot see Mono's pointer capture, so
 * GetCapture answers one window of its own that stands for the control holding the capture.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

typedef void *HWND;
typedef intptr_t (*WNDPROC)(HWND hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam);

typedef struct RECT
{
	int32_t left, top, right, bottom;
} RECT;

typedef struct Window
{
	int live;
	WNDPROC proc;
	HWND parent;
	RECT rect;
} Window;

static Window *windows;
static size_t count;
static HWND capture, focus;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The window of a handle, or NULL; call it under the lock. */
static Window *window(HWND hWnd)
{
	size_t i = (size_t)hWnd - 1;
	return i < count && windows[i].live ? &windows[i] : NULL;
}

/* A new window, a child of hWndParent unless it is null, whose messages go to proc. */
HWND CreateWindow(HWND hWndParent, WNDPROC proc)
{
	pthread_mutex_lock(&lock);
	size_t i = 0;
	while(i < count && windows[i].live)
		i++;
	if(i == count)
		windows = realloc(windows, ++count * sizeof *windows);
	windows[i] = (Window){ 1, proc, hWndParent };
	pthread_mutex_unlock(&lock);
	return (HWND)(i + 1);
}

intptr_t SendMessage(HWND hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
	pthread_mutex_lock(&lock);
	Window *w = window(hWnd);
	WNDPROC proc = w ? w->proc : NULL;
	pthread_mutex_unlock(&lock);
	return proc ? proc(hWnd, msg, wParam, lParam) : 0;
}

int DestroyWindow(HWND hWnd)
{
	pthread_mutex_lock(&lock);
	Window *w = window(hWnd);
	if(w)
		w->live = 0;
	pthread_mutex_unlock(&lock);
	return NULL != w;
}

HWND GetCapture(void)
{
	if(!capture)
		capture = CreateWindow(NULL, NULL);
	return capture;
}

HWND SetFocus(HWND hWnd)
{
	HWND previous = focus;
	focus = hWnd;
	return previous;
}

int MoveWindow(HWND hWnd, int x, int y, int width, int height, int repaint)
{
	pthread_mutex_lock(&lock);
	Window *w = window(hWnd);
	if(w)
		w->rect = (RECT){ x, y, x + width, y + height };
	pthread_mutex_unlock(&lock);
	return NULL != w;
}

int GetWindowRect(HWND hWnd, RECT *rect)
{
	pthread_mutex_lock(&lock);
	Window *w = window(hWnd);
	if(w)
		*rect = w->rect;
	pthread_mutex_unlock(&lock);
	return NULL != w;
}
