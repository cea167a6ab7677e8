/*
 * Chooses the INativeCapturer implementation for a native API. DirectShow maps to its own class,
 * while MediaFoundation, the default argument, and any other value map to the MediaFoundation
 * class.
 */
namespace SytaLia
{
    internal static class NativeCapturerFactory
    {
        public static INativeCapturer CreateCapturer(NativeAPI api = NativeAPI.MediaFoundation)
        {
            INativeCapturer nativeCapturer;

            switch (api)
            {
                case NativeAPI.DirectShow:
                    nativeCapturer = new NativeCapturerDirectShow();
                    break;
                case NativeAPI.MediaFoundation:
                default:
                    nativeCapturer = new NativeCapturerMediaFoundation();
                    break;
            }
            return nativeCapturer;
        }
    }
}
