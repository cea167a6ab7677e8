/* Stand-in for the native engine library "sytalia" that the SytaLia SDK (004_SytaLia) calls through
 * DllImport. No network: sessions with the same session id meet in one in-process room, and every
 * callback is fired on the stand-in's own worker thread, as the engine would. Only the entry points
 * that the built SDK files declare, each with its declared signature. */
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

/* core.c */
void engine_lock(void);
void engine_unlock(void);
void engine_log(int level, const char *fmt, ...);
void engine_post(void (*fn)(void *), void *arg);
char *engine_strdup(const char *s);
char *engine_new_id(const char *prefix);
int64_t engine_now(void);

/* session.c */
extern otc_session *all_sessions;
otc_connection *connection_new(const char *data);
otc_stream *stream_copy(const otc_stream *stream);
int otc_connection_delete(otc_connection *connection);
int otc_stream_delete(otc_stream *stream);
int session_in_room(const otc_session *session, const char *session_id);

/* publisher.c: a session that joins its room receives the room's streams; one that leaves drops its own. */
void session_joined(otc_session *session);
void session_leaving(otc_session *session);

#endif
