/*
 * Wraps a native session handle in a managed object. The constructor fills a callback table with
 * static handler methods and a pointer back to this instance, builds a native settings object,
 * creates the native session from it and then deletes the settings. The public methods forward to
 * native calls through `otkit`; connect, disconnect, signal, publish, subscribe and the force-mute
 * calls turn a nonzero result into a SytaLiaException. Native events come back through
 * SessionStaticCallbacks, which recovers the Session from the userData pointer, wraps raw handles
 * in Connection or Stream objects and passes the event to the context's Dispatcher. Dispose or the
 * finalizer deletes the native session and then frees the userData pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace SytaLia
{
    /// <summary>
    /// A session that other clients can join.
    /// </summary>
		
	public class Session : IDisposable
	{
		/// <summary>
		/// Native handle returned by otc_session_new_with_settings. Every native call on this
		/// session passes it, and Dispose sets it back to IntPtr.Zero after deleting it.
		/// </summary>
		private IntPtr sessionPtr;
		/// <summary>
		/// Callback table given by ref to the native constructor. It stays a field because Dispose
		/// later reads its userData to free the pointer back to this instance.
		/// </summary>
		private SessionCallbacks sessionCallbacks;
		/// <summary>
		/// Shared context. Connect reads its AnvilAddress for host, port and scheme, and every
		/// static callback raises its event through its Dispatcher.
		/// </summary>
		private Context context;
		/// <summary>
		/// Set on the first Dispose call so that the native delete and the pointer free run at most
		/// once, even if Dispose() and the finalizer both run.
		/// </summary>
		private bool disposedValue;

		/// <summary>
		/// None of these events is raised directly. Each is raised by the matching method in
		/// SessionStaticCallbacks through context.Dispatcher. Most of those methods do nothing when
		/// the event has no subscriber. Connected, Disconnected, the two reconnection events and
		/// MuteForced are passed to the dispatcher whether or not anyone subscribed.
		/// </summary>
		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event EventHandler<ConnectionEventArgs> ConnectionCreated;
		public event EventHandler<ConnectionEventArgs> ConnectionDropped;
		public event EventHandler<StreamEventArgs> StreamReceived;
		public event EventHandler<StreamEventArgs> StreamDropped;
		public event EventHandler<ErrorEventArgs> Error;
		public event EventHandler<SignalEventArgs> Signal;
		public event EventHandler<StreamEventArgs> StreamHasCaptionsChanged;
		public event EventHandler<StreamEventArgs> StreamHasAudioChanged;
		public event EventHandler<StreamEventArgs> StreamHasVideoChanged;
		public event EventHandler<StreamEventArgs> StreamDimensionsChanged;
		public event EventHandler ReconnectionStart;
		public event EventHandler ReconnectionSuccess;
		public event EventHandler<ArchiveStartedEventArgs> ArchiveStarted;
		public event EventHandler<ArchiveStoppedEventArgs> ArchiveStopped;
		public event EventHandler<MuteForcedEventArgs> MuteForced;

		/// <summary>
		/// All native calls go through this interface. It defaults to NativeMethods, and its setter
		/// is private, so only this class can replace it.
		/// </summary>
		private ISessionNative otkit { get; set; } = new NativeMethods ();

		/// <summary>
		/// Publishers and subscribers are added here only after a successful native publish or
		/// subscribe, and removed after a successful unpublish or unsubscribe. Being sets, they
		/// hold each object at most once.
		/// </summary>
		private HashSet<Publisher> publisherSet = new HashSet<Publisher> ();
		private HashSet<Subscriber> subscriberSet = new HashSet<Subscriber> ();

		/// <summary>
		/// The false flag makes this attribute a compiler warning, not an error. Builder.Build
		/// still reaches the session through this constructor.
		/// </summary>
		[Obsolete ("This constructor will be deprecated. Please use Session.Builder instead", false)]
		public Session (Context context, string apiKey, string sessionId, bool connectionEventsSuppressed = false, Uri apiUrl = null, bool ipWhitelist = false, Uri proxyUrl = null, IceConfig iceConfig = null)
		{
			// The context, API key and session id are required; each null check throws
			// ArgumentNullException with an empty message.
			ArgumentChecker.CheckArgument<ArgumentNullException> (context != null, "");
			ArgumentChecker.CheckArgument<ArgumentNullException> (apiKey != null, "");
			ArgumentChecker.CheckArgument<ArgumentNullException> (sessionId != null, "");
			Logger.Info ("Session", "Session",
				"Creating session with: Api Key [{0}], session Id [{1}], ip whitelist [{2}], Api url [{3}], Proxy Url [{4}], Ice config [{5}]",
				apiKey, sessionId, ipWhitelist, apiUrl, proxyUrl, iceConfig);
			this.context = context;
			// A non-null apiUrl is written into the shared context, not kept per session. Any
			// later Connect by any session using this context connects to that address.
			if (apiUrl != null) {
				this.context.AnvilAddress = apiUrl;
			}

			// Each slot points at a static method the native layer can call. The instance is not
			// captured; the handlers recover it from userData.
			sessionCallbacks.on_connected = SessionStaticCallbacks.SessionOnConnected;
			sessionCallbacks.on_disconnected = SessionStaticCallbacks.SessionOnDisconnected;
			sessionCallbacks.on_connection_created = SessionStaticCallbacks.SessionOnConnectionCreated;
			sessionCallbacks.on_connection_dropped = SessionStaticCallbacks.SessionOnConnectionDropped;
			sessionCallbacks.on_error = SessionStaticCallbacks.SessionOnError;
			sessionCallbacks.on_signal_received = SessionStaticCallbacks.SessionOnSignalReceived;
			sessionCallbacks.on_stream_received = SessionStaticCallbacks.SessionOnStreamReceived;
			sessionCallbacks.on_stream_dropped = SessionStaticCallbacks.SessionOnStreamDropped;
			sessionCallbacks.on_stream_has_audio_changed = SessionStaticCallbacks.SessionOnStreamAudioHasChanged;
			sessionCallbacks.on_stream_has_video_changed = SessionStaticCallbacks.SessionOnStreamVideoHasChanged;
			sessionCallbacks.on_stream_has_captions_changed = SessionStaticCallbacks.SessionOnStreamCaptionsHasChanged;
			sessionCallbacks.on_stream_video_dimensions_changed = SessionStaticCallbacks.SessionOnStreamVideoDimensionsChanged;
			sessionCallbacks.on_reconnection_started = SessionStaticCallbacks.SessionOnReconnectionStart;
			sessionCallbacks.on_reconnected = SessionStaticCallbacks.SessionOnReconnectionSuccess;
			sessionCallbacks.on_archive_started = SessionStaticCallbacks.SessionOnArchiveStarted;
			sessionCallbacks.on_archive_stopped = SessionStaticCallbacks.SessionOnArchiveStopped;
			sessionCallbacks.on_mute_forced = SessionStaticCallbacks.SessionOnMuteForced;
			// Pointer to this instance, passed back as userData on every callback. Dispose frees
			// it after the native session is deleted.
			sessionCallbacks.userData = IntPtrHelper.ToIntPtr (this);

			// The settings object lives only during construction. It is deleted on the invalid-ICE
			// path before throwing and right after the session is created.
			IntPtr settings = otkit.otc_session_settings_new ();
			otkit.otc_session_settings_set_connection_events_suppressed (settings, connectionEventsSuppressed);
			otkit.otc_session_settings_set_ip_whitelist (settings, ipWhitelist);
			if (proxyUrl != null) {
				otkit.otc_session_settings_set_proxy_url (settings, proxyUrl.OriginalString);
			}
			// The ICE servers are flattened into three parallel arrays, so index i in urls, users
			// and credentials all come from the same server. For example, two servers give three
			// arrays of length 2, and a count of 2 is passed alongside.
			if (iceConfig != null) {
				var tmpIceConfig = new {
					urls = new List<string> (),
					users = new List<string> (),
					credentials = new List<string> ()
				};
				iceConfig.CustomIceServers.ForEach (server => {
					tmpIceConfig.urls.Add (server.Url);
					tmpIceConfig.users.Add (server.User);
					tmpIceConfig.credentials.Add (server.Credential);
				});
				// The two enums are reduced to flags: TransportPolicy Relayed gives 1, anything
				// else 0; IncludeServers Custom gives 1, anything else 0. A nonzero return means
				// the native layer rejected the configuration.
				if (otkit.otc_session_settings_set_custom_ice_config_no_struct (settings,
					    iceConfig.CustomIceServers.Count,
					    tmpIceConfig.urls.ToArray (),
					    tmpIceConfig.users.ToArray (),
					    tmpIceConfig.credentials.ToArray (),
					    iceConfig.TransportPolicy == ICETransport.Relayed ? 1 : 0,
					    iceConfig.IncludeServers == ICEIncludeServers.Custom ? 1 : 0) != 0) {
					otkit.otc_session_settings_delete (settings);
					throw new SytaLiaException ("Invalid ICE Settings");
				}
			}
			// The callback table is passed by ref. The settings are deleted right after, whether
			// or not the returned handle is IntPtr.Zero.
			sessionPtr = otkit.otc_session_new_with_settings (apiKey, sessionId, ref sessionCallbacks, settings);
			otkit.otc_session_settings_delete (settings);
		}

		/// <summary>
		/// The disposing flag is only logged; both paths run the same steps. disposedValue is set
		/// before the try, so an attempt that throws is not retried. Exceptions are logged, not
		/// rethrown, so neither Dispose() nor the finalizer throws from here.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			if (!disposedValue) {
				Logger.Info ("Session", "Dispose", "Disposing [{0}]", disposing);
				disposedValue = true;
				try {
					// The native session is deleted first, so no callback can reach a freed handle.
					if (sessionPtr != IntPtr.Zero) {
						otkit.otc_session_delete (sessionPtr);
						sessionPtr = IntPtr.Zero;
					}
					// Freed only when set. The field is not reset afterwards; disposedValue is
					// what stops a second free.
					if (sessionCallbacks.userData != IntPtr.Zero) {
						IntPtrHelper.Free (sessionCallbacks.userData);
					}
				} catch (Exception e) {
					Logger.Info ("Session", "Dispose", "Error: {0}", e.ToString ());
				}
			}
		}

		/// <summary>
		/// Runs only when Dispose() was never called, because Dispose() suppresses finalization.
		/// </summary>
		~Session ()
		{
			Dispose (false);
		}

		/// <summary>
		/// Releases the native session.
		/// </summary>
		public void Dispose ()
		{
			Dispose (true);
			// The native resources are already released, so the finalizer has nothing left to do.
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// The connection of this client, or null when there is none.
		/// </summary>
		public Connection Connection {
			// Queries the native layer on every read and wraps a non-zero handle in a new
			// Connection each time. Two reads therefore return different objects. The false flag
			// differs from the true used for connections in callbacks.
			get {
				IntPtr connectionPtr = otkit.otc_session_get_connection (sessionPtr);
				if (connectionPtr != IntPtr.Zero) {
					return new Connection (connectionPtr, false);
				}
				return null;
			}
		}

		/// <summary>
		/// The capabilities of this client in the session.
		/// </summary>
		public Capabilities Capabilities {
			get {
				// Each native field is an integer flag; any nonzero value maps to true.
				otc_session_capabilities capabilities = otkit.otc_session_get_capabilities (sessionPtr);
				return new Capabilities () {
					CanPublish = capabilities.publish != 0,
					CanForceMute = capabilities.force_mute != 0
				};
			}
		}

		public void Connect (string token)
		{
			if (token == null) {
				throw new ArgumentNullException ("token");
			}
			Logger.Info ("Session", "Connect", "Connecting");
			int result = otkit.otc_session_connect (sessionPtr,
				context.AnvilAddress.Host,
				"",
				context.AnvilAddress.Port,
				context.AnvilAddress.Scheme == "https",
				token);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
		}

		public void Disconnect ()
		{
			Logger.Info ("Session", "Disconnect", "Disconnecting");
			int result = otkit.otc_session_disconnect (sessionPtr);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
		}

		/// <summary>
		/// retryAfterReconnect maps to int.MaxValue when true and to 0 when false. A null
		/// connection passes IntPtr.Zero as the target handle. A nonzero native result throws with
		/// that code.
		/// </summary>
		public void SendSignal (string type, string data, Connection connection = null, bool retryAfterReconnect = true)
		{
			Logger.Debug ("Session", "SendSignal", "Sending signal of type [{0}] with data [{1}]", type, data);
			otc_signal_options options = new otc_signal_options ();
			options.retry_after_reconnect = retryAfterReconnect ? int.MaxValue : 0;
			int result = otkit.otc_session_send_signal_to_connection_with_options (sessionPtr, type, data,
				connection != null ? connection.connectionPtr : IntPtr.Zero,
				options);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
		}

		/// <summary>
		/// The native call comes first and throws on failure, so a failed subscribe leaves
		/// subscriberSet unchanged.
		/// </summary>
		public void Subscribe (Subscriber subscriber)
		{
			Logger.Info ("Session", "Subscribe", "Subscribing to stream");
			int result = otkit.otc_session_subscribe (sessionPtr, subscriber.subscriberPtr);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
			if (!subscriberSet.Contains (subscriber)) {
				subscriberSet.Add (subscriber);
			}
		}

		/// <summary>
		/// Removal from subscriberSet happens only after the native unsubscribe returns 0.
		/// </summary>
		public void Unsubscribe (Subscriber subscriber)
		{
			Logger.Info ("Session", "Unsubscribe", "Unsubscribing from stream");
			int result = otkit.otc_session_unsubscribe (sessionPtr, subscriber.subscriberPtr);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
			if (subscriberSet.Contains (subscriber)) {
				subscriberSet.Remove (subscriber);
			}
		}

		/// <summary>
		/// Same order as Subscribe: null check, native publish, then the set is updated only on
		/// success.
		/// </summary>
		public void Publish (Publisher publisher)
		{
			ArgumentChecker.CheckArgument<ArgumentNullException> (publisher != null, "");
			Logger.Info ("Session", "Publish", "Publishing");
			int result = otkit.otc_session_publish (sessionPtr, publisher.publisherPtr);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
			if (!publisherSet.Contains (publisher)) {
				publisherSet.Add (publisher);
			}
		}

		/// <summary>
		/// A failed native unpublish throws before the publisher is removed, so it stays in
		/// publisherSet.
		/// </summary>
		public void Unpublish (Publisher publisher)
		{
			ArgumentChecker.CheckArgument<ArgumentNullException> (publisher != null, "");
			Logger.Info ("Session", "Unpublish", "Unpublishing");
			int result = otkit.otc_session_unpublish (sessionPtr, publisher.publisherPtr);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
			if (publisherSet.Contains (publisher)) {
				publisherSet.Remove (publisher);
			}
		}

		/// <summary>
		/// A null argument becomes an empty array, so the native call gets a count of 0. Otherwise
		/// each stream contributes its Id; for example, two excluded streams give an array of two
		/// ids and a count of 2.
		/// </summary>
		public void ForceMuteAll (IEnumerable<Stream> excludedStreams = null)
		{
			Logger.Info ("Session", "ForceMuteAll", "Forcing mute all");
			string[] excludedStreamIds = excludedStreams == null
				? new string[0]
				: excludedStreams.Select (excludedStream => excludedStream.Id).ToArray ();
			int result = otkit.otc_session_force_mute_all (sessionPtr, excludedStreamIds, excludedStreamIds.Length);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
		}

		public void DisableForceMute ()
		{
			Logger.Info ("Session", "DisableForceMute", "Disabling force mute");
			int result = otkit.otc_session_disable_force_mute (sessionPtr);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
		}

		/// <summary>
		/// The stream is identified to the native layer by its Id string only.
		/// </summary>
		public void ForceMuteStream (Stream stream)
		{
			ArgumentChecker.CheckArgument<ArgumentNullException> (stream != null, "");
			Logger.Info ("Session", "ForceMuteStream", "Forcing mute stream");
			int result = otkit.otc_session_force_mute_stream (sessionPtr, stream.Id);
			if (result != 0) {
				throw new SytaLiaException (result);
			}
		}

		/// <summary>
		/// The event arguments of the events that are triggered by the session with connection data.
		/// </summary>
		public class ConnectionEventArgs : System.EventArgs
		{
			/// <summary>
			/// The connection of the event triggered by the session.
			/// </summary>
			public Connection Connection { get; internal set; }
		}

		/// <summary>
		/// The event arguments of the events that are triggered by the session when an error occours.
		/// </summary>
		public class ErrorEventArgs : System.EventArgs
		{
			/// <summary>
			///  The Error code of the error.
			/// </summary>
			public ErrorCode ErrorCode { get; internal set; }

			/// <summary>
			/// The description of the error.
			/// </summary>
			public string ErrorDescription { get; internal set; }
		}

		/// <summary>
		/// The event arguments of the events that are triggered by the session when a signal is received.
		/// </summary>
		public class SignalEventArgs : System.EventArgs
		{
			/// <summary>
			/// Decoded from the native pointer with a 128-byte limit. It is null when the pointer
			/// is null or no terminator appears within the limit.
			/// </summary>
			public string Type { get; internal set; }

			/// <summary>
			/// Decoded the same way as Type, with an 8196-byte limit.
			/// </summary>
			public string Data { get; internal set; }

			/// <summary>
			/// The connection of the client that sends the signal.
			/// </summary>
			public Connection Connection { get; internal set; }
		}

		/// <summary>
		/// The event arguments of the events that are triggered by the session with stream data.
		/// </summary>
		public class StreamEventArgs : System.EventArgs
		{
			/// <summary>
			/// The stream of the event triggered by the session.
			/// </summary>
			public Stream Stream { get; internal set; }

		}

		/// <summary>
		/// The event arguments of the events that are triggered by the session when the archive of the session starts.
		/// </summary>
		public class ArchiveStartedEventArgs : System.EventArgs
		{
			/// <summary>
			/// The id of the archive.
			/// </summary>
			public string ArchiveId { get; internal set; }

			/// <summary>
			/// The name of the archive.
			/// </summary>
			public string ArchiveName { get; internal set; }
		}

		/// <summary>
		/// The event arguments of the events that are triggered by the session when the archive of the session stops.
		/// </summary>
		public class ArchiveStoppedEventArgs : System.EventArgs
		{
			/// <summary>
			/// The id of the archive.
			/// </summary>
			public string ArchiveId { get; internal set; }
		}

		/// <summary>
		/// The event arguments of the events that are triggered by the session when the force mute is forced or disabled.
		/// </summary>
		public class MuteForcedEventArgs : System.EventArgs
		{
			/// <summary>
			/// Unlike the other argument classes, this setter is public.
			/// </summary>
			public bool IsActive { get; set; }
		}

		/// <summary>
		/// Every handler starts by turning userData back into the Session through
		/// IntPtrHelper.FromIntPtr. If that yields null, the handler does nothing. session_cb is
		/// never read.
		/// </summary>
		internal static class SessionStaticCallbacks
		{
			internal static void SessionOnConnected (IntPtr session_cb, IntPtr userData)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null) {
					Logger.Info ("Session", "SessionOnConnected", "Connected");
					session.context.Dispatcher.DispatchEvent (session,
						session.Connected);
				}
			}

			internal static void SessionOnDisconnected (IntPtr session_cb, IntPtr userData)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null) {
					Logger.Info ("Session", "SessionOnDisconnected", "Disconnected");
					session.context.Dispatcher.DispatchEvent (session,
						session.Disconnected);
				}
			}

			/// <summary>
			/// The native connection is wrapped with the flag set to true, unlike the false used by
			/// the Session.Connection getter.
			/// </summary>
			internal static void SessionOnConnectionCreated (IntPtr session_cb, IntPtr userData, IntPtr connection)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.ConnectionCreated != null) {
					Logger.Info ("Session", "SessionOnConnectionCreated", "Connection created");
					ConnectionEventArgs args = new ConnectionEventArgs () {
						Connection = new Connection (connection, true),
					};
					session.context.Dispatcher.DispatchEvent<ConnectionEventArgs> (session,
						session.ConnectionCreated, args);
				}
			}

			internal static void SessionOnConnectionDropped (IntPtr session_cb, IntPtr userData, IntPtr connection)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.ConnectionDropped != null) {
					Logger.Info ("Session", "SessionOnConnectionDropped", "Connection dropped");
					ConnectionEventArgs args = new ConnectionEventArgs () {
						Connection = new Connection (connection, true),
					};
					session.context.Dispatcher.DispatchEvent<ConnectionEventArgs> (session,
						session.ConnectionDropped, args);
				}
			}

			/// <summary>
			/// error_string is only logged. ErrorDescription is looked up from the numeric code via
			/// GetDescriptionFromError, so it never carries the native text.
			/// </summary>
			internal static void SessionOnError (IntPtr session_cb, IntPtr userData, string error_string, int error_code)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.Error != null) {
					Logger.Error ("Session", "SessionOnError", "Error [{0}]: {1}", error_code, error_string);
					ErrorEventArgs args = new ErrorEventArgs () {
						ErrorCode = (ErrorCode)error_code,
					};
					args.ErrorDescription = SytaLiaException.GetDescriptionFromError (args.ErrorCode);
					session.context.Dispatcher.DispatchEvent<ErrorEventArgs> (session,
						session.Error, args);
				}
			}

			/// <summary>
			/// Type and data arrive as raw pointers and are decoded by the local function below,
			/// not by the marshaller.
			/// </summary>
			internal static unsafe void SessionOnSignalReceived (IntPtr session_cb, IntPtr userData, IntPtr type, IntPtr data, IntPtr connection)
			{
				string ParseUnmanagedString (IntPtr unmanagedString, int maxLength)
				{
					if (unmanagedString == IntPtr.Zero) {
						return null;
					}
					// Scans at most maxLength bytes for a zero terminator, copies the bytes before
					// it and decodes them as UTF-8. For example, the bytes 68 69 00 give a length
					// of 2 and return "hi". A zero at index 0 returns an empty string. No zero
					// within maxLength returns null, so an over-long string is dropped, not
					// truncated.
					byte* bytes = (byte*)unmanagedString;
					for (int length = 0; length < maxLength; length++) {
						if (bytes [length] == 0) {
							byte[] buffer = new byte[length];
							System.Runtime.InteropServices.Marshal.Copy (unmanagedString, buffer, 0, length);
							return System.Text.Encoding.UTF8.GetString (buffer);
						}
					}
					return null;
				}

				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.Signal != null) {
					Logger.Debug ("Session", "SessionOnSignalReceived", "Signal received");
					SignalEventArgs args = new SignalEventArgs () {
						Type = ParseUnmanagedString (type, 128),
						Data = ParseUnmanagedString (data, 8196),
					};
					// The sender connection is optional; when the pointer is zero, args.Connection
					// stays null.
					if (connection != IntPtr.Zero) {
						args.Connection = new Connection (connection, true);
					}
					session.context.Dispatcher.DispatchEvent<SignalEventArgs> (session,
						session.Signal, args);
				}
			}

			/// <summary>
			/// Each stream event builds a fresh Stream wrapper from the native handle. The same
			/// native stream seen in two events gives two different objects.
			/// </summary>
			internal static void SessionOnStreamReceived (IntPtr session_cb, IntPtr userData, IntPtr stream_cb)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.StreamReceived != null) {
					Logger.Info ("Session", "SessionOnStreamReceived", "Stream received");
					StreamEventArgs args = new StreamEventArgs () {
						Stream = new Stream (stream_cb),
					};
					session.context.Dispatcher.DispatchEvent<StreamEventArgs> (session,
						session.StreamReceived, args);
				}
			}

			public static void SessionOnStreamDropped (IntPtr session_cb, IntPtr userData, IntPtr stream_cb)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.StreamDropped != null) {
					Logger.Info ("Session", "SessionOnStreamDropped", "Stream dropped");
					StreamEventArgs args = new StreamEventArgs () {
						Stream = new Stream (stream_cb),
					};
					session.context.Dispatcher.DispatchEvent<StreamEventArgs> (session,
						session.StreamDropped, args);
				}
			}

			/// <summary>
			/// The new has_captions value is only logged; the args carry just the Stream.
			/// </summary>
			internal static void SessionOnStreamCaptionsHasChanged (IntPtr session_cb, IntPtr userData, IntPtr stream, bool has_captions)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.StreamHasCaptionsChanged != null) {
					Logger.Info ("Session", "SessionOnStreamCaptionsHasChanged", "Has captions changed. New value [{0}]", has_captions);
					StreamEventArgs args = new StreamEventArgs () {
						Stream = new Stream (stream),
					};
					session.context.Dispatcher.DispatchEvent<StreamEventArgs> (session,
						session.StreamHasCaptionsChanged, args);
				}
			}

			/// <summary>
			/// has_audio is logged but not put into the args.
			/// </summary>
			internal static void SessionOnStreamAudioHasChanged (IntPtr session_cb, IntPtr userData, IntPtr stream, bool has_audio)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.StreamHasAudioChanged != null) {
					Logger.Info ("Session", "SessionOnStreamAudioHasChanged", "Has audio changed. New value [{0}]", has_audio);
					StreamEventArgs args = new StreamEventArgs () {
						Stream = new Stream (stream),
					};
					session.context.Dispatcher.DispatchEvent<StreamEventArgs> (session,
						session.StreamHasAudioChanged, args);
				}
			}

			/// <summary>
			/// has_video is logged but not put into the args.
			/// </summary>
			internal static void SessionOnStreamVideoHasChanged (IntPtr session_cb, IntPtr userData, IntPtr stream, bool has_video)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.StreamHasVideoChanged != null) {
					Logger.Info ("Session", "SessionOnStreamVideoHasChanged", "Has video changed. New value [{0}]", has_video);
					StreamEventArgs args = new StreamEventArgs () {
						Stream = new Stream (stream),
					};
					session.context.Dispatcher.DispatchEvent<StreamEventArgs> (session,
						session.StreamHasVideoChanged, args);
				}
			}

			/// <summary>
			/// The width and height are logged but not put into the args; StreamEventArgs carries
			/// only the Stream.
			/// </summary>
			internal static void SessionOnStreamVideoDimensionsChanged (IntPtr session_cb, IntPtr userData, IntPtr stream, int width, int height)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.StreamDimensionsChanged != null) {
					Logger.Info ("Session", "SessionOnStreamVideoDimensionsChanged",
						"Video dimensions changed. New values -> width [{0}], height [{1}]",
						width,
						height);
					StreamEventArgs args = new StreamEventArgs () {
						Stream = new Stream (stream),
					};
					session.context.Dispatcher.DispatchEvent<StreamEventArgs> (session,
						session.StreamDimensionsChanged, args);
				}
			}

			/// <summary>
			/// No arguments are built; only the plain event is dispatched.
			/// </summary>
			internal static void SessionOnReconnectionStart (IntPtr session_cb, IntPtr userData)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null) {
					Logger.Info ("Session", "SessionOnReconnectionStart", "Started reconnection");
					session.context.Dispatcher.DispatchEvent (session,
						session.ReconnectionStart);
				}
			}

			internal static void SessionOnReconnectionSuccess (IntPtr session_cb, IntPtr userData)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null) {
					Logger.Info ("Session", "SessionOnReconnectionSuccess", "Reconnection success");
					session.context.Dispatcher.DispatchEvent (session,
						session.ReconnectionSuccess);
				}
			}

			/// <summary>
			/// The archive id and name arrive already marshalled as managed strings and are copied
			/// into the args.
			/// </summary>
			internal static void SessionOnArchiveStarted (IntPtr session_cb, IntPtr userData, string archive_id, string archive_name)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.ArchiveStarted != null) {
					Logger.Info ("Session", "SessionOnArchiveStarted", "Archive started with id [{0}] and name [{1}]",
						archive_id, archive_name);
					ArchiveStartedEventArgs args = new ArchiveStartedEventArgs () {
						ArchiveId = archive_id,
						ArchiveName = archive_name,
					};
					session.context.Dispatcher.DispatchEvent<ArchiveStartedEventArgs> (session,
						session.ArchiveStarted, args);
				}
			}

			/// <summary>
			/// Only the archive id is passed on.
			/// </summary>
			internal static void SessionOnArchiveStopped (IntPtr session_cb, IntPtr userData, string archive_id)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null && session.ArchiveStopped != null) {
					Logger.Info ("Session", "SessionOnArchiveStopped", "Archive stopped with id [{0}]", archive_id);
					ArchiveStoppedEventArgs args = new ArchiveStoppedEventArgs () {
						ArchiveId = archive_id,
					};
					session.context.Dispatcher.DispatchEvent<ArchiveStoppedEventArgs> (session,
						session.ArchiveStopped, args);
				}
			}

			/// <summary>
			/// The native info struct is reduced to its active flag, copied into IsActive.
			/// </summary>
			internal static void SessionOnMuteForced (IntPtr session_cb, IntPtr userData, otc_on_mute_forced_info muteInfo)
			{
				Session session = IntPtrHelper.FromIntPtr<Session> (userData);
				if (session != null) {
					Logger.Info ("Session", "SessionOnMuteForced", "Mute forced state changed to [{0}]", muteInfo.active);
					MuteForcedEventArgs args = new MuteForcedEventArgs () {
						IsActive = muteInfo.active,
					};
					session.context.Dispatcher.DispatchEvent<MuteForcedEventArgs> (session,
						session.MuteForced, args);
				}
			}
		}

		/// <summary>
		/// The object that builds a session. It assists in the creation of a session, handling default values
		/// </summary>
		public class Builder
		{
			/// <summary>
			/// Do not dispatch or listen to connection events.
			/// </summary>
			/// <value><c>true</c> if connection events suppressed; otherwise, <c>false</c>.</value>
			public bool ConnectionEventsSuppressed{ get; set; }

			/// <summary>
			/// Set this to true to only allow connections from IP addresses that you
			/// have set up on the dashboard.
			/// The default is false, allowing all incoming connections, anywhere.
			/// </summary>
			/// <value><c>true</c> if ip whitelist; otherwise, <c>false</c>.</value>
			public bool IpWhitelist{ get; set; }

			/// <summary>
			/// Gets or sets the proxy URL for the session.
			/// </summary>
			/// <value>The proxy URL.</value>
			public Uri ProxyUrl{ get; set; }

			/// <summary>
			/// Gets or sets the ice configuration.
			/// </summary>
			/// <value>The ice configuration.</value>
			public IceConfig IceConfig{ get; set; }

			/// <summary>
			/// Gets or sets the context.
			/// </summary>
			/// <value>The context.</value>
			public Context Context{ get; set; }

			/// <summary>
			/// Internal, so only code in this assembly can set it. Build passes it as apiUrl, where
			/// a non-null value overwrites the context's AnvilAddress.
			/// </summary>
			internal Uri ApiUri { get; set; }

			/// <summary>
			/// Gets or sets the API key.
			/// </summary>
			/// <value>The API key.</value>
			public string ApiKey{ get; set; }

			/// <summary>
			/// Gets or sets the session identifier.
			/// </summary>
			/// <value>The session identifier.</value>
			public string SessionId{ get; set; }

			/// <summary>
			/// Initializes a new instance of the <see cref="Session+Builder"/> class.
			/// </summary>
			/// <param name="context">The context of the application. </param>
			/// <param name="apiKey">Api key.</param>
			/// <param name="sessionId">Session identifier.</param>
			public Builder(Context context, string apiKey, string sessionId)
			{
				// No checks happen here. Null values reach the constructor's checks only when
				// Build is called.
				this.Context = context;
				this.ApiKey = apiKey;
				this.SessionId = sessionId;
			}

			/// <summary>
			/// Creates a session using the values decided in the builder. 
			/// </summary>
			/// <returns>A session that can be conected.</returns>
			public Session Build ()
			{
				// Each call creates a new Session from the current property values. Unset
				// properties pass false or null, which the constructor treats as "not configured".
				return new Session (this.Context, this.ApiKey, this.SessionId,
					this.ConnectionEventsSuppressed,
					this.ApiUri,
					this.IpWhitelist,
					this.ProxyUrl,
					this.IceConfig);
			}
		}
	}
}
