/*
 * Windows の user32.dll の Linux 用の代役 (stand-in)。プログラムの一部ではない。
 * Mono の DllImport("user32.dll") が LD_LIBRARY_PATH から libuser32.so として読む。
 * 登録は $WINSTUB_DIR (既定 /tmp/winstub) に記録し、wmsend がそれを読んでメッセージを届ける:
 *   hotkey.ID  … "hwnd modifiers key" (RegisterHotKey)
 *   clipboard  … "hwnd" (SetClipboardViewer)
 *   calls.log  … SetForegroundWindow / SendMessage の呼び出し
 */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <sys/stat.h>
#include <X11/Xlib.h>

typedef int BOOL;
typedef void *HWND;

static const char *state(const char *name, char *buf, size_t n)
{
	const char *dir = getenv("WINSTUB_DIR");
	if (!dir || !*dir)
		dir = "/tmp/winstub";
	mkdir(dir, 0777);
	snprintf(buf, n, "%s/%s", dir, name);
	return buf;
}

static FILE *calls(void)
{
	char p[4096];
	return fopen(state("calls.log", p, sizeof p), "a");
}

BOOL SetForegroundWindow(HWND hwnd)
{
	FILE *f = calls();
	if (f) {
		fprintf(f, "SetForegroundWindow 0x%lx\n", (unsigned long)(uintptr_t)hwnd);
		fclose(f);
	}
	return 1;
}

HWND GetForegroundWindow(void)
{
	Display *d = XOpenDisplay(NULL);
	Window w = None;
	int revert;
	if (!d)
		return 0;
	XGetInputFocus(d, &w, &revert);
	XCloseDisplay(d);
	return w == None || w == PointerRoot ? 0 : (HWND)(uintptr_t)w;
}

void *SendMessage(HWND hwnd, int msg, void *wParam, void *lParam)
{
	FILE *f = calls();
	if (!f)
		return 0;
	fprintf(f, "SendMessage 0x%lx ", (unsigned long)(uintptr_t)hwnd);
	if (msg == 0x0302)
		fputs("WM_PASTE", f);
	else
		fprintf(f, "0x%04x", msg);
	fprintf(f, " 0x%lx 0x%lx\n", (unsigned long)(uintptr_t)wParam, (unsigned long)(uintptr_t)lParam);
	fclose(f);
	return 0;
}

void *SendMessageA(HWND h, int m, void *w, void *l) { return SendMessage(h, m, w, l); }
void *SendMessageW(HWND h, int m, void *w, void *l) { return SendMessage(h, m, w, l); }

BOOL RegisterHotKey(HWND hwnd, int id, int modifiers, int key)
{
	char n[64], p[4096];
	FILE *f;
	snprintf(n, sizeof n, "hotkey.%d", id);
	f = fopen(state(n, p, sizeof p), "w");
	if (!f)
		return 0;
	fprintf(f, "%lu %d %d\n", (unsigned long)(uintptr_t)hwnd, modifiers, key);
	fclose(f);
	return 1;
}

BOOL UnregisterHotKey(HWND hwnd, int id)
{
	char n[64], p[4096];
	snprintf(n, sizeof n, "hotkey.%d", id);
	return remove(state(n, p, sizeof p)) == 0;
}

/* 記録されているビューア (チェインの次) を返し、hwnd を新しい先頭として記録する */
static HWND swap_viewer(HWND hwnd)
{
	char p[4096];
	unsigned long prev = 0;
	FILE *f = fopen(state("clipboard", p, sizeof p), "r");
	if (f) {
		if (fscanf(f, "%lu", &prev) != 1)
			prev = 0;
		fclose(f);
	}
	if (hwnd) {
		f = fopen(p, "w");
		if (f) {
			fprintf(f, "%lu\n", (unsigned long)(uintptr_t)hwnd);
			fclose(f);
		}
	} else {
		remove(p);
	}
	return (HWND)(uintptr_t)prev;
}

HWND SetClipboardViewer(HWND hwnd)
{
	return swap_viewer(hwnd);
}

BOOL ChangeClipboardChain(HWND hwndRemove, HWND hwndNext)
{
	/* 先頭が外れるなら次を先頭にする (途中の窓の付け替えは各ビューアが WM_CHANGECBCHAIN でする) */
	HWND head = swap_viewer(hwndNext);
	if (head != hwndRemove)
		swap_viewer(head);
	return 1;
}
