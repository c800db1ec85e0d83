/*
 * Stand-in for kernel32.dll and psapi.dll under Mono on Linux, mapped by the dllmap in
 * Lantero.DebugAssist.dll.config (see README).
 *
 * What can run here does the real work: anonymous pipes (CreatePipe, ReadFile, WriteFile,
 * CloseHandle) on POSIX pipes, event handles (CreateEvent, SetEvent: only the traced process
 * waits on the event, and none runs here), a named pipe
 * (CreateNamedPipe, ConnectNamedPipe) as a FIFO in /tmp that a local client opens for writing as
 * the runtime module would, and QueryPerformanceCounter/Frequency on the monotonic clock.
 * Starting, attaching to and debugging Windows processes cannot happen here: those calls fail
 * with ERROR_NOT_SUPPORTED (CreateProcess with ERROR_BAD_EXE_FORMAT).
 * Mono reads the Win32 error of a SetLastError import from errno, so errors are set there.
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;

#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_BROKEN_PIPE 109
#define ERROR_BAD_EXE_FORMAT 193
#define ERROR_PIPE_NOT_CONNECTED 233
#define ERROR_PIPE_CONNECTED 535

enum kind { FREE, PIPE_READ, PIPE_WRITE, EVENT, NAMED_PIPE };

struct object {
	enum kind kind;
	int fd;
	int connected;
	char name[256];
};

#define MAX_HANDLES 256
static struct object objects[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static BOOL fail(int code) { errno = code; return 0; }

static HANDLE new_handle(enum kind kind, int fd)
{
	pthread_mutex_lock(&lock);
	for (int i = 0; i < MAX_HANDLES; i++) {
		if (objects[i].kind == FREE) {
			memset(&objects[i], 0, sizeof objects[i]);
			objects[i].kind = kind;
			objects[i].fd = fd;
			pthread_mutex_unlock(&lock);
			return (HANDLE)(intptr_t)(i + 1);
		}
	}
	pthread_mutex_unlock(&lock);
	errno = ERROR_NOT_SUPPORTED;
	return NULL;
}

static struct object *get(HANDLE h)
{
	intptr_t i = (intptr_t)h - 1;
	if (i < 0 || i >= MAX_HANDLES || objects[i].kind == FREE)
		return NULL;
	return &objects[i];
}

BOOL CloseHandle(HANDLE h)
{
	struct object *o = get(h);
	if (!o)
		return fail(ERROR_INVALID_HANDLE);
	pthread_mutex_lock(&lock);
	if (o->fd >= 0)
		close(o->fd);
	if (o->kind == NAMED_PIPE)
		unlink(o->name);
	o->kind = FREE;
	o->connected = 0;
	pthread_mutex_unlock(&lock);
	return 1;
}

BOOL CreatePipe(HANDLE *read_end, HANDLE *write_end, void *attributes, DWORD size)
{
	int fds[2];
	if (pipe(fds) != 0)
		return fail(ERROR_NOT_SUPPORTED);
	*read_end = new_handle(PIPE_READ, fds[0]);
	*write_end = new_handle(PIPE_WRITE, fds[1]);
	return *read_end && *write_end;
}

/* Reads whole messages: the callers expect the full count, as from a message pipe. */
BOOL ReadFile(HANDLE h, void *buffer, DWORD count, DWORD *read_count, void *overlapped)
{
	struct object *o = get(h);
	DWORD got = 0;
	if (read_count)
		*read_count = 0;
	if (!o || (o->kind != PIPE_READ && o->kind != NAMED_PIPE))
		return fail(ERROR_INVALID_HANDLE);
	if (o->kind == NAMED_PIPE && !o->connected)
		return fail(ERROR_PIPE_NOT_CONNECTED);
	while (got < count) {
		ssize_t n = read(o->fd, (char *)buffer + got, count - got);
		if (n < 0 && errno == EINTR)
			continue;
		if (n <= 0)
			break;
		got += (DWORD)n;
	}
	if (read_count)
		*read_count = got;
	if (got == count)
		return 1;
	if (o->kind == NAMED_PIPE) {
		/* The client went away: the pipe is free for the next ConnectNamedPipe. */
		pthread_mutex_lock(&lock);
		close(o->fd);
		o->fd = -1;
		o->connected = 0;
		pthread_mutex_unlock(&lock);
	}
	return fail(ERROR_BROKEN_PIPE);
}

BOOL WriteFile(HANDLE h, const void *buffer, DWORD count, DWORD *written, void *overlapped)
{
	struct object *o = get(h);
	DWORD put = 0;
	if (written)
		*written = 0;
	if (!o || o->kind != PIPE_WRITE)
		return fail(ERROR_INVALID_HANDLE);
	while (put < count) {
		ssize_t n = write(o->fd, (const char *)buffer + put, count - put);
		if (n < 0 && errno == EINTR)
			continue;
		if (n <= 0)
			return fail(ERROR_BROKEN_PIPE);
		put += (DWORD)n;
	}
	if (written)
		*written = put;
	return 1;
}

HANDLE CreateEvent(void *attributes, BOOL manual_reset, BOOL initial_state, const char *name)
{
	return new_handle(EVENT, -1);
}

BOOL SetEvent(HANDLE h)
{
	struct object *o = get(h);
	if (!o || o->kind != EVENT)
		return fail(ERROR_INVALID_HANDLE);
	return 1;
}

/* "\\.\pipe\NAME" becomes the FIFO /tmp/NAME. */
HANDLE CreateNamedPipe(const char *name, DWORD open_mode, DWORD pipe_mode, DWORD max_instances,
	DWORD out_size, DWORD in_size, DWORD timeout, void *attributes)
{
	const char *base = strrchr(name, '\\');
	HANDLE h;
	struct object *o;
	char path[256];
	snprintf(path, sizeof path, "/tmp/%s", base ? base + 1 : name);
	unlink(path);
	if (mkfifo(path, 0600) != 0) {
		errno = ERROR_INVALID_PARAMETER;
		return (HANDLE)(intptr_t)-1;
	}
	h = new_handle(NAMED_PIPE, -1);
	o = get(h);
	if (!o)
		return (HANDLE)(intptr_t)-1;
	snprintf(o->name, sizeof o->name, "%s", path);
	return h;
}

/*
 * Waits for a client to open the FIFO. While a client is connected it answers
 * ERROR_PIPE_CONNECTED at once, as Windows does for a pipe already connected.
 */
BOOL ConnectNamedPipe(HANDLE h, void *overlapped)
{
	struct object *o = get(h);
	int fd;
	if (!o || o->kind != NAMED_PIPE)
		return fail(ERROR_INVALID_HANDLE);
	pthread_mutex_lock(&lock);
	if (o->connected) {
		pthread_mutex_unlock(&lock);
		return fail(ERROR_PIPE_CONNECTED);
	}
	pthread_mutex_unlock(&lock);
	fd = open(o->name, O_RDONLY);
	if (fd < 0)
		return fail(ERROR_BROKEN_PIPE);
	pthread_mutex_lock(&lock);
	o->fd = fd;
	o->connected = 1;
	pthread_mutex_unlock(&lock);
	return 1;
}

BOOL QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000LL;
	return 1;
}

BOOL QueryPerformanceCounter(int64_t *count)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
	return 1;
}

/* No Windows process can be started, attached to or debugged here. */

struct process_information { HANDLE process, thread; DWORD process_id, thread_id; };

BOOL CreateProcess(const char *application, char *command_line, void *process_attributes,
	void *thread_attributes, BOOL inherit, DWORD flags, void *environment, const char *directory,
	void *startup_info, struct process_information *info)
{
	memset(info, 0, sizeof *info);
	return fail(ERROR_BAD_EXE_FORMAT);
}

HANDLE OpenProcess(DWORD access, BOOL inherit, DWORD pid) { errno = ERROR_NOT_SUPPORTED; return NULL; }
HANDLE OpenThread(DWORD access, BOOL inherit, DWORD tid) { errno = ERROR_NOT_SUPPORTED; return NULL; }
BOOL DebugActiveProcess(DWORD pid) { return fail(ERROR_NOT_SUPPORTED); }
BOOL DebugActiveProcessStop(DWORD pid) { return fail(ERROR_NOT_SUPPORTED); }
BOOL WaitForDebugEvent(void *debug_event, DWORD milliseconds) { return fail(ERROR_NOT_SUPPORTED); }
BOOL ContinueDebugEvent(DWORD pid, DWORD tid, DWORD status) { return fail(ERROR_NOT_SUPPORTED); }
DWORD ResumeThread(HANDLE thread) { errno = ERROR_NOT_SUPPORTED; return (DWORD)-1; }
BOOL TerminateProcess(HANDLE process, unsigned exit_code) { return fail(ERROR_NOT_SUPPORTED); }
BOOL FlushInstructionCache(HANDLE process, void *address, size_t size) { return fail(ERROR_NOT_SUPPORTED); }
void *VirtualAllocEx(HANDLE process, void *address, size_t size, DWORD type, DWORD protect) { errno = ERROR_NOT_SUPPORTED; return NULL; }
BOOL VirtualFreeEx(HANDLE process, void *address, size_t size, DWORD type) { return fail(ERROR_NOT_SUPPORTED); }
BOOL VirtualProtectEx(HANDLE process, void *address, size_t size, DWORD protect, DWORD *old) { return fail(ERROR_NOT_SUPPORTED); }
BOOL WriteProcessMemory(HANDLE process, void *address, const void *buffer, size_t size, size_t *written) { return fail(ERROR_NOT_SUPPORTED); }
BOOL ReadProcessMemory(HANDLE process, const void *address, void *buffer, size_t size, size_t *read) { return fail(ERROR_NOT_SUPPORTED); }
BOOL GetThreadContext(HANDLE thread, void *context) { return fail(ERROR_NOT_SUPPORTED); }
BOOL SetThreadContext(HANDLE thread, const void *context) { return fail(ERROR_NOT_SUPPORTED); }
HANDLE GetModuleHandle(const char *name) { errno = ERROR_NOT_SUPPORTED; return NULL; }
void *GetProcAddress(HANDLE module, const char *name) { errno = ERROR_NOT_SUPPORTED; return NULL; }
HANDLE CreateRemoteThread(HANDLE process, void *attributes, size_t stack, void *start, void *parameter, DWORD flags, DWORD *tid) { errno = ERROR_NOT_SUPPORTED; return NULL; }
DWORD WaitForSingleObject(HANDLE h, DWORD milliseconds) { errno = ERROR_NOT_SUPPORTED; return 0xFFFFFFFF; }
BOOL GetExitCodeThread(HANDLE thread, DWORD *code) { return fail(ERROR_NOT_SUPPORTED); }
/* psapi */
DWORD GetMappedFileName(HANDLE process, void *address, char *name, DWORD size) { errno = ERROR_NOT_SUPPORTED; return 0; }
