/*
 * Lists a device's video formats by asking one native API after another, in the order of the
 * NativeAPI enum's values, and keeping the first non-empty result. For each API it creates a
 * native format enumerator for the device ID and copies every native CapturerFormat into a
 * VideoFormat. It deletes the enumerator before returning.
 */
using System;
using System.Collections.Generic;

namespace SytaLia
{
    internal static class NativeCapturerFormatEnumerator
    {
        /// <summary>
        /// The native enumerator handle lives only within this call. The list is filled from format
        /// indexes 0 up to the reported count minus one.
        /// </summary>
        static IList<VideoCapturer.VideoFormat> ListFormats(string deviceId, NativeAPI api)
        {
            INativeCapturerFormatEnumerator formatEnumerator = NativeCapturerFormatEnumeratorFactory.CreateFormatEnumerator(api);

            IntPtr nativeFormatEnumeratorPtr = formatEnumerator.CreateFormatEnumerator(deviceId);
            List<VideoCapturer.VideoFormat> supportedFormats = new List<VideoCapturer.VideoFormat>();

            int numFormats = formatEnumerator.GetNumberOfFormats(nativeFormatEnumeratorPtr);
            for (int x = 0; x < numFormats; x++)
            {
                VideoCapturer.VideoFormat videoFormat = new VideoCapturer.VideoFormat();

                CapturerFormat format = new CapturerFormat();
                int res = formatEnumerator.GetFormat(nativeFormatEnumeratorPtr, x, ref format);

                videoFormat.index = format.index;
                videoFormat.Width = format.width;
                videoFormat.Height = format.height;
                videoFormat.Fps = format.fps;
                // The native pixel format number is cast to PixelFormat unchanged, so both sides
                // must use the same numbering.
                videoFormat.PixelFormat = (PixelFormat)format.pixel_format;

                supportedFormats.Add(videoFormat);
            }
            formatEnumerator.DeleteFormatEnumerator(nativeFormatEnumeratorPtr);

            return supportedFormats;
        }

        /// <summary>
        /// Returns the list of supported formats enumerated by the best candidate native API that lists the device.
        /// If not supported formats or device were found, an empty list will be returned.
        /// </summary>
        /// <param name="deviceId">Device ID to lookup</param>
        /// <returns></returns>
        public static IList<VideoCapturer.VideoFormat> ListFormats(string deviceId)
        {
            foreach (NativeAPI api in Enum.GetValues(typeof(NativeAPI)))
            {
                IList<VideoCapturer.VideoFormat> formats = NativeCapturerFormatEnumerator.ListFormats(deviceId, api);
                // An API that reports zero formats for the device sends the search on to the next
                // API. If every API reports none, the result is an empty list rather than null.
                if (formats.Count > 0)
                {
                    return formats;
                }
            }

            return new List<VideoCapturer.VideoFormat>();
        }
    }
}
