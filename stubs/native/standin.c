/*
 * Stand-in for Windows' powrprof.dll and wtsapi32.dll, which these machines lack. It is built into
 * libpowrprof.so and libwtsapi32.so, which Mono loads for DllImport("powrprof.dll") and
 * DllImport("wtsapi32.dll"). It keeps one registration of each kind of power notification, lists
 * the logged-in users from utmp as sessions, and has one function of its own,
 * StandInRaisePowerEvent, that does what Windows does on a power event.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <utmpx.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define DEVICE_NOTIFY_CALLBACK 2
#define PBT_POWERSETTINGCHANGE 0x8013

typedef uint32_t (*device_notify_callback)(void *context, uint32_t type, void *setting);

typedef struct
{
    device_notify_callback callback;
    void *context;
} device_notify_subscribe_parameters;

typedef struct
{
    unsigned char power_setting[16];
    uint32_t data_length;
    uint32_t data;
} powerbroadcast_setting;

typedef struct
{
    uintptr_t handle;
    device_notify_subscribe_parameters recipient;
} registration;

static registration suspend_resume;
static registration power_setting;
static unsigned char power_setting_guid[16];
static uintptr_t next_handle = 1;

static uint32_t register_recipient(registration *slot, uint32_t flags, void *recipient, void **handle)
{
    if (flags != DEVICE_NOTIFY_CALLBACK || recipient == NULL || handle == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }

    slot->recipient = *(device_notify_subscribe_parameters *)recipient;
    slot->handle = next_handle++;
    *handle = (void *)slot->handle;
    return ERROR_SUCCESS;
}

static uint32_t unregister_recipient(registration *slot, void *handle)
{
    if (slot->handle == 0 || (uintptr_t)handle != slot->handle)
    {
        return ERROR_INVALID_HANDLE;
    }

    slot->handle = 0;
    return ERROR_SUCCESS;
}

uint32_t PowerRegisterSuspendResumeNotification(uint32_t flags, void *recipient, void **handle)
{
    return register_recipient(&suspend_resume, flags, recipient, handle);
}

uint32_t PowerUnregisterSuspendResumeNotification(void *handle)
{
    return unregister_recipient(&suspend_resume, handle);
}

uint32_t PowerSettingRegisterNotification(const unsigned char *setting_guid, uint32_t flags, void *recipient, void **handle)
{
    if (setting_guid == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }

    memcpy(power_setting_guid, setting_guid, sizeof power_setting_guid);
    return register_recipient(&power_setting, flags, recipient, handle);
}

uint32_t PowerSettingUnregisterNotification(void *handle)
{
    return unregister_recipient(&power_setting, handle);
}

void StandInRaisePowerEvent(uint32_t type, uint32_t data)
{
    if (type == PBT_POWERSETTINGCHANGE)
    {
        if (power_setting.handle != 0)
        {
            powerbroadcast_setting setting;
            memcpy(setting.power_setting, power_setting_guid, sizeof setting.power_setting);
            setting.data_length = sizeof setting.data;
            setting.data = data;
            power_setting.recipient.callback(power_setting.recipient.context, type, &setting);
        }
    }
    else if (suspend_resume.handle != 0)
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
} wts_session_info;

#define STATION_NAME_LENGTH 32

/* Lists one active session a logged-in user: RDP-Tcp#N for a login from a remote host, else
 * Console. The names stand in the same block as the records, so WTSFreeMemory frees both. */
int WTSEnumerateSessionsW(void *server, uint32_t reserved, uint32_t version, wts_session_info **sessions, uint32_t *count)
{
    size_t users = 0;
    size_t used = 0;
    struct utmpx *entry;

    setutxent();
    while ((entry = getutxent()) != NULL)
    {
        users += entry->ut_type == USER_PROCESS;
    }

    wts_session_info *list = malloc(users * (sizeof *list + STATION_NAME_LENGTH * sizeof(uint16_t)) + 1);
    if (list == NULL)
    {
        endutxent();
        return 0;
    }

    uint16_t (*names)[STATION_NAME_LENGTH] = (void *)(list + users);
    setutxent();
    while ((entry = getutxent()) != NULL && used < users)
    {
        if (entry->ut_type != USER_PROCESS)
        {
            continue;
        }

        char name[STATION_NAME_LENGTH];
        int remote = entry->ut_host[0] != '\0' && entry->ut_host[0] != ':';
        snprintf(name, sizeof name, remote ? "RDP-Tcp#%zu" : "Console", used);
        for (size_t i = 0; (names[used][i] = (unsigned char)name[i]) != 0; i++)
        {
        }

        list[used].session_id = (uint32_t)used + 1;
        list[used].win_station_name = names[used];
        list[used].state = 0;
        used++;
    }
    endutxent();

    *sessions = list;
    *count = (uint32_t)used;
    return 1;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}
