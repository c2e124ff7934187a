/* Stand-in for the native sound layer AudioController.dll: a silent device that only keeps state. */
#include <stdio.h>
#include <string.h>

#define MAX_BGM 64
#define MAX_SE 256
#define NAME_LEN 128

typedef struct { char name[NAME_LEN], file[260]; int loopStart, loopEnd, startPos; } Bgm;

static Bgm bgms[MAX_BGM];
static int bgmCount, curBgm = -1, bgmPaused, bgmPos, seCount, lastSeId;
static char seNames[MAX_SE][NAME_LEN];
static float bgmVolume, masterSE = 100, masterBGM = 100;

static void copy(char *dst, const char *src, size_t n)
{
    snprintf(dst, n, "%s", src ? src : "");
}

static int findBgm(const char *name)
{
    for (int i = 0; name && i < bgmCount; i++)
        if (!strcmp(bgms[i].name, name)) return i;
    return -1;
}

static int knownSE(const char *name)
{
    for (int i = 0; name && i < seCount; i++)
        if (!strcmp(seNames[i], name)) return 1;
    return 0;
}

int Audio_Init(void *handle) { return 1; }
int Audio_Finalize(void) { bgmCount = seCount = 0; curBgm = -1; return 1; }
void Audio_Reset(void) { curBgm = -1; bgmPaused = 0; }
void Audio_SetMasterSEvolume(float volume) { masterSE = volume; }
void Audio_SetMasterBGMvolume(float volume) { masterBGM = volume; }

int Audio_LoadBGM(const char *name, const char *file, int loopStart, int loopEnd)
{
    int i = findBgm(name);
    if (!name) return 0;
    if (i < 0)
    {
        if (bgmCount == MAX_BGM) return 0;
        i = bgmCount++;
        memset(&bgms[i], 0, sizeof(Bgm));
        copy(bgms[i].name, name, NAME_LEN);
    }
    copy(bgms[i].file, file, sizeof(bgms[i].file));
    bgms[i].loopStart = loopStart;
    bgms[i].loopEnd = loopEnd;
    return 1;
}

int Audio_PlayBGM(const char *name, float volume)
{
    int i = findBgm(name);
    if (i < 0) return 0;
    curBgm = i;
    bgmPaused = 0;
    bgmVolume = volume;
    bgmPos = bgms[i].startPos;
    return 1;
}

int Audio_StopBGM(void) { curBgm = -1; bgmPaused = 0; bgmPos = 0; return 1; }
int Audio_PauseBGM(void) { bgmPaused = curBgm >= 0; return curBgm >= 0; }
int Audio_ResumeBGM(void) { bgmPaused = 0; return curBgm >= 0; }
int Audio_MainLoop(void) { return 1; }
void Audio_SetBGMVolume(float volume) { bgmVolume = volume; }
float Audio_GetBGMVolume(void) { return bgmVolume; }
int Audio_FadeBGM(int fadeSpan, float toVolume) { bgmVolume = toVolume; return curBgm >= 0; }
int Audio_GetBGMPosition(void) { return curBgm >= 0 ? bgmPos : 0; }

void Audio_SetBGMLoop(const char *name, int loopStart, int loopEnd)
{
    int i = findBgm(name);
    if (i < 0) return;
    bgms[i].loopStart = loopStart;
    bgms[i].loopEnd = loopEnd;
}

void Audio_SetBGMStartPosition(const char *name, int position)
{
    int i = findBgm(name);
    if (i >= 0) bgms[i].startPos = position;
}

/* The definition file names one SE per line (first field up to a tab, comma or space); a missing
   file leaves no SE known, and PlaySE then returns -1, which no caller checks. */
int Audio_LoadSE(const char *seFile, const char *seRootDir)
{
    char path[512], line[512];
    copy(path, seFile, sizeof(path));
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    while (seCount < MAX_SE && fgets(line, sizeof(line), f))
    {
        line[strcspn(line, "\t, \r\n")] = 0;
        if (line[0] && line[0] != '#' && line[0] != '/' && !knownSE(line))
            copy(seNames[seCount++], line, NAME_LEN);
    }
    fclose(f);
    return 1;
}

int Audio_PlaySE(const char *name, float volume) { return knownSE(name) ? ++lastSeId : -1; }

static int validSE(int id) { return id > 0 && id <= lastSeId; }
int Audio_StopSE(int id) { return validSE(id); }
int Audio_PauseSE(int id) { return validSE(id); }
int Audio_ResumeSE(int id) { return validSE(id); }
int Audio_SetSEVolume(int id, float volume) { return validSE(id); }
int Audio_FadeSE(int id, int fadeSpan, float volume) { return validSE(id); }
