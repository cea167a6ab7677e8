namespace SytaLia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Stream is a media stream that comprises audio, video, or other data that can be shared by clients in a session.
    /// </summary>
    public class Stream : IDisposable
    {
        internal IntPtr streamPtr;

        internal Stream(IntPtr stream)
        {
            if (stream == IntPtr.Zero)
            {
                throw new ArgumentNullException("stream");
            }

            // The native stream is copied, so this wrapper owns a separate handle that only
            // Dispose releases. The caller's pointer is not kept and can be freed independently.
            this.streamPtr = NativeMethods.otc_stream_copy(stream);
        }

        bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Releases underlying resources
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> we are disposing the object, <c>false</c> otherwise.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                Logger.Info("Stream", "Dispose", "Disposing [{0}]", disposing);
                // The flag is set before the native delete, so a delete that throws is not retried
                // by a later Dispose call or by the finalizer.
                this.disposedValue = true;

                // Errors from the native delete are logged and swallowed. Dispose therefore never
                // throws from here, including when it runs on the finalizer thread.
                try
                {
                    if (this.streamPtr != IntPtr.Zero)
                    {
                        NativeMethods.otc_stream_delete(this.streamPtr);
                        this.streamPtr = IntPtr.Zero;
                    }
                }
                catch (Exception e)
                {
                    Logger.Info("Stream", "Dispose", "Error: {0}", e.ToString());
                }
            }
        }

        ~Stream()
        {
            // The finalizer frees the native handle in the same way as an explicit Dispose, so a
            // wrapper that is never disposed still releases its copy.
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose the specified instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit dispose the handle is already released, so the finalizer is
            // skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the unique stream ID.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id {
            get {
                // PtrToStringAnsi copies the native string into a new managed string and returns
                // null for a zero pointer.
                return Marshal.PtrToStringAnsi (NativeMethods.otc_stream_get_stream_id (this.streamPtr));
            } 
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name {
            get {
                return Marshal.PtrToStringAnsi (NativeMethods.otc_stream_get_name (this.streamPtr));
            }  
        }

        /// <summary>
        /// Returns true if a message with captions is being received into this stream as a server-side generated signed
        /// and encrypted signal (and your client is subscribed to the stream).
        /// </summary>
        /// <value><c>true</c> if has captions; otherwise, <c>false</c>.</value>
        public bool HasCaptions {
            get {
                return NativeMethods.otc_stream_has_captions (this.streamPtr);
            }
        }

        /// <summary>
        /// Returns <c>true</c> if the stream has audio; <c>false</c> otherwise.
        /// </summary>
        /// <value><c>true</c> if has audio; otherwise, <c>false</c>.</value>
        public bool HasAudio {
            get {
                return NativeMethods.otc_stream_has_audio (this.streamPtr);
            }
        }

        /// <summary>
        /// Returns true if the stream has video; false otherwise.
        /// </summary>
        /// <value><c>true</c> if has video; otherwise, <c>false</c>.</value>
        public bool HasVideo {
            get {
                return NativeMethods.otc_stream_has_video (this.streamPtr);
            }
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>The width.</value>
        public int Width {
            get {
                return NativeMethods.otc_stream_get_video_width (this.streamPtr);
            }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        public int Height {
            get {
                return NativeMethods.otc_stream_get_video_height (this.streamPtr);
            }
        }

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        /// <value>The creation time.</value>
        public DateTime CreationTime {
            get {
                // The native creation time is seconds since the Unix epoch in UTC. For example,
                // 86400 becomes 1970-01-02 00:00:00 UTC, and the result has DateTimeKind.Utc.
                DateTime ret = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return ret.AddSeconds (NativeMethods.otc_stream_get_creation_time (this.streamPtr));
            }
        }

        /// <summary>
        /// Returns a VideoSourceType (Camera or Screen) if a video stream is being received.
        /// </summary>
        /// <value>The video source type.</value>
        public VideoSourceType VideoSourceType {
            get {
                // Casting to an enum does not validate the value, so an integer with no matching
                // VideoSourceType member is passed through as is.
                return (VideoSourceType)NativeMethods.otc_stream_get_video_type (this.streamPtr);
            }
        }

        /// <summary>
        /// Returns the connection associated with the stream.
        /// </summary>
        /// <value>The connection.</value>
        public Connection Connection
        {
            get
            {
                IntPtr connection = NativeMethods.otc_stream_get_connection(streamPtr);
                // Each read builds a new Connection object from the pointer the stream returns.
                return new Connection(connection, true);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="SytaLia.Stream"/>.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="SytaLia.Stream"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current
        /// <see cref="SytaLia.Stream"/>; otherwise, <c>false</c>.</returns>
        public override bool Equals (object obj)
        {
            // Comparing exact runtime types means an instance of a derived class never equals a
            // plain Stream, even with the same Id.
            if (obj == null || this.GetType () != obj.GetType ()) {
                return false;
            }
            // Identity is the stream Id, read from native code on every call. Two wrappers copied
            // from the same native stream therefore compare equal.
            return ((Stream)obj).Id == this.Id;
        }

        /// <summary>
        /// Returns the hash of the stream object
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode ()
        {
            // Hashing the Id keeps GetHashCode consistent with Equals.
            return this.Id.GetHashCode ();
        }

        private static class NativeMethods
        {
			/// <summary>
			/// EntryPoint maps this managed name to the native export otc_stream_get_id.
			/// </summary>
			[DllImport("sytalia", EntryPoint = "otc_stream_get_id", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern IntPtr otc_stream_get_stream_id(IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern IntPtr otc_stream_get_name(IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern bool otc_stream_has_video (IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern bool otc_stream_has_audio (IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern bool otc_stream_has_captions(IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern IntPtr otc_stream_copy(IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int otc_stream_delete(IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int otc_stream_get_video_width(IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int otc_stream_get_video_height(IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern long otc_stream_get_creation_time(IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int otc_stream_get_video_type(IntPtr stream);

			[DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
			internal static extern IntPtr otc_stream_get_connection (IntPtr stream);
        }
    }
}
