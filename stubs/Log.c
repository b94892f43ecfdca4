/* Stand-in for Log.dll, the product's native logging library: writes each line to standard error. */
#include <stdio.h>
#include "utf8.h"

void logoutw(int moduleid, int level, const uint16_t *format, void *args)
{
	char *text = utf8(format);
	fprintf(stderr, "%d %d %s\n", moduleid, level, text);
	free(text);
}
