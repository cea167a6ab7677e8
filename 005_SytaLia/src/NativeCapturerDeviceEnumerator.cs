using System;
using System.Collections.Generic;

namespace SytaLia
{
    /// <summary>
    /// Lists cameras across the native APIs and keeps one API per device name.
    /// </summary>
    internal static class NativeCapturerDeviceEnumerator
    {
        private static bool IsExcludedDevice(string deviceId)
        {
            // A device whose ID contains any of these fragments is never offered. The test is a
            // case-sensitive substring match.
            string[] excludedDevices = new string[]
            {
                // Akvcam virtual webcam
                "msys64/akvcam",
            };

            return Array.Exists(excludedDevices, (excludedDeviceId) => deviceId.Contains(excludedDeviceId));
        }

        private static IList<VideoCapturer.VideoDevice> EnumerateDevices(INativeCapturerDeviceEnumerator nativeDeviceEnumerator)
        {
            List<VideoCapturer.VideoDevice> devices = new List<VideoCapturer.VideoDevice>();

            IntPtr deviceEnumerator = nativeDeviceEnumerator.CreateDeviceEnumerator();
            int numDevices = nativeDeviceEnumerator.GetNumberOfDevices(deviceEnumerator);
            // Indexes are native positions. Excluded devices leave gaps, so a device's index can
            // differ from its place in the returned list.
            for (int deviceIndex = 0; deviceIndex < numDevices; deviceIndex++)
            {
                string deviceId = nativeDeviceEnumerator.GetDeviceId(deviceEnumerator, deviceIndex);
                if (IsExcludedDevice(deviceId))
                {
                    continue;
                }

                string deviceName = nativeDeviceEnumerator.GetDeviceName(deviceEnumerator, deviceIndex);

                VideoCapturer.VideoDevice device = new VideoCapturer.VideoDevice(deviceIndex, deviceName, deviceId);
                devices.Add(device);
            }
            // IDs and names were already copied into managed strings, so deleting the enumerator
            // here leaves them valid.
            nativeDeviceEnumerator.DeleteDeviceEnumerator(deviceEnumerator);

            return devices;
        }

        private static IList<VideoCapturer.VideoDevice> EnumerateDevices(NativeAPI api)
        {
            INativeCapturerDeviceEnumerator nativeDeviceEnumerator = NativeCapturerDeviceEnumeratorFactory.CreateNativeCapturerDeviceEnumerator(api);
            return NativeCapturerDeviceEnumerator.EnumerateDevices(nativeDeviceEnumerator);
        }

        /// <summary>
        /// Checks whether a device (identified by its Id) is able to provide a list of non empty supported formats.
        /// </summary>
        /// <param name="api"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private static bool HasSupportedFormats(NativeAPI api, string deviceId)
        {
            NativeCapturerFormatEnumeratorFactory.CreateFormatEnumerator(api);
            IList<VideoCapturer.VideoFormat> formats = NativeCapturerFormatEnumerator.ListFormats(deviceId);

            return formats.Count > 0;
        }

        /// <summary>
        /// Returns a list of native capturer enumerations. Each element of the list contains the NativeAPI that enumerates
        /// the device as the first item of the Tuple. The second item is the video device enumerated.
        ///
        /// When enumerating capturer devices by native API, auto fallback can be made to work as following:
        ///
        /// 1) Each native API enumerates devices 
        /// 2) Devices are filtered based on their name (if a device has already been enumerated by an API with a previous
        /// name, it gets skipped).
        /// 3) Each device is checked whether it can enumerate any supported formats with their related API.
        ///
        /// Due to the fact that
        /// 1- A device can have a different ID but same device name when enumerated by different APIs)
        /// 2- Some APIs may not be able to enumerate any format for a specific device. In such case, MediaFoundation takes precedence
        /// because is the preferred option in our usecase. Checks that determine if a device can enumerate any format are related
        /// to its Id so an extra loop is not needed.
        ///
        /// By the end of this method, we have a list of VideoDevices associated with the best API to enumerate formats and
        /// initialize capturers so they can effectively be used by Publisher.
        /// </summary>
        /// <returns></returns>
        internal static IList<Tuple<NativeAPI, VideoCapturer.VideoDevice>> EnumerateDevicesByAPI()
        {
            List<Tuple<NativeAPI, VideoCapturer.VideoDevice>> result = new List<Tuple<NativeAPI, VideoCapturer.VideoDevice>>();

            // APIs are tried in enum value order, so a name first accepted under an earlier API
            // keeps that API.
            foreach (NativeAPI capturerApi in Enum.GetValues(typeof(NativeAPI)))
            {
                foreach (var device in EnumerateDevices(capturerApi))
                {
                    bool add = true;
                    foreach (var item in result)
                    {
                        // If device name has already been enumerated using another API, skip it
                        if (capturerApi != item.Item1 && device.Name == item.Item2.Name)
                        {
                            add = false;
                            break;
                        }
                    }

                    // A device with no formats is dropped without being recorded. A later API
                    // listing the same name can then still add it.
                    if (add && HasSupportedFormats(capturerApi, device.Id))
                    {
                        result.Add(new Tuple<NativeAPI, VideoCapturer.VideoDevice>(capturerApi, device));
                    }
                }
            }

            return result;
        }
    }
}
