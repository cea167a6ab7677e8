/*
 * Reads a connection handle's id, creation time and data, and copies or deletes the handle.
 * Creation time comes back as a long.
 */
using System;

namespace SytaLia
{
    internal interface IConnectionNative
    {
        string otc_connection_get_id(IntPtr connection);

        long otc_connection_get_creation_time(IntPtr connection);

        string otc_connection_get_data(IntPtr connection);

        IntPtr otc_connection_copy(IntPtr connection);

        int otc_connection_delete(IntPtr connection);
    }
}
