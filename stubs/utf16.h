/* Shared by the Windows stand-ins: Mono passes CharSet.Unicode strings as UTF-16, and Linux file
   and user names are UTF-8. */
#include <iconv.h>
#include <stdint.h>

static int utf16_to_utf8(const uint16_t *text, char *out, size_t size)
{
    size_t length = 0, result;
    char *in = (char *)text;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    while (text[length]) length++;
    length *= 2;
    size--;
    result = iconv(cd, &in, &length, &out, &size);
    iconv_close(cd);
    *out = 0;
    return result != (size_t)-1;
}
