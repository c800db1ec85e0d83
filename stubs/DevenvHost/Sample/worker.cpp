#include <windows.h>
#include "worker.h"

int Sum(int count)
{
	int total = 0;
	for (int i = 0; i < count; i++)
		total += i;
	return total;
}

static DWORD WINAPI Worker(LPVOID param)
{
	return (DWORD)Sum((int)(INT_PTR)param);
}

void RunWorkers(int threads)
{
	HANDLE handles[8];
	for (int i = 0; i < threads && i < 8; i++)
		handles[i] = CreateThread(NULL, 0, Worker, (LPVOID)(INT_PTR)(10 * (i + 1)), 0, NULL);
	WaitForMultipleObjects(threads, handles, TRUE, INFINITE);
}
