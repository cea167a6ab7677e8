/* Stand-in for the native engine "sytalia": sessions, their settings, connections and signals.
 * Sessions with the same session id meet in one in-process room. See engine.h. */
#include "engine.h"
#include <stdlib.h>
#include <string.h>

otc_session *all_sessions;

typedef struct session_settings {
    int connection_events_suppressed, ip_whitelist;
    char *proxy_url;
    int ice_server_count, force_turn, use_custom_turn_only;
    char **ice_urls, **ice_users, **ice_credentials;
} session_settings;

typedef struct otc_session_capabilities {
    char publish;
    char force_mute;
} otc_session_capabilities;

typedef struct otc_signal_options {
    int retry_after_reconnect;
} otc_signal_options;

otc_connection *connection_new(const char *data)
{
    otc_connection *c = calloc(1, sizeof *c);
    c->id = engine_new_id("connection");
    c->data = engine_strdup(data);
    c->creation_time = engine_now();
    return c;
}

otc_connection *otc_connection_copy(const otc_connection *connection)
{
    if (!connection)
        return NULL;
    otc_connection *c = calloc(1, sizeof *c);
    c->id = engine_strdup(connection->id);
    c->data = engine_strdup(connection->data);
    c->creation_time = connection->creation_time;
    return c;
}

int otc_connection_delete(otc_connection *connection)
{
    if (!connection)
        return OTC_ERROR;
    free(connection->id);
    free(connection->data);
    free(connection);
    return OTC_SUCCESS;
}

const char *otc_connection_get_id(const otc_connection *connection) { return connection ? connection->id : NULL; }
const char *otc_connection_get_data(const otc_connection *connection) { return connection ? connection->data : NULL; }
int64_t otc_connection_get_creation_time(const otc_connection *connection) { return connection ? connection->creation_time : 0; }

otc_stream *stream_copy(const otc_stream *stream)
{
    otc_stream *s = calloc(1, sizeof *s);
    *s = *stream;
    s->id = engine_strdup(stream->id);
    s->name = engine_strdup(stream->name);
    s->connection = otc_connection_copy(stream->connection);
    return s;
}

otc_stream *otc_stream_copy(const otc_stream *stream) { return stream ? stream_copy(stream) : NULL; }

int otc_stream_delete(otc_stream *stream)
{
    if (!stream)
        return OTC_ERROR;
    free(stream->id);
    free(stream->name);
    otc_connection_delete(stream->connection);
    free(stream);
    return OTC_SUCCESS;
}

const char *otc_stream_get_id(const otc_stream *s) { return s ? s->id : NULL; }
const char *otc_stream_get_name(const otc_stream *s) { return s ? s->name : NULL; }
int otc_stream_has_audio(const otc_stream *s) { return s && s->has_audio; }
int otc_stream_has_video(const otc_stream *s) { return s && s->has_video; }
int otc_stream_has_captions(const otc_stream *s) { return s && s->has_captions; }
int otc_stream_get_video_width(const otc_stream *s) { return s ? s->width : 0; }
int otc_stream_get_video_height(const otc_stream *s) { return s ? s->height : 0; }
int otc_stream_get_video_type(const otc_stream *s) { return s ? s->video_type : 0; }
int64_t otc_stream_get_creation_time(const otc_stream *s) { return s ? s->creation_time : 0; }
const otc_connection *otc_stream_get_connection(const otc_stream *s) { return s ? s->connection : NULL; }

session_settings *otc_session_settings_new(void)
{
    return calloc(1, sizeof(session_settings));
}

static void free_strings(char **strings, int count)
{
    for (int i = 0; strings && i < count; i++)
        free(strings[i]);
    free(strings);
}

int otc_session_settings_delete(session_settings *settings)
{
    if (!settings)
        return OTC_ERROR;
    free(settings->proxy_url);
    free_strings(settings->ice_urls, settings->ice_server_count);
    free_strings(settings->ice_users, settings->ice_server_count);
    free_strings(settings->ice_credentials, settings->ice_server_count);
    free(settings);
    return OTC_SUCCESS;
}

int otc_session_settings_set_connection_events_suppressed(session_settings *settings, int suppress)
{
    settings->connection_events_suppressed = suppress;
    return OTC_SUCCESS;
}

int otc_session_settings_set_ip_whitelist(session_settings *settings, int enable)
{
    settings->ip_whitelist = enable;
    return OTC_SUCCESS;
}

int otc_session_settings_set_proxy_url(session_settings *settings, const char *url)
{
    free(settings->proxy_url);
    settings->proxy_url = engine_strdup(url);
    return OTC_SUCCESS;
}

static char **copy_strings(const char **strings, int count)
{
    char **copy = calloc(count > 0 ? (size_t)count : 1, sizeof *copy);
    for (int i = 0; i < count; i++)
        copy[i] = engine_strdup(strings[i]);
    return copy;
}

/* A server without a url is refused. */
int otc_session_settings_set_custom_ice_config_no_struct(session_settings *settings, int num_ice_servers,
    const char **ice_url, const char **ice_user, const char **credential, int force_turn, int use_custom_turn_only)
{
    if (num_ice_servers < 0)
        return ERR_NULL_OR_INVALID_PARAMETER;
    for (int i = 0; i < num_ice_servers; i++)
        if (!ice_url[i] || !*ice_url[i])
            return ERR_NULL_OR_INVALID_PARAMETER;
    settings->ice_server_count = num_ice_servers;
    settings->ice_urls = copy_strings(ice_url, num_ice_servers);
    settings->ice_users = copy_strings(ice_user, num_ice_servers);
    settings->ice_credentials = copy_strings(credential, num_ice_servers);
    settings->force_turn = force_turn;
    settings->use_custom_turn_only = use_custom_turn_only;
    return OTC_SUCCESS;
}

/* The callbacks are copied: the caller's struct lives only for the call. */
otc_session *otc_session_new_with_settings(const char *api_key, const char *session_id,
    const session_callbacks *callbacks, const session_settings *settings)
{
    if (!api_key || !session_id || !callbacks)
        return NULL;
    otc_session *s = calloc(1, sizeof *s);
    s->cb = *callbacks;
    s->api_key = engine_strdup(api_key);
    s->session_id = engine_strdup(session_id);
    if (settings) {
        s->connection_events_suppressed = settings->connection_events_suppressed;
        s->ip_whitelist = settings->ip_whitelist;
        s->proxy_url = settings->proxy_url ? engine_strdup(settings->proxy_url) : NULL;
        s->ice_server_count = settings->ice_server_count;
        s->force_turn = settings->force_turn;
        s->use_custom_turn_only = settings->use_custom_turn_only;
        s->ice_urls = copy_strings((const char **)settings->ice_urls, settings->ice_server_count);
        s->ice_users = copy_strings((const char **)settings->ice_users, settings->ice_server_count);
        s->ice_credentials = copy_strings((const char **)settings->ice_credentials, settings->ice_server_count);
    }
    engine_lock();
    s->next = all_sessions;
    all_sessions = s;
    engine_unlock();
    return s;
}

int session_in_room(const otc_session *session, const char *session_id)
{
    return !session->deleted && session->connection && strcmp(session->session_id, session_id) == 0;
}

typedef struct connect_task {
    otc_session *session;
    char *token;
} connect_task;

static void do_connect(void *arg)
{
    connect_task *t = arg;
    otc_session *s = t->session;
    if (!s->deleted && !s->connection) {
        if (!*t->token) {
            engine_log(LOG_ERROR, "session %s refused the token", s->session_id);
            s->cb.on_error(s, s->cb.user_data, "Authorization Failure", ERR_AUTHORIZATION_FAILURE);
        } else {
            s->connection = connection_new("");
            engine_log(LOG_INFO, "session %s connected as %s", s->session_id, s->connection->id);
            s->cb.on_connected(s, s->cb.user_data);
            for (otc_session *other = all_sessions; other; other = other->next) {
                if (other == s || !session_in_room(other, s->session_id))
                    continue;
                if (!s->connection_events_suppressed && s->cb.on_connection_created)
                    s->cb.on_connection_created(s, s->cb.user_data, other->connection);
                if (!other->connection_events_suppressed && other->cb.on_connection_created)
                    other->cb.on_connection_created(other, other->cb.user_data, s->connection);
            }
            session_joined(s);
        }
    }
    free(t->token);
    free(t);
}

int otc_session_connect_to_host(otc_session *session, const char *hostname, const char *path, int port, int ssl,
    const char *token)
{
    (void)hostname; (void)path; (void)port; (void)ssl;
    if (!session || !token)
        return ERR_NULL_OR_INVALID_PARAMETER;
    if (session->connection)
        return ERR_ILLEGAL_STATE;
    connect_task *t = calloc(1, sizeof *t);
    t->session = session;
    t->token = engine_strdup(token);
    engine_post(do_connect, t);
    return OTC_SUCCESS;
}

/* Takes the session out of its room; the others see its connection dropped. */
static void leave_room(otc_session *s)
{
    if (!s->connection)
        return;
    session_leaving(s);
    otc_connection *connection = s->connection;
    s->connection = NULL;
    for (otc_session *other = all_sessions; other; other = other->next)
        if (session_in_room(other, s->session_id) && !other->connection_events_suppressed && other->cb.on_connection_dropped)
            other->cb.on_connection_dropped(other, other->cb.user_data, connection);
    engine_log(LOG_INFO, "session %s disconnected %s", s->session_id, connection->id);
    otc_connection_delete(connection);
}

static void do_disconnect(void *arg)
{
    otc_session *s = arg;
    if (s->deleted || !s->connection)
        return;
    leave_room(s);
    s->cb.on_disconnected(s, s->cb.user_data);
}

int otc_session_disconnect(otc_session *session)
{
    if (!session)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_post(do_disconnect, session);
    return OTC_SUCCESS;
}

static void do_free_session(void *arg)
{
    otc_session *s = arg;
    for (otc_session **p = &all_sessions; *p; p = &(*p)->next)
        if (*p == s) {
            *p = s->next;
            break;
        }
    free(s->api_key);
    free(s->session_id);
    free(s->proxy_url);
    free_strings(s->ice_urls, s->ice_server_count);
    free_strings(s->ice_users, s->ice_server_count);
    free_strings(s->ice_credentials, s->ice_server_count);
    free(s);
}

/* No callback reaches a deleted session; its memory goes once the tasks posted before are done. */
int otc_session_delete(otc_session *session)
{
    if (!session)
        return ERR_NULL_OR_INVALID_PARAMETER;
    engine_lock();
    leave_room(session);
    session->deleted = 1;
    engine_unlock();
    engine_post(do_free_session, session);
    return OTC_SUCCESS;
}

/* A copy: Session.Connection takes it over and deletes it. */
otc_connection *otc_session_get_connection(otc_session *session)
{
    engine_lock();
    otc_connection *c = session ? otc_connection_copy(session->connection) : NULL;
    engine_unlock();
    return c;
}

otc_session_capabilities otc_session_get_capabilities(otc_session *session)
{
    otc_session_capabilities c = { 0, 0 };
    if (session && session->connection)
        c.publish = c.force_mute = 1;
    return c;
}

typedef struct signal_task {
    otc_session *from;
    char *type, *data, *to;
} signal_task;

static void do_signal(void *arg)
{
    signal_task *t = arg;
    if (!t->from->deleted && t->from->connection) {
        engine_log(LOG_DEBUG, "signal %s sent from %s", t->type, t->from->connection->id);
        for (otc_session *s = all_sessions; s; s = s->next)
            if (session_in_room(s, t->from->session_id) && (!t->to || strcmp(t->to, s->connection->id) == 0)
                && s->cb.on_signal_received)
                s->cb.on_signal_received(s, s->cb.user_data, t->type, t->data, t->from->connection);
    }
    free(t->type);
    free(t->data);
    free(t->to);
    free(t);
}

int otc_session_send_signal_to_connection_with_options(otc_session *session, const char *type, const char *data,
    const otc_connection *connection, otc_signal_options options)
{
    (void)options;
    if (!session)
        return ERR_NULL_OR_INVALID_PARAMETER;
    if (!session->connection)
        return ERR_SESSION_DISCONNECTED;
    signal_task *t = calloc(1, sizeof *t);
    t->from = session;
    t->type = engine_strdup(type);
    t->data = engine_strdup(data);
    t->to = connection ? engine_strdup(connection->id) : NULL;
    engine_post(do_signal, t);
    return OTC_SUCCESS;
}
