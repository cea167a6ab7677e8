/*
 * Wraps a managed object in a GCHandle and turns it into an IntPtr that native code can carry,
 * recovers the object later, and frees the handle. Each ToIntPtr needs a matching Free, or the
 * object stays rooted; FromIntPtr yields null when the target is not a T.
 */
using System;

namespace SytaLia
{
    class IntPtrHelper
    {
        public static IntPtr ToIntPtr(object obj)
        {
            return System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(obj));
        }

        public static T FromIntPtr<T>(IntPtr ptr) where T: class
        {
            return System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr).Target as T;
        }

        internal static void Free(IntPtr ptr)
        {
            System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
            if (handle.IsAllocated) handle.Free();
        }
    }
}
