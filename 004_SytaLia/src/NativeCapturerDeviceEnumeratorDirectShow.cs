/*
 * Device enumerator for DirectShow: each method forwards to the matching native DirectShow
 * function. The handle from CreateDeviceEnumerator is passed to the other calls and released with
 * DeleteDeviceEnumerator. Device ids and names come back as native ANSI strings and are copied
 * into managed strings; a null pointer yields null.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    class NativeCapturerDeviceEnumeratorDirectShow: INativeCapturerDeviceEnumerator
    {
        public int DeleteDeviceEnumerator(System.IntPtr deviceEnumerator)
        {
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_device_enumerator_delete(deviceEnumerator);
        }

        /// <summary>
        /// The copy is made at once, so the managed string does not depend on the enumerator handle
        /// staying alive.
        /// </summary>
        public string GetDeviceId(System.IntPtr deviceEnumerator, int deviceIndex)
        {
            IntPtr output = NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_device_enumerator_get_device_id(deviceEnumerator, deviceIndex);
            return Marshal.PtrToStringAnsi(output);

        }

        public string GetDeviceName(System.IntPtr deviceEnumerator, int deviceIndex)
        {
            IntPtr output = NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_device_enumerator_get_device_name(deviceEnumerator, deviceIndex);
            return Marshal.PtrToStringAnsi(output);

        }

        public int GetNumberOfDevices(System.IntPtr deviceEnumerator)
        {
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_device_enumerator_number_of_devices(deviceEnumerator);
        }

        public System.IntPtr CreateDeviceEnumerator()
        {
            return NativeCapturerImpDirectShow.NativeMethods.dshow_capturer_device_enumerator_new();
        }
    }
}
