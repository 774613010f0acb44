/* Stand-in for Windows' Netapi32.dll on Linux, for the OBBEMEX Support tray: NetUserGetInfo looks
   the user up in this machine's user database. */
#include <pwd.h>
#include <stdlib.h>
#include <string.h>
#include "utf16.h"

#define NERR_UserNotFound 2221

/* Level 0 (USER_INFO_0) is a pointer to the user's name, kept after it in the same buffer, which
   the caller frees with NetApiBufferFree. */
int NetUserGetInfo(const uint16_t *server, const uint16_t *user, int level, void **buffer)
{
    char name[256];
    size_t size = 0;
    uint16_t **info;
    *buffer = NULL;
    if (!utf16_to_utf8(user, name, sizeof name) || !getpwnam(name)) return NERR_UserNotFound;
    while (user[size++]);
    info = malloc(sizeof *info + size * sizeof *user);
    info[0] = (uint16_t *)(info + 1);
    memcpy(info[0], user, size * sizeof *user);
    *buffer = info;
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
