/*
 * Capturer lifecycle by handle: create it with an id and a frame callback, start it at a format
 * index, stop it, then delete it.
 */
using System;

namespace SytaLia
{
    internal interface INativeCapturer
    {
        IntPtr CreateCapturer(string capturerId, CapturerOnFrame onFrame);

        int StartCapturer(IntPtr capturer, int formatIndex);

        int StopCapturer(IntPtr capturer);

        int DeleteCapturer(IntPtr capturer);
    }
}
