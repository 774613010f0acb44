/* Stand-in for Windows' kernel32.dll on Linux, for Installer (Click): DeleteFileW deletes the named
   file and leaves errno as the last error, which Mono reports as the Win32 one (ENOENT is 2, as
   ERROR_FILE_NOT_FOUND is). An NTFS stream such as "X:Zone.Identifier" is a file of that name here. */
#include <unistd.h>
#include "utf16.h"

int DeleteFileW(const uint16_t *path)
{
    char name[4096];
    return utf16_to_utf8(path, name, sizeof name) && unlink(name) == 0;
}
