/* Stand-in for Windows' Restart Manager (Rstrtmgr.dll), as RestartManagerWrapper/RemoveLocks.cs
 * calls it: a session gets files registered, and RmGetList reports the processes that hold any of
 * them open, found through /proc/<pid>/fd. Strings come in as UTF-16, as on Windows. Mono finds it
 * through the dllmap in ElbeTix's config. Build: gcc -shared -fPIC -o libRstrtmgr.so Rstrtmgr.c */
#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_OUTOFMEMORY 14
#define ERROR_MORE_DATA 234
#define ERROR_MAX_SESSIONS_REACHED 353
#define CCH_RM_MAX_APP_NAME 255
#define CCH_RM_MAX_SVC_NAME 63
#define MAX_SESSIONS 64

typedef uint16_t WCHAR;

typedef struct
{
    uint32_t dwLowDateTime;
    uint32_t dwHighDateTime;
} FILETIME;

typedef struct
{
    uint32_t dwProcessId;
    FILETIME ProcessStartTime;
} RM_UNIQUE_PROCESS;

typedef struct
{
    RM_UNIQUE_PROCESS Process;
    WCHAR strAppName[CCH_RM_MAX_APP_NAME + 1];
    WCHAR strServiceShortName[CCH_RM_MAX_SVC_NAME + 1];
    int32_t ApplicationType;
    uint32_t AppStatus;
    uint32_t TSSessionId;
    int32_t bRestartable;
} RM_PROCESS_INFO;

typedef struct
{
    int used;
    unsigned count;
    char **files;
} Session;

static Session sessions[MAX_SESSIONS];

/* UTF-16 to UTF-8, with backslashes turned to slashes and the path made canonical when it exists. */
static char *to_path(const WCHAR *s)
{
    size_t n = 0, i = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    if (!out) return NULL;
    for (; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    char real[PATH_MAX];
    if (realpath(out, real))
    {
        free(out);
        out = strdup(real);
    }
    return out;
}

static Session *session(uint32_t handle)
{
    return (handle >= 1 && handle <= MAX_SESSIONS && sessions[handle - 1].used) ? &sessions[handle - 1] : NULL;
}

uint32_t RmStartSession(uint32_t *pSessionHandle, int32_t dwSessionFlags, const WCHAR *strSessionKey)
{
    for (uint32_t i = 0; i < MAX_SESSIONS; i++)
    {
        if (!sessions[i].used)
        {
            sessions[i] = (Session){ 1, 0, NULL };
            *pSessionHandle = i + 1;
            return ERROR_SUCCESS;
        }
    }
    return ERROR_MAX_SESSIONS_REACHED;
}

uint32_t RmEndSession(uint32_t dwSessionHandle)
{
    Session *s = session(dwSessionHandle);
    if (!s) return ERROR_INVALID_HANDLE;
    for (unsigned i = 0; i < s->count; i++) free(s->files[i]);
    free(s->files);
    s->used = 0;
    return ERROR_SUCCESS;
}

/* Only files are registered here; applications and services are not looked for. */
uint32_t RmRegisterResources(uint32_t dwSessionHandle, uint32_t nFiles, const WCHAR **rgsFileNames,
    uint32_t nApplications, RM_UNIQUE_PROCESS *rgApplications, uint32_t nServices, const WCHAR **rgsServiceNames)
{
    Session *s = session(dwSessionHandle);
    if (!s) return ERROR_INVALID_HANDLE;
    char **files = realloc(s->files, (s->count + nFiles) * sizeof(char *));
    if (!files && s->count + nFiles) return ERROR_OUTOFMEMORY;
    s->files = files;
    for (uint32_t i = 0; i < nFiles; i++)
    {
        if (!(files[s->count] = to_path(rgsFileNames[i]))) return ERROR_OUTOFMEMORY;
        s->count++;
    }
    return ERROR_SUCCESS;
}

static int holds_file(Session *s, const char *pid)
{
    char dir[64], link[PATH_MAX + 64], target[PATH_MAX];
    snprintf(dir, sizeof dir, "/proc/%s/fd", pid);
    DIR *fds = opendir(dir);
    if (!fds) return 0;
    int found = 0;
    struct dirent *fd;
    while (!found && (fd = readdir(fds)))
    {
        snprintf(link, sizeof link, "%s/%s", dir, fd->d_name);
        ssize_t n = readlink(link, target, sizeof target - 1);
        if (n <= 0) continue;
        target[n] = 0;
        for (unsigned i = 0; i < s->count && !found; i++)
            found = strcmp(target, s->files[i]) == 0;
    }
    closedir(fds);
    return found;
}

/* Fills as many entries as the caller has room for; ERROR_MORE_DATA with the count needed when
 * there is not room for all. */
uint32_t RmGetList(uint32_t dwSessionHandle, uint32_t *pnProcInfoNeeded, uint32_t *pnProcInfo,
    RM_PROCESS_INFO *rgAffectedApps, uint32_t *lpdwRebootReasons)
{
    Session *s = session(dwSessionHandle);
    if (!s) return ERROR_INVALID_HANDLE;
    DIR *proc = opendir("/proc");
    if (!proc) return ERROR_OUTOFMEMORY;
    uint32_t needed = 0;
    struct dirent *entry;
    while ((entry = readdir(proc)))
    {
        char *end;
        long pid = strtol(entry->d_name, &end, 10);
        if (*end || pid <= 0 || !holds_file(s, entry->d_name)) continue;
        if (needed < *pnProcInfo)
        {
            RM_PROCESS_INFO *info = &rgAffectedApps[needed];
            memset(info, 0, sizeof *info);
            info->Process.dwProcessId = (uint32_t)pid;
            char path[64], name[CCH_RM_MAX_APP_NAME + 1] = "";
            snprintf(path, sizeof path, "/proc/%ld/comm", pid);
            FILE *comm = fopen(path, "r");
            if (comm)
            {
                if (fgets(name, sizeof name, comm)) name[strcspn(name, "\n")] = 0;
                fclose(comm);
            }
            for (int i = 0; name[i]; i++) info->strAppName[i] = (unsigned char)name[i];
        }
        needed++;
    }
    closedir(proc);
    *pnProcInfoNeeded = needed;
    *lpdwRebootReasons = 0;
    if (needed > *pnProcInfo)
    {
        *pnProcInfo = 0;
        return ERROR_MORE_DATA;
    }
    *pnProcInfo = needed;
    return ERROR_SUCCESS;
}
