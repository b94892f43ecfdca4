/* Stand-in for ExDisplayLauncher.dll: starts the program as a plain child process, not on a user's desktop. */
#include <spawn.h>
#include "utf8.h"

extern char **environ;

uint64_t EDL_ExcuteOnDefaultDesktop(const uint16_t *name)
{
	char *path = utf8(name);
	char *argv[] = { path, NULL };
	pid_t pid;
	int failed = posix_spawn(&pid, path, NULL, NULL, argv, environ);
	free(path);
	return failed ? 0 : (uint64_t)pid;
}
