/*
 * Picks the capturer backend: DirectShow for NativeAPI.DirectShow, and Media Foundation for any
 * other value or when no argument is given.
 */
namespace SytaLia
{
    static class NativeCapturerFactory
    {
        public static INativeCapturer CreateCapturer(NativeAPI api = NativeAPI.MediaFoundation)
        {
            switch (api)
            {
                case NativeAPI.DirectShow:
                    return new NativeCapturerDirectShow();
                default:
                    return new NativeCapturerMediaFoundation();
            }
        }
    }
}
