/* Stand-in for the native engine "sytalia": video frames that own their memory, their planes and
 * metadata, and conversion between I420 and the 32-bit RGB orders. See engine.h. */
#include "engine.h"
#include <stdlib.h>
#include <string.h>

/* Numbers of the SDK's PixelFormat enum. */
enum { FMT_I420 = 1, FMT_NV12, FMT_NV21, FMT_YUY2, FMT_UYVY, FMT_ARGB, FMT_BGRA, FMT_RGB24, FMT_ABGR, FMT_MJPEG, FMT_RGBA };

static int is_rgb32(int f) { return f == FMT_ARGB || f == FMT_BGRA || f == FMT_ABGR || f == FMT_RGBA; }

/* Plane layout of a format: count, and each plane's width in bytes and height in rows. */
static int layout(int format, int w, int h, int widths[3], int heights[3])
{
    int cw = (w + 1) / 2, ch = (h + 1) / 2;
    switch (format) {
    case FMT_I420:
        widths[0] = w; heights[0] = h;
        widths[1] = widths[2] = cw; heights[1] = heights[2] = ch;
        return 3;
    case FMT_NV12: case FMT_NV21:
        widths[0] = w; heights[0] = h;
        widths[1] = cw * 2; heights[1] = ch;
        return 2;
    case FMT_YUY2: case FMT_UYVY:
        widths[0] = cw * 4; heights[0] = h;
        return 1;
    case FMT_RGB24:
        widths[0] = w * 3; heights[0] = h;
        return 1;
    default:
        if (!is_rgb32(format))
            return 0;
        widths[0] = w * 4; heights[0] = h;
        return 1;
    }
}

static otc_video_frame *frame_alloc(int format, int width, int height)
{
    int widths[3], heights[3];
    int n = width > 0 && height > 0 ? layout(format, width, height, widths, heights) : 0;
    if (!n)
        return NULL;
    otc_video_frame *f = calloc(1, sizeof *f);
    f->format = format;
    f->width = width;
    f->height = height;
    f->planes = n;
    for (int i = 0; i < n; i++) {
        f->stride[i] = f->plane_width[i] = widths[i];
        f->plane_height[i] = heights[i];
        f->data[i] = calloc((size_t)widths[i] * heights[i], 1);
    }
    return f;
}

static void copy_plane(uint8_t *dst, int dst_stride, const uint8_t *src, int src_stride, int width, int height)
{
    for (int y = 0; y < height; y++)
        memcpy(dst + (size_t)y * dst_stride, src + (size_t)y * src_stride, width);
}

otc_video_frame *otc_video_frame_new(int format, int width, int height, const uint8_t *buffer)
{
    otc_video_frame *f = buffer ? frame_alloc(format, width, height) : NULL;
    for (int i = 0; f && i < f->planes; i++) {
        memcpy(f->data[i], buffer, (size_t)f->stride[i] * f->plane_height[i]);
        buffer += (size_t)f->stride[i] * f->plane_height[i];
    }
    return f;
}

otc_video_frame *otc_video_frame_new_from_planes(int format, int width, int height, const uint8_t **planes, const int *strides)
{
    otc_video_frame *f = planes && strides ? frame_alloc(format, width, height) : NULL;
    for (int i = 0; f && i < f->planes; i++)
        copy_plane(f->data[i], f->stride[i], planes[i], strides[i], f->plane_width[i], f->plane_height[i]);
    return f;
}

otc_video_frame *otc_video_frame_copy(const otc_video_frame *frame)
{
    if (!frame)
        return NULL;
    otc_video_frame *f = otc_video_frame_new_from_planes(frame->format, frame->width, frame->height,
        (const uint8_t **)frame->data, frame->stride);
    if (f && frame->metadata_size) {
        f->metadata = malloc(frame->metadata_size);
        memcpy(f->metadata, frame->metadata, frame->metadata_size);
        f->metadata_size = frame->metadata_size;
    }
    return f;
}

int otc_video_frame_delete(otc_video_frame *frame)
{
    if (!frame)
        return OTC_ERROR;
    for (int i = 0; i < frame->planes; i++)
        free(frame->data[i]);
    free(frame->metadata);
    free(frame);
    return OTC_SUCCESS;
}

/* Byte offsets of B, G, R and A in a pixel of a 32-bit RGB order, the name read as a
 * little-endian word (ARGB is stored B, G, R, A). */
static void rgb_offsets(int format, int *b, int *g, int *r, int *a)
{
    switch (format) {
    case FMT_ARGB: *b = 0; *g = 1; *r = 2; *a = 3; break;
    case FMT_BGRA: *a = 0; *r = 1; *g = 2; *b = 3; break;
    case FMT_ABGR: *r = 0; *g = 1; *b = 2; *a = 3; break;
    default:       *a = 0; *b = 1; *g = 2; *r = 3; break; /* RGBA */
    }
}

static uint8_t clamp(int v) { return v < 0 ? 0 : v > 255 ? 255 : (uint8_t)v; }

/* BT.601, limited range. */
static void rgb_to_i420(int format, const uint8_t *src, int src_stride, int w, int h, uint8_t **dst, const int *dst_stride)
{
    int bo, go, ro, ao;
    rgb_offsets(format, &bo, &go, &ro, &ao);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            const uint8_t *p = src + (size_t)y * src_stride + x * 4;
            dst[0][(size_t)y * dst_stride[0] + x] = clamp(((66 * p[ro] + 129 * p[go] + 25 * p[bo] + 128) >> 8) + 16);
        }
    for (int y = 0; y < (h + 1) / 2; y++)
        for (int x = 0; x < (w + 1) / 2; x++) {
            int r = 0, g = 0, b = 0, n = 0;
            for (int dy = 0; dy < 2 && 2 * y + dy < h; dy++)
                for (int dx = 0; dx < 2 && 2 * x + dx < w; dx++, n++) {
                    const uint8_t *p = src + (size_t)(2 * y + dy) * src_stride + (2 * x + dx) * 4;
                    r += p[ro]; g += p[go]; b += p[bo];
                }
            r /= n; g /= n; b /= n;
            dst[1][(size_t)y * dst_stride[1] + x] = clamp(((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128);
            dst[2][(size_t)y * dst_stride[2] + x] = clamp(((112 * r - 94 * g - 18 * b + 128) >> 8) + 128);
        }
}

static void i420_to_rgb(uint8_t *const *src, const int *src_stride, int w, int h, int format, uint8_t *dst, int dst_stride)
{
    int bo, go, ro, ao;
    rgb_offsets(format, &bo, &go, &ro, &ao);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            int c = src[0][(size_t)y * src_stride[0] + x] - 16;
            int d = src[1][(size_t)(y / 2) * src_stride[1] + x / 2] - 128;
            int e = src[2][(size_t)(y / 2) * src_stride[2] + x / 2] - 128;
            uint8_t *p = dst + (size_t)y * dst_stride + x * 4;
            p[ro] = clamp((298 * c + 409 * e + 128) >> 8);
            p[go] = clamp((298 * c - 100 * d - 208 * e + 128) >> 8);
            p[bo] = clamp((298 * c + 516 * d + 128) >> 8);
            p[ao] = 255;
        }
}

otc_video_frame *otc_video_frame_new_I420_from_planes_with_format(int format, int width, int height,
    const uint8_t **planes, const int *strides)
{
    if (!planes || !strides || (format != FMT_I420 && !is_rgb32(format)))
        return NULL;
    if (format == FMT_I420)
        return otc_video_frame_new_from_planes(format, width, height, planes, strides);
    otc_video_frame *f = frame_alloc(FMT_I420, width, height);
    if (f)
        rgb_to_i420(format, planes[0], strides[0], width, height, f->data, f->stride);
    return f;
}

/* Writes the frame into the caller's planes in the destination format. */
int otc_video_frame_convert_inplace(int format, uint8_t **planes, const int *strides, const otc_video_frame *frame)
{
    if (!frame || !planes || !strides)
        return OTC_ERROR;
    if (frame->format == FMT_I420 && is_rgb32(format))
        i420_to_rgb(frame->data, frame->stride, frame->width, frame->height, format, planes[0], strides[0]);
    else if (is_rgb32(frame->format) && format == FMT_I420)
        rgb_to_i420(frame->format, frame->data[0], frame->stride[0], frame->width, frame->height, planes, strides);
    else
        return OTC_UNSUPPORTED_OPERATION;
    return OTC_SUCCESS;
}

int otc_video_frame_get_format(const otc_video_frame *f) { return f ? f->format : 0; }
int otc_video_frame_get_width(const otc_video_frame *f) { return f ? f->width : 0; }
int otc_video_frame_get_height(const otc_video_frame *f) { return f ? f->height : 0; }
int otc_video_frame_get_number_of_planes(const otc_video_frame *f) { return f ? f->planes : 0; }

static int plane_ok(const otc_video_frame *f, int i) { return f && i >= 0 && i < f->planes; }
uint8_t *otc_video_frame_get_plane_binary_data(const otc_video_frame *f, int i) { return plane_ok(f, i) ? f->data[i] : NULL; }
int otc_video_frame_get_plane_stride(const otc_video_frame *f, int i) { return plane_ok(f, i) ? f->stride[i] : 0; }
int otc_video_frame_get_plane_width(const otc_video_frame *f, int i) { return plane_ok(f, i) ? f->plane_width[i] : 0; }
int otc_video_frame_get_plane_height(const otc_video_frame *f, int i) { return plane_ok(f, i) ? f->plane_height[i] : 0; }
int otc_video_frame_get_plane_size(const otc_video_frame *f, int i) { return plane_ok(f, i) ? f->stride[i] * f->plane_height[i] : 0; }

size_t frame_size(const otc_video_frame *f)
{
    size_t size = 0;
    for (int i = 0; i < f->planes; i++)
        size += (size_t)f->stride[i] * f->plane_height[i];
    return size;
}

const uint8_t *otc_video_frame_get_metadata(const otc_video_frame *f, size_t *size)
{
    *size = f ? f->metadata_size : 0;
    return f && f->metadata_size ? f->metadata : NULL;
}

int otc_video_frame_set_metadata(otc_video_frame *f, const uint8_t *metadata, size_t size)
{
    if (!f || (size && !metadata))
        return OTC_ERROR;
    free(f->metadata);
    f->metadata = size ? malloc(size) : NULL;
    if (size)
        memcpy(f->metadata, metadata, size);
    f->metadata_size = size;
    return OTC_SUCCESS;
}
