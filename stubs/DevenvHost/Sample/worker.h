#pragma once

int Sum(int count);
void RunWorkers(int threads);
