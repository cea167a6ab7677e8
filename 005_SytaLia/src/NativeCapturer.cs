/*
 * Holds one native capturer handle together with the INativeCapturer implementation that created
 * it, and routes start, stop and delete calls for that handle through the same implementation. The
 * handle is zero before creation succeeds and after DestroyCapturer. While it is zero, starting
 * throws, stopping returns 0 and destroying does nothing. The finalizer destroys the handle if it
 * is still set.
 */
using System;

namespace SytaLia
{
    internal sealed class NativeCapturer
    {
        IntPtr capturer = IntPtr.Zero;
        INativeCapturer nativeImpl;

        public NativeCapturer(INativeCapturer nativeImpl, string capturerId, CapturerOnFrame onFrame)
        {
            this.nativeImpl = nativeImpl;

            // A zero handle from the implementation becomes an exception, so this constructor
            // never leaves the object holding a zero handle.
            this.capturer = nativeImpl.CreateCapturer(capturerId, onFrame);
            if (this.capturer == IntPtr.Zero)
            {
                throw new SytaLiaException(ErrorCode.PublisherCannotAccessCamera);
            }
        }

        /// <summary>
        /// The handle is driven and freed through the factory's default API.
        /// </summary>
        public NativeCapturer(IntPtr nativeCapturer)
        {
            this.capturer = nativeCapturer;
            // CreateCapturer with no argument picks the MediaFoundation implementation.
            this.nativeImpl = NativeCapturerFactory.CreateCapturer();
        }

        private NativeCapturer()
        {
        }

        public int StartCapturer(int formatIndex)
        {
            if (this.capturer == IntPtr.Zero)
            {
                throw new SytaLiaException(ErrorCode.PublisherCannotAccessCamera);
            }

            return this.nativeImpl.StartCapturer(this.capturer, formatIndex);
        }

        public int StopCapturer()
        {
            if (this.capturer == IntPtr.Zero)
            {
                return 0;
            }

            return this.nativeImpl.StopCapturer(this.capturer);
        }

        public void DestroyCapturer()
        {
            if (this.capturer != IntPtr.Zero)
            {
                this.nativeImpl.DeleteCapturer(this.capturer);
                // Clearing the handle turns a second call, such as the finalizer after an explicit
                // destroy, into a no-op.
                this.capturer = IntPtr.Zero;
            }
        }

        ~NativeCapturer()
        {
            this.DestroyCapturer();
        }
    }
}
