/*
 * Implements device enumeration over the DirectShow native entry points. CreateDeviceEnumerator
 * returns a handle that the other methods take, and DeleteDeviceEnumerator must be called last to
 * release it.
 */
using System;
using System.Runtime.InteropServices;
using static SytaLia.NativeCapturerImpDirectShow;

namespace SytaLia
{
    internal class NativeCapturerDeviceEnumeratorDirectShow : INativeCapturerDeviceEnumerator
    {
        public int DeleteDeviceEnumerator(IntPtr deviceEnumerator)
        {
            return NativeMethods.dshow_capturer_device_enumerator_delete(deviceEnumerator);
        }

        public string GetDeviceId(IntPtr deviceEnumerator, int deviceIndex)
        {
            // Device indexes run from 0 to GetNumberOfDevices minus one. The native ANSI string is
            // read into a new managed string.
            return Marshal.PtrToStringAnsi(NativeMethods.dshow_capturer_device_enumerator_get_device_id(deviceEnumerator, deviceIndex));
        }

        public string GetDeviceName(IntPtr deviceEnumerator, int deviceIndex)
        {
            return Marshal.PtrToStringAnsi(NativeMethods.dshow_capturer_device_enumerator_get_device_name(deviceEnumerator, deviceIndex));
        }

        public int GetNumberOfDevices(IntPtr deviceEnumerator)
        {
            return NativeMethods.dshow_capturer_device_enumerator_number_of_devices(deviceEnumerator);
        }

        public IntPtr CreateDeviceEnumerator()
        {
            return NativeMethods.dshow_capturer_device_enumerator_new();
        }
    }
}
