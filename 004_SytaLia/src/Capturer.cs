/*
 * Lists capture devices and video formats through the native Media Foundation functions, and picks
 * between that backend and DirectShow by NativeAPI value. Format listing creates a native
 * enumerator handle, reads the count, copies each CapturerFormat into a VideoFormat, then deletes
 * the handle. The public ListFormats tries each NativeAPI value in enum order and returns the
 * first non-empty list. Both factories return the DirectShow implementation for
 * NativeAPI.DirectShow and the Media Foundation one for every other value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SytaLia
{

    /// <summary>
    /// Forwards each format-enumerator operation unchanged to the Media Foundation native
    /// functions; the IntPtr handle from CreateFormatEnumerator is passed back to the other methods
    /// and released with DeleteFormatEnumerator.
    /// </summary>
    class NativeCapturerFormatEnumeratorMediaFoundation: INativeCapturerFormatEnumerator
    {
        public IntPtr CreateFormatEnumerator(string deviceId)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_format_enumerator_new(deviceId);
        }

        public int GetNumberOfFormats(IntPtr formatEnumerator)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_format_enumerator_number_of_formats(formatEnumerator);
        }

        public int DeleteFormatEnumerator(IntPtr formatEnumerator)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_format_enumerator_delete(formatEnumerator);
        }

        public int GetFormat(IntPtr formatEnumerator, int formatIndex, ref CapturerFormat output)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_format_enumerator_get_format(formatEnumerator, formatIndex, ref output);
        }
    }

    static class NativeCapturerFormatEnumeratorFactory
    {
        public static INativeCapturerFormatEnumerator CreateFormatEnumerator(NativeAPI api)
        {
            switch (api) {
                case NativeAPI.DirectShow:
                    return new NativeCapturerFormatEnumeratorDirectShow();
                // Any value other than DirectShow, including MediaFoundation and undefined values,
                // falls through to Media Foundation.
                default:
                    return new NativeCapturerFormatEnumeratorMediaFoundation();
            }
        }
    }

    static class NativeCapturerFormatEnumerator
    {
        /// <summary>
        /// The native handle lives only for this call: it is created, read for the count, queried
        /// once per index, then deleted before the list is returned.
        /// </summary>
        private static IList<VideoCapturer.VideoFormat> ListFormats(string deviceId, NativeAPI api)
        {
            INativeCapturerFormatEnumerator nativeDeviceFormatEnumerator = NativeCapturerFormatEnumeratorFactory.CreateFormatEnumerator(api);
            var enumerator = nativeDeviceFormatEnumerator.CreateFormatEnumerator(deviceId);
            var formatList = new List<VideoCapturer.VideoFormat>();
            var numberOfFormats = nativeDeviceFormatEnumerator.GetNumberOfFormats(enumerator);
            for (var formatIndex = 0; formatIndex < numberOfFormats; formatIndex++)
            {
                var newFormat = new VideoCapturer.VideoFormat();
                CapturerFormat format;
                // A fresh struct for each index means no field carries over from the previous
                // format.
                format = new CapturerFormat();
                nativeDeviceFormatEnumerator.GetFormat(enumerator, formatIndex, ref format);
                newFormat.index = format.index;
                newFormat.Width = format.width;
                newFormat.Height = format.height;
                newFormat.Fps = format.fps;
                // The native integer is cast directly to the enum, so the numbering on both sides
                // must match.
                newFormat.PixelFormat = (PixelFormat)format.pixel_format;
                formatList.Add(newFormat);
            }
            nativeDeviceFormatEnumerator.DeleteFormatEnumerator(enumerator);
            return formatList;
        }

        /// <summary>
        /// Tries backends in NativeAPI declaration order and stops at the first that yields any
        /// format; for example, if the first backend reports zero formats and the second reports
        /// three, those three are returned. If no backend reports a format, an empty list is
        /// returned.
        /// </summary>
        public static IList<VideoCapturer.VideoFormat> ListFormats(string deviceId)
        {
            foreach (NativeAPI api in Enum.GetValues(typeof(NativeAPI))){
                var ret = ListFormats(deviceId, api);
                if (ret.Count > 0){
                    return ret;
                }
            }
            return new List<VideoCapturer.VideoFormat>();
        }
    }

    /// <summary>
    /// The id and name strings are copied from native ANSI char pointers by
    /// Marshal.PtrToStringAnsi, which yields null for a null pointer.
    /// </summary>
    class NativeCapturerDeviceEnumeratorMediaFoundation: INativeCapturerDeviceEnumerator
    {
        public int DeleteDeviceEnumerator(System.IntPtr deviceEnumerator)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_device_enumerator_delete(deviceEnumerator);
        }

        public string GetDeviceId(System.IntPtr deviceEnumerator, int deviceIndex)
        {
            IntPtr output = NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_device_enumerator_get_device_id(deviceEnumerator, deviceIndex);
            return Marshal.PtrToStringAnsi(output);
        }

        public string GetDeviceName(System.IntPtr deviceEnumerator, int deviceIndex)
        {
            IntPtr output = NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_device_enumerator_get_device_name(deviceEnumerator, deviceIndex);
            return Marshal.PtrToStringAnsi(output);

        }

        public int GetNumberOfDevices(System.IntPtr deviceEnumerator)
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_device_enumerator_number_of_devices(deviceEnumerator);
        }

        public System.IntPtr CreateDeviceEnumerator()
        {
            return NativeCapturerImpMediaFoundation.NativeMethods.mf_capturer_device_enumerator_new();
        }
    }

    static class NativeCapturerDeviceEnumeratorFactory
    {
        /// <summary>
        /// Called without an argument, it returns the Media Foundation enumerator.
        /// </summary>
        public static INativeCapturerDeviceEnumerator CreateNativeCapturerDeviceEnumerator(NativeAPI api = NativeAPI.MediaFoundation)
        {
            switch (api)
            {
                case NativeAPI.DirectShow:
                    return new NativeCapturerDeviceEnumeratorDirectShow();
                default:
                    return new NativeCapturerDeviceEnumeratorMediaFoundation();
            }
        }
    }
}
