/*
 * Hands video frames and content hints from managed code to one native capturer handle. The handle
 * is checked for zero once in the constructor and then used for every call; this class never
 * creates or deletes it. Consume passes the frame's native pointer together with a rotation, and
 * the one-argument overload passes 0. The content hint is sent and read back as an integer.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    internal class SytaLiaFrameConsumer : IVideoFrameConsumer
    {
        private readonly IntPtr nativeCapturer;

        public SytaLiaFrameConsumer(IntPtr capturer)
        {
            // Rejecting a zero handle here means every later native call receives a non-zero
            // handle.
            if (capturer == IntPtr.Zero)
            {
                throw new ArgumentNullException("capturer");
            }

            this.nativeCapturer = capturer;
        }

        public void Consume(VideoFrame frame)
        {
            NativeMethods.otc_video_capturer_provide_frame(this.nativeCapturer, 0, frame.frame);
        }

        public void Consume(VideoFrame frame, int rotation)
        {
            NativeMethods.otc_video_capturer_provide_frame(this.nativeCapturer, rotation, frame.frame);
        }

        public void SetVideoContentHint(VideoContentHint contentHint)
        {
            // The hint is sent as its integer value, and GetVideoContentHint casts the native
            // integer back, so both sides must use the same numbering.
            NativeMethods.otc_video_capturer_set_content_hint(this.nativeCapturer, (int)contentHint);
        }

        public VideoContentHint GetVideoContentHint()
        {
            return (VideoContentHint)NativeMethods.otc_video_capturer_get_content_hint(this.nativeCapturer);
        }

        private static class NativeMethods
        {
            [DllImport("sytalia", EntryPoint = "otc_video_capturer_provide_frame", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_video_capturer_provide_frame(IntPtr capturer, int rotation, IntPtr frame);

            [DllImport("sytalia", EntryPoint = "otc_video_capturer_set_content_hint", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_video_capturer_set_content_hint(IntPtr capturer, int content_hint);

            [DllImport("sytalia", EntryPoint = "otc_video_capturer_get_content_hint", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_video_capturer_get_content_hint(IntPtr capturer);
        }
    }
}
