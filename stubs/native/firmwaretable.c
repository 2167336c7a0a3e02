/*
 * Stand-in for kernel32's GetSystemFirmwareTable (the firmware's SMBIOS table), for runs under Mono.
 * Mono loads it in place of kernel32.dll for this one call (dllmap in SARemediation.dll.config).
 * It answers with the bytes of the file that SAR_SMBIOS_TABLE names: the RawSMBIOSData header
 * (4 version bytes and the table length) followed by the table, as Windows returns it.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

unsigned int GetSystemFirmwareTable(unsigned int provider, unsigned int id, void *buffer, unsigned int size)
{
    const char *path = getenv("SAR_SMBIOS_TABLE");
    FILE *file = path ? fopen(path, "rb") : NULL;
    long length;
    (void)provider;
    (void)id;
    if (file == NULL)
    {
        errno = 2; /* ERROR_FILE_NOT_FOUND */
        return 0;
    }
    fseek(file, 0, SEEK_END);
    length = ftell(file);
    fseek(file, 0, SEEK_SET);
    if (buffer == NULL || size < (unsigned int)length)
    {
        fclose(file);
        errno = 122; /* ERROR_INSUFFICIENT_BUFFER */
        return (unsigned int)length;
    }
    length = (long)fread(buffer, 1, (size_t)length, file);
    fclose(file);
    errno = 0;
    return (unsigned int)length;
}
