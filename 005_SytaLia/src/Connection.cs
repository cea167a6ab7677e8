/*
 * Wraps a native connection handle so managed code can read its ID, creation time and client data,
 * and can compare connections by ID. The constructor either takes its own native copy of the given
 * handle or adopts the handle as is. Either way this object owns the stored handle and releases it
 * once, through Dispose or the finalizer. Every property reads from the native handle on each
 * access, so nothing is cached on the managed side.
 */
#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace SytaLia
{
    ///<summary>
    /// Represents a client's connection to an SytaLia Session. Currently the Connection object provides
    /// the unique ID (which identifies the client agent's connection to the Session).
    ///</summary>
    public class Connection : IDisposable
    {
        /// <summary>
        /// Native handle owned by this object; it is set to IntPtr.Zero once deleted, which is how
        /// Dispose avoids deleting it twice.
        /// </summary>
        internal IntPtr connectionPtr;

        #region Constructors, native handles and destructors

        /// <summary>
        /// With copy true, the default, the caller keeps its own handle and this object holds a
        /// separate native copy. With copy false the caller hands the handle over and must not
        /// delete it afterwards.
        /// </summary>
        internal Connection(IntPtr connection, bool copy = true) 
        { 
            // A zero handle is rejected up front, so a constructed object always starts with a
            // non-zero handle.
            if (connection == IntPtr.Zero)
            {
                throw new ArgumentNullException("connection");
            }

            this.connectionPtr = copy ? NativeMethods.otc_connection_copy(connection) : connection; 
        }

        private bool disposedValue;
        /// <summary>
        /// The body runs only on the first call, whether it comes from the public Dispose or from
        /// the finalizer. Any exception from the native delete is logged rather than thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                Logger.Info("Connection", "Dispose", "Disposing [{0}]", disposing);
                this.disposedValue = true;
                try {
                    if (this.connectionPtr != IntPtr.Zero) {
                        NativeMethods.otc_connection_delete(this.connectionPtr);
                        this.connectionPtr = IntPtr.Zero;
                    }
                }
                catch (Exception e) 
                {
                    Logger.Info("Connection", "Dispose", "Error: {0}", e.ToString());
                }
            }
        }

        ~Connection()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // The handle is already released by this point, so the finalizer is taken off the
            // queue and will not call Dispose(false) again.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties
        /// <summary>
        ///  The ID for this connection.
        /// </summary>
        public string Id
        {
            get {
                // The native string is read as ANSI into a new managed string on every access.
                return Marshal.PtrToStringAnsi(NativeMethods.otc_connection_get_id(this.connectionPtr));
            }
        }
        /// <summary>
        ///  Time when this connection started.
        /// </summary>
        public DateTime CreationTime
        {
            get {
                // The native call returns seconds since the Unix epoch, so 86400 becomes
                // 1970-01-02 00:00:00. The result is a UTC DateTime, not local time.
                DateTime epochDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return epochDate.AddSeconds(NativeMethods.otc_connection_get_creation_time(
                     this.connectionPtr));
            }
        }
        
        /// <summary>
        /// A string containing metadata describing the client
        /// </summary>
        public string Data
        {
            get {
                return Marshal.PtrToStringAnsi(NativeMethods.otc_connection_get_data(this.connectionPtr));
            }
        }

        public override bool Equals(object obj)
        {
            // An object of a different runtime type, including a subclass, never compares equal,
            // even when it has the same ID.
            if (obj == null || GetType() != obj.GetType()) 
            {
                return false;
            }

            Connection connection = (Connection)obj;
            // Equality is by connection ID only, so two wrappers that hold separate native copies
            // of one connection are equal.
            return connection.Id == this.Id;
        }

        public override int GetHashCode()
        {
            // Hashes the same ID that Equals compares, so equal connections give equal hash codes.
            return this.Id.GetHashCode();
        }

        #endregion

        private static class NativeMethods
        {
            [DllImport("sytalia", EntryPoint = "otc_connection_get_id", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_connection_get_id(IntPtr connection);

            [DllImport("sytalia", EntryPoint = "otc_connection_get_creation_time", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern Int64 otc_connection_get_creation_time(IntPtr connection);

            [DllImport("sytalia", EntryPoint = "otc_connection_get_data", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_connection_get_data(IntPtr connection);

            [DllImport("sytalia", EntryPoint = "otc_connection_copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_connection_copy(IntPtr connection);

            [DllImport("sytalia", EntryPoint = "otc_connection_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_connection_delete(IntPtr connection);
        }
    }
}
