/*
 * Native init, destroy and revision calls. OtkitResultCode names 0, 1 and 2 as success, invalid
 * parameter and fatal, while the calls themselves return a plain int.
 */
using System;

namespace SytaLia
{
    internal enum OtkitResultCode
    {
        Success = 0,
        InvalidParam = 1,
        Fatal = 2
    }

    internal interface IContextNative
    {
        int otc_init(IntPtr param);

        int otc_destroy();

        IntPtr otc_get_revision();
    }
}
