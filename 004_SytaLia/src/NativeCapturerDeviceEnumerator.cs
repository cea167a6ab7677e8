/*
 * Builds the list of usable video devices across all native capture backends. For each NativeAPI
 * value in declaration order, it opens that backend's device enumerator and skips devices whose id
 * contains an excluded substring. A device is then kept only if no earlier backend already gave a
 * device with the same name and format listing finds at least one format for its id. Each kept
 * device is paired with the backend that supplied it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaLia
{
    static class NativeCapturerDeviceEnumerator
    {
        // Excluded devices are typically those known to cause problems.
        private static bool IsExcludedDevice(string deviceId)
        {
            string[] excludedDevices = { "msys64/akvcam" };
            // The match is by substring anywhere in the id, so any id containing an entry is
            // excluded; a null id throws here.
            return Array.Exists(excludedDevices, excludedDeviceId => deviceId.Contains(excludedDeviceId));
        }

        private static IList<VideoCapturer.VideoDevice> EnumerateDevices(INativeCapturerDeviceEnumerator nativeDeviceEnumerator)
        {
            List <VideoCapturer.VideoDevice> deviceList = new List<VideoCapturer.VideoDevice>();
            var enumerator = nativeDeviceEnumerator.CreateDeviceEnumerator();
            var numberOfDevices = nativeDeviceEnumerator.GetNumberOfDevices(enumerator);
            // deviceIndex is the native position, so kept devices keep their native index even
            // where excluded ones leave gaps; for example, if index 1 is excluded, the list holds
            // indices 0 and 2.
            for (var deviceIndex = 0; deviceIndex < numberOfDevices; deviceIndex++)
            {
                var deviceId = nativeDeviceEnumerator.GetDeviceId(enumerator, deviceIndex);
                if (!IsExcludedDevice(deviceId))
                {
                    // The name is fetched only for devices that pass the exclusion check.
                    VideoCapturer.VideoDevice device = new VideoCapturer.VideoDevice(deviceIndex, nativeDeviceEnumerator.GetDeviceName(enumerator, deviceIndex), deviceId);
                    deviceList.Add(device);
                }
            }

            // The handle is deleted only after every id and name has been copied into managed
            // strings.
            nativeDeviceEnumerator.DeleteDeviceEnumerator(enumerator);
            return deviceList;
        }

        private static IList<VideoCapturer.VideoDevice> EnumerateDevices(NativeAPI api)
        {
            var nativeDeviceEnumerator = NativeCapturerDeviceEnumeratorFactory.CreateNativeCapturerDeviceEnumerator(api);
            return NativeCapturerDeviceEnumerator.EnumerateDevices(nativeDeviceEnumerator);
        }

        private static bool HasSupportedFormats(NativeAPI api, string deviceId)
        {
            var formatEnumerator = NativeCapturerFormatEnumeratorFactory.CreateFormatEnumerator(api);
            return NativeCapturerFormatEnumerator.ListFormats(deviceId).Count > 0;
        }

        internal static IList<Tuple<NativeAPI, VideoCapturer.VideoDevice>> EnumerateDevicesByAPI()
        {
            var resultList = new List<Tuple<NativeAPI, VideoCapturer.VideoDevice>>();

            foreach (NativeAPI api in Enum.GetValues(typeof(NativeAPI)))
            {
                var devices = EnumerateDevices(api);
                foreach (var device in devices)
                {
                    var add = true;
                    foreach (var devicePair in resultList)
                    {
                        // Only devices from a different backend are compared, so two same-named
                        // devices from one backend are both kept.
                        if (api != devicePair.Item1 && device.Name == devicePair.Item2.Name)
                        {
                            // If two videoInputs with the same name come from different APIs, we don't want to duplicate them on the list.
                            // Wherever that happens, we keep the item from the API that appears earlier in NativeAPI enum.
                            add = false;
                            break;
                        }
                    }

                    // Here's where we filter devices with no supported formats.
                    if (add && HasSupportedFormats(api, device.Id))
                    {
                        resultList.Add(new Tuple<NativeAPI, VideoCapturer.VideoDevice>(api, device));
                    }
                }
            }
            return resultList;
        }
    }
}
