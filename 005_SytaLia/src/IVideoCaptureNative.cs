/*
 * Native capturer calls that push a frame with its rotation and set or read an integer content
 * hint.
 */
using System;

namespace SytaLia
{
    internal interface IVideoCaptureNative
    {
        int otc_video_capturer_provide_frame(IntPtr capturer, int rotation, IntPtr frame);
        int otc_video_capturer_set_content_hint(IntPtr capturer, int content_hint);
        int otc_video_capturer_get_content_hint(IntPtr capturer);
    }
}
