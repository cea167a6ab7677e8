/* Stand-in for the system audio devices that MMAudioDevice.cs calls (libSytaLiaMMDevice.so): it lists
 * stand-in input and output devices with a default of each, and runs capturers and renderers that
 * call the copy callbacks on their own thread at the settings' rate, a capturer with a 440 Hz tone.
 * The device list is built in, or read from the file that SYTALIA_STANDIN_AUDIO_DEVICES names, one
 * device a line: "input" or "output", "*" right after it for the default, then the id and the name.
 * Registered notifications report each change of that file's list. Strings are UTF-16, as
 * CharSet.Unicode marshals them. */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define ID_LEN 128
#define NAME_LEN 1024
#define MAX_DEVICES 32
#define RATE 48000
#define CHANNELS 1
#define PERIOD_MS 10

typedef struct audio_device_info {
    uint16_t id[ID_LEN];
    uint16_t name[NAME_LEN];
} audio_device_info;

typedef struct audio_device_settings {
    int num_channels, sampling_rate;
} audio_device_settings;

typedef struct device {
    int output, is_default;
    char id[ID_LEN], name[NAME_LEN];
} device;

typedef struct device_list {
    int count;
    device devices[MAX_DEVICES];
} device_list;

typedef int (*copy_samples)(int16_t *buffer, uint32_t frames);
typedef void (*notification)(audio_device_info info);

static void builtin(device_list *l)
{
    static const device defaults[] = {
        { 0, 1, "mm-in-0001", "Stand-in Microphone" },
        { 0, 0, "mm-in-0002", "Stand-in Line In" },
        { 1, 1, "mm-out-0001", "Stand-in Speakers" },
        { 1, 0, "mm-out-0002", "Stand-in Headphones" },
    };
    l->count = 4;
    memcpy(l->devices, defaults, sizeof defaults);
}

static void load(device_list *l)
{
    const char *path = getenv("SYTALIA_STANDIN_AUDIO_DEVICES");
    FILE *f = path && *path ? fopen(path, "r") : NULL;
    if (!f) {
        builtin(l);
        return;
    }
    char line[1200], kind[16], id[ID_LEN], name[NAME_LEN];
    l->count = 0;
    while (l->count < MAX_DEVICES && fgets(line, sizeof line, f))
        if (sscanf(line, "%15s %127s %1023[^\n]", kind, id, name) == 3) {
            device *d = &l->devices[l->count++];
            d->output = strncmp(kind, "output", 6) == 0;
            d->is_default = strchr(kind, '*') != NULL;
            strcpy(d->id, id);
            strcpy(d->name, name);
        }
    fclose(f);
}

/* UTF-8 into UTF-16; a character beyond U+FFFF becomes a surrogate pair. */
static void widen(uint16_t *out, size_t size, const char *in)
{
    const unsigned char *s = (const unsigned char *)in;
    size_t i = 0;
    while (*s && i + 2 < size) {
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        for (; more && (*s & 0xC0) == 0x80; more--)
            c = c << 6 | (*s++ & 0x3F);
        if (c >= 0x10000) {
            out[i++] = (uint16_t)(0xD800 | (c - 0x10000) >> 10);
            c = 0xDC00 | (c & 0x3FF);
        }
        out[i++] = (uint16_t)c;
    }
    out[i] = 0;
}

static void narrow(char *out, size_t size, const uint16_t *in)
{
    size_t i = 0;
    for (; in && in[i] && i + 1 < size; i++)
        out[i] = (char)in[i];
    out[i] = 0;
}

static audio_device_info info_of(const device *d)
{
    audio_device_info info;
    memset(&info, 0, sizeof info);
    widen(info.id, ID_LEN, d->id);
    widen(info.name, NAME_LEN, d->name);
    return info;
}

static int list(int output, audio_device_info *out, int32_t *size)
{
    device_list l;
    load(&l);
    int n = 0;
    for (int i = 0; i < l.count; i++)
        if (l.devices[i].output == output && n < *size)
            out[n++] = info_of(&l.devices[i]);
    *size = n;
    return 0;
}

int32_t get_input_devices(audio_device_info *out, int32_t *size) { return list(0, out, size); }
int32_t get_output_devices(audio_device_info *out, int32_t *size) { return list(1, out, size); }

static int default_device(int output, audio_device_info *out)
{
    device_list l;
    load(&l);
    for (int i = 0; i < l.count; i++)
        if (l.devices[i].output == output && l.devices[i].is_default) {
            *out = info_of(&l.devices[i]);
            return 0;
        }
    return 1;
}

int32_t get_default_input_device(audio_device_info *out) { return default_device(0, out); }
int32_t get_default_output_device(audio_device_info *out) { return default_device(1, out); }

static const device *find(int output, const uint16_t *wide_id)
{
    static device_list l;
    char id[ID_LEN];
    narrow(id, sizeof id, wide_id);
    load(&l);
    for (int i = 0; i < l.count; i++)
        if (l.devices[i].output == output && strcmp(l.devices[i].id, id) == 0)
            return &l.devices[i];
    return NULL;
}

typedef struct stream {
    copy_samples copy;
    int output, running;
    pthread_t thread;
} stream;

/* Every period the capturer hands the tone to the callback, the renderer asks it for as much. */
static void *run(void *arg)
{
    stream *s = arg;
    int16_t buffer[RATE / 1000 * PERIOD_MS * CHANNELS];
    uint32_t frames = RATE / 1000 * PERIOD_MS;
    struct timespec period = { 0, PERIOD_MS * 1000000L };
    for (uint64_t n = 0; __atomic_load_n(&s->running, __ATOMIC_ACQUIRE); n += frames) {
        if (!s->output)
            for (uint32_t i = 0; i < frames; i++)
                buffer[i] = (int16_t)(8000 * sin(2 * M_PI * 440 * (double)(n + i) / RATE));
        s->copy(buffer, frames);
        nanosleep(&period, NULL);
    }
    return NULL;
}

static int32_t create(int output, const uint16_t *id, copy_samples copy, void **out)
{
    if (!copy || !out || !find(output, id))
        return 1;
    stream *s = calloc(1, sizeof *s);
    s->copy = copy;
    s->output = output;
    *out = s;
    return 0;
}

static int32_t start(stream *s)
{
    if (!s || s->running)
        return 1;
    s->running = 1;
    return pthread_create(&s->thread, NULL, run, s) == 0 ? 0 : 1;
}

static int32_t stop(stream *s)
{
    if (!s)
        return 1;
    if (s->running) {
        __atomic_store_n(&s->running, 0, __ATOMIC_RELEASE);
        pthread_join(s->thread, NULL);
    }
    return 0;
}

static int32_t destroy(stream *s)
{
    if (!s)
        return 1;
    stop(s);
    free(s);
    return 0;
}

static int32_t settings(stream *s, audio_device_settings *io)
{
    if (!s || !io)
        return 1;
    io->num_channels = CHANNELS;
    io->sampling_rate = RATE;
    return 0;
}

static int32_t latency(stream *s, int64_t *out)
{
    if (!s || !out)
        return 1;
    *out = PERIOD_MS;
    return 0;
}

int32_t create_audio_capturer(const uint16_t *id, copy_samples write, void **out) { return create(0, id, write, out); }
int32_t destroy_audio_capturer(void *c) { return destroy(c); }
int32_t start_audio_capturer(void *c) { return start(c); }
int32_t stop_audio_capturer(void *c) { return stop(c); }
int32_t get_audio_capturer_settings(void *c, audio_device_settings *io) { return settings(c, io); }
int32_t get_audio_capturer_latency(void *c, int64_t *out) { return latency(c, out); }
int32_t create_audio_renderer(const uint16_t *id, copy_samples read, void **out) { return create(1, id, read, out); }
int32_t destroy_audio_renderer(void *r) { return destroy(r); }
int32_t start_audio_renderer(void *r) { return start(r); }
int32_t stop_audio_renderer(void *r) { return stop(r); }
int32_t get_audio_renderer_settings(void *r, audio_device_settings *io) { return settings(r, io); }
int32_t get_audio_renderer_latency(void *r, int64_t *out) { return latency(r, out); }

typedef struct registration {
    notification input_added, output_added, input_removed, output_removed, default_input, default_output;
    device_list seen;
    int running;
    pthread_t thread;
} registration;

static const device *in_list(const device_list *l, const device *d)
{
    for (int i = 0; i < l->count; i++)
        if (l->devices[i].output == d->output && strcmp(l->devices[i].id, d->id) == 0)
            return &l->devices[i];
    return NULL;
}

/* Compares the list with the one seen before and reports what was added, removed or made default. */
static void *watch(void *arg)
{
    registration *r = arg;
    struct timespec period = { 0, 100 * 1000000L };
    while (__atomic_load_n(&r->running, __ATOMIC_ACQUIRE)) {
        device_list now;
        load(&now);
        for (int i = 0; i < now.count; i++) {
            const device *d = &now.devices[i], *before = in_list(&r->seen, d);
            if (!before)
                (d->output ? r->output_added : r->input_added)(info_of(d));
            if (d->is_default && (!before || !before->is_default))
                (d->output ? r->default_output : r->default_input)(info_of(d));
        }
        for (int i = 0; i < r->seen.count; i++)
            if (!in_list(&now, &r->seen.devices[i]))
                (r->seen.devices[i].output ? r->output_removed : r->input_removed)(info_of(&r->seen.devices[i]));
        r->seen = now;
        nanosleep(&period, NULL);
    }
    return NULL;
}

void *register_for_device_notifications(notification input_added, notification output_added,
    notification input_removed, notification output_removed, notification default_input, notification default_output)
{
    registration *r = calloc(1, sizeof *r);
    *r = (registration){ input_added, output_added, input_removed, output_removed, default_input, default_output };
    load(&r->seen);
    r->running = 1;
    pthread_create(&r->thread, NULL, watch, r);
    return r;
}

void unregister_from_device_notifications(void *arg)
{
    registration *r = arg;
    if (!r)
        return;
    __atomic_store_n(&r->running, 0, __ATOMIC_RELEASE);
    pthread_join(r->thread, NULL);
    free(r);
}
