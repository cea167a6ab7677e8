/*
 * Passes video frames and content hints from managed code to a native capturer handle through the
 * IVideoCaptureNative interface. The handle is fixed at construction, and each call forwards it
 * along with the frame's native pointer or the hint as an int. A private nested class implements
 * the interface explicitly over DllImport functions, and the otkit property holds that
 * implementation.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    class SytaLiaFrameConsumer : IVideoFrameConsumer
    {
        private IntPtr nativeCapturer;
        /// <summary>
        /// This interface-typed property is the single path every method here uses to reach the
        /// native calls.
        /// </summary>
        private IVideoCaptureNative otkit { get; set; } = new NativeMethods();

        public SytaLiaFrameConsumer(IntPtr capturer)
        {
            nativeCapturer = capturer;
        }

        public void Consume(VideoFrame frame)
        {

            ArgumentChecker.CheckArgument<ArgumentNullException>(nativeCapturer != null);

            // Rotation 0 is sent when no rotation is given, and the native int result is
            // discarded.
            otkit.otc_video_capturer_provide_frame(nativeCapturer, 0, frame.frame);
        }

        public void Consume(VideoFrame frame, int rotation)
        {
            ArgumentChecker.CheckArgument<ArgumentNullException>(nativeCapturer != null);

            otkit.otc_video_capturer_provide_frame(nativeCapturer, rotation, frame.frame);
        }


        public void SetVideoContentHint(VideoContentHint contentHint)
        {
            ArgumentChecker.CheckArgument<ArgumentNullException>(nativeCapturer != null);

            // The enum is passed as its underlying integer, so its values must match the native
            // numbering; the getter casts the integer back the same way.
            otkit.otc_video_capturer_set_content_hint(nativeCapturer, (int)contentHint);
        }

        public VideoContentHint GetVideoContentHint()
        {
            ArgumentChecker.CheckArgument<ArgumentNullException>(nativeCapturer != null);

            return (VideoContentHint)otkit.otc_video_capturer_get_content_hint(nativeCapturer);
        }

        /// <summary>
        /// The explicit interface implementations make these wrappers reachable only through
        /// IVideoCaptureNative.
        /// </summary>
        class NativeMethods : IVideoCaptureNative
        {
            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            static extern int otc_video_capturer_provide_frame(IntPtr capturer, int rotation, IntPtr frame);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            static extern int otc_video_capturer_set_content_hint(IntPtr capturer, int content_hint);

            [DllImport("sytalia", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            static extern int otc_video_capturer_get_content_hint(IntPtr capturer);

            int IVideoCaptureNative.otc_video_capturer_provide_frame(IntPtr capturer, int rotation, IntPtr frame)
            {
                return otc_video_capturer_provide_frame(capturer, rotation, frame);
            }

            int IVideoCaptureNative.otc_video_capturer_set_content_hint(IntPtr capturer, int content_hint)
            {
                return otc_video_capturer_set_content_hint(capturer, content_hint);
            }

            int IVideoCaptureNative.otc_video_capturer_get_content_hint(IntPtr capturer)
            {
                return otc_video_capturer_get_content_hint(capturer);
            }
        }
    }
}
