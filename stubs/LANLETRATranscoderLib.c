/*
 * Stand-in for the native transcoder LANLETRATranscoderLib.dll.
 *
 * It exports the entry points that src/LANLETRATranscoderWrapper/LANLETRATranscoder_Wrapper.cs
 * imports, with the same structure layouts, and hands the work to Debian's ffprobe (OpenSession
 * reads the input's duration) and ffmpeg (StartSession converts, reporting its progress on a
 * pipe). The library's project builds it with gcc as libLANLETRATranscoderLib.so, beside
 * IxviNo.dll, where Mono looks for it.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <math.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#define LANLETRA_OK      0
#define LANLETRA_ERROR   1
#define LANLETRA_TIMEOUT 2

extern char **environ;

typedef uint16_t wchar16;

/* LANLETRA_TranscodeConfig: strings are UTF-16, in the order and sizes of the managed struct */
typedef struct
{
    uint32_t uiConfigVersion;
    const wchar16 *pszProfile;
    const wchar16 *pszEngine;
    uint32_t uiQuality;
    uint32_t uiVProfile;
    uint32_t uiVFlags;
    uint32_t uiVTargetBitrate;
    uint32_t uiVPeakBitrate;
    uint32_t uiVWidth;
    uint32_t uiVHeight;
    uint32_t uiVFramesPerGOP;
    uint32_t uiVNumBFrames;
    uint32_t uiVFrameRate100;
    uint32_t uiAFlags;
    uint32_t uiATargetBitrate;
    uint32_t uiAPeakBitrate;
    uint32_t uiAChannels;
    const wchar16 *pszPrefVDecoder;
    const wchar16 *pszPrefADecoder;
    const wchar16 *pszPrefVEncoder;
    const wchar16 *pszPrefAEncoder;
    const wchar16 *pszPrefMux;
} TranscodeConfig;

/* LANLETRA_TranscodeProgress: each bool is a 4-byte BOOL */
typedef struct
{
    int32_t bBusy;
    int32_t bCompleted;
    uint32_t uiLastError;
    uint32_t uiReserved;
    uint32_t uiCurrentPos;
    uint32_t uiEndPos;
    uint64_t tCurrentPos;
    uint64_t tEndPos;
} TranscodeProgress;

/* the profiles that Transcoder.GetOutputFileName sets, with ffmpeg's nearest muxer and codecs */
static const struct
{
    const char *profile;
    const char *format;
    const char *videoCodec;
    const char *audioCodec;
} profiles[] =
{
    { "asf:wmv9:wma",  "asf", "wmv2",    "wmav2" },
    { "mp4:h264:aac",  "mp4", "libx264", "aac" },
    { "mp4:mpeg4:mp3", "mp4", "mpeg4",   "libmp3lame" },
};

typedef struct
{
    char *input;
    char *output;
    int profile;                /* index into profiles, -1 when none is set */
    TranscodeConfig config;     /* the numbers only; the strings are not kept */
    uint32_t endMs;             /* the input's duration */

    pthread_mutex_t lock;
    pthread_cond_t ended;
    pid_t pid;
    int progressFd;             /* ffmpeg's progress output */
    pthread_t reader;
    int readerStarted;
    int running;
    int finished;
    int exitCode;
    uint32_t currentMs;
} Transcoder;

/* UTF-16 to a new UTF-8 string; with slashes, backslashes become folder separators */
static char *ToUtf8(const wchar16 *s, int slashes)
{
    size_t n = 0;
    size_t i;
    char *out;
    char *p;

    if (s == NULL)
    {
        return NULL;
    }
    while (s[n] != 0)
    {
        n++;
    }
    out = malloc(n * 3 + 1);
    p = out;
    for (i = 0; i < n; i++)
    {
        uint32_t c = s[i];

        if ((c >= 0xD800) && (c < 0xDC00) && (s[i + 1] >= 0xDC00) && (s[i + 1] < 0xE000))
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (c < 0x80)
        {
            *p++ = (slashes && (c == '\\')) ? '/' : (char)c;
        }
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* starts a program with its standard output on a pipe, which *fd reads */
static pid_t Spawn(char *const argv[], int *fd)
{
    posix_spawn_file_actions_t actions;
    int pipeFds[2];
    pid_t pid = -1;

    /* neither end goes to other programs started meanwhile, so the pipe ends with this one */
    if (pipe2(pipeFds, O_CLOEXEC) != 0)
    {
        return -1;
    }
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 0, "/dev/null", O_RDONLY, 0);
    posix_spawn_file_actions_adddup2(&actions, pipeFds[1], 1);
    posix_spawn_file_actions_addclose(&actions, pipeFds[0]);
    posix_spawn_file_actions_addclose(&actions, pipeFds[1]);
    if (posix_spawnp(&pid, argv[0], &actions, NULL, argv, environ) != 0)
    {
        pid = -1;
    }
    posix_spawn_file_actions_destroy(&actions);
    close(pipeFds[1]);
    if (pid < 0)
    {
        close(pipeFds[0]);
        return -1;
    }
    *fd = pipeFds[0];
    return pid;
}

/* runs a program to its end; its output goes into out, its exit code is returned */
static int RunToEnd(char *const argv[], char *out, size_t size)
{
    size_t used = 0;
    ssize_t n;
    int status;
    int fd;
    pid_t pid = Spawn(argv, &fd);

    if (pid < 0)
    {
        return -1;
    }
    while ((n = read(fd, out + used, size - 1 - used)) > 0)
    {
        used += (size_t)n;
        if (used == size - 1)
        {
            /* the rest is not kept, but read so that the program can end */
            char rest[4096];
            while (read(fd, rest, sizeof(rest)) > 0)
            {
            }
            break;
        }
    }
    out[used] = 0;
    close(fd);
    if (waitpid(pid, &status, 0) != pid)
    {
        return -1;
    }
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

/* adds "option value" to argv; a zero leaves the value as ffmpeg chooses it */
static int AddOption(char *argv[], int argc, const char *option, const char *format, uint32_t value, char *text, size_t size)
{
    if (value != 0)
    {
        snprintf(text, size, format, value);
        argv[argc++] = (char *)option;
        argv[argc++] = text;
    }
    return argc;
}

/* reads ffmpeg's progress lines until it ends, then reaps it */
static void *ReadProgress(void *arg)
{
    Transcoder *t = arg;
    FILE *progress;
    char line[256];
    int status = 0;

    progress = fdopen(t->progressFd, "r");
    while (fgets(line, sizeof(line), progress) != NULL)
    {
        if ((strncmp(line, "out_time_us=", 12) == 0) && (line[12] >= '0') && (line[12] <= '9'))
        {
            pthread_mutex_lock(&t->lock);
            t->currentMs = (uint32_t)(strtoull(line + 12, NULL, 10) / 1000);
            pthread_mutex_unlock(&t->lock);
        }
    }
    fclose(progress);
    waitpid(t->pid, &status, 0);

    pthread_mutex_lock(&t->lock);
    t->running = 0;
    t->finished = 1;
    t->exitCode = WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status);
    pthread_cond_broadcast(&t->ended);
    pthread_mutex_unlock(&t->lock);
    return NULL;
}

int LANLETRATranscoderCreate(void **handle)
{
    Transcoder *t = calloc(1, sizeof(Transcoder));

    t->profile = -1;
    pthread_mutex_init(&t->lock, NULL);
    pthread_cond_init(&t->ended, NULL);
    *handle = t;
    return LANLETRA_OK;
}

int LANLETRATranscoderShutdown(void *handle)
{
    Transcoder *t = handle;

    if (t->readerStarted)
    {
        pthread_join(t->reader, NULL);
        t->readerStarted = 0;
    }
    return LANLETRA_OK;
}

int LANLETRATranscoderAbortSession(void *handle)
{
    Transcoder *t = handle;

    pthread_mutex_lock(&t->lock);
    if (t->running)
    {
        kill(t->pid, SIGTERM);
    }
    pthread_mutex_unlock(&t->lock);
    return LANLETRA_OK;
}

int LANLETRATranscoderDestroy(void *handle)
{
    Transcoder *t = handle;

    LANLETRATranscoderAbortSession(t);
    LANLETRATranscoderShutdown(t);
    free(t->input);
    free(t->output);
    free(t);
    return LANLETRA_OK;
}

int LANLETRATranscoderSetFileNames(void *handle, const wchar16 *input, const wchar16 *output)
{
    Transcoder *t = handle;

    free(t->input);
    free(t->output);
    t->input = ToUtf8(input, 1);
    t->output = ToUtf8(output, 1);
    return ((t->input != NULL) && (t->output != NULL)) ? LANLETRA_OK : LANLETRA_ERROR;
}

int LANLETRATranscoderSetConfig(void *handle, const TranscodeConfig *config)
{
    Transcoder *t = handle;
    char *profile = ToUtf8(config->pszProfile, 0);
    size_t i;

    t->profile = -1;
    for (i = 0; (profile != NULL) && (i < sizeof(profiles) / sizeof(profiles[0])); i++)
    {
        if (strcmp(profile, profiles[i].profile) == 0)
        {
            t->profile = (int)i;
        }
    }
    free(profile);
    t->config = *config;
    return (t->profile >= 0) ? LANLETRA_OK : LANLETRA_ERROR;
}

int LANLETRATranscoderOpenSession(void *handle)
{
    Transcoder *t = handle;
    char *argv[] = { "ffprobe", "-v", "error", "-show_entries", "format=duration",
                     "-of", "default=noprint_wrappers=1:nokey=1", t->input, NULL };
    char out[256];
    char *end;
    double seconds;

    if ((t->input == NULL) || (t->profile < 0) || (RunToEnd(argv, out, sizeof(out)) != 0))
    {
        return LANLETRA_ERROR;
    }
    seconds = strtod(out, &end);
    t->endMs = ((end != out) && isfinite(seconds) && (seconds > 0)) ? (uint32_t)(seconds * 1000) : 0;
    return LANLETRA_OK;
}

int LANLETRATranscoderStartSession(void *handle, int wait)
{
    Transcoder *t = handle;
    char size[32], rate[32], videoBitrate[16], audioBitrate[16], channels[16];
    char *argv[40];
    int argc = 0;

    if ((t->input == NULL) || (t->output == NULL) || (t->profile < 0))
    {
        return LANLETRA_ERROR;
    }
    LANLETRATranscoderShutdown(t);

    argv[argc++] = "ffmpeg";
    argv[argc++] = "-nostdin";
    argv[argc++] = "-nostats";
    argv[argc++] = "-v";
    argv[argc++] = "error";
    argv[argc++] = "-y";
    argv[argc++] = "-i";
    argv[argc++] = t->input;
    /* a zero leaves the value as ffmpeg chooses it */
    if ((t->config.uiVWidth != 0) && (t->config.uiVHeight != 0))
    {
        snprintf(size, sizeof(size), "%ux%u", t->config.uiVWidth, t->config.uiVHeight);
        argv[argc++] = "-s";
        argv[argc++] = size;
    }
    argc = AddOption(argv, argc, "-r", "%u/100", t->config.uiVFrameRate100, rate, sizeof(rate));
    argv[argc++] = "-c:v";
    argv[argc++] = (char *)profiles[t->profile].videoCodec;
    argc = AddOption(argv, argc, "-b:v", "%u", t->config.uiVTargetBitrate, videoBitrate, sizeof(videoBitrate));
    argv[argc++] = "-c:a";
    argv[argc++] = (char *)profiles[t->profile].audioCodec;
    argc = AddOption(argv, argc, "-b:a", "%u", t->config.uiATargetBitrate, audioBitrate, sizeof(audioBitrate));
    argc = AddOption(argv, argc, "-ac", "%u", t->config.uiAChannels, channels, sizeof(channels));
    argv[argc++] = "-progress";
    argv[argc++] = "pipe:1";
    argv[argc++] = "-f";
    argv[argc++] = (char *)profiles[t->profile].format;
    argv[argc++] = t->output;
    argv[argc] = NULL;

    pthread_mutex_lock(&t->lock);
    t->pid = Spawn(argv, &t->progressFd);
    if (t->pid < 0)
    {
        pthread_mutex_unlock(&t->lock);
        return LANLETRA_ERROR;
    }
    t->running = 1;
    t->finished = 0;
    t->exitCode = 0;
    t->currentMs = 0;
    pthread_create(&t->reader, NULL, ReadProgress, t);
    t->readerStarted = 1;
    pthread_mutex_unlock(&t->lock);

    if (wait)
    {
        LANLETRATranscoderShutdown(t);
        return (t->exitCode == 0) ? LANLETRA_OK : LANLETRA_ERROR;
    }
    return LANLETRA_OK;
}

int LANLETRATranscoderWaitSession(void *handle, uint32_t maxWaitMs)
{
    Transcoder *t = handle;
    struct timespec deadline;
    int ended;

    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += maxWaitMs / 1000;
    deadline.tv_nsec += (long)(maxWaitMs % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L)
    {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000L;
    }

    pthread_mutex_lock(&t->lock);
    while (t->running && (pthread_cond_timedwait(&t->ended, &t->lock, &deadline) == 0))
    {
    }
    ended = !t->running;
    pthread_mutex_unlock(&t->lock);
    return ended ? LANLETRA_OK : LANLETRA_TIMEOUT;
}

int LANLETRATranscoderGetProgress(void *handle, TranscodeProgress *progress)
{
    Transcoder *t = handle;

    memset(progress, 0, sizeof(*progress));
    pthread_mutex_lock(&t->lock);
    progress->bBusy = t->running;
    progress->bCompleted = t->finished && (t->exitCode == 0);
    progress->uiLastError = t->finished ? (uint32_t)t->exitCode : 0;
    progress->uiCurrentPos = t->currentMs;
    progress->uiEndPos = t->endMs;
    pthread_mutex_unlock(&t->lock);
    return LANLETRA_OK;
}

/* "AC3Filter" is supported when ffmpeg has an AC-3 decoder; this machine has no other */
int LANLETRATranscoderCheckSupport(void *handle, const wchar16 *supportFor)
{
    char *name = ToUtf8(supportFor, 0);
    char *argv[] = { "ffmpeg", "-hide_banner", "-decoders", NULL };
    size_t size = 256 * 1024;
    char *out = malloc(size);
    char flags[16], decoder[64];
    char *line, *next;
    int supported = 0;

    (void)handle;
    if ((name != NULL) && (strcmp(name, "AC3Filter") == 0) && (RunToEnd(argv, out, size) == 0))
    {
        for (line = strtok_r(out, "\n", &next); (line != NULL) && !supported; line = strtok_r(NULL, "\n", &next))
        {
            supported = (sscanf(line, " %15s %63s", flags, decoder) == 2) && (strcmp(decoder, "ac3") == 0);
        }
    }
    free(out);
    free(name);
    return supported ? LANLETRA_OK : LANLETRA_ERROR;
}
