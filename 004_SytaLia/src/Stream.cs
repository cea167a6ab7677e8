using System;
using System.Runtime.InteropServices;

namespace SytaLia {
    /// <summary>
    /// The <c>Stream</c> class represents a stream in an SytaLia session. The Stream is
    /// obtained when the Session notifies <c>StreamReceived</c>. 
    /// </summary>
    public class Stream : IDisposable {
        internal class NativeMethods : IStreamNative {

            /// <summary>
            /// EntryPoint binds this managed name to the native export otc_stream_get_id, while the
            /// interface keeps the longer name.
            /// </summary>
            [DllImport("sytalia", EntryPoint = "otc_stream_get_id", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_stream_get_stream_id(IntPtr stream);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_stream_get_name(IntPtr stream);
            /// <summary>
            /// With no MarshalAs attribute, a bool return is marshaled as a 4-byte Win32 BOOL, so
            /// any nonzero value reads as true.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern bool otc_stream_has_video(IntPtr stream);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern bool otc_stream_has_audio(IntPtr stream);
	    [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern bool otc_stream_has_captions(IntPtr stream);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_stream_copy(IntPtr stream);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_stream_delete(IntPtr stream);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_stream_get_video_width(IntPtr stream);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_stream_get_video_height(IntPtr stream);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern long otc_stream_get_creation_time(IntPtr stream);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_stream_get_video_type(IntPtr stream);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_stream_get_connection(IntPtr stream);

            IntPtr IStreamNative.otc_stream_copy(IntPtr stream) {
                return otc_stream_copy(stream);
            }
            int IStreamNative.otc_stream_delete(IntPtr stream) {
                return otc_stream_delete(stream);
            }
            string IStreamNative.otc_stream_get_name(IntPtr stream) {
                // PtrToStringAnsi makes a managed copy and returns null when the native side gives
                // a zero pointer.
                return Marshal.PtrToStringAnsi(otc_stream_get_name(stream));
            }
            string IStreamNative.otc_stream_get_stream_id(IntPtr stream) {
                return Marshal.PtrToStringAnsi(otc_stream_get_stream_id(stream));
            }
            bool IStreamNative.otc_stream_has_captions(IntPtr stream) {
                return otc_stream_has_captions(stream);
            }
            bool IStreamNative.otc_stream_has_audio(IntPtr stream) {
                return otc_stream_has_audio(stream);
            }
            bool IStreamNative.otc_stream_has_video(IntPtr stream) {
                return otc_stream_has_video(stream);
            }
            int IStreamNative.otc_stream_get_video_width(IntPtr stream) {
                return otc_stream_get_video_width(stream);
            }
            int IStreamNative.otc_stream_get_video_height(IntPtr stream) {
                return otc_stream_get_video_height(stream);
            }
            long IStreamNative.otc_stream_get_creation_time(IntPtr stream) {
                return otc_stream_get_creation_time(stream);
            }
            int IStreamNative.otc_stream_get_video_type(IntPtr stream) {
                return otc_stream_get_video_type(stream);
            }
            IntPtr IStreamNative.otc_stream_get_connection(IntPtr stream) {
                return otc_stream_get_connection(stream);
            }

        }
        /// <summary>
        /// All native calls go through this property, so replacing it redirects every one of them.
        /// </summary>
        IStreamNative otkit { get; set; } = new NativeMethods();
        internal IntPtr streamPtr;


        /// <summary>
        /// This object always works on its own native copy, which Dispose deletes. The caller's
        /// pointer stays the caller's to manage.
        /// </summary>
        internal Stream(IntPtr stream) {
            if(stream == IntPtr.Zero) {
                throw new ArgumentNullException("stream");
            }

            //need to copy because otherwise the pointer will be the same as the one that is passed to the event
            //and therefore is going to be deleted by the event
            streamPtr = otkit.otc_stream_copy(stream);
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing) {
            if(!disposedValue) {
                Logger.Info("Stream", "Dispose", "Disposing [{0}]", disposing);
                // The flag is set before the native delete so the copy is deleted at most once,
                // even if the delete throws or the finalizer runs later.
                disposedValue = true;
                try {
                    if(streamPtr != IntPtr.Zero) {
                        otkit.otc_stream_delete(streamPtr);
                        streamPtr = IntPtr.Zero;
                    }
                } catch(Exception e) {
                    // Errors are swallowed and logged because this also runs on the finalizer
                    // thread, where an escaping exception would end the process.
                    Logger.Info("Stream", "Dispose", "Error: {0}", e.ToString());
                }
            }
        }

        /// <summary>
        /// This is the fallback when Dispose was never called, and it still deletes the native
        /// copy, from the finalizer thread.
        /// </summary>
        ~Stream() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Dispose(true) has already released the native copy, so the finalizer is suppressed
            // to avoid a second pass.
            GC.SuppressFinalize(this);
        }

        #endregion
        /// <summary>
        ///  The unique identifier for the stream.
        /// </summary>
        public string Id {
            get {
                return otkit.otc_stream_get_stream_id(streamPtr);
            }
        }

        /// <summary>
        ///  The client-generated name of the stream
        /// </summary>
        public string Name {
            get {
                return otkit.otc_stream_get_name(streamPtr);
            }
        }

        /// <summary>
        ///  Whether the video attached to the stream has captions.
        ///  The proper reaction is so then enable their own caption
        ///  rendering subsystem if there is one
        /// </summary>
        public bool HasCaptions {
            get {
                return otkit.otc_stream_has_captions(streamPtr);
            }
        }

        /// <summary>
        ///  Whether the stream has audio.
        /// </summary>
        public bool HasAudio {
            get {
                return otkit.otc_stream_has_audio(streamPtr);
            }
        }


        /// <summary>
        ///  Whether the stream has video.
        /// </summary>
        public bool HasVideo {
            get {
                return otkit.otc_stream_has_video(streamPtr);
            }
        }


        /// <summary>
        ///  The width in pixels of the video stream.
        /// </summary>
        public int Width {
            get {
                // Like the other getters, this is queried from native on each access rather than
                // cached at construction.
                return otkit.otc_stream_get_video_width(streamPtr);
            }
        }

        /// <summary>
        ///  The height in pixels of the video stream.
        /// </summary>
        public int Height {
            get {
                return otkit.otc_stream_get_video_height(streamPtr);
            }
        }

        /// <summary>
        ///  The time the stream was created.
        /// </summary>
        public DateTime CreationTime {
            get {
                DateTime utcDateTimeRef = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // The value is seconds since the Unix epoch in UTC. For example, 60 yields one
                // minute past midnight on the epoch day.
                return utcDateTimeRef.AddSeconds(otkit.otc_stream_get_creation_time(streamPtr));
            }
        }

        /// <summary>
        ///  The type of source of the stream's video.
        /// </summary>
        public VideoSourceType VideoSourceType {
            get {
                // The raw int is cast without a range check, so a value outside the enum's members
                // yields an undefined VideoSourceType instead of an exception.
                return (VideoSourceType)otkit.otc_stream_get_video_type(streamPtr);
            }
        }

        /// <summary>
        /// The Connection corresponding to this stream.
        /// </summary>
        public Connection Connection {
            get {
                // Each read builds a new Connection on its own native copy, so every returned
                // object owns that copy and needs its own Dispose. Two reads give distinct objects
                // that still compare equal by Id. A zero handle from native makes the Connection
                // constructor throw ArgumentNullException.
                return new Connection(otkit.otc_stream_get_connection(streamPtr), copy: true);
            }
        }

        /// <summary>
        /// Compares this <c>Stream</c> instance to another object.  A
        /// <c>Stream</c> is considered equal to another object if and only if it
        /// is a <c>Stream</c> instance with the same ID.  If the object being
        /// compared to this instance is not a <c>Stream</c> instance with the
        /// same ID, then the method returns <c>false</c>.
        ///
        /// <para>
        /// Override this method.  See MSDN documentation in
        /// <a href="http://msdn.microsoft.com/en-us/library/system.object.equals.aspx">Object.Equals</a> and
        ///  <a href="http://msdn.microsoft.com/en-us/library/336aedhh.aspx">object.Equals (Object)</a> for more
        /// information.
        /// </para>
        /// </summary>
        /// <param name="obj">An <c>object</c> to compare with this <c>Stream</c> instance.</param>
        /// <returns>
        /// <c>true</c> if the specified object is a <c>Stream</c> instance with the same ID
        /// as this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(Object obj) {
            // An exact type match keeps Equals symmetric. Equality and the hash both come from the
            // native Id, which is read fresh each time.
            if(obj == null || this.GetType() != obj.GetType()) {
                return false;
            }

            //check ids
            return (((Stream)obj).Id == this.Id);
        }

        /// <summary>
        /// Returns a hash code based on this objects ID, so that this class may work
        /// in containers like <c>IDictionary</c> and <c>ISet</c>.
        /// </summary>
        /// <returns>A hash code.</returns>
        public override int GetHashCode() {
            //get ids
            return Id.GetHashCode();
        }
    }
}
