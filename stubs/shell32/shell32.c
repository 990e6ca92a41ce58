/*
 * Stand-in for the Windows shell's ShellExecute (shell32.dll), which Revamp.trackList_DoubleClick
 * calls to open a recorded track. Not the real shell: built by gcc into libshell32.so, which Mono
 * finds through LD_LIBRARY_PATH. It prints the verb and the file it was asked to open on standard
 * error and returns a success value (above 32).
 */
#include <stdio.h>

void *ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters, const char *directory, int show)
{
	fprintf(stderr, "%s %s\n", operation, file);
	fflush(stderr);
	return (void *)42;
}
