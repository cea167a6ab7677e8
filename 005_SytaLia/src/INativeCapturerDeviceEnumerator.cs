/*
 * Enumerates capture devices through a native handle: create the enumerator, read the device
 * count, query each id and name by index, then delete it.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace SytaLia
{
    internal interface INativeCapturerDeviceEnumerator
    {
        IntPtr CreateDeviceEnumerator();
        int GetNumberOfDevices(IntPtr deviceEnumerator);
        string GetDeviceId(IntPtr deviceEnumerator, int deviceIndex);
        string GetDeviceName(IntPtr deviceEnumerator, int deviceIndex);
        int DeleteDeviceEnumerator(IntPtr deviceEnumerator);
    }
}
