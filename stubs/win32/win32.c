/*
 * Stand-in for the Windows DLLs user32.dll, kernel32.dll and powrprof.dll, so that the class API
 * of LannoLor (DraratiaBatch/src/API.cs) runs under Mono off Windows. Mono loads it as
 * libuser32.so, libkernel32.so and libpowrprof.so from the assembly's folder or LD_LIBRARY_PATH.
 * Only the entry points and string forms that API declares (ANSI: strings are UTF-8 char*).
 *
 * kernel32: GetPrivateProfileString and WritePrivateProfileString do the real INI work on the file;
 *           GetCurrentThreadId.
 * powrprof: SetSuspendState stands for the device: it prints the state asked for, nothing sleeps.
 * user32:   MessageBox prints to standard error and answers IDOK. The window calls are answered
 *           by the running cutter stand-in (stubs/DraratiaCut) over a Unix-domain socket, path
 *           $DRARATIA_SOCKET or /tmp/draratia-cut.sock; with none running there are no windows.
 *           FindWindowEx waits up to 5 s for a stand-in that is still starting, as WaitForInputIdle
 *           would (under Mono it returns at once); the other calls answer at once.
 */
#include <ctype.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/socket.h>
#include <sys/syscall.h>
#include <sys/un.h>

#define WM_SETTEXT 0x000C
#define WM_GETTEXT 0x000D
#define LB_GETTEXT 0x0189
#define WAIT_TRIES 50 /* 100 ms each: how long FindWindowEx waits for the stand-in to answer */

typedef int (*EnumWindowsProc)(long hWnd, long lParam);
typedef struct { int left, top, right, bottom; } RECT;

/* ---- kernel32 ---- */

static char *read_file(const char *path)
{
	FILE *f = fopen(path, "rb");
	if (!f)
		return NULL;
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	fseek(f, 0, SEEK_SET);
	char *s = malloc(n + 1);
	s[fread(s, 1, n, f)] = 0;
	fclose(f);
	return s;
}

/* Copies s[0..n) trimmed of blanks into out (size bytes). */
static void trimmed(char *out, size_t size, const char *s, size_t n)
{
	while (n && isspace((unsigned char)*s)) s++, n--;
	while (n && isspace((unsigned char)s[n - 1])) n--;
	if (n >= size) n = size - 1;
	memcpy(out, s, n);
	out[n] = 0;
}

/* Finds the key's line in the section of the INI text; *end_of_section is set to the end of the
   section's last non-blank line (NULL when there is no such section). */
static const char *find_line(const char *text, const char *section, const char *key, const char **end_of_section)
{
	int inside = 0;
	char name[1024];
	*end_of_section = NULL;
	for (const char *line = text; *line; ) {
		const char *eol = line + strcspn(line, "\r\n");
		const char *next = eol + strspn(eol, "\r\n");
		trimmed(name, sizeof name, line, eol - line);
		if (name[0] == '[') {
			char *close = strchr(name, ']');
			if (inside)
				return NULL;
			if (close) {
				trimmed(name, sizeof name, name + 1, close - name - 1);
				inside = strcasecmp(name, section) == 0;
				if (inside)
					*end_of_section = eol;
			}
		} else if (inside && name[0]) {
			*end_of_section = eol;
			const char *eq = memchr(line, '=', eol - line);
			if (eq) {
				trimmed(name, sizeof name, line, eq - line);
				if (strcasecmp(name, key) == 0)
					return line;
			}
		}
		line = next;
	}
	return NULL;
}

unsigned GetPrivateProfileString(const char *section, const char *key, const char *def,
	char *buf, unsigned size, const char *file)
{
	char *text = read_file(file);
	const char *end, *line = text ? find_line(text, section, key, &end) : NULL;
	if (line) {
		const char *eq = strchr(line, '=');
		trimmed(buf, size, eq + 1, strcspn(eq + 1, "\r\n"));
	} else {
		trimmed(buf, size, def ? def : "", def ? strlen(def) : 0);
	}
	free(text);
	return strlen(buf);
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
	char *text = read_file(file);
	const char *old = text ? text : "", *end;
	const char *line = find_line(old, section, key, &end);
	FILE *f = fopen(file, "wb");
	if (!f) {
		free(text);
		return 0;
	}
	if (line) { /* replace the key's line */
		fwrite(old, 1, line - old, f);
		fprintf(f, "%s=%s%s", key, value, line + strcspn(line, "\r\n"));
	} else if (end) { /* add the key at the end of its section */
		fwrite(old, 1, end - old, f);
		fprintf(f, "\r\n%s=%s%s", key, value, end);
	} else { /* add the section at the end of the file */
		size_t n = strlen(old);
		fprintf(f, "%s%s[%s]\r\n%s=%s\r\n", old, n && old[n - 1] != '\n' ? "\r\n" : "", section, key, value);
	}
	free(text);
	return fclose(f) == 0;
}

unsigned GetCurrentThreadId(void)
{
	return (unsigned)syscall(SYS_gettid);
}

/* ---- powrprof ---- */

int SetSuspendState(int hibernate, int forceCritical, int disableWakeEvent)
{
	fprintf(stderr, "SetSuspendState: %s\n", hibernate ? "hibernate" : "standby");
	return 1;
}

/* ---- user32 ---- */

int MessageBox(long hWnd, const char *text, const char *caption, unsigned options)
{
	fprintf(stderr, "%s: %s\n", caption ? caption : "", text ? text : "");
	return 1; /* IDOK */
}

/* Sends one request line to the cutter stand-in and reads its one-line answer: numbers, then
   optionally a tab and a text. No stand-in within the tries: the answer is empty (all zero). */
static char *ask_tries(int tries, char *reply, size_t size, const char *fmt, ...)
{
	char request[8192];
	va_list ap;
	va_start(ap, fmt);
	int n = vsnprintf(request, sizeof request - 1, fmt, ap);
	va_end(ap);
	if (n > (int)sizeof request - 2) n = sizeof request - 2;
	request[n++] = '\n';
	reply[0] = 0;

	struct sockaddr_un addr = { .sun_family = AF_UNIX };
	const char *path = getenv("DRARATIA_SOCKET");
	strncpy(addr.sun_path, path && *path ? path : "/tmp/draratia-cut.sock", sizeof addr.sun_path - 1);
	int fd = -1;
	for (int i = 0; fd < 0 && i < tries; i++) {
		fd = socket(AF_UNIX, SOCK_STREAM, 0);
		if (connect(fd, (struct sockaddr *)&addr, sizeof addr) != 0) {
			close(fd);
			fd = -1;
			if (i + 1 < tries)
				usleep(100000);
		}
	}
	if (fd < 0)
		return reply;
	size_t got = 0;
	ssize_t r;
	if (write(fd, request, n) == n)
		while (got < size - 1 && (r = read(fd, reply + got, size - 1 - got)) > 0)
			got += r;
	close(fd);
	reply[got] = 0;
	reply[strcspn(reply, "\n")] = 0;
	return reply;
}

#define ask(...) ask_tries(1, __VA_ARGS__)

/* The text of an answer, after its tab. */
static const char *text_of(const char *reply)
{
	const char *tab = strchr(reply, '\t');
	return tab ? tab + 1 : "";
}

/* A string argument: '+' and the text, or '-' for null. */
#define STR(s) (s) ? '+' : '-', (s) ? (s) : ""

long FindWindowEx(long parent, long childAfter, const char *className, const char *windowName)
{
	char r[256];
	return atol(ask_tries(WAIT_TRIES, r, sizeof r, "FindWindowEx\t%ld\t%ld\t%c%s\t%c%s", parent, childAfter, STR(className), STR(windowName)));
}

long GetDlgItem(long hDlg, int id)
{
	char r[256];
	return atol(ask(r, sizeof r, "GetDlgItem\t%ld\t%d", hDlg, id));
}

int GetClassName(long hWnd, char *className, int maxCount)
{
	char r[1024];
	ask(r, sizeof r, "GetClassName\t%ld", hWnd);
	if (maxCount <= 0)
		return 0;
	trimmed(className, maxCount, text_of(r), strlen(text_of(r)));
	return strlen(className);
}

int GetWindowLong(long hWnd, int index)
{
	char r[256];
	return atoi(ask(r, sizeof r, "GetWindowLong\t%ld\t%d", hWnd, index));
}

int GetWindowRect(long hWnd, RECT *rect)
{
	char r[256];
	int ok = 0;
	memset(rect, 0, sizeof *rect);
	sscanf(ask(r, sizeof r, "GetWindowRect\t%ld", hWnd), "%d %d %d %d %d", &ok, &rect->left, &rect->top, &rect->right, &rect->bottom);
	return ok;
}

int IsWindow(long hWnd)
{
	char r[256];
	return atoi(ask(r, sizeof r, "IsWindow\t%ld", hWnd));
}

int IsWindowVisible(long hWnd)
{
	char r[256];
	return atoi(ask(r, sizeof r, "IsWindowVisible\t%ld", hWnd));
}

int IsWindowEnabled(long hWnd)
{
	char r[256];
	return atoi(ask(r, sizeof r, "IsWindowEnabled\t%ld", hWnd));
}

unsigned GetWindowThreadProcessId(long hWnd, unsigned *processId)
{
	char r[256];
	unsigned thread = 0, process = 0;
	sscanf(ask(r, sizeof r, "GetWindowThreadProcessId\t%ld", hWnd), "%u %u", &thread, &process);
	if (processId)
		*processId = process;
	return thread;
}

int AttachThreadInput(unsigned idAttach, unsigned idAttachTo, int attach)
{
	char r[256];
	return atoi(ask(r, sizeof r, "AttachThreadInput\t%u\t%u\t%d", idAttach, idAttachTo, attach));
}

long GetFocus(void)
{
	char r[256];
	return atol(ask(r, sizeof r, "GetFocus"));
}

long SetActiveWindow(long hWnd)
{
	char r[256];
	return atol(ask(r, sizeof r, "SetActiveWindow\t%ld", hWnd));
}

int EnumWindows(EnumWindowsProc proc, long lParam)
{
	char r[8192];
	char *p = ask(r, sizeof r, "EnumWindows"), *end;
	for (long h = strtol(p, &end, 10); end != p; h = strtol(p, &end, 10)) {
		p = end;
		if (!proc(h, lParam))
			break;
	}
	return 1;
}

/* wParam, and lParam where it is no string, are read in their low 32 bits: the int forms of
   SendMessage leave the upper half of the register undefined. */
static long message(const char *call, long hWnd, unsigned msg, long wParam, long lParam)
{
	char r[8192];
	if (msg == WM_SETTEXT)
		ask(r, sizeof r, "%s\t%ld\t%u\t%d\t%c%s", call, hWnd, msg, (int)wParam, STR((const char *)lParam));
	else
		ask(r, sizeof r, "%s\t%ld\t%u\t%d\t%d", call, hWnd, msg, (int)wParam, (int)lParam);
	if ((msg == WM_GETTEXT || msg == LB_GETTEXT) && lParam) {
		size_t size = msg == WM_GETTEXT ? (size_t)(int)wParam : strlen(text_of(r)) + 1;
		if (size == 0)
			return 0;
		strncpy((char *)lParam, text_of(r), size - 1);
		((char *)lParam)[size - 1] = 0;
		return strlen((char *)lParam);
	}
	return atol(r);
}

long SendMessage(long hWnd, unsigned msg, long wParam, long lParam)
{
	return message("SendMessage", hWnd, msg, wParam, lParam);
}

int PostMessage(long hWnd, unsigned msg, long wParam, long lParam)
{
	message("PostMessage", hWnd, msg, wParam, lParam);
	return 1;
}
