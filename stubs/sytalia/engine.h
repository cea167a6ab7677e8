/* Stand-in for the native engine library "sytalia" that the SytaLia SDK (004_SytaLia) calls through
 * DllImport. No network: sessions with the same session id meet in one in-process room, and callbacks
 * are fired on the stand-in's own worker thread, except those that deleting a session, publisher or
 * subscriber causes (the room's ConnectionDropped and StreamDropped, StreamDisconnected, the
 * publisher's StreamDestroyed, a capturer's or audio device's stop), which are fired on the deleting
 * thread before the delete returns, so that none reaches a deleted object; setting or restarting an
 * audio device also calls it on the caller's thread. Only the entry points that the built SDK files
 * declare, each with its declared signature. */
#ifndef SYTALIA_STANDIN_ENGINE_H
#define SYTALIA_STANDIN_ENGINE_H

#include <stddef.h>
#include <stdint.h>

#define OTC_SUCCESS 0
#define OTC_ERROR 1
#define OTC_UNSUPPORTED_OPERATION 2
/* Numbers of the SDK's ErrorCode enum. */
#define ERR_AUTHORIZATION_FAILURE 1004
#define ERR_SESSION_DISCONNECTED 1010
#define ERR_NULL_OR_INVALID_PARAMETER 1011
#define ERR_ILLEGAL_STATE 1015
#define ERR_UNABLE_TO_FORCE_MUTE 1540

enum { LOG_ERROR = 1, LOG_WARN = 2, LOG_INFO = 3, LOG_DEBUG = 4 };

typedef struct otc_video_frame {
    int format, width, height, planes;
    uint8_t *data[3];
    int stride[3], plane_width[3], plane_height[3];
    uint8_t *metadata;
    size_t metadata_size;
} otc_video_frame;

typedef struct otc_connection {
    char *id;
    char *data;
    int64_t creation_time;
} otc_connection;

typedef struct otc_stream {
    char *id;
    char *name;
    int has_audio, has_video, has_captions;
    int width, height, video_type;
    int64_t creation_time;
    otc_connection *connection;
} otc_stream;

/* Session callbacks, in the field order of SessionCallbacks.cs. */
typedef struct session_callbacks {
    void (*on_connected)(void *session, void *user_data);
    void (*on_disconnected)(void *session, void *user_data);
    void (*on_connection_created)(void *session, void *user_data, otc_connection *connection);
    void (*on_connection_dropped)(void *session, void *user_data, otc_connection *connection);
    void (*on_stream_received)(void *session, void *user_data, otc_stream *stream);
    void (*on_stream_dropped)(void *session, void *user_data, otc_stream *stream);
    void (*on_stream_has_audio_changed)(void *session, void *user_data, otc_stream *stream, int has_audio);
    void (*on_stream_has_video_changed)(void *session, void *user_data, otc_stream *stream, int has_video);
    void (*on_stream_has_captions_changed)(void *session, void *user_data, otc_stream *stream, int has_captions);
    void (*on_stream_video_dimensions_changed)(void *session, void *user_data, otc_stream *stream, int width, int height);
    void (*on_stream_video_type_changed)(void *session, void *user_data, otc_stream *stream, int type);
    void (*on_signal_received)(void *session, void *user_data, const char *type, const char *data, otc_connection *connection);
    void (*on_reconnection_started)(void *session, void *user_data);
    void (*on_reconnected)(void *session, void *user_data);
    void (*on_archive_started)(void *session, void *user_data, const char *archive_id, const char *name);
    void (*on_archive_stopped)(void *session, void *user_data, const char *archive_id);
    void (*on_error)(void *session, void *user_data, const char *error_string, int error_code);
    void (*on_mute_forced)(void *session, void *user_data, int active);
    void *user_data;
    void *reserved;
} session_callbacks;

typedef struct otc_session {
    session_callbacks cb;
    char *api_key, *session_id;
    int connection_events_suppressed, ip_whitelist;
    char *proxy_url;
    int ice_server_count, force_turn, use_custom_turn_only;
    char **ice_urls, **ice_users, **ice_credentials;
    otc_connection *connection; /* set while connected */
    int deleted;
    struct otc_session *next;
} otc_session;

typedef struct capture_settings {
    int format, width, height, fps, expected_capture_delay, mirror_on_local_render;
} capture_settings;

/* Capturer callbacks, in the field order of VideoCaptureCallbacks (InternalCallbacks.cs). */
typedef struct video_capture_callbacks {
    int (*on_init)(void *capturer, void *user_data);
    int (*on_destroy)(void *capturer, void *user_data);
    int (*on_start)(void *capturer, void *user_data);
    int (*on_stop)(void *capturer, void *user_data);
    int (*on_capture_settings)(void *capturer, void *user_data, capture_settings *settings);
    void *user_data;
    void *reserved;
} video_capture_callbacks;

typedef struct audio_data {
    const void *sample_buffer;
    int bits_per_sample;
    int sample_rate;
    size_t number_of_channels;
    size_t number_of_samples;
} audio_data;

/* Publisher callbacks, in the field order of PublisherCallbacks.cs. */
typedef struct publisher_callbacks {
    void (*on_stream_created)(void *publisher, void *user_data, otc_stream *stream);
    void (*on_stream_destroyed)(void *publisher, void *user_data, otc_stream *stream);
    void (*on_render_frame)(void *publisher, void *user_data, otc_video_frame *frame);
    void (*on_audio_level)(void *publisher, void *user_data, float level);
    void (*on_mute_forced)(void *publisher, void *user_data);
    void (*on_audio_network_stats)(void *publisher, void *user_data, void *stats, size_t count);
    void (*on_video_network_stats)(void *publisher, void *user_data, void *stats, size_t count);
    void (*on_error)(void *publisher, void *user_data, const char *error_string, int error);
    void (*on_video_disabled)(void *publisher, void *user_data, int reason);
    void (*on_video_enabled)(void *publisher, void *user_data, int reason);
    void (*on_video_disable_warning)(void *publisher, void *user_data);
    void (*on_video_disable_warning_lifted)(void *publisher, void *user_data);
    void *user_data;
    void *reserved;
} publisher_callbacks;

typedef struct otc_transformer {
    int type;
    char *name;
    void (*video)(void *user_data, otc_video_frame *frame);
    void (*audio)(void *user_data, audio_data data);
    void *user_data;
} otc_transformer;

typedef struct rtc_stats_callback {
    void *user_data;
    void (*on_rtc_stats_report)();
    void *reserved;
} rtc_stats_callback;

struct otc_publisher;
typedef struct otc_video_capturer {
    struct otc_publisher *publisher;
    int content_hint;
} otc_video_capturer;

typedef struct otc_publisher {
    publisher_callbacks cb;
    video_capture_callbacks capture;
    int has_capturer;
    otc_video_capturer capturer;
    capture_settings settings;
    char *name;
    int audio_track, video_track, publish_audio, publish_video, publish_captions, video_type;
    otc_session *session;
    otc_stream *stream; /* set while published */
    otc_transformer **video_transformers, **audio_transformers;
    int video_transformer_count, audio_transformer_count;
    void (*audio_level)(void *publisher, void *user_data, float level);
    rtc_stats_callback rtc_stats;
    int deleted;
    struct otc_publisher *next;
} otc_publisher;

/* Subscriber callbacks, in the field order of SubscriberCallbacks (InternalCallbacks.cs). */
typedef struct subscriber_audio_stats {
    uint64_t packets_lost, packets_received, bytes_received;
    float audio_level;
    double timestamp;
} subscriber_audio_stats;

typedef struct subscriber_video_stats {
    uint64_t packets_lost, packets_received, bytes_received;
    double timestamp;
} subscriber_video_stats;

typedef struct subscriber_callbacks {
    void (*on_connected)(void *subscriber, void *user_data, otc_stream *stream);
    void (*on_stream_disconnected)(void *subscriber, void *user_data);
    void (*on_stream_reconnected)(void *subscriber, void *user_data);
    void (*on_render_frame)(void *subscriber, void *user_data, otc_video_frame *frame);
    void (*on_video_disabled)(void *subscriber, void *user_data, int reason);
    void (*on_video_enabled)(void *subscriber, void *user_data, int reason);
    void (*on_audio_disabled)(void *subscriber, void *user_data);
    void (*on_audio_enabled)(void *subscriber, void *user_data);
    void (*on_video_data_received)(void *subscriber, void *user_data);
    void (*on_video_disable_warning)(void *subscriber, void *user_data);
    void (*on_caption_text)(void *subscriber, void *user_data, const char *text, int is_final);
    void (*on_video_disable_warning_lifted)(void *subscriber, void *user_data);
    void (*on_audio_network_stats)(void *subscriber, void *user_data, subscriber_audio_stats stats);
    void (*on_video_network_stats)(void *subscriber, void *user_data, subscriber_video_stats stats);
    void (*on_audio_level)(void *subscriber, void *user_data, float level);
    void (*on_error)(void *subscriber, void *user_data, const char *error_string, int error);
    void (*on_audio_data)(void *subscriber, void *user_data, const audio_data *data);
    void *user_data;
    void *reserved;
} subscriber_callbacks;

typedef struct otc_subscriber {
    subscriber_callbacks cb;
    char *id;
    otc_stream *stream; /* the stream it was made for, a copy */
    otc_session *session; /* set while subscribed */
    int subscribe_audio, subscribe_video, subscribe_captions;
    unsigned preferred_width, preferred_height;
    float preferred_framerate;
    double volume;
    void (*audio_level)(void *subscriber, void *user_data, float level);
    void (*audio_data)(void *subscriber, void *user_data, const audio_data *data);
    rtc_stats_callback rtc_stats;
    uint64_t frames, video_bytes, audio_packets, audio_bytes;
    float last_audio_level;
    int deleted;
    struct otc_subscriber *next;
} otc_subscriber;

/* core.c */
void engine_lock(void);
void engine_unlock(void);
void engine_log(int level, const char *fmt, ...);
void engine_post(void (*fn)(void *), void *arg);
char *engine_strdup(const char *s);
char *engine_new_id(const char *prefix);
int64_t engine_now(void);
double engine_now_ms(void);

/* session.c */
extern otc_session *all_sessions;
otc_connection *connection_new(const char *data);
otc_stream *stream_copy(const otc_stream *stream);
otc_connection *otc_connection_copy(const otc_connection *connection);
int otc_connection_delete(otc_connection *connection);
int otc_stream_delete(otc_stream *stream);
int session_in_room(const otc_session *session, const char *session_id);

/* frame.c */
otc_video_frame *otc_video_frame_copy(const otc_video_frame *frame);
int otc_video_frame_delete(otc_video_frame *frame);
size_t frame_size(const otc_video_frame *frame);

/* subscriber.c */
extern otc_subscriber *all_subscribers;
extern otc_publisher *all_publishers;
int subscriber_receives(const otc_subscriber *subscriber, const otc_publisher *publisher);

/* publisher.c: a session that joins its room receives the room's streams; one that leaves drops its own. */
void session_joined(otc_session *session);
void session_leaving(otc_session *session);

/* audio.c: starts or stops the custom audio device's capturer and renderer as publishing and subscribing change. */
void audio_update(void);

#endif
