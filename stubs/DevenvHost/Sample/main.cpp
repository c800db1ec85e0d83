#include <stdio.h>
#include "worker.h"

int main(int argc, char *argv[])
{
	printf("sum: %d\n", Sum(5));
	RunWorkers(2);
	return 0;
}
