/*
 * Stand-in for Windows' powrprof.dll and wtsapi32.dll, built into libpowrprof.so and libwtsapi32.so
 * for Mono's DllImport. It keeps one registration of each kind of power notification, lists the
 * logged-in users from utmp as sessions, and its own StandInRaisePowerEvent does what Windows does
 * on a power event.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <utmpx.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define DEVICE_NOTIFY_CALLBACK 2
#define PBT_POWERSETTINGCHANGE 0x8013
#define NAME_LENGTH 32

typedef struct
{
    uint32_t (*callback)(void *context, uint32_t type, void *setting);
    void *context;
} recipient_t;

typedef struct
{
    uintptr_t handle;
    recipient_t recipient;
} registration_t;

static registration_t suspend_resume, power_setting;
static unsigned char setting_guid[16];
static uintptr_t next_handle = 1;

static uint32_t subscribe(registration_t *slot, uint32_t flags, recipient_t *recipient, void **handle)
{
    if (flags != DEVICE_NOTIFY_CALLBACK || recipient == NULL || handle == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    slot->recipient = *recipient;
    slot->handle = next_handle++;
    *handle = (void *)slot->handle;
    return 0;
}

static uint32_t unsubscribe(registration_t *slot, void *handle)
{
    if (slot->handle == 0 || (uintptr_t)handle != slot->handle)
    {
        return ERROR_INVALID_HANDLE;
    }
    slot->handle = 0;
    return 0;
}

uint32_t PowerRegisterSuspendResumeNotification(uint32_t flags, recipient_t *recipient, void **handle)
{
    return subscribe(&suspend_resume, flags, recipient, handle);
}

uint32_t PowerUnregisterSuspendResumeNotification(void *handle)
{
    return unsubscribe(&suspend_resume, handle);
}

uint32_t PowerSettingRegisterNotification(const unsigned char *guid, uint32_t flags, recipient_t *recipient, void **handle)
{
    memcpy(setting_guid, guid, sizeof setting_guid);
    return subscribe(&power_setting, flags, recipient, handle);
}

uint32_t PowerSettingUnregisterNotification(void *handle)
{
    return unsubscribe(&power_setting, handle);
}

void StandInRaisePowerEvent(uint32_t type, uint32_t data)
{
    if (type == PBT_POWERSETTINGCHANGE && power_setting.handle != 0)
    {
        /* POWERBROADCAST_SETTING: the setting's GUID, DataLength, then Data (a DWORD here). */
        struct { unsigned char guid[16]; uint32_t length; uint32_t data; } setting = { { 0 }, sizeof data, data };
        memcpy(setting.guid, setting_guid, sizeof setting.guid);
        power_setting.recipient.callback(power_setting.recipient.context, type, &setting);
    }
    else if (type != PBT_POWERSETTINGCHANGE && suspend_resume.handle != 0)
    {
        suspend_resume.recipient.callback(suspend_resume.recipient.context, type, NULL);
    }
}

/* WTS_SESSION_INFOW; state 0 is WTSActive. */
typedef struct
{
    uint32_t session_id;
    uint16_t *win_station_name;
    int32_t state;
} session_t;

/* One active session a logged-in user: RDP-Tcp#N for a login from a remote host, else Console. The
 * names follow the records in one block, which WTSFreeMemory frees. */
int WTSEnumerateSessionsW(void *server, uint32_t reserved, uint32_t version, session_t **sessions, uint32_t *count)
{
    size_t users = 0, used = 0;
    struct utmpx *entry;

    setutxent();
    while ((entry = getutxent()) != NULL)
    {
        users += entry->ut_type == USER_PROCESS;
    }
    session_t *list = malloc(users * (sizeof *list + NAME_LENGTH * sizeof(uint16_t)) + 1);
    uint16_t (*names)[NAME_LENGTH] = (void *)(list + users);
    setutxent();
    while (list != NULL && used < users && (entry = getutxent()) != NULL)
    {
        if (entry->ut_type == USER_PROCESS)
        {
            char name[NAME_LENGTH];
            int remote = entry->ut_host[0] != '\0' && entry->ut_host[0] != ':';
            snprintf(name, sizeof name, remote ? "RDP-Tcp#%zu" : "Console", used);
            for (size_t i = 0; (names[used][i] = (unsigned char)name[i]) != 0; i++)
            {
            }
            list[used] = (session_t){ (uint32_t)used + 1, names[used], 0 };
            used++;
        }
    }
    endutxent();
    *sessions = list;
    *count = (uint32_t)used;
    return list != NULL;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}
