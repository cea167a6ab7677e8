/*
 * Names the Media Foundation and DirectShow platform APIs, implicitly numbered 0 and 1.
 */
namespace SytaLia
{
    internal enum NativeAPI
    {
        MediaFoundation,
        DirectShow
    }
}
