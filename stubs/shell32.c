/*
 * Stand-in for shell32.dll's SHGetKnownFolderPath, which the library calls for the Videos folder.
 *
 * For FOLDERID_Videos it answers this user's Videos folder, $HOME/Videos, as a UTF-16 string
 * that Marshal.FreeCoTaskMem frees (Mono frees it with free()); any other folder ID is an
 * error. The library's project builds it with gcc as libshell32.so, beside IxviNo.dll.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define S_OK   0
#define E_FAIL ((int32_t)0x80004005)

typedef struct
{
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

/* {18989B1D-99B5-455B-841C-AB7C74E4DDFC} */
static const GUID FOLDERID_Videos =
    { 0x18989B1D, 0x99B5, 0x455B, { 0x84, 0x1C, 0xAB, 0x7C, 0x74, 0xE4, 0xDD, 0xFC } };

int32_t SHGetKnownFolderPath(const GUID *rfid, uint32_t flags, void *token, uint16_t **path)
{
    const char *home = getenv("HOME");
    const unsigned char *s;
    char *folder;
    uint16_t *p;

    (void)flags;
    (void)token;
    *path = NULL;
    if ((memcmp(rfid, &FOLDERID_Videos, sizeof(GUID)) != 0) || (home == NULL))
    {
        return E_FAIL;
    }
    folder = malloc(strlen(home) + sizeof("/Videos"));
    sprintf(folder, "%s/Videos", home);

    /* UTF-8 to UTF-16: never more code units than bytes */
    p = *path = malloc((strlen(folder) + 1) * sizeof(uint16_t));
    for (s = (const unsigned char *)folder; *s != 0; )
    {
        uint32_t c = *s++;
        int more = (c >= 0xF0) ? 3 : (c >= 0xE0) ? 2 : (c >= 0xC0) ? 1 : 0;

        c &= (more == 0) ? 0x7F : (0x3F >> more);
        while ((more-- > 0) && ((*s & 0xC0) == 0x80))
        {
            c = (c << 6) | (*s++ & 0x3F);
        }
        if (c >= 0x10000)
        {
            c -= 0x10000;
            *p++ = (uint16_t)(0xD800 + (c >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        *p++ = (uint16_t)c;
    }
    *p = 0;
    free(folder);
    return S_OK;
}
