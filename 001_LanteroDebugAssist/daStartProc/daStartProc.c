/*
 * daStartProc.dll: the runtime module Debug Assistant loads into the traced (32-bit Windows)
 * process. On load it connects to the debugger's named pipe and sends the addresses of its trace
 * flag, log function, thread count, trace index and trace data (5 x 4 bytes). Instrumented lines
 * call the log function, which, while the flag is set, appends a 21-byte record
 * [thread id 4][time 8, ns][module serial 4][offset from module base 4][boundary 1].
 * Every 1000 records the 21000-byte buffer goes to the pipe; when the debugger sets the named
 * event (Show Result) the partial buffer goes, zero-padded to 21000 bytes.
 */
#include <windows.h>
#include <string.h>

#define RECORD_SIZE 21
#define RECORDS 1000

static const char pipeName[] = "\\\\.\\pipe\\daassittracepipe_&_";
static const char eventName[] = "daassittraceevent_&_";

volatile LONG daTraceFlag = 0;
volatile LONG daThreadCount = 0;
volatile LONG daTraceIndex = 0;
unsigned char daTraceData[RECORD_SIZE * RECORDS];

static HANDLE hPipe = INVALID_HANDLE_VALUE;
static CRITICAL_SECTION bufferLock;
static double frequency;

/* Sends the buffer (the records so far, the rest zero) and starts it anew; bufferLock is held. */
static void FlushBuffer(void)
{
	DWORD written;
	memset(daTraceData + daTraceIndex * RECORD_SIZE, 0, (RECORDS - daTraceIndex) * RECORD_SIZE);
	if (hPipe != INVALID_HANDLE_VALUE)
		WriteFile(hPipe, daTraceData, sizeof daTraceData, &written, NULL);
	daTraceIndex = 0;
}

void __cdecl daLogFunc(int serial, int offset, int boundary)
{
	LARGE_INTEGER now;
	LONGLONG time;
	DWORD tid;
	unsigned char *record;

	if (!daTraceFlag)
		return;
	InterlockedIncrement(&daThreadCount);
	QueryPerformanceCounter(&now);
	time = (LONGLONG)(now.QuadPart * 1000000000.0 / frequency);
	tid = GetCurrentThreadId();

	EnterCriticalSection(&bufferLock);
	record = daTraceData + daTraceIndex * RECORD_SIZE;
	memcpy(record, &tid, 4);
	memcpy(record + 4, &time, 8);
	memcpy(record + 12, &serial, 4);
	memcpy(record + 16, &offset, 4);
	record[20] = (unsigned char)boundary;
	if (++daTraceIndex == RECORDS)
		FlushBuffer();
	LeaveCriticalSection(&bufferLock);
	InterlockedDecrement(&daThreadCount);
}

static DWORD WINAPI EventThread(LPVOID unused)
{
	HANDLE hEvent = OpenEventA(SYNCHRONIZE, FALSE, eventName);
	if (hEvent == NULL)
		return 1;
	while (WaitForSingleObject(hEvent, INFINITE) == WAIT_OBJECT_0)
	{
		EnterCriticalSection(&bufferLock);
		FlushBuffer();
		LeaveCriticalSection(&bufferLock);
	}
	CloseHandle(hEvent);
	return 0;
}

BOOL WINAPI DllMain(HINSTANCE instance, DWORD reason, LPVOID reserved)
{
	if (reason == DLL_PROCESS_ATTACH)
	{
		LARGE_INTEGER freq;
		DWORD addresses[5], written;

		DisableThreadLibraryCalls(instance);
		InitializeCriticalSection(&bufferLock);
		QueryPerformanceFrequency(&freq);
		frequency = (double)freq.QuadPart;

		hPipe = CreateFileA(pipeName, GENERIC_WRITE, 0, NULL, OPEN_EXISTING, 0, NULL);
		if (hPipe == INVALID_HANDLE_VALUE)
			return TRUE;
		addresses[0] = (DWORD)&daTraceFlag;
		addresses[1] = (DWORD)daLogFunc;
		addresses[2] = (DWORD)&daThreadCount;
		addresses[3] = (DWORD)&daTraceIndex;
		addresses[4] = (DWORD)daTraceData;
		WriteFile(hPipe, addresses, sizeof addresses, &written, NULL);
		CreateThread(NULL, 0, EventThread, NULL, 0, NULL);
	}
	return TRUE;
}
