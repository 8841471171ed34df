/*
 * Stand-in for user32.dll's RegisterWindowMessage, which NativeMethods calls when it is first
 * used, so that the registry code runs under Mono on Linux. The same string always gives the same
 * id, in the range 0xC000 to 0xFFFF that Windows uses for registered messages.
 */
#include <stdint.h>

int32_t RegisterWindowMessage(const char *message)
{
    uint32_t hash = 2166136261u;
    for (; message && *message; message++) {
        hash = (hash ^ (uint8_t)*message) * 16777619u;
    }
    return (int32_t)(0xC000 + hash % 0x4000);
}
