/* Stand-in for a camera back end of the SytaLia SDK, built twice: as libMFCapturer.so (mf_capturer_*,
 * Media Foundation) and as libDshowCapturer.so (dshow_capturer_*, DirectShow), with the entry points
 * that NativeCapturerImpMediaFoundation.cs and NativeCapturerImpDirectShow.cs declare. It lists
 * stand-in cameras and, once started, delivers frames of the chosen format from its own thread,
 * made with the engine stand-in's otc_video_frame_new. SYTALIA_STANDIN_NO_CAMERA=1 lists none. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define I420 1
#define ARGB32 6

typedef struct capturer_format {
    int width, height, fps, pixel_format, index;
} capturer_format;

typedef struct camera {
    const char *id, *name;
    int format_count;
    capturer_format formats[4];
} camera;

#ifdef DSHOW
#define API(name) dshow_capturer_##name
static const camera cameras[] = {
    { "dshow:standin-camera-a", "Stand-in Camera A", 4,
      { { 1280, 720, 30, I420, 0 }, { 640, 480, 30, I420, 1 }, { 640, 480, 15, I420, 2 }, { 320, 240, 30, ARGB32, 3 } } },
    /* a camera that only DirectShow lists */
    { "dshow:standin-camera-c", "Stand-in Camera C", 2, { { 1024, 768, 30, I420, 0 }, { 320, 240, 30, ARGB32, 1 } } },
};
#else
#define API(name) mf_capturer_##name
static const camera cameras[] = {
    { "mf:standin-camera-a", "Stand-in Camera A", 4,
      { { 1280, 720, 30, I420, 0 }, { 640, 480, 30, I420, 1 }, { 640, 480, 15, I420, 2 }, { 320, 240, 30, ARGB32, 3 } } },
    { "mf:standin-camera-b", "Stand-in Camera B", 2,
      { { 1920, 1080, 30, I420, 0 }, { 640, 480, 30, ARGB32, 1 } } },
    /* a virtual camera of the kind the SDK leaves out */
    { "mf:msys64/akvcam/0", "Virtual Camera", 1, { { 640, 480, 30, I420, 0 } } },
};
#endif

void *otc_video_frame_new(int format, int width, int height, const uint8_t *buffer);
int otc_video_frame_delete(void *frame);

typedef struct capturer {
    const camera *camera;
    void (*on_frame)(void *frame);
    capturer_format format;
    pthread_t thread;
    int running;
} capturer;

static int camera_count(void)
{
    const char *none = getenv("SYTALIA_STANDIN_NO_CAMERA");
    return none && *none && strcmp(none, "0") != 0 ? 0 : (int)(sizeof cameras / sizeof *cameras);
}

static const camera *find_camera(const char *id)
{
    for (int i = 0; id && i < camera_count(); i++)
        if (strcmp(cameras[i].id, id) == 0)
            return &cameras[i];
    return NULL;
}

/* A device enumerator is the count of cameras seen when it was made, plus one so it is never null. */
void *API(device_enumerator_new)(void) { return (void *)(intptr_t)(camera_count() + 1); }
int API(device_enumerator_number_of_devices)(void *e) { return (int)(intptr_t)e - 1; }
int API(device_enumerator_delete)(void *e) { (void)e; return 0; }

const char *API(device_enumerator_get_device_id)(void *e, int i)
{
    return i >= 0 && i < API(device_enumerator_number_of_devices)(e) ? cameras[i].id : NULL;
}

const char *API(device_enumerator_get_device_name)(void *e, int i)
{
    return i >= 0 && i < API(device_enumerator_number_of_devices)(e) ? cameras[i].name : NULL;
}

/* A format enumerator is the camera itself; an unknown id has no formats. */
static const camera no_camera;
void *API(format_enumerator_new)(const char *device_id)
{
    const camera *c = find_camera(device_id);
    return (void *)(c ? c : &no_camera);
}
int API(format_enumerator_number_of_formats)(void *e) { return ((const camera *)e)->format_count; }
int API(format_enumerator_delete)(void *e) { (void)e; return 0; }

int API(format_enumerator_get_format)(void *e, int index, capturer_format *output)
{
    const camera *c = e;
    if (index < 0 || index >= c->format_count)
        return -1;
    *output = c->formats[index];
    return 0;
}

void *API(new)(const char *capturer_id, void (*on_frame)(void *frame))
{
    const camera *c = find_camera(capturer_id);
    if (!c || !on_frame)
        return NULL;
    capturer *cap = calloc(1, sizeof *cap);
    cap->camera = c;
    cap->on_frame = on_frame;
    return cap;
}

/* A moving picture: each frame shifts a gradient by its number. */
static void *deliver(void *arg)
{
    capturer *cap = arg;
    capturer_format f = cap->format;
    size_t size = f.pixel_format == I420 ? (size_t)f.width * f.height + 2 * (size_t)((f.width + 1) / 2) * ((f.height + 1) / 2)
                                         : (size_t)f.width * f.height * 4;
    uint8_t *buffer = malloc(size);
    struct timespec period = { 0, 1000000000L / (f.fps > 0 ? f.fps : 30) };
    for (unsigned n = 0; __atomic_load_n(&cap->running, __ATOMIC_ACQUIRE); n++) {
        for (size_t i = 0; i < size; i++)
            buffer[i] = (uint8_t)(i % (size_t)f.width + n);
        void *frame = otc_video_frame_new(f.pixel_format, f.width, f.height, buffer);
        if (frame) {
            cap->on_frame(frame);
            otc_video_frame_delete(frame);
        }
        nanosleep(&period, NULL);
    }
    free(buffer);
    return NULL;
}

static int start(capturer *cap, int format_index)
{
    if (!cap || cap->running || API(format_enumerator_get_format)((void *)cap->camera, format_index, &cap->format) != 0)
        return -1;
    cap->running = 1;
    return pthread_create(&cap->thread, NULL, deliver, cap) == 0 ? 0 : -1;
}

#ifdef DSHOW
int API(start)(void *cap, void *format_enum, int format_index) { (void)format_enum; return start(cap, format_index); }
#else
int API(start)(void *cap, int format_index) { return start(cap, format_index); }
#endif

int API(stop)(void *arg)
{
    capturer *cap = arg;
    if (!cap)
        return -1;
    if (cap->running) {
        __atomic_store_n(&cap->running, 0, __ATOMIC_RELEASE);
        pthread_join(cap->thread, NULL);
    }
    return 0;
}

int API(delete)(void *cap)
{
    if (!cap)
        return -1;
    API(stop)(cap);
    free(cap);
    return 0;
}
