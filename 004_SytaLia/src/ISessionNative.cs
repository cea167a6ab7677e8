/*
 * Native session surface. It builds a settings handle, creates a session from an API key, session
 * id, callbacks and settings, then connects, publishes and subscribes, sends signals, reads the
 * local connection and capabilities, and force-mutes streams.
 */
using System;

namespace SytaLia
{
    internal interface ISessionNative
    {
        IntPtr otc_session_settings_new();

        int otc_session_settings_delete(IntPtr settings);

        int otc_session_settings_set_connection_events_suppressed(IntPtr settings, bool suppress);

        int otc_session_settings_set_ip_whitelist(IntPtr settings, bool enable);

        int otc_session_settings_set_proxy_url(IntPtr settings, string url);

        /// <summary>
        /// The three string arrays are parallel, with num_ice_servers entries each: two servers
        /// mean three arrays of length 2. The two TURN flags are passed as ints.
        /// </summary>
        int otc_session_settings_set_custom_ice_config_no_struct(IntPtr settings, int num_ice_servers, string[] ice_url, string[] ice_user, string[] credential, int force_turn, int use_custom_turn_only);

        IntPtr otc_session_new_with_settings(string apiKey, string sessionId, ref SessionCallbacks callbacks, IntPtr settings);

        int otc_session_connect(IntPtr session, string hostname, string path, int port, bool ssl, string token);

        int otc_session_subscribe(IntPtr session, IntPtr subscriber);

        int otc_session_unsubscribe(IntPtr session, IntPtr subscriber);

        int otc_session_disconnect(IntPtr session);

        int otc_session_delete(IntPtr session);

        int otc_session_publish(IntPtr session, IntPtr publisher);

        int otc_session_unpublish(IntPtr session, IntPtr publisher);

        int otc_session_send_signal_to_connection_with_options(
            IntPtr session,
            string type,
            string signal,
            IntPtr connection,
            otc_signal_options options);


        IntPtr otc_session_get_connection(IntPtr session);

        otc_session_capabilities otc_session_get_capabilities(IntPtr session);

        int otc_session_force_mute_stream(IntPtr session, String streamIdToMute);

        /// <summary>
        /// Excluded stream ids are passed as an array together with a separate explicit count.
        /// </summary>
        int otc_session_force_mute_all(IntPtr session, String[] excludedStreamsIds, int numExcludedStreams);

        int otc_session_disable_force_mute(IntPtr session);
    }
}
