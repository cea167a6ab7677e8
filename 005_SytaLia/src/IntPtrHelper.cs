/*
 * Turns managed objects into GCHandle pointers for native user data and back. ToIntPtr's handle
 * keeps the object alive until Free, and FromIntPtr yields null if the target isn't a T.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    class IntPtrHelper
    {
        public static IntPtr ToIntPtr(Object obj)
        {
            GCHandle gch = GCHandle.Alloc(obj);
            return GCHandle.ToIntPtr(gch);
        }

        public static T FromIntPtr<T>(IntPtr ptr) where T : class
        {
            GCHandle gch = GCHandle.FromIntPtr(ptr);
            return (gch.Target as T);
        }

        internal static void Free(IntPtr ptr)
        {
            GCHandle gch = GCHandle.FromIntPtr(ptr);
            if (gch.IsAllocated)
            {
                gch.Free();
            }
        }
    }
}
