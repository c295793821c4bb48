/*
 * Stand-in for pthreadgc2.dll (pthreads-win32). Its process set-up and tear-down calls are what
 * GarsaLioRunner makes before the engine runs; POSIX threads need no such set-up, so both do
 * nothing.
 */
void pthread_win32_process_attach_np(void) {}
void pthread_win32_process_detach_np(void) {}
