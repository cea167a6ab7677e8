/*
 * Picks the device enumerator implementation for a native API. DirectShow gets its own class, and
 * MediaFoundation, the default argument, also serves any other value.
 */
namespace SytaLia
{
    internal static class NativeCapturerDeviceEnumeratorFactory
    {
        public static INativeCapturerDeviceEnumerator CreateNativeCapturerDeviceEnumerator(NativeAPI api = NativeAPI.MediaFoundation)
        {
            INativeCapturerDeviceEnumerator nativeDeviceEnumerator;

            switch (api)
            {
                case NativeAPI.DirectShow:
                    nativeDeviceEnumerator = new NativeCapturerDeviceEnumeratorDirectShow();
                    break;
                case NativeAPI.MediaFoundation:
                // An enum value with no case of its own falls through to MediaFoundation rather
                // than failing.
                default:
                    nativeDeviceEnumerator = new NativeCapturerDeviceEnumeratorMediaFoundation();
                    break;
            }

            return nativeDeviceEnumerator;
        }
    }
}
