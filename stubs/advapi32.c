/*
 * Stand-in for the Windows registry calls of advapi32.dll that RegistryAccess makes, so that it
 * runs under Mono on Linux. The registry is a folder named by the environment variable
 * STUB_REGISTRY_ROOT: each hive and key is a folder below it (HKEY_LOCAL_MACHINE/SOFTWARE/X), and
 * each value a file in its key's folder, holding the value's kind as 4 bytes and then its data.
 * Names are case-sensitive, and access rights and registry views are not checked.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234

static const char *hives[] = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS",
    "HKEY_PERFORMANCE_DATA", "HKEY_CURRENT_CONFIG", "HKEY_DYN_DATA" };

/* Appends a UTF-16 string as UTF-8, with backslashes turned into folder separators. */
static void append_utf16(char *out, size_t size, const uint16_t *s)
{
    size_t n = strlen(out);
    for (; s && *s && n + 5 < size; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        }
        if (c == '\\') {
            out[n++] = '/';
        } else if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

/* The folder of a predefined hive (0x80000000 and up) or of a key this file opened; 0 if neither. */
static int key_path(uintptr_t key, char *out, size_t size)
{
    if (key >= 0x80000000u && key <= 0x80000006u) {
        const char *root = getenv("STUB_REGISTRY_ROOT");
        snprintf(out, size, "%s/%s", root ? root : ".", hives[key - 0x80000000u]);
        return 1;
    }
    if (key == 0) {
        return 0;
    }
    snprintf(out, size, "%s", (const char *)key);
    return 1;
}

/* The folder of key, then the name appended below it. */
static int child_path(uintptr_t key, const uint16_t *name, char *out, size_t size)
{
    if (!key_path(key, out, size)) {
        return 0;
    }
    if (name && *name) {
        strncat(out, "/", size - strlen(out) - 1);
        append_utf16(out, size, name);
    }
    return 1;
}

static int is_folder(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

int32_t RegOpenKeyExW(uintptr_t key, const uint16_t *subKey, uint32_t options, int32_t samDesired, uintptr_t *result)
{
    char path[4096];
    *result = 0;
    if (!child_path(key, subKey, path, sizeof path)) {
        return ERROR_INVALID_HANDLE;
    }
    if (!is_folder(path)) {
        return ERROR_FILE_NOT_FOUND;
    }
    *result = (uintptr_t)strdup(path);
    return ERROR_SUCCESS;
}

int32_t RegCloseKey(uintptr_t key)
{
    if (key < 0x80000000u || key > 0x80000006u) {
        free((void *)key);
    }
    return ERROR_SUCCESS;
}

/* With no buffer only the size is given; a buffer shorter than the data gets ERROR_MORE_DATA. */
int32_t RegQueryValueExW(uintptr_t key, const uint16_t *valueName, void *reserved, uint32_t *type, uint8_t *data, uint32_t *size)
{
    char path[4096];
    uint32_t kind;
    if (!child_path(key, valueName, path, sizeof path)) {
        return ERROR_INVALID_HANDLE;
    }
    FILE *file = fopen(path, "rb");
    if (!file) {
        return ERROR_FILE_NOT_FOUND;
    }
    fseek(file, 0, SEEK_END);
    uint32_t length = (uint32_t)ftell(file) - sizeof kind;
    fseek(file, 0, SEEK_SET);
    fread(&kind, sizeof kind, 1, file);
    if (type) {
        *type = kind;
    }

    int32_t status = ERROR_SUCCESS;
    if (data && *size < length) {
        status = ERROR_MORE_DATA;
    } else if (data) {
        fread(data, 1, length, file);
    }
    *size = length;
    fclose(file);
    return status;
}

int32_t RegSetValueExW(uintptr_t key, const uint16_t *valueName, uint32_t reserved, uint32_t type, const uint8_t *data, uint32_t size)
{
    char path[4096];
    if (!child_path(key, valueName, path, sizeof path)) {
        return ERROR_INVALID_HANDLE;
    }
    FILE *file = fopen(path, "wb");
    if (!file) {
        return ERROR_ACCESS_DENIED;
    }
    fwrite(&type, sizeof type, 1, file);
    fwrite(data, 1, size, file);
    fclose(file);
    return ERROR_SUCCESS;
}

/* Deletes the key's values with it, but not a key that has subkeys. */
int32_t RegDeleteKeyW(uintptr_t key, const uint16_t *subKey)
{
    char path[4096], value[4096 + 256];
    if (!child_path(key, subKey, path, sizeof path)) {
        return ERROR_INVALID_HANDLE;
    }
    DIR *dir = opendir(path);
    if (!dir) {
        return ERROR_FILE_NOT_FOUND;
    }
    struct dirent *entry;
    while ((entry = readdir(dir)) != NULL) {
        snprintf(value, sizeof value, "%s/%s", path, entry->d_name);
        if (strcmp(entry->d_name, ".") && strcmp(entry->d_name, "..") && is_folder(value)) {
            closedir(dir);
            return ERROR_ACCESS_DENIED;
        }
    }
    rewinddir(dir);
    while ((entry = readdir(dir)) != NULL) {
        snprintf(value, sizeof value, "%s/%s", path, entry->d_name);
        if (!is_folder(value)) {
            unlink(value);
        }
    }
    closedir(dir);
    return rmdir(path) == 0 ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}
