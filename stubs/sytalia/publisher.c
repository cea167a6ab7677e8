/* Stand-in for the native engine "sytalia": publishers, their capturers, streams, transformers,
 * stats and force mute. Frames given to a publisher's capturer reach its own renderer and every
 * subscriber of its stream in the room. See engine.h. */
#define _GNU_SOURCE
#include "engine.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERR_UNKNOWN_PUBLISHER 2003
#define REASON_PUBLISH_VIDEO 1

otc_publisher *all_publishers;

typedef struct publisher_settings {
    char *name;
    video_capture_callbacks capture;
    int has_capturer, audio_track, video_track;
} publisher_settings;

typedef struct publisher_audio_stats {
    const char *connection_id, *subscriber_id;
    int64_t packets_lost, packets_sent, bytes_sent;
    float audio_level;
    double timestamp, start_time;
} publisher_audio_stats;

typedef struct publisher_video_stats {
    const char *connection_id, *subscriber_id;
    int64_t packets_lost, packets_sent, bytes_sent;
    double timestamp, start_time;
} publisher_video_stats;

typedef struct publisher_rtc_stats {
    const char *connection_id;
    const char *json_array_of_reports;
} publisher_rtc_stats;

publisher_settings *otc_publisher_settings_new(void)
{
    publisher_settings *s = calloc(1, sizeof *s);
    s->audio_track = s->video_track = 1;
    return s;
}

void *otc_publisher_settings_delete(publisher_settings *s)
{
    if (s)
        free(s->name);
    free(s);
    return NULL;
}

void *otc_publisher_settings_set_name(publisher_settings *s, const char *name)
{
    free(s->name);
    s->name = name ? engine_strdup(name) : NULL;
    return s;
}

void *otc_publisher_settings_set_video_capturer(publisher_settings *s, const video_capture_callbacks *capture)
{
    s->capture = *capture;
    s->has_capturer = 1;
    return s;
}

void *otc_publisher_settings_set_audio_track(publisher_settings *s, int enabled) { s->audio_track = enabled; return s; }
void *otc_publisher_settings_set_video_track(publisher_settings *s, int enabled) { s->video_track = enabled; return s; }
void *otc_publisher_settings_set_stereo(publisher_settings *s, int enabled) { (void)enabled; return s; }
int otc_publisher_settings_set_opus_dtx(publisher_settings *s, int enabled) { (void)s; (void)enabled; return OTC_SUCCESS; }
int otc_publisher_settings_set_scalable_screenshare(publisher_settings *s, int enabled) { (void)s; (void)enabled; return OTC_SUCCESS; }
int otc_publisher_settings_set_publisher_audio_fallback_enabled(publisher_settings *s, int enabled) { (void)s; (void)enabled; return OTC_SUCCESS; }
int otc_publisher_settings_set_subscriber_audio_fallback_enabled(publisher_settings *s, int enabled) { (void)s; (void)enabled; return OTC_SUCCESS; }

/* The capturer is initialised and asked for its settings at once, as the engine does. */
static otc_publisher *publisher_new(const char *name, const video_capture_callbacks *capture,
    const publisher_callbacks *callbacks, int audio_track, int video_track)
{
    otc_publisher *p = calloc(1, sizeof *p);
    p->cb = *callbacks;
    p->name = engine_strdup(name);
    p->audio_track = p->publish_audio = audio_track;
    p->video_track = p->publish_video = video_track;
    p->video_type = 1;
    p->capturer.publisher = p;
    if (capture && video_track) {
        p->capture = *capture;
        p->has_capturer = 1;
        if (p->capture.on_init)
            p->capture.on_init(&p->capturer, p->capture.user_data);
        if (p->capture.on_capture_settings)
            p->capture.on_capture_settings(&p->capturer, p->capture.user_data, &p->settings);
    }
    engine_lock();
    p->next = all_publishers;
    all_publishers = p;
    engine_unlock();
    return p;
}

otc_publisher *otc_publisher_new_with_settings(const publisher_callbacks *callbacks, const publisher_settings *s)
{
    if (!callbacks || !s || (!s->audio_track && !s->video_track))
        return NULL;
    return publisher_new(s->name, s->has_capturer ? &s->capture : NULL, callbacks, s->audio_track, s->video_track);
}

otc_publisher *otc_publisher_new(const char *name, const video_capture_callbacks *capture, const publisher_callbacks *callbacks)
{
    return callbacks ? publisher_new(name, capture, callbacks, 1, 1) : NULL;
}

static int member_of(const otc_session *s, const otc_publisher *p)
{
    return p->session && s != p->session && session_in_room(s, p->session->session_id);
}

/* Stops the capturer, ends the stream and tells the room. */
static void unpublish_now(otc_publisher *p)
{
    if (!p->stream)
        return;
    if (p->has_capturer && p->capture.on_stop)
        p->capture.on_stop(&p->capturer, p->capture.user_data);
    for (otc_session *s = all_sessions; s; s = s->next)
        if (member_of(s, p) && s->cb.on_stream_dropped)
            s->cb.on_stream_dropped(s, s->cb.user_data, p->stream);
    for (otc_subscriber *sub = all_subscribers; sub; sub = sub->next)
        if (subscriber_receives(sub, p) && sub->cb.on_stream_disconnected)
            sub->cb.on_stream_disconnected(sub, sub->cb.user_data);
    if (p->cb.on_stream_destroyed)
        p->cb.on_stream_destroyed(p, p->cb.user_data, p->stream);
    engine_log(LOG_INFO, "stream %s unpublished", p->stream->id);
    otc_stream_delete(p->stream);
    p->stream = NULL;
    p->session = NULL;
    audio_update();
}

static void do_publish(void *arg)
{
    otc_publisher *p = arg;
    otc_session *session = p->session;
    if (p->deleted || !session || session->deleted || !session->connection || p->stream)
        return;
    otc_stream *st = calloc(1, sizeof *st);
    st->id = engine_new_id("stream");
    st->name = engine_strdup(p->name);
    st->has_audio = p->audio_track && p->publish_audio;
    st->has_video = p->video_track && p->publish_video;
    st->width = p->settings.width;
    st->height = p->settings.height;
    st->video_type = p->video_type;
    st->creation_time = engine_now();
    st->connection = otc_connection_copy(session->connection);
    p->stream = st;
    audio_update();
    if (p->has_capturer && p->capture.on_start)
        p->capture.on_start(&p->capturer, p->capture.user_data);
    engine_log(LOG_INFO, "stream %s published in session %s", st->id, session->session_id);
    if (p->cb.on_stream_created)
        p->cb.on_stream_created(p, p->cb.user_data, st);
    for (otc_session *s = all_sessions; s; s = s->next)
        if (member_of(s, p) && s->cb.on_stream_received)
            s->cb.on_stream_received(s, s->cb.user_data, st);
}

int otc_session_publish(otc_session *session, otc_publisher *publisher)
{
    if (!session || !publisher)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_lock();
    int result = !session->connection ? ERR_SESSION_DISCONNECTED : publisher->session ? ERR_ILLEGAL_STATE : OTC_SUCCESS;
    if (result == OTC_SUCCESS) {
        publisher->session = session;
        engine_post(do_publish, publisher);
    }
    engine_unlock();
    return result;
}

static void do_unpublish(void *arg)
{
    otc_publisher *p = arg;
    if (!p->deleted)
        unpublish_now(p);
}

int otc_session_unpublish(otc_session *session, otc_publisher *publisher)
{
    if (!session || !publisher)
        return ERR_NULL_OR_INVALID_PARAMETER;
    if (publisher->session != session)
        return ERR_UNKNOWN_PUBLISHER;
    engine_post(do_unpublish, publisher);
    return OTC_SUCCESS;
}

void session_joined(otc_session *session)
{
    for (otc_publisher *p = all_publishers; p; p = p->next)
        if (p->stream && !p->deleted && member_of(session, p) && session->cb.on_stream_received)
            session->cb.on_stream_received(session, session->cb.user_data, p->stream);
}

void session_leaving(otc_session *session)
{
    for (otc_publisher *p = all_publishers; p; p = p->next)
        if (p->session == session && !p->deleted)
            unpublish_now(p);
    for (otc_subscriber *s = all_subscribers; s; s = s->next)
        if (s->session == session)
            s->session = NULL;
}

static void do_free_publisher(void *arg)
{
    otc_publisher *p = arg;
    for (otc_publisher **q = &all_publishers; *q; q = &(*q)->next)
        if (*q == p) {
            *q = p->next;
            break;
        }
    free(p->video_transformers);
    free(p->audio_transformers);
    free(p->name);
    free(p);
}

/* Unpublishes and ends the capturer at once; no callback reaches the publisher afterwards. */
int otc_publisher_delete(otc_publisher *publisher)
{
    if (!publisher)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_lock();
    unpublish_now(publisher);
    if (publisher->has_capturer && publisher->capture.on_destroy)
        publisher->capture.on_destroy(&publisher->capturer, publisher->capture.user_data);
    publisher->deleted = 1;
    engine_unlock();
    engine_post(do_free_publisher, publisher);
    return OTC_SUCCESS;
}

otc_stream *otc_publisher_get_stream(otc_publisher *p) { return p ? p->stream : NULL; }
otc_session *otc_publisher_get_session(otc_publisher *p) { return p ? p->session : NULL; }
int otc_publisher_get_publish_audio(otc_publisher *p) { return p && p->publish_audio; }
int otc_publisher_get_publish_video(otc_publisher *p) { return p && p->publish_video; }
int otc_publisher_get_publish_captions(otc_publisher *p) { return p && p->publish_captions; }
int otc_publisher_get_video_type(otc_publisher *p) { return p ? p->video_type : 0; }
void otc_publisher_set_simulcast_level(otc_publisher *p, int level) { (void)p; (void)level; }

int otc_publisher_set_video_type(otc_publisher *p, int type)
{
    if (!p)
        return ERR_NULL_OR_INVALID_PARAMETER;
    p->video_type = type;
    return OTC_SUCCESS;
}

int otc_publisher_set_publish_captions(otc_publisher *p, int publish)
{
    if (!p)
        return ERR_NULL_OR_INVALID_PARAMETER;
    p->publish_captions = publish;
    return OTC_SUCCESS;
}

typedef struct media_change {
    otc_publisher *publisher;
    int video, on;
} media_change;

/* The room's members see the stream's audio or video change; its subscribers see video stop or start. */
static void do_media_change(void *arg)
{
    media_change *c = arg;
    otc_publisher *p = c->publisher;
    if (!p->deleted && p->stream) {
        if (c->video)
            p->stream->has_video = c->on;
        else
            p->stream->has_audio = c->on;
        for (otc_session *s = all_sessions; s; s = s->next)
            if (member_of(s, p)) {
                if (c->video && s->cb.on_stream_has_video_changed)
                    s->cb.on_stream_has_video_changed(s, s->cb.user_data, p->stream, c->on);
                if (!c->video && s->cb.on_stream_has_audio_changed)
                    s->cb.on_stream_has_audio_changed(s, s->cb.user_data, p->stream, c->on);
            }
        for (otc_subscriber *sub = all_subscribers; c->video && sub; sub = sub->next)
            if (subscriber_receives(sub, p)) {
                if (c->on && sub->cb.on_video_enabled)
                    sub->cb.on_video_enabled(sub, sub->cb.user_data, REASON_PUBLISH_VIDEO);
                if (!c->on && sub->cb.on_video_disabled)
                    sub->cb.on_video_disabled(sub, sub->cb.user_data, REASON_PUBLISH_VIDEO);
            }
    }
    free(c);
}

static int set_media(otc_publisher *p, int video, int on)
{
    if (!p)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_lock();
    int *flag = video ? &p->publish_video : &p->publish_audio;
    if (*flag != on) {
        *flag = on;
        media_change *c = calloc(1, sizeof *c);
        c->publisher = p;
        c->video = video;
        c->on = on;
        engine_post(do_media_change, c);
    }
    engine_unlock();
    return OTC_SUCCESS;
}

int otc_publisher_set_publish_video(otc_publisher *p, int publish) { return set_media(p, 1, publish); }
int otc_publisher_set_publish_audio(otc_publisher *p, int publish) { return set_media(p, 0, publish); }


int otc_video_capturer_set_content_hint(otc_video_capturer *capturer, int hint)
{
    if (!capturer)
        return ERR_NULL_OR_INVALID_PARAMETER;
    capturer->content_hint = hint;
    return OTC_SUCCESS;
}

int otc_video_capturer_get_content_hint(otc_video_capturer *capturer)
{
    return capturer ? capturer->content_hint : 0;
}

typedef struct frame_task {
    otc_publisher *publisher;
    otc_video_frame *frame;
} frame_task;

/* Through the publisher's transformers, to its own renderer and to each subscriber of its stream. */
static void do_deliver_frame(void *arg)
{
    frame_task *t = arg;
    otc_publisher *p = t->publisher;
    if (!p->deleted) {
        for (int i = 0; i < p->video_transformer_count; i++)
            if (p->video_transformers[i]->video)
                p->video_transformers[i]->video(p->video_transformers[i]->user_data, t->frame);
        if (p->cb.on_render_frame)
            p->cb.on_render_frame(p, p->cb.user_data, t->frame);
        for (otc_subscriber *s = all_subscribers; p->publish_video && s; s = s->next)
            if (subscriber_receives(s, p) && s->subscribe_video) {
                s->frames++;
                s->video_bytes += frame_size(t->frame);
                if (s->cb.on_render_frame)
                    s->cb.on_render_frame(s, s->cb.user_data, t->frame);
            }
    }
    otc_video_frame_delete(t->frame);
    free(t);
}

int otc_video_capturer_provide_frame(otc_video_capturer *capturer, int rotation, const otc_video_frame *frame)
{
    (void)rotation;
    if (!capturer || !frame)
        return ERR_NULL_OR_INVALID_PARAMETER;
    frame_task *t = calloc(1, sizeof *t);
    t->publisher = capturer->publisher;
    t->frame = otc_video_frame_copy(frame);
    engine_post(do_deliver_frame, t);
    return OTC_SUCCESS;
}

otc_transformer *otc_video_transformer_create(int type, const char *name, const char *properties,
    void (*callback)(void *, otc_video_frame *), void *user_data)
{
    (void)properties;
    otc_transformer *t = calloc(1, sizeof *t);
    t->type = type;
    t->name = engine_strdup(name);
    t->video = callback;
    t->user_data = user_data;
    return t;
}

otc_transformer *otc_audio_transformer_create(int type, const char *name, const char *properties,
    void (*callback)(void *, audio_data), void *user_data)
{
    (void)properties;
    otc_transformer *t = calloc(1, sizeof *t);
    t->type = type;
    t->name = engine_strdup(name);
    t->audio = callback;
    t->user_data = user_data;
    return t;
}

static int transformer_delete(otc_transformer *t)
{
    if (!t)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_lock();
    for (otc_publisher *p = all_publishers; p; p = p->next) {
        for (int i = 0; i < p->video_transformer_count; i++)
            if (p->video_transformers[i] == t)
                p->video_transformers[i--] = p->video_transformers[--p->video_transformer_count];
        for (int i = 0; i < p->audio_transformer_count; i++)
            if (p->audio_transformers[i] == t)
                p->audio_transformers[i--] = p->audio_transformers[--p->audio_transformer_count];
    }
    engine_unlock();
    free(t->name);
    free(t);
    return OTC_SUCCESS;
}

int otc_video_transformer_delete(otc_transformer *t) { return transformer_delete(t); }
int otc_audio_transformer_delete(otc_transformer *t) { return transformer_delete(t); }

static int set_transformers(otc_transformer ***list, int *count, otc_transformer **transformers, unsigned char size)
{
    engine_lock();
    free(*list);
    *list = size ? malloc(size * sizeof **list) : NULL;
    if (size)
        memcpy(*list, transformers, size * sizeof **list);
    *count = size;
    engine_unlock();
    return OTC_SUCCESS;
}

int otc_publisher_set_video_transformers(otc_publisher *p, otc_transformer **transformers, unsigned char size)
{
    return p ? set_transformers(&p->video_transformers, &p->video_transformer_count, transformers, size) : ERR_NULL_OR_INVALID_PARAMETER;
}

int otc_publisher_set_audio_transformers(otc_publisher *p, otc_transformer **transformers, unsigned char size)
{
    return p ? set_transformers(&p->audio_transformers, &p->audio_transformer_count, transformers, size) : ERR_NULL_OR_INVALID_PARAMETER;
}

void *otc_publisher_set_audio_level_callback(otc_publisher *p, void (*callback)(void *, void *, float))
{
    if (p)
        p->audio_level = callback;
    return NULL;
}

int otc_publisher_set_rtc_stats_report_cb(otc_publisher *p, rtc_stats_callback callback)
{
    if (!p)
        return ERR_NULL_OR_INVALID_PARAMETER;
    p->rtc_stats = callback;
    return OTC_SUCCESS;
}

publisher_audio_stats otc_publisher_audio_network_stats_get_stat_for_index(const publisher_audio_stats *stats, int index)
{
    return stats[index];
}

publisher_video_stats otc_publisher_video_network_stats_get_stat_for_index(const publisher_video_stats *stats, int index)
{
    return stats[index];
}

/* One entry per subscriber of the stream, from what the stand-in carried to it. */
static void do_publisher_stats(void *arg)
{
    otc_publisher *p = arg;
    if (p->deleted)
        return;
    int n = 0;
    for (otc_subscriber *s = all_subscribers; s; s = s->next)
        n += subscriber_receives(s, p);
    publisher_rtc_stats *rtc = calloc(n + 1, sizeof *rtc);
    publisher_audio_stats *audio = calloc(n + 1, sizeof *audio);
    publisher_video_stats *video = calloc(n + 1, sizeof *video);
    char **json = calloc(n + 1, sizeof *json);
    double now = engine_now_ms();
    int i = 0;
    for (otc_subscriber *s = all_subscribers; s; s = s->next) {
        if (!subscriber_receives(s, p))
            continue;
        const char *connection = s->session->connection->id;
        if (asprintf(&json[i], "[{\"type\":\"outbound-rtp\",\"kind\":\"video\",\"framesSent\":%llu,\"bytesSent\":%llu},"
                "{\"type\":\"outbound-rtp\",\"kind\":\"audio\",\"packetsSent\":%llu,\"bytesSent\":%llu}]",
                (unsigned long long)s->frames, (unsigned long long)s->video_bytes,
                (unsigned long long)s->audio_packets, (unsigned long long)s->audio_bytes) < 0)
            json[i] = NULL;
        rtc[i] = (publisher_rtc_stats){ connection, json[i] };
        audio[i] = (publisher_audio_stats){ connection, s->id, 0, (int64_t)s->audio_packets, (int64_t)s->audio_bytes,
            s->last_audio_level, now, p->stream->creation_time * 1000.0 };
        video[i] = (publisher_video_stats){ connection, s->id, 0, (int64_t)s->frames, (int64_t)s->video_bytes,
            now, p->stream->creation_time * 1000.0 };
        i++;
    }
    if (p->rtc_stats.on_rtc_stats_report)
        p->rtc_stats.on_rtc_stats_report(p, p->rtc_stats.user_data, rtc, n);
    if (p->cb.on_audio_network_stats)
        p->cb.on_audio_network_stats(p, p->cb.user_data, audio, (size_t)n);
    if (p->cb.on_video_network_stats)
        p->cb.on_video_network_stats(p, p->cb.user_data, video, (size_t)n);
    for (i = 0; i < n; i++)
        free(json[i]);
    free(json);
    free(rtc);
    free(audio);
    free(video);
}

int otc_publisher_get_rtc_stats_report(otc_publisher *p)
{
    if (!p || !p->stream)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_post(do_publisher_stats, p);
    return OTC_SUCCESS;
}

typedef struct mute_task {
    otc_session *from;
    char **excluded;
    int excluded_count;
    char *stream_id; /* one stream, or NULL for all */
    int active;
} mute_task;

static int excluded(const mute_task *t, const char *stream_id)
{
    for (int i = 0; i < t->excluded_count; i++)
        if (strcmp(t->excluded[i], stream_id) == 0)
            return 1;
    return 0;
}

/* The other publishers' audio goes off with on_mute_forced; for all, the room's sessions are told the state. */
static void do_force_mute(void *arg)
{
    mute_task *t = arg;
    otc_session *from = t->from;
    if (!from->deleted && from->connection) {
        for (otc_publisher *p = all_publishers; t->active && p; p = p->next) {
            if (p->deleted || !p->stream || p->session == from || !session_in_room(p->session, from->session_id)
                || excluded(t, p->stream->id) || (t->stream_id && strcmp(t->stream_id, p->stream->id) != 0))
                continue;
            engine_log(LOG_INFO, "audio of stream %s muted by %s", p->stream->id, from->connection->id);
            set_media(p, 0, 0);
            if (p->cb.on_mute_forced)
                p->cb.on_mute_forced(p, p->cb.user_data);
        }
        for (otc_session *s = all_sessions; !t->stream_id && s; s = s->next)
            if (s != from && session_in_room(s, from->session_id) && s->cb.on_mute_forced)
                s->cb.on_mute_forced(s, s->cb.user_data, t->active);
    }
    for (int i = 0; i < t->excluded_count; i++)
        free(t->excluded[i]);
    free(t->excluded);
    free(t->stream_id);
    free(t);
}

static int post_force_mute(otc_session *session, const char **excluded_ids, int count, const char *stream_id, int active)
{
    if (!session)
        return ERR_NULL_OR_INVALID_PARAMETER;
    if (!session->connection)
        return ERR_UNABLE_TO_FORCE_MUTE;
    mute_task *t = calloc(1, sizeof *t);
    t->from = session;
    t->active = active;
    t->stream_id = stream_id ? engine_strdup(stream_id) : NULL;
    t->excluded = calloc(count > 0 ? (size_t)count : 1, sizeof *t->excluded);
    for (int i = 0; i < count; i++)
        t->excluded[t->excluded_count++] = engine_strdup(excluded_ids[i]);
    engine_post(do_force_mute, t);
    return OTC_SUCCESS;
}

int otc_session_force_mute_all(otc_session *session, const char **excluded_ids, int count)
{
    return post_force_mute(session, excluded_ids, count, NULL, 1);
}

int otc_session_force_mute_stream(otc_session *session, const char *stream_id)
{
    return stream_id ? post_force_mute(session, NULL, 0, stream_id, 1) : ERR_NULL_OR_INVALID_PARAMETER;
}

int otc_session_disable_force_mute(otc_session *session)
{
    return post_force_mute(session, NULL, 0, NULL, 0);
}
