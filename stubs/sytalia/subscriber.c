/* Stand-in for the native engine "sytalia": subscribers, which receive the frames and audio of
 * one stream of their room. See engine.h. */
#define _GNU_SOURCE
#include "engine.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define REASON_SUBSCRIBE_TO_VIDEO 2

otc_subscriber *all_subscribers;

/* Whether the subscriber is subscribed, in the publisher's room, to the publisher's stream. */
int subscriber_receives(const otc_subscriber *s, const otc_publisher *p)
{
    return !s->deleted && s->session && p->stream && p->session && session_in_room(s->session, p->session->session_id)
        && strcmp(s->stream->id, p->stream->id) == 0;
}

otc_subscriber *otc_subscriber_new(const otc_stream *stream, const subscriber_callbacks *callbacks)
{
    if (!stream || !callbacks)
        return NULL;
    otc_subscriber *s = calloc(1, sizeof *s);
    s->cb = *callbacks;
    s->id = engine_new_id("subscriber");
    s->stream = stream_copy(stream);
    s->subscribe_audio = s->subscribe_video = s->subscribe_captions = 1;
    s->volume = 1.0;
    engine_lock();
    s->next = all_subscribers;
    all_subscribers = s;
    engine_unlock();
    return s;
}

static otc_publisher *publisher_of(const otc_subscriber *s)
{
    for (otc_publisher *p = all_publishers; p; p = p->next)
        if (!p->deleted && subscriber_receives(s, p))
            return p;
    return NULL;
}

static void do_subscribe(void *arg)
{
    otc_subscriber *s = arg;
    if (s->deleted || !s->session)
        return;
    otc_publisher *p = publisher_of(s);
    if (!p) {
        s->session = NULL;
        if (s->cb.on_error)
            s->cb.on_error(s, s->cb.user_data, "Stream not found", 1604);
        return;
    }
    engine_log(LOG_INFO, "subscriber %s connected to stream %s", s->id, s->stream->id);
    audio_update();
    if (s->cb.on_connected)
        s->cb.on_connected(s, s->cb.user_data, p->stream);
}

int otc_session_subscribe(otc_session *session, otc_subscriber *subscriber)
{
    if (!session || !subscriber)
        return ERR_NULL_OR_INVALID_PARAMETER;
    if (!session->connection)
        return ERR_SESSION_DISCONNECTED;
    engine_lock();
    subscriber->session = session;
    int found = publisher_of(subscriber) != NULL;
    if (!found)
        subscriber->session = NULL;
    else
        engine_post(do_subscribe, subscriber);
    engine_unlock();
    return found ? OTC_SUCCESS : ERR_ILLEGAL_STATE;
}

int otc_session_unsubscribe(otc_session *session, otc_subscriber *subscriber)
{
    if (!session || !subscriber)
        return ERR_NULL_OR_INVALID_PARAMETER;
    if (subscriber->session != session)
        return 2004;
    engine_lock();
    subscriber->session = NULL;
    audio_update();
    engine_unlock();
    return OTC_SUCCESS;
}

static void do_free_subscriber(void *arg)
{
    otc_subscriber *s = arg;
    for (otc_subscriber **q = &all_subscribers; *q; q = &(*q)->next)
        if (*q == s) {
            *q = s->next;
            break;
        }
    otc_stream_delete(s->stream);
    free(s->id);
    free(s);
}

int otc_subscriber_delete(otc_subscriber *subscriber)
{
    if (!subscriber)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_lock();
    subscriber->deleted = 1;
    subscriber->session = NULL;
    audio_update();
    engine_unlock();
    engine_post(do_free_subscriber, subscriber);
    return OTC_SUCCESS;
}

const otc_stream *otc_subscriber_get_stream(const otc_subscriber *s) { return s ? s->stream : NULL; }
const char *otc_subscriber_get_subscriber_id(const otc_subscriber *s) { return s ? s->id : NULL; }
int otc_subscriber_get_subscribe_to_audio(const otc_subscriber *s) { return s && s->subscribe_audio; }
int otc_subscriber_get_subscribe_to_video(const otc_subscriber *s) { return s && s->subscribe_video; }
int otc_subscriber_get_subscribe_to_captions(const otc_subscriber *s) { return s && s->subscribe_captions; }

int otc_subscriber_set_subscribe_to_audio(otc_subscriber *s, int on)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    s->subscribe_audio = on;
    return OTC_SUCCESS;
}

int otc_subscriber_set_subscribe_to_captions(otc_subscriber *s, int on)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    s->subscribe_captions = on;
    return OTC_SUCCESS;
}

typedef struct video_switch {
    otc_subscriber *subscriber;
    int on;
} video_switch;

static void do_video_switch(void *arg)
{
    video_switch *v = arg;
    otc_subscriber *s = v->subscriber;
    if (!s->deleted) {
        if (v->on && s->cb.on_video_enabled)
            s->cb.on_video_enabled(s, s->cb.user_data, REASON_SUBSCRIBE_TO_VIDEO);
        if (!v->on && s->cb.on_video_disabled)
            s->cb.on_video_disabled(s, s->cb.user_data, REASON_SUBSCRIBE_TO_VIDEO);
    }
    free(v);
}

/* Video stops or starts, with on_video_disabled or on_video_enabled. */
int otc_subscriber_set_subscribe_to_video(otc_subscriber *s, int on)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_lock();
    if (s->subscribe_video != on) {
        s->subscribe_video = on;
        video_switch *v = calloc(1, sizeof *v);
        v->subscriber = s;
        v->on = on;
        engine_post(do_video_switch, v);
    }
    engine_unlock();
    return OTC_SUCCESS;
}

int otc_subscriber_set_preferred_resolution(otc_subscriber *s, unsigned width, unsigned height)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    s->preferred_width = width;
    s->preferred_height = height;
    return OTC_SUCCESS;
}

int otc_subscriber_get_preferred_resolution(const otc_subscriber *s, unsigned *width, unsigned *height)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    *width = s->preferred_width;
    *height = s->preferred_height;
    return OTC_SUCCESS;
}

int otc_subscriber_set_preferred_framerate(otc_subscriber *s, float framerate)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    s->preferred_framerate = framerate;
    return OTC_SUCCESS;
}

int otc_subscriber_get_preferred_framerate(const otc_subscriber *s, float *framerate)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    *framerate = s->preferred_framerate;
    return OTC_SUCCESS;
}

int otc_subscriber_set_audio_volume(otc_subscriber *s, double volume)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    s->volume = volume;
    return OTC_SUCCESS;
}

int otc_subscriber_get_audio_volume(const otc_subscriber *s, double *volume)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    *volume = s->volume;
    return OTC_SUCCESS;
}

void *otc_subscriber_set_audio_level_callback(otc_subscriber *s, void (*callback)(void *, void *, float))
{
    if (s)
        s->audio_level = callback;
    return NULL;
}

int otc_subscriber_set_audio_data_callback(otc_subscriber *s, void (*callback)(void *, void *, const audio_data *))
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    s->audio_data = callback;
    return OTC_SUCCESS;
}

int otc_subscriber_set_rtc_stats_report_cb(otc_subscriber *s, rtc_stats_callback callback)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    s->rtc_stats = callback;
    return OTC_SUCCESS;
}

/* From what the stand-in carried to this subscriber. */
static void do_subscriber_stats(void *arg)
{
    otc_subscriber *s = arg;
    if (s->deleted)
        return;
    char *json;
    if (asprintf(&json, "[{\"type\":\"inbound-rtp\",\"kind\":\"video\",\"framesReceived\":%llu,\"bytesReceived\":%llu},"
            "{\"type\":\"inbound-rtp\",\"kind\":\"audio\",\"packetsReceived\":%llu,\"bytesReceived\":%llu}]",
            (unsigned long long)s->frames, (unsigned long long)s->video_bytes,
            (unsigned long long)s->audio_packets, (unsigned long long)s->audio_bytes) < 0)
        return;
    double now = engine_now_ms();
    if (s->rtc_stats.on_rtc_stats_report)
        s->rtc_stats.on_rtc_stats_report(s, s->rtc_stats.user_data, json);
    if (s->cb.on_audio_network_stats)
        s->cb.on_audio_network_stats(s, s->cb.user_data,
            (subscriber_audio_stats){ 0, s->audio_packets, s->audio_bytes, s->last_audio_level, now });
    if (s->cb.on_video_network_stats)
        s->cb.on_video_network_stats(s, s->cb.user_data, (subscriber_video_stats){ 0, s->frames, s->video_bytes, now });
    free(json);
}

int otc_subscriber_get_rtc_stats_report(otc_subscriber *s)
{
    if (!s)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_post(do_subscriber_stats, s);
    return OTC_SUCCESS;
}
