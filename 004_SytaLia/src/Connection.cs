using System;
using System.Runtime.InteropServices;

namespace SytaLia {
    /// <summary>
    /// The <c>Connection</c> class represents a client's connection to an SytaLia 
    /// session. A new connection object is created by the SDK for each client that
    /// connects to an SytaLia session.
    /// </summary>
    public class Connection : IDisposable {
        internal class NativeMethods : IConnectionNative {

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_connection_get_id(IntPtr connection);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern long otc_connection_get_creation_time(IntPtr connection);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_connection_get_data(IntPtr connection);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr otc_connection_copy(IntPtr connection);
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_connection_delete(IntPtr connection);

            string IConnectionNative.otc_connection_get_id(IntPtr connection) {
                // PtrToStringAnsi copies into a managed string and returns null for a zero
                // pointer. The native buffer is not freed here.
                return Marshal.PtrToStringAnsi(otc_connection_get_id(connection));
            }
            long IConnectionNative.otc_connection_get_creation_time(IntPtr connection) {
                return otc_connection_get_creation_time(connection);
            }
            string IConnectionNative.otc_connection_get_data(IntPtr connection) {
                return Marshal.PtrToStringAnsi(otc_connection_get_data(connection));
            }
            IntPtr IConnectionNative.otc_connection_copy(IntPtr connection) {
                return otc_connection_copy(connection);
            }
            int IConnectionNative.otc_connection_delete(IntPtr connection) {
                return otc_connection_delete(connection);
            }
        }
        internal IntPtr connectionPtr;

        IConnectionNative otkit { get; set; } = new NativeMethods();


        internal Connection(IntPtr connection, bool copy = true) {
            // A zero handle is rejected because every property hands connectionPtr straight to the
            // native library.
            if(connection == IntPtr.Zero) {
                throw new ArgumentNullException("connection");
            }

            // With copy true this object owns a fresh native copy and the caller keeps its own
            // pointer. With copy false the passed pointer itself is taken over. Either way Dispose
            // deletes connectionPtr, so a pointer passed with copy false must not be deleted
            // elsewhere.
            connectionPtr = copy ? otkit.otc_connection_copy(connection) : connection;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing) {
            if(!disposedValue) {
                Logger.Info("Connection", "Dispose", "Disposing [{0}]", disposing);
                // The flag is set before the native delete, so a delete that throws is never
                // retried by a later Dispose or by the finalizer.
                disposedValue = true;
                try {
                    if(connectionPtr != IntPtr.Zero) {
                        otkit.otc_connection_delete(connectionPtr);
                        connectionPtr = IntPtr.Zero;
                    }
                } catch(Exception e) {
                    // Errors are logged and swallowed because this path also runs on the finalizer
                    // thread, where an escaping exception would end the process.
                    Logger.Info("Connection", "Dispose", "Error: {0}", e.ToString());
                }
            }
        }

        ~Connection() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        ///  The connection ID, which identifies this <c>Connection</c> object
        ///  among all connections in this session.
        /// </summary>
        public string Id {
            get {
                // This is read from the native object on every access, not cached, and Equals and
                // GetHashCode both depend on it.
                return otkit.otc_connection_get_id(connectionPtr);
            }
        }

        /// <summary>
        ///  The data string assigned to this connection when creating the SytaLia token.
        /// </summary>
        public string Data {
            get {
                return otkit.otc_connection_get_data(connectionPtr);
            }
        }

        /// <summary>
        ///  The time at which the connection was created, in UTC.
        /// </summary>
        public DateTime CreationTime {
            get {
                var utcDateTimeRef = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // The native value is whole seconds since the Unix epoch in UTC. For example,
                // 86400 yields midnight one day after the epoch.
                return utcDateTimeRef.AddSeconds (otkit.otc_connection_get_creation_time(connectionPtr));
            }
        }

        /// <summary>
        /// Compares this <c>Connection</c> instance to another object.  A
        /// <c>Connection</c> is considered equal to another object if and only if it
        /// is a <c>Connection</c> instance with the same ID.  If the object being
        /// compared to this instance is not a <c>Connection</c> instance with the
        /// same ID, then the method returns <c>false</c>.
        ///
        /// <para>
        /// Override this method.  See MSDN documentation in
        /// <a href="http://msdn.microsoft.com/en-us/library/system.object.equals.aspx">Object.Equals</a> and
        ///  <a href="http://msdn.microsoft.com/en-us/library/336aedhh.aspx">object.Equals (Object)</a> for more
        /// information.
        /// </para>
        /// </summary>
        /// <param name="obj">An <c>object</c> to compare with this <c>Connection</c> instance.</param>
        /// <returns>
        /// <c>true</c> if the specified object is a <c>Connection</c> instance with the same ID
        /// as this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(Object obj) {
            // Comparing exact runtime types rather than using "is" keeps Equals symmetric if a
            // subclass appears.
            if(obj == null || this.GetType() != obj.GetType()) {
                return false;
            }

            //check ids
            return (((SytaLia.Connection)obj).Id == this.Id);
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
