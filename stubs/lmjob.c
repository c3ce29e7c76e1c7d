/*
 * Stand-in for the native licence library (liblmjob) that LicenseManager calls.
 * It is not that library: no licence server can be had here, so CheckOutFeature
 * always refuses with -134 (not connected) and no licence is ever granted.
 * It keeps the debug level and allocates and frees job handles.
 */
#include <stdlib.h>

static int debugLevel = 0;
static int previousDebugLevel = 0;

void NativeSetDebug(int level)
{
    previousDebugLevel = debugLevel;
    debugLevel = level;
}

int NativeGetDebug(void)
{
    return debugLevel;
}

void RestoreDebugLevel(void)
{
    debugLevel = previousDebugLevel;
}

int IsMax18(void)
{
    return debugLevel;
}

char *NewFloatJob(void)
{
    return calloc(1, 1);
}

void DeleteFloatJob(char *job)
{
    free(job);
}

void DeleteDoubleJob(char *job)
{
    free(job);
}

int CheckOutFeature(char *job, const char *feature, const char *version)
{
    return -134;
}
