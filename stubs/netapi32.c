/* Stand-in for Windows' Netapi32.dll on Linux, for the OBBEMEX Support tray: NetUserGetInfo looks
   the user up in this machine's user database. */
#include <pwd.h>
#include <stdlib.h>
#include "utf16.h"

#define NERR_UserNotFound 2221

/* The tray never reads the level 0 data, only frees the buffer with NetApiBufferFree, so the
   buffer holds no user information. */
int NetUserGetInfo(const uint16_t *server, const uint16_t *user, int level, void **buffer)
{
    char name[256];
    *buffer = NULL;
    if (!utf16_to_utf8(user, name, sizeof name) || !getpwnam(name)) return NERR_UserNotFound;
    *buffer = malloc(1);
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
