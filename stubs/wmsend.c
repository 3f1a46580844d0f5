/*
 * Windows の役をする送り手 (Linux 用の代役、プログラムの一部ではない)。
 * stubs/libuser32.so が $WINSTUB_DIR (既定 /tmp/winstub) に記録したウィンドウへ、Mono の
 * WndProc に届く X11 ClientMessage ("_SWF_PostMessageAtom") でメッセージを送る。
 *   wmsend hotkey ID   … WM_HOTKEY (wParam=ID, lParam=modifiers|key<<16)
 *   wmsend clipboard   … WM_DRAWCLIPBOARD
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>

int main(int argc, char **argv)
{
	const char *dir = getenv("WINSTUB_DIR");
	char p[4096];
	unsigned long hwnd;
	long msg, wparam = 0, lparam = 0;
	int mod = 0, key = 0, n;
	FILE *f;
	Display *d;
	XEvent ev;

	if (!dir || !*dir)
		dir = "/tmp/winstub";
	if (argc == 3 && strcmp(argv[1], "hotkey") == 0) {
		snprintf(p, sizeof p, "%s/hotkey.%s", dir, argv[2]);
		msg = 0x0312;
		wparam = atol(argv[2]);
	} else if (argc == 2 && strcmp(argv[1], "clipboard") == 0) {
		snprintf(p, sizeof p, "%s/clipboard", dir);
		msg = 0x0308;
	} else {
		fprintf(stderr, "usage: wmsend hotkey ID | wmsend clipboard\n");
		return 2;
	}
	f = fopen(p, "r");
	n = f ? fscanf(f, "%lu %d %d", &hwnd, &mod, &key) : 0;
	if (f)
		fclose(f);
	if (n < 1) {
		fprintf(stderr, "wmsend: no window recorded in %s\n", p);
		return 1;
	}
	if (msg == 0x0312)
		lparam = mod | (long)key << 16;
	d = XOpenDisplay(NULL);
	if (!d) {
		fprintf(stderr, "wmsend: cannot open display\n");
		return 1;
	}
	memset(&ev, 0, sizeof ev);
	ev.xclient.type = ClientMessage;
	ev.xclient.window = hwnd;
	ev.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
	ev.xclient.format = 32;
	ev.xclient.data.l[0] = hwnd;
	ev.xclient.data.l[1] = msg;
	ev.xclient.data.l[2] = wparam;
	ev.xclient.data.l[3] = lparam;
	XSendEvent(d, hwnd, False, NoEventMask, &ev);
	XFlush(d);
	XCloseDisplay(d);
	return 0;
}
