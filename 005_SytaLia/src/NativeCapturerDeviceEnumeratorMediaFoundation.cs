/*
 * Implements device enumeration over the MediaFoundation native entry points, using the same
 * handle life cycle as the DirectShow version: create the enumerator, read the count and then IDs
 * and names by index, and delete it last.
 */
using System;
using System.Runtime.InteropServices;
using static SytaLia.NativeCapturerImpMediaFoundation;

namespace SytaLia
{
    internal class NativeCapturerDeviceEnumeratorMediaFoundation : INativeCapturerDeviceEnumerator
    {
        public int DeleteDeviceEnumerator(IntPtr deviceEnumerator)
        {
            return NativeMethods.mf_capturer_device_enumerator_delete(deviceEnumerator);
        }

        public string GetDeviceId(IntPtr deviceEnumerator, int deviceIndex)
        {
            // The native ID is read as ANSI into a new managed string. This ID is what the format
            // enumerators are later given for this device.
            return Marshal.PtrToStringAnsi(NativeMethods.mf_capturer_device_enumerator_get_device_id(deviceEnumerator, deviceIndex));
        }

        public string GetDeviceName(IntPtr deviceEnumerator, int deviceIndex)
        {
            return Marshal.PtrToStringAnsi(NativeMethods.mf_capturer_device_enumerator_get_device_name(deviceEnumerator, deviceIndex));
        }

        public int GetNumberOfDevices(IntPtr deviceEnumerator)
        {
            return NativeMethods.mf_capturer_device_enumerator_number_of_devices(deviceEnumerator);
        }

        public IntPtr CreateDeviceEnumerator()
        {
            return NativeMethods.mf_capturer_device_enumerator_new();
        }
    }
}
