/* Shared by the stand-ins: Mono hands CharSet.Unicode strings as UTF-16 units; this gives UTF-8, to be freed. */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>

static char *utf8(const uint16_t *text)
{
	size_t units = 0;
	while (text[units])
		units++;
	size_t in = units * 2, out = units * 3 + 1;
	char *result = calloc(out, 1), *from = (char *)text, *to = result;
	iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
	iconv(cd, &from, &in, &to, &out);
	iconv_close(cd);
	return result;
}
