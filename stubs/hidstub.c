/*
 * Stand-in for the Windows DLLs that the Common library imports (kernel32.dll, user32.dll,
 * hid.dll and setupapi.dll) and for the keyboard and mouse behind them, so that the library's
 * own code runs unchanged under Mono on Linux. Common.dll.config maps the four DLL names here.
 *
 * It exports only the functions that FileIO, Hid and DeviceManagement import, with Windows'
 * signatures, and does their work over plain files in the folder $HID_STUB_DIR:
 *   devices   a line for each HID interface present: NAME VID PID VERSION PATH (numbers in hex);
 *             read anew at each enumeration and open, so editing it plugs and unplugs a device
 *   NAME.in   the input reports the device sends, one a line in hex, report ID first
 *   NAME.out  each report written to the device, one a line in hex
 *   calls     a line for each PostMessage and keybd_event, arguments in decimal
 */
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef unsigned char BOOLEAN;
typedef unsigned char BYTE;
typedef uint16_t USHORT;
typedef uint32_t DWORD;
typedef uint32_t ULONG;
typedef unsigned int UINT;
typedef long NTSTATUS;
typedef uintptr_t ULONG_PTR;
typedef uintptr_t WPARAM;
typedef intptr_t LPARAM;
typedef void *HANDLE;
typedef void *HWND;

#define TRUE 1
#define FALSE 0
#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_IO_INCOMPLETE 996
#define ERROR_IO_PENDING 997
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFF
#define INFINITE 0xFFFFFFFF
#define HIDP_STATUS_SUCCESS 0x00110000
#define REPORT_LENGTH 65

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { ULONG_PTR Internal, InternalHigh; DWORD Offset, OffsetHigh; HANDLE hEvent; } OVERLAPPED;
typedef struct { DWORD cbSize; GUID InterfaceClassGuid; DWORD Flags; ULONG_PTR Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { ULONG Size; USHORT VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
typedef struct { USHORT Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength, Reserved[17], Counts[10]; } HIDP_CAPS;

struct device { char name[64]; unsigned vid, pid, version; char path[512]; };

struct device_set { int count; struct device devices[]; };

enum kind { FILE_OBJECT = 1, EVENT_OBJECT, NOTIFICATION_OBJECT };

/* Every handle points at one of these. Mono takes a SafeFileHandle's value for one of its own
 * handles when it releases it; the first 32 bytes stay zero, so Mono finds none there and leaves
 * it alone. Handles are never freed, as Mono may still look at them. */
struct object {
    char zero[32];
    enum kind kind;
    struct device device;           /* file: the interface opened */
    long position;                  /* file: bytes of NAME.in this handle has read */
    int pending;                    /* file: an overlapped read waits */
    BYTE *buffer;
    DWORD length;
    OVERLAPPED *overlapped;
    int signaled, manual_reset;     /* event */
    struct object *source;          /* event: the file whose read it signals */
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static __thread DWORD last_error;
static char preparsed_data;

static void set_last_error(DWORD error) { last_error = error; }

DWORD GetLastError(void) { return last_error; }

static FILE *open_stub_file(const char *name, const char *suffix, const char *mode)
{
    const char *dir = getenv("HID_STUB_DIR");
    char path[1024];
    if (dir == NULL || *dir == '\0') return NULL;
    snprintf(path, sizeof path, "%s/%s%s", dir, name, suffix);
    return fopen(path, mode);
}

static struct device_set *read_devices(void)
{
    struct device_set *set = calloc(1, sizeof *set);
    FILE *f = open_stub_file("devices", "", "r");
    char line[1024];
    struct device d;
    if (f == NULL) return set;
    while (fgets(line, sizeof line, f) != NULL) {
        if (sscanf(line, "%63s %x %x %x %511s", d.name, &d.vid, &d.pid, &d.version, d.path) != 5) continue;
        set = realloc(set, sizeof *set + (set->count + 1) * sizeof d);
        set->devices[set->count++] = d;
    }
    fclose(f);
    return set;
}

static void append_line(const char *name, const char *suffix, const char *text)
{
    FILE *f;
    pthread_mutex_lock(&lock);
    f = open_stub_file(name, suffix, "a");
    if (f != NULL) {
        fprintf(f, "%s\n", text);
        fclose(f);
    }
    pthread_mutex_unlock(&lock);
}

static struct object *new_object(enum kind kind)
{
    struct object *o = calloc(1, sizeof *o);
    o->kind = kind;
    return o;
}

static struct object *as(HANDLE handle, enum kind kind)
{
    struct object *o = handle;
    if (o == NULL || handle == INVALID_HANDLE_VALUE || o->kind != kind) return NULL;
    return o;
}

/* Takes the next whole line of NAME.in that the handle has not read into its pending read,
 * zero-padded to the report length. Called with the lock held. */
static int complete_read(struct object *file)
{
    FILE *f = open_stub_file(file->device.name, ".in", "r");
    char *line = NULL;
    size_t size = 0;
    ssize_t n;
    int done = 0;
    if (f == NULL) return 0;
    fseek(f, file->position, SEEK_SET);
    while (!done && (n = getline(&line, &size, f)) > 0 && line[n - 1] == '\n') {
        DWORD count = 0;
        char *p = line;
        file->position += n;
        memset(file->buffer, 0, file->length);
        while (*p != '\0' && count < file->length) {
            unsigned value;
            int used;
            while (*p != '\0' && !isxdigit((unsigned char)*p)) p++;
            if (sscanf(p, "%2x%n", &value, &used) != 1) break;
            file->buffer[count++] = (BYTE)value;
            p += used;
        }
        if (count == 0) continue;
        file->overlapped->Internal = 0;
        file->overlapped->InternalHigh = REPORT_LENGTH;
        file->pending = 0;
        done = 1;
    }
    free(line);
    fclose(f);
    return done;
}

/* kernel32 */

HANDLE CreateFileA(const char *lpFileName, DWORD dwDesiredAccess, DWORD dwShareMode, void *lpSecurityAttributes,
                   DWORD dwCreationDisposition, DWORD dwFlagsAndAttributes, HANDLE hTemplateFile)
{
    struct device_set *set = read_devices();
    struct object *file = NULL;
    int i;
    for (i = 0; i < set->count && file == NULL; i++) {
        if (strcasecmp(set->devices[i].path, lpFileName) == 0) {
            file = new_object(FILE_OBJECT);
            file->device = set->devices[i];
        }
    }
    free(set);
    if (file == NULL) {
        set_last_error(ERROR_FILE_NOT_FOUND);
        return INVALID_HANDLE_VALUE;
    }
    return file;
}

HANDLE CreateEventA(void *lpEventAttributes, BOOL bManualReset, BOOL bInitialState, const char *lpName)
{
    struct object *event = new_object(EVENT_OBJECT);
    event->manual_reset = bManualReset;
    event->signaled = bInitialState;
    return event;
}

/* Only the overlapped form is served: the read stays pending until a wait on its event finds
 * the next report in NAME.in. */
BOOL ReadFile(HANDLE hFile, void *lpBuffer, DWORD nNumberOfBytesToRead, DWORD *lpNumberOfBytesRead, OVERLAPPED *lpOverlapped)
{
    struct object *file = as(hFile, FILE_OBJECT);
    struct object *event;
    if (file == NULL || lpOverlapped == NULL || nNumberOfBytesToRead < REPORT_LENGTH) {
        set_last_error(ERROR_INVALID_HANDLE);
        return FALSE;
    }
    pthread_mutex_lock(&lock);
    file->pending = 1;
    file->buffer = lpBuffer;
    file->length = nNumberOfBytesToRead;
    file->overlapped = lpOverlapped;
    event = as(lpOverlapped->hEvent, EVENT_OBJECT);
    if (event != NULL) {
        event->signaled = 0;
        event->source = file;
    }
    pthread_mutex_unlock(&lock);
    set_last_error(ERROR_IO_PENDING);
    return FALSE;
}

DWORD WaitForSingleObject(HANDLE hHandle, DWORD dwMilliseconds)
{
    struct object *event = as(hHandle, EVENT_OBJECT);
    struct timespec start, now, pause = { 0, 10 * 1000 * 1000 };
    if (event == NULL) return WAIT_FAILED;
    clock_gettime(CLOCK_MONOTONIC, &start);
    for (;;) {
        int signaled;
        pthread_mutex_lock(&lock);
        if (!event->signaled && event->source != NULL && event->source->pending && complete_read(event->source))
            event->signaled = 1;
        signaled = event->signaled;
        if (signaled && !event->manual_reset) event->signaled = 0;
        pthread_mutex_unlock(&lock);
        if (signaled) return WAIT_OBJECT_0;
        clock_gettime(CLOCK_MONOTONIC, &now);
        if (dwMilliseconds != INFINITE &&
            (now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000 >= dwMilliseconds)
            return WAIT_TIMEOUT;
        nanosleep(&pause, NULL);
    }
}

BOOL GetOverlappedResult(HANDLE hFile, OVERLAPPED *lpOverlapped, DWORD *lpNumberOfBytesTransferred, BOOL bWait)
{
    struct object *file = as(hFile, FILE_OBJECT);
    int pending;
    if (file == NULL) {
        set_last_error(ERROR_INVALID_HANDLE);
        return FALSE;
    }
    pthread_mutex_lock(&lock);
    pending = file->pending && file->overlapped == lpOverlapped;
    pthread_mutex_unlock(&lock);
    if (pending) {
        set_last_error(ERROR_IO_INCOMPLETE);
        return FALSE;
    }
    *lpNumberOfBytesTransferred = (DWORD)lpOverlapped->InternalHigh;
    return TRUE;
}

BOOL CancelIo(HANDLE hFile)
{
    struct object *file = as(hFile, FILE_OBJECT);
    if (file == NULL) return FALSE;
    pthread_mutex_lock(&lock);
    file->pending = 0;
    pthread_mutex_unlock(&lock);
    return TRUE;
}

BOOL WriteFile(HANDLE hFile, const BYTE *lpBuffer, DWORD nNumberOfBytesToWrite, DWORD *lpNumberOfBytesWritten, OVERLAPPED *lpOverlapped)
{
    struct object *file = as(hFile, FILE_OBJECT);
    char *text, *p;
    DWORD i;
    if (file == NULL) {
        set_last_error(ERROR_INVALID_HANDLE);
        return FALSE;
    }
    p = text = calloc(1, nNumberOfBytesToWrite * 3 + 1);
    for (i = 0; i < nNumberOfBytesToWrite; i++)
        p += sprintf(p, i ? " %02x" : "%02x", lpBuffer[i]);
    append_line(file->device.name, ".out", text);
    free(text);
    *lpNumberOfBytesWritten = nNumberOfBytesToWrite;
    return TRUE;
}

/* hid */

void HidD_GetHidGuid(GUID *HidGuid)
{
    static const GUID hid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };
    *HidGuid = hid;
}

BOOLEAN HidD_GetAttributes(HANDLE HidDeviceObject, HIDD_ATTRIBUTES *Attributes)
{
    struct object *file = as(HidDeviceObject, FILE_OBJECT);
    if (file == NULL) return FALSE;
    Attributes->VendorID = (USHORT)file->device.vid;
    Attributes->ProductID = (USHORT)file->device.pid;
    Attributes->VersionNumber = (USHORT)file->device.version;
    return TRUE;
}

BOOLEAN HidD_GetNumInputBuffers(HANDLE HidDeviceObject, ULONG *NumberBuffers)
{
    if (as(HidDeviceObject, FILE_OBJECT) == NULL) return FALSE;
    *NumberBuffers = 32;
    return TRUE;
}

/* Skips the reports that NAME.in holds already. */
BOOLEAN HidD_FlushQueue(HANDLE HidDeviceObject)
{
    struct object *file = as(HidDeviceObject, FILE_OBJECT);
    FILE *f;
    int c;
    long offset = 0;
    if (file == NULL) return FALSE;
    pthread_mutex_lock(&lock);
    f = open_stub_file(file->device.name, ".in", "r");
    if (f != NULL) {
        while ((c = fgetc(f)) != EOF) {
            offset++;
            if (c == '\n') file->position = offset;
        }
        fclose(f);
    }
    pthread_mutex_unlock(&lock);
    return TRUE;
}

BOOLEAN HidD_GetPreparsedData(HANDLE HidDeviceObject, void **PreparsedData)
{
    if (as(HidDeviceObject, FILE_OBJECT) == NULL) return FALSE;
    *PreparsedData = &preparsed_data;
    return TRUE;
}

BOOLEAN HidD_FreePreparsedData(void *PreparsedData) { return TRUE; }

NTSTATUS HidP_GetCaps(void *PreparsedData, HIDP_CAPS *Capabilities)
{
    memset(Capabilities, 0, sizeof *Capabilities);
    Capabilities->InputReportByteLength = REPORT_LENGTH;
    Capabilities->OutputReportByteLength = REPORT_LENGTH;
    return HIDP_STATUS_SUCCESS;
}

/* setupapi: a device information set is a snapshot of the devices file. */

void *SetupDiGetClassDevsA(const GUID *ClassGuid, const char *Enumerator, HWND hwndParent, DWORD Flags)
{
    return read_devices();
}

BOOL SetupDiEnumDeviceInterfaces(void *DeviceInfoSet, void *DeviceInfoData, const GUID *InterfaceClassGuid, DWORD MemberIndex,
                                 SP_DEVICE_INTERFACE_DATA *DeviceInterfaceData)
{
    struct device_set *set = DeviceInfoSet;
    if ((int)MemberIndex >= set->count) {
        set_last_error(ERROR_NO_MORE_ITEMS);
        return FALSE;
    }
    DeviceInterfaceData->InterfaceClassGuid = *InterfaceClassGuid;
    DeviceInterfaceData->Flags = 1;
    DeviceInterfaceData->Reserved = MemberIndex;
    return TRUE;
}

/* The detail data is a DWORD cbSize followed by the path. */
BOOL SetupDiGetDeviceInterfaceDetailA(void *DeviceInfoSet, SP_DEVICE_INTERFACE_DATA *DeviceInterfaceData, void *DeviceInterfaceDetailData,
                                      DWORD DeviceInterfaceDetailDataSize, DWORD *RequiredSize, void *DeviceInfoData)
{
    struct device_set *set = DeviceInfoSet;
    const char *path = set->devices[DeviceInterfaceData->Reserved].path;
    DWORD needed = (DWORD)(sizeof(DWORD) + strlen(path) + 1);
    if (RequiredSize != NULL) *RequiredSize = needed;
    if (DeviceInterfaceDetailData == NULL || DeviceInterfaceDetailDataSize < needed) {
        set_last_error(ERROR_INSUFFICIENT_BUFFER);
        return FALSE;
    }
    strcpy((char *)DeviceInterfaceDetailData + sizeof(DWORD), path);
    return TRUE;
}

BOOL SetupDiDestroyDeviceInfoList(void *DeviceInfoSet)
{
    free(DeviceInfoSet);
    return TRUE;
}

/* user32 */

BOOL PostMessageA(HWND hWnd, UINT Msg, WPARAM wParam, LPARAM lParam)
{
    char text[128];
    snprintf(text, sizeof text, "PostMessage %lld %u %d %d", (long long)(intptr_t)hWnd, Msg, (int)wParam, (int)lParam);
    append_line("calls", "", text);
    return TRUE;
}

void keybd_event(BYTE bVk, BYTE bScan, DWORD dwFlags, ULONG_PTR dwExtraInfo)
{
    char text[128];
    snprintf(text, sizeof text, "keybd_event %u %u %u %u", bVk, bScan, dwFlags, (unsigned)dwExtraInfo);
    append_line("calls", "", text);
}

/* Scan codes of the virtual keys that HIDCommonClass sends; 0 for any other, as Windows gives
 * for a key without one. */
UINT MapVirtualKeyA(UINT uCode, UINT uMapType)
{
    static const BYTE map[][2] = {
        { 0x11, 0x1D }, { 0x12, 0x38 }, { 0x20, 0x39 }, { 0x44, 0x20 },
        { 0x4E, 0x31 }, { 0x58, 0x2D }, { 0x5B, 0x5B }, { 0x73, 0x3E },
    };
    size_t i;
    for (i = 0; uMapType == 0 && i < sizeof map / sizeof map[0]; i++)
        if (map[i][0] == uCode) return map[i][1];
    return 0;
}

HANDLE RegisterDeviceNotificationA(HANDLE hRecipient, void *NotificationFilter, DWORD Flags)
{
    return new_object(NOTIFICATION_OBJECT);
}
