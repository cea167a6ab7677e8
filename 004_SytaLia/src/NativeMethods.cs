/*
 * Binds the managed ISessionNative calls to C entry points of the native sytalia library, all
 * declared with the cdecl calling convention and ANSI string marshaling. Each interface member is
 * an explicit implementation, so it can be reached only through an ISessionNative reference, and
 * it calls the private extern of the same name. Sessions, settings, publishers, subscribers and
 * connections travel as opaque IntPtr values that are never read or changed here. The class keeps
 * no fields, so the wrappers share no managed state.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SytaLia
{
    /// <summary>
    /// P/Invoke bindings to the native "sytalia" library, exposed through ISessionNative so callers
    /// go through the interface rather than the externs. Each wrapper forwards its arguments
    /// unchanged and returns the native result as is, so error codes are not checked here.
    /// </summary>
    internal class NativeMethods : ISessionNative
    {
        [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr otc_session_settings_new();

        [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int otc_session_settings_delete(IntPtr settings);

        /// <summary>
        /// The bool uses the default P/Invoke rule for bool, a four-byte Win32 BOOL holding 0 or 1,
        /// so the native parameter has to be int-sized for the value to arrive intact.
        /// </summary>
        [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int otc_session_settings_set_connection_events_suppressed
        (
            IntPtr settings,
            bool suppress
        );

        [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int otc_session_settings_set_ip_whitelist
        (
            IntPtr settings,
            bool enable
        );

        /// <summary>
        /// With BestFitMapping off and ThrowOnUnmappableChar on, converting url to ANSI throws an
        /// exception for any character that has no ANSI equivalent, instead of passing a substitute
        /// character to native code.
        /// </summary>
        [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern int otc_session_settings_set_proxy_url(IntPtr settings, string url);

        /// <summary>
        /// Each string array is marshaled as an array of pointers to ANSI strings. num_ice_servers
        /// is passed as given and is not checked here against the lengths of the three arrays.
        /// </summary>
        [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern int otc_session_settings_set_custom_ice_config_no_struct(
            IntPtr settings,
            int num_ice_servers,
            string[] ice_url,
            string[] ice_user,
            string[] credential,
            int force_turn,
            int use_custom_turn_only
        );

        /// <summary>
        /// Because callbacks is passed by ref, native code receives a pointer to the struct, valid
        /// for the duration of this call. apiKey and sessionId go through the same strict ANSI
        /// conversion as the proxy URL.
        /// </summary>
        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern IntPtr otc_session_new_with_settings(
                                                                string apiKey,
                                                                string sessionId,
                                                                ref SessionCallbacks callbacks,
                                                                IntPtr settings
                                                                );

        /// <summary>
        /// EntryPoint binds this managed name to the native export otc_session_connect_to_host. ssl
        /// crosses as a four-byte BOOL and port as a 32-bit int.
        /// </summary>
        [DllImport("sytalia", EntryPoint = "otc_session_connect_to_host", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern int otc_session_connect(IntPtr session, string hostname, string path, int port, bool ssl, string token);

        /// <summary>
        /// This extern takes only handles, so its CharSet setting has no effect on how its
        /// arguments are passed.
        /// </summary>
        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        private static extern int otc_session_subscribe(IntPtr session, IntPtr subscriber);     

        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        private static extern int otc_session_unsubscribe(IntPtr session, IntPtr subscriber);

        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        private static extern int otc_session_disconnect(IntPtr session);

        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        private static extern int otc_session_delete(IntPtr session);

        [DllImport("sytalia", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.Cdecl)]
        private static extern int otc_session_publish(IntPtr session, IntPtr publisher);

        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        private static extern int otc_session_unpublish(IntPtr session, IntPtr publisher);

        /// <summary>
        /// type and data are declared as byte arrays rather than strings, so they bypass the ANSI
        /// conversion. The marshaler hands each array over as a pointer to its first element, and
        /// the wrapper has already made it a NUL-terminated UTF-8 buffer. options is passed by
        /// value.
        /// </summary>
        [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        private static extern int otc_session_send_signal_to_connection_with_options(IntPtr session,
                                                                                     Byte[] type,
                                                                                     Byte[] data,
                                                                                     IntPtr connection,
                                                                                     otc_signal_options options);

        [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr otc_session_get_connection(IntPtr session);

        /// <summary>
        /// The capabilities struct is returned by value, so its managed layout has to match the
        /// native return type field for field.
        /// </summary>
        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        private static extern otc_session_capabilities otc_session_get_capabilities(IntPtr session);

        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern int otc_session_force_mute_stream(IntPtr session, string streamIdToMute);

        /// <summary>
        /// Unlike the other string-taking externs, this declaration sets no BestFitMapping or
        /// ThrowOnUnmappableChar options of its own. The array and its count cross as separate
        /// arguments.
        /// </summary>
        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        private static extern int otc_session_force_mute_all(IntPtr session,
                                                       string[] excludedStreamsIds,
                                                       int numExcludedStreams);

        [DllImport("sytalia", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        private static extern int otc_session_disable_force_mute(IntPtr session);

        #region ISessionNative implementation

        int ISessionNative.otc_session_connect(IntPtr session, string hostname, string path, int port, bool ssl, string token)
        {
            return otc_session_connect(session, hostname, path, port, ssl, token);
        }

        int ISessionNative.otc_session_delete(IntPtr session)
        {
            return otc_session_delete(session);
        }

        int ISessionNative.otc_session_disconnect(IntPtr session)
        {
            return otc_session_disconnect(session);
        }
    
        /// <summary>
        /// Forwarding callbacks by ref means the native call receives the interface caller's own
        /// struct variable, not a copy made by this wrapper.
        /// </summary>
        IntPtr ISessionNative.otc_session_new_with_settings(string apiKey, string sessionId, ref SessionCallbacks callbacks, IntPtr settings)
        {
            return otc_session_new_with_settings(apiKey, sessionId, ref callbacks, settings);
        }

        int ISessionNative.otc_session_publish(IntPtr session, IntPtr publisher)
        {
            return otc_session_publish(session, publisher);
        }

        int ISessionNative.otc_session_send_signal_to_connection_with_options(IntPtr session, string type, string data, IntPtr connection, otc_signal_options options)
        {
            // Appending "\0" before encoding gives native code a NUL-terminated UTF-8 buffer. For
            // example, type "chat" becomes the five bytes 63 68 61 74 00, and a character such as
            // é adds two bytes, C3 A9. A null string stays a null array, which marshals as a null
            // pointer.
            Byte[] typeBytes = (type != null) ? System.Text.Encoding.UTF8.GetBytes(type + "\0") : null;
            Byte[] dataBytes = (data != null) ? System.Text.Encoding.UTF8.GetBytes(data + "\0") : null;

            return otc_session_send_signal_to_connection_with_options(session, typeBytes, dataBytes, connection, options);
        }

        int ISessionNative.otc_session_settings_delete(IntPtr settings)
        {
            return otc_session_settings_delete(settings);
        }

        IntPtr ISessionNative.otc_session_settings_new()
        {
            return otc_session_settings_new();
        }

        int ISessionNative.otc_session_settings_set_connection_events_suppressed(IntPtr settings, bool suppress)
        {
            return otc_session_settings_set_connection_events_suppressed(settings, suppress);
        }

        int ISessionNative.otc_session_settings_set_ip_whitelist(IntPtr settings, bool enable)
        {
            return otc_session_settings_set_ip_whitelist(settings, enable);
        }

        int ISessionNative.otc_session_settings_set_proxy_url(IntPtr settings, string url)
        {
            return otc_session_settings_set_proxy_url(settings, url);
        }

        int ISessionNative.otc_session_settings_set_custom_ice_config_no_struct(IntPtr settings, int num_ice_servers,
            string[] ice_url,
            string[] ice_user,
            string[] credential,
            int force_turn,
            int use_custom_turn_only)
        {
            // The arrays are forwarded without copying, so the extern marshals the caller's arrays
            // directly.
            return otc_session_settings_set_custom_ice_config_no_struct(settings, num_ice_servers, ice_url, ice_user, credential, force_turn, use_custom_turn_only);
        }

        int ISessionNative.otc_session_subscribe(IntPtr session, IntPtr subscriber)
        {
            return otc_session_subscribe(session, subscriber);
        }

        int ISessionNative.otc_session_unpublish(IntPtr session, IntPtr publisher)
        {
            return otc_session_unpublish(session, publisher);
        }

        int ISessionNative.otc_session_unsubscribe(IntPtr session, IntPtr subscriber)
        {
            return otc_session_unsubscribe(session, subscriber);
        }

        IntPtr ISessionNative.otc_session_get_connection(IntPtr session)
        {
            return otc_session_get_connection(session);
        }

        otc_session_capabilities ISessionNative.otc_session_get_capabilities(IntPtr session)
        {
            return otc_session_get_capabilities(session);
        }

        int ISessionNative.otc_session_force_mute_stream(IntPtr session, string streamIdToMute)
        {
            return otc_session_force_mute_stream(session, streamIdToMute);
        }

        /// <summary>
        /// excludedStreamsIds and numExcludedStreams are forwarded separately, with no check here
        /// that the count equals the array's Length.
        /// </summary>
        int ISessionNative.otc_session_force_mute_all(IntPtr session, string[] excludedStreamsIds, int numExcludedStreams)
        {
            return otc_session_force_mute_all(session, excludedStreamsIds, numExcludedStreams);
        }

        int ISessionNative.otc_session_disable_force_mute(IntPtr session)
        {
            return otc_session_disable_force_mute(session);
        }

        #endregion
    }
}
