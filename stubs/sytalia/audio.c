/* Stand-in for the native engine "sytalia": its own audio module (stand-in devices selected by id)
 * and a custom audio device, which it drives as the engine would: it starts the device's capturer
 * while a publisher with audio is published, carries the samples the device writes to the
 * subscribers of that stream, and hands them to the device's renderer side when it reads.
 * See engine.h. */
#include "engine.h"
#include <math.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#define SELECT_INVALID_ID 1

typedef struct audio_module_device {
    const char *id, *name;
} audio_module_device;

typedef struct audio_module_list {
    const audio_module_device *devices;
    int count;
} audio_module_list;

static const audio_module_device input_devices[] = {
    { "mic-builtin-0001", "Stand-in Microphone" },
    { "mic-usb-00000002", "Stand-in USB Microphone (Größe M)" },
};
static const audio_module_device output_devices[] = {
    { "speakers-builtin", "Stand-in Speakers" },
    { "headset-usb-0003", "Stand-in Headset" },
    /* a name longer than the 128 bytes that the SDK reads of it */
    { "display-port-004", "Stand-in Speakers on the display port of a monitor whose driver gives it a name that runs on past the 128 bytes of the engine list" },
};
static const audio_module_list inputs = { input_devices, 2 }, outputs = { output_devices, 3 };
static const char *selected_input = "mic-builtin-0001", *selected_output = "speakers-builtin";

const audio_module_list *otc_audio_module_input_device_enumerator_new(void) { return &inputs; }
const audio_module_list *otc_audio_module_output_device_enumerator_new(void) { return &outputs; }
int otc_audio_module_input_device_enumerator_size(const audio_module_list *l) { return l ? l->count : 0; }
int otc_audio_module_output_device_enumerator_size(const audio_module_list *l) { return l ? l->count : 0; }
int otc_audio_module_input_device_enumerator_delete(const audio_module_list *l) { (void)l; return OTC_SUCCESS; }
int otc_audio_module_output_device_enumerator_delete(const audio_module_list *l) { (void)l; return OTC_SUCCESS; }

static const audio_module_device *at(const audio_module_list *l, int i) { return l && i >= 0 && i < l->count ? &l->devices[i] : NULL; }
const char *otc_audio_module_input_device_enumerator_get_device_id(const audio_module_list *l, int i) { return at(l, i) ? at(l, i)->id : NULL; }
const char *otc_audio_module_input_device_enumerator_get_device_name(const audio_module_list *l, int i) { return at(l, i) ? at(l, i)->name : NULL; }
const char *otc_audio_module_output_device_enumerator_get_device_id(const audio_module_list *l, int i) { return at(l, i) ? at(l, i)->id : NULL; }
const char *otc_audio_module_output_device_enumerator_get_device_name(const audio_module_list *l, int i) { return at(l, i) ? at(l, i)->name : NULL; }

static int select_device(const audio_module_list *l, const char *id, const char **selected)
{
    for (int i = 0; id && i < l->count; i++)
        if (strcmp(l->devices[i].id, id) == 0) {
            *selected = l->devices[i].id;
            engine_log(LOG_INFO, "audio device %s selected", id);
            return OTC_SUCCESS;
        }
    return SELECT_INVALID_ID;
}

int otc_audio_module_input_device_select(const char *id) { return select_device(&inputs, id, &selected_input); }
int otc_audio_module_output_device_select(const char *id) { return select_device(&outputs, id, &selected_output); }

/* Custom audio device callbacks, in the field order of AudioDeviceCallbacks.cs. */
typedef struct audio_device_settings {
    int sampling_rate, num_channels;
} audio_device_settings;

typedef int (*device_call)(void *device, void *user_data);
typedef struct audio_device_callbacks {
    device_call on_init_audio, on_destroy_audio;
    device_call on_init_audio_capturer, on_destroy_audio_capturer, on_start_audio_capturer, on_stop_audio_capturer;
    device_call on_is_audio_capturer_initialized, on_is_audio_capturer_started, on_get_estimated_audio_capture_delay;
    int (*on_get_audio_capture_settings)(void *device, void *user_data, audio_device_settings *settings);
    device_call on_init_audio_renderer, on_destroy_audio_renderer, on_start_audio_renderer, on_stop_audio_renderer;
    device_call on_is_audio_renderer_initialized, on_is_audio_renderer_started, on_get_estimated_audio_render_delay;
    int (*on_get_audio_render_settings)(void *device, void *user_data, audio_device_settings *settings);
    void *user_data;
    void *reserved;
} audio_device_callbacks;

static audio_device_callbacks device;
static int has_device, capturer_started, renderer_started;
static audio_device_settings capture = { 48000, 1 }, render = { 48000, 1 };

/* The device's write and read calls take only this lock, never the engine's, because the engine
 * starts and stops the device while holding its own lock and the device's threads may be in them. */
static pthread_mutex_t data_lock = PTHREAD_MUTEX_INITIALIZER;

/* Samples carried to subscribers wait here until the device's renderer side reads them. */
#define RENDER_CAPACITY (48000 * 2 * 2)
static int16_t render_ring[RENDER_CAPACITY];
static size_t render_start, render_count;

#define CALL(name) (has_device && device.name ? device.name(&device, device.user_data) : 0)

static void init_capturer(void)
{
    CALL(on_init_audio_capturer);
    if (has_device && device.on_get_audio_capture_settings)
        device.on_get_audio_capture_settings(&device, device.user_data, &capture);
}

static void init_renderer(void)
{
    CALL(on_init_audio_renderer);
    if (has_device && device.on_get_audio_render_settings)
        device.on_get_audio_render_settings(&device, device.user_data, &render);
}

int otc_set_audio_device(const audio_device_callbacks *callbacks)
{
    if (!callbacks)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_lock();
    device = *callbacks;
    has_device = 1;
    capturer_started = renderer_started = 0;
    pthread_mutex_lock(&data_lock);
    render_start = render_count = 0;
    pthread_mutex_unlock(&data_lock);
    CALL(on_init_audio);
    init_capturer();
    init_renderer();
    engine_log(LOG_INFO, "custom audio device set: %d Hz, %d channels", capture.sampling_rate, capture.num_channels);
    engine_unlock();
    return OTC_SUCCESS;
}

/* While a publisher with audio is published the capturer runs; while a subscriber is subscribed the renderer does. */
void audio_update(void)
{
    int publishing = 0, subscribed = 0;
    for (otc_publisher *p = all_publishers; p; p = p->next)
        publishing |= !p->deleted && p->stream && p->audio_track;
    for (otc_subscriber *s = all_subscribers; s; s = s->next)
        subscribed |= !s->deleted && s->session != NULL;
    if (publishing != capturer_started) {
        capturer_started = publishing;
        publishing ? CALL(on_start_audio_capturer) : CALL(on_stop_audio_capturer);
    }
    if (subscribed != renderer_started) {
        renderer_started = subscribed;
        subscribed ? CALL(on_start_audio_renderer) : CALL(on_stop_audio_renderer);
    }
}

int otc_audio_device_restart_input(void)
{
    engine_lock();
    engine_log(LOG_INFO, "restarting audio input %s", selected_input);
    if (capturer_started)
        CALL(on_stop_audio_capturer);
    CALL(on_destroy_audio_capturer);
    init_capturer();
    if (capturer_started)
        CALL(on_start_audio_capturer);
    engine_unlock();
    return OTC_SUCCESS;
}

int otc_audio_device_restart_output(void)
{
    engine_lock();
    engine_log(LOG_INFO, "restarting audio output %s", selected_output);
    if (renderer_started)
        CALL(on_stop_audio_renderer);
    CALL(on_destroy_audio_renderer);
    init_renderer();
    if (renderer_started)
        CALL(on_start_audio_renderer);
    engine_unlock();
    return OTC_SUCCESS;
}

static void render_append(const int16_t *samples, size_t n)
{
    pthread_mutex_lock(&data_lock);
    for (size_t i = 0; i < n; i++) {
        render_ring[(render_start + render_count) % RENDER_CAPACITY] = samples[i];
        if (render_count < RENDER_CAPACITY)
            render_count++;
        else
            render_start = (render_start + 1) % RENDER_CAPACITY;
    }
    pthread_mutex_unlock(&data_lock);
}

typedef struct capture_task {
    int16_t *samples;
    size_t frames;
    audio_device_settings settings;
} capture_task;

/* Through each audio publisher's transformers to the subscribers of its stream and the render side. */
static void do_carry_audio(void *arg)
{
    capture_task *t = arg;
    size_t count = t->frames * (size_t)t->settings.num_channels;
    double peak = 0;
    for (size_t i = 0; i < count; i++)
        peak = fmax(peak, fabs(t->samples[i] / 32768.0));
    audio_data data = { t->samples, 16, t->settings.sampling_rate, (size_t)t->settings.num_channels, t->frames };
    for (otc_publisher *p = all_publishers; p; p = p->next) {
        if (p->deleted || !p->stream || !p->audio_track || !p->publish_audio)
            continue;
        for (int i = 0; i < p->audio_transformer_count; i++)
            if (p->audio_transformers[i]->audio)
                p->audio_transformers[i]->audio(p->audio_transformers[i]->user_data, data);
        if (p->audio_level)
            p->audio_level(p, p->cb.user_data, (float)peak);
        int heard = 0;
        for (otc_subscriber *s = all_subscribers; s; s = s->next)
            heard |= subscriber_receives(s, p) && s->subscribe_audio;
        /* On the render side before a subscriber hears them, as a read need not wait for this task. */
        if (heard)
            render_append(t->samples, count);
        for (otc_subscriber *s = all_subscribers; s; s = s->next) {
            if (!subscriber_receives(s, p) || !s->subscribe_audio)
                continue;
            s->audio_packets++;
            s->audio_bytes += count * sizeof(int16_t);
            s->last_audio_level = (float)peak;
            if (s->audio_data)
                s->audio_data(s, s->cb.user_data, &data);
            if (s->audio_level)
                s->audio_level(s, s->cb.user_data, (float)peak);
        }
    }
    free(t->samples);
    free(t);
}

int otc_audio_device_write_capture_data(const int16_t *buffer, size_t number_of_samples)
{
    if (!buffer)
        return ERR_NULL_OR_INVALID_PARAMETER;
    pthread_mutex_lock(&data_lock);
    capture_task *t = calloc(1, sizeof *t);
    t->settings = capture;
    t->frames = number_of_samples;
    size_t bytes = number_of_samples * (size_t)capture.num_channels * sizeof(int16_t);
    t->samples = malloc(bytes ? bytes : 1);
    memcpy(t->samples, buffer, bytes);
    engine_post(do_carry_audio, t);
    pthread_mutex_unlock(&data_lock);
    return OTC_SUCCESS;
}

/* Up to number_of_samples frames of what subscribers received; answers how many were read. */
size_t otc_audio_device_read_render_data(int16_t *buffer, size_t number_of_samples)
{
    if (!buffer)
        return 0;
    pthread_mutex_lock(&data_lock);
    size_t channels = (size_t)(render.num_channels > 0 ? render.num_channels : 1);
    size_t frames = render_count / channels < number_of_samples ? render_count / channels : number_of_samples;
    for (size_t i = 0; i < frames * channels; i++)
        buffer[i] = render_ring[(render_start + i) % RENDER_CAPACITY];
    render_start = (render_start + frames * channels) % RENDER_CAPACITY;
    render_count -= frames * channels;
    pthread_mutex_unlock(&data_lock);
    return frames;
}
