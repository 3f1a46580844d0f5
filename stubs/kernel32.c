/*
 * Windows の kernel32.dll の Linux 用の代役 (stand-in)。プログラムの一部ではない。
 * Mono は kernel32.dll を自分のプロセス内に割り当てるので、libkernel32.so は LD_PRELOAD で読ませる。
 * SearchPath は path のフォルダ (NULL なら PATH の各フォルダ) から本当にファイルを探す。
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <limits.h>

static unsigned int found(const char *dir, const char *file, const char *ext, int size, char *buffer, char **filePart)
{
	char d[PATH_MAX] = "", p[PATH_MAX * 2];
	const char *base = strrchr(file, '/');
	unsigned int len;

	if (*dir != '/' && !getcwd(d, sizeof d))
		return 0;
	if (*dir && strcmp(dir, ".") != 0)
		snprintf(d + strlen(d), sizeof d - strlen(d), "%s%s", *d ? "/" : "", dir);
	snprintf(p, sizeof p, "%s/%s%s", d, file, ext && !strchr(base ? base : file, '.') ? ext : "");
	if (access(p, F_OK) != 0)
		return 0;
	len = strlen(p);
	if ((int)len >= size)
		return len + 1;
	strcpy(buffer, p);
	if (filePart)
		*filePart = strrchr(buffer, '/') + 1;
	return len;
}

unsigned int SearchPath(const char *path, const char *file, const char *ext, int size, char *buffer, char **filePart)
{
	char dirs[PATH_MAX * 4];
	char *dir, *rest;
	unsigned int r;

	snprintf(dirs, sizeof dirs, "%s", path ? path : getenv("PATH") ? getenv("PATH") : "");
	for (rest = dirs; (dir = strsep(&rest, ":")) != NULL; )
		if ((r = found(dir, file, ext, size, buffer, filePart)) != 0)
			return r;
	return 0;
}

unsigned int SearchPathA(const char *p, const char *f, const char *e, int s, char *b, char **fp) { return SearchPath(p, f, e, s, b, fp); }
unsigned int SearchPathW(const char *p, const char *f, const char *e, int s, char *b, char **fp) { return SearchPath(p, f, e, s, b, fp); }
