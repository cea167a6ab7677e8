/*
 * Device listing through one enumerator handle: create it, read the count and each device's id and
 * name by index, then delete it.
 */
using System;

namespace SytaLia
{
    internal interface INativeCapturerDeviceEnumerator
    {
        IntPtr CreateDeviceEnumerator();

        int GetNumberOfDevices(IntPtr deviceEnumerator);

        String GetDeviceId(IntPtr deviceEnumerator, int deviceIndex);

        String GetDeviceName(IntPtr deviceEnumerator, int deviceIndex);   

        int DeleteDeviceEnumerator(IntPtr deviceEnumerator);
    }
}
