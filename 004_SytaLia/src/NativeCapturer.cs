/*
 * Owns one native capturer handle together with the backend implementation that drives it, and
 * forwards start, stop and delete calls to that backend. A zero handle marks the capturer as
 * absent or destroyed: failed creation and start both throw, stop returns 0, and destroy does
 * nothing. This lets DestroyCapturer run both explicitly and from the finalizer without deleting
 * the handle twice.
 */
using System;


using SytaLia;


namespace SytaLia
{
    sealed class NativeCapturer
    {
        private IntPtr capturer;
        private INativeCapturer nativeImpl;

        public NativeCapturer(INativeCapturer nativeImpl, string capturerId, CapturerOnFrame onFrame)
        {
            this.nativeImpl = nativeImpl;
            this.capturer = nativeImpl.CreateCapturer(capturerId, onFrame);

            // Throwing on a zero handle means no instance is built without a native capturer.
            if (this.capturer == IntPtr.Zero)
            {
                throw new SytaLiaException(ErrorCode.PublisherCannotAccessCamera);
            }
        }

        /// <summary>
        /// The handle is driven and freed through the factory's default API.
        /// </summary>
        public NativeCapturer(System.IntPtr nativeCapturer)
        {
            this.capturer = nativeCapturer;
            this.nativeImpl = NativeCapturerFactory.CreateCapturer();
        }

        public int StartCapturer(int formatIndex)
        {
            if (this.capturer == IntPtr.Zero)
            {
                throw new SytaLiaException(ErrorCode.PublisherCannotAccessCamera);
            }

            // formatIndex is passed to the backend without any check here.
            return nativeImpl.StartCapturer(this.capturer, formatIndex);
        }

        public int StopCapturer()
        {
            if (this.capturer == IntPtr.Zero)
            {
                return 0;
            }

            return nativeImpl.StopCapturer(this.capturer);
        }

        public void DestroyCapturer()
        {
            if (this.capturer != IntPtr.Zero)
            {
                nativeImpl.DeleteCapturer(this.capturer);
                this.capturer = IntPtr.Zero;
            }
        }

        ~NativeCapturer()
        {
            DestroyCapturer();
        }

        private NativeCapturer()
        {
        }
    }
}
