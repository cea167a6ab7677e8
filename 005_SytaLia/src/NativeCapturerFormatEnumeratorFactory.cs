/*
 * Returns the format enumerator implementation for a native API. DirectShow gets its own class,
 * and MediaFoundation or any other value gets the MediaFoundation class. There is no default
 * argument, so callers must name the API.
 */
namespace SytaLia
{
    internal static class NativeCapturerFormatEnumeratorFactory
    {
        public static INativeCapturerFormatEnumerator CreateFormatEnumerator(NativeAPI api)
        {
            INativeCapturerFormatEnumerator nativeFormatEnumerator;

            switch (api)
            {
                case NativeAPI.DirectShow:
                    nativeFormatEnumerator = new NativeCapturerFormatEnumeratorDirectShow();
                    break;
                case NativeAPI.MediaFoundation:
                default:
                    nativeFormatEnumerator = new NativeCapturerFormatEnumeratorMediaFoundation();
                    break;
            }

            return nativeFormatEnumerator;
        }
    }
}
