/*
 * Wraps a native video frame handle and exposes its size, pixel format, planes and metadata by
 * calling the native library through an IVideoFrameNative instance. Ownership is tracked by
 * isCopy: when it is true the wrapper deletes the native frame on Dispose or finalization, and
 * when it is false the handle is left to whoever supplied it. The constructor either copies the
 * incoming handle natively or stores it as given. The static factories build new native frames
 * from plane pointers, a single buffer or a locked bitmap, and take ownership without a copy.
 * Accessors query the native handle on every call with nothing cached, and the plane accessors
 * check the index against the plane count first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SytaLia
{
    public class VideoFrame : IDisposable
    {
        /// <summary>
        /// Native handle passed to every accessor and to the delete call.
        /// </summary>
        internal IntPtr frame;
        /// <summary>
        /// True means this instance owns the handle and deletes it on Dispose; the constructor sets
        /// it from its copy argument, and the factories also force it on for frames they create.
        /// </summary>
        internal bool isCopy = false;

        /// <summary>
        /// Guards Dispose so the native delete is attempted at most once.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Property initializers run before the constructor body, so the constructor can already
        /// use this to copy the frame.
        /// </summary>
        private IVideoFrameNative otkit { get; set; } = GetNativeInstance();

        /// <summary>
        /// The static factories call this directly because they have no instance; each call creates
        /// a fresh NativeMethods.
        /// </summary>
        internal static IVideoFrameNative GetNativeInstance()
        {
            return new NativeMethods();
        }

        /// <summary>
        /// With copy true the wrapper keeps the handle returned by otc_video_frame_copy and later
        /// deletes that one, leaving the passed-in handle untouched; with copy false it stores the
        /// handle and never deletes it unless isCopy is set afterwards.
        /// </summary>
        internal VideoFrame(IntPtr frame, bool copy = true)
        {
            isCopy = copy;
            if (isCopy)
                this.frame = otkit.otc_video_frame_copy(frame);
            else
                this.frame = frame;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Set before the delete is tried, so a later Dispose or the finalizer does not
                // retry even if the delete failed or threw.
                disposedValue = true;
                try
                {
                    // Frames that were wrapped without ownership are skipped here and stay alive
                    // in native code.
                    if (isCopy == true)
                    {
                        // A failing result is logged as a warning rather than thrown, and any
                        // exception is caught and logged below, so Dispose never propagates an
                        // error.
                        var result = otkit.otc_video_frame_delete(frame);
                        if (result != (int)OTC_Result.OTC_SUCCESS)
                        {
                            Logger.Warn("VideoFrame", "Dispose",
                                "Error deleting frame [{0}]",
                                new object[] { result });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info("VideoFrame", "Dispose",
                    "Error: {0}",
                    new object[] { ex.ToString() });
                }
            }
        }
        ~VideoFrame()
        {
            // The disposing flag is not consulted, so finalization takes the same delete path as
            // an explicit Dispose.
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is suppressed; disposedValue would make a
            // second pass a no-op anyway.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each read is a fresh native call on the current handle; none of these values is cached.
        /// </summary>
        public int Width => otkit.otc_video_frame_get_width(frame);
        public int Height => otkit.otc_video_frame_get_height(frame);

        public PixelFormat PixelFormat => otkit.otc_video_frame_get_format(frame);

        public int NumberOfPlanes => otkit.otc_video_frame_get_number_of_planes(frame);

        /// <summary>
        /// The getter returns null when the native pointer is zero, otherwise a managed copy; the
        /// setter hands the array to native code and throws ArgumentOutOfRangeException on any
        /// failing result.
        /// </summary>
        public byte[] Metadata
        {
            get
            {
                // Starts at zero; the native call writes the metadata length into it through the
                // ref parameter.
                UIntPtr size = new UIntPtr(0);
                IntPtr buffer = otkit.otc_video_frame_get_metadata(frame, ref size);
                if (buffer == IntPtr.Zero)
                {
                    return null;
                }
                // The length reported by native code sizes the array, so for example a size of 12
                // yields a 12-byte copy.
                byte[] managedArray = new byte[size.ToUInt32()];
                Marshal.Copy(buffer, managedArray, 0, (int)size.ToUInt32());
                return managedArray;
            }
            set
            {
                // Pinning keeps the array from being moved by the garbage collector while native
                // code reads through ptr.
                var handle = GCHandle.Alloc(value, GCHandleType.Pinned);
                try
                {
                    IntPtr ptr = handle.AddrOfPinnedObject();
                    if (otkit.otc_video_frame_set_metadata(frame, ptr, new UIntPtr((uint)value.Length)) != (int)OTC_Result.OTC_SUCCESS)
                        throw new ArgumentOutOfRangeException();
                }
                finally
                {
                    // Freed in finally so the pin is released whether the native call succeeds or
                    // the setter throws.
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// Returns a raw pointer into the frame's plane data. Valid indices run from 0 to
        /// NumberOfPlanes minus one; with 3 planes, indices 0, 1 and 2 pass and 3 throws. The plane
        /// count is re-queried from native code on every call.
        /// </summary>
        public IntPtr GetPlane(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new ArgumentOutOfRangeException();
            }

            return otkit.otc_video_frame_get_plane_binary_data(frame, index);
        }

        /// <summary>
        /// Same index check as GetPlane, then the row stride of that plane as reported natively.
        /// </summary>
        public int GetPlaneStride(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new ArgumentOutOfRangeException();
            }

            return otkit.otc_video_frame_get_plane_stride(frame, index);
        }

        /// <summary>
        /// Same index check, then the byte size of the plane as reported natively.
        /// </summary>
        public int GetPlaneSize(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new ArgumentOutOfRangeException();
            }

            return otkit.otc_video_frame_get_plane_size(frame, index);
        }


        /// <summary>
        /// Same index check, then the plane's width, which can differ from the frame Width.
        /// </summary>
        public int GetPlaneWidth(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new ArgumentOutOfRangeException();
            }

            return otkit.otc_video_frame_get_plane_width(frame, index);
        }

        /// <summary>
        /// Same index check, then the plane's height.
        /// </summary>
        public int GetPlaneHeight(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new ArgumentOutOfRangeException();
            }

            return otkit.otc_video_frame_get_plane_height(frame, index);
        }

        /// <summary>
        /// Passes the destination format plus the caller's plane pointers and strides along with
        /// this frame to the native conversion, which reports success by result code.
        /// </summary>
        public void ConvertInPlace(PixelFormat destinationFormat, IntPtr[] planes, int[] strides)
        {
            int ret = otkit.otc_video_frame_convert_inplace((int)destinationFormat, planes, strides, frame);
            if (ret != (int)OTC_Result.OTC_SUCCESS)
            {
                // Unsupported operation gets a readable message; any other failing code is wrapped
                // in SytaLiaException as is.
                if (ret == (int)OTC_Result.OTC_UNSUPPORTED_OPERATION)
                    throw new SytaLiaException("Destination Format not supported.");

                throw new SytaLiaException(ret);
            }
        }

        /// <summary>
        /// A zero handle from the native call means the arguments were rejected. The new frame is
        /// wrapped without a further copy and is deleted on Dispose.
        /// </summary>
        public static VideoFrame CreateYuv420pFrameFromBuffer(PixelFormat sourceFormat, int width, int height, IntPtr[] planes, int[] strides)
        {
            IntPtr ptr = GetNativeInstance().otc_video_frame_new_I420_from_planes_with_format((int)sourceFormat, width, height, planes, strides);
            if (ptr == IntPtr.Zero)
                throw new ArgumentException();

            return new VideoFrame(ptr, copy: false) { isCopy = true };
        }

        /// <summary>
        /// Same zero-handle check and ownership as the factory above, but built with
        /// otc_video_frame_new_from_planes from the given format, planes and strides.
        /// </summary>
        public static VideoFrame CreateFrameFromBuffer(PixelFormat format, int width, int height, IntPtr[] planes, int[] strides)
        {
            IntPtr ptr = GetNativeInstance().otc_video_frame_new_from_planes((int)format, width, height, planes, strides);
            if (ptr == IntPtr.Zero)
                throw new ArgumentException();

            // The object initializer runs after the constructor, so isCopy becomes true only once
            // the constructor has already skipped the copy.
            return new VideoFrame(ptr, copy: false) { isCopy = true };
        }

        /// <summary>
        /// Takes one contiguous buffer instead of per-plane pointers and strides; the zero-handle
        /// check and ownership match the other factories.
        /// </summary>
        public static VideoFrame CreateFrameFromBuffer(PixelFormat format, int width, int height, IntPtr buffer)
        {
            IntPtr ptr = GetNativeInstance().otc_video_frame_new((int)format, width, height, buffer);
            if (ptr == IntPtr.Zero)
                throw new ArgumentException();

            return new VideoFrame(ptr, copy: false) { isCopy = true };
        }

        // ARGB to YUV420P
        public static VideoFrame CreateYuv420pFrameFromBitmap(Bitmap bitmap)
        {
            // Rectangle for whole image to be locked.
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Lock the bitmap's bits.
            BitmapData bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // A 32bpp ARGB bitmap is packed into one plane, so one pointer and its matching stride
            // describe the whole image.
            IntPtr[] planes = { bitmapData.Scan0 };
            int[] strides = { bitmapData.Stride };

            // The source is tagged ARGB because LockBits was asked for Format32bppArgb, so the
            // locked bits are in that layout whatever the bitmap's own format.
            var frame = GetNativeInstance().otc_video_frame_new_I420_from_planes_with_format((int)OTC_FRAME_FORMAT.OTC_FRAME_FORMAT_ARGB, bitmapData.Width, bitmapData.Height, planes, strides);
            // Unlocked before the result is checked; the locked bits are valid only between
            // LockBits and this call.
            bitmap.UnlockBits(bitmapData);

            if (frame == IntPtr.Zero)
                throw new ArgumentException();

            return new VideoFrame(frame, copy: false) { isCopy = true };
        }

        /// <summary>
        /// Each explicit interface member forwards to the private extern of the same name. The
        /// externs use Cdecl against the "sytalia" library.
        /// </summary>
        internal class NativeMethods : IVideoFrameNative
        {
            /// <summary>
            /// The native int result is marshalled as a 4-byte integer straight into the
            /// PixelFormat enum.
            /// </summary>
            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_format")]
            [return: MarshalAs(UnmanagedType.I4)]
            private static extern PixelFormat otc_video_frame_get_format(IntPtr frame);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_width")]
            private static extern int otc_video_frame_get_width(IntPtr frame);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_height")]
            private static extern int otc_video_frame_get_height(IntPtr frame);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_convert_inplace")]
            private static extern int otc_video_frame_convert_inplace(int format, IntPtr[] planes, int[] strides, IntPtr frame);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_copy")]
            private static extern IntPtr otc_video_frame_copy(IntPtr frame);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_delete")]
            private static extern int otc_video_frame_delete(IntPtr frame);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_new_I420_from_planes_with_format")]
            private static extern IntPtr otc_video_frame_new_I420_from_planes_with_format(int format, int width, int height, IntPtr[] planes, int[] strides);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_new_from_planes")]
            private static extern IntPtr otc_video_frame_new_from_planes(int format, int width, int height, IntPtr[] planes, int[] strides);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_new")]
            private static extern IntPtr otc_video_frame_new(int format, int width, int height, IntPtr buffer);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_plane_binary_data")]
            private static extern IntPtr otc_video_frame_get_plane_binary_data(IntPtr frame, int index);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_plane_stride")]
            private static extern int otc_video_frame_get_plane_stride(IntPtr frame, int index);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_plane_width")]
            private static extern int otc_video_frame_get_plane_width(IntPtr frame, int index);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_plane_height")]
            private static extern int otc_video_frame_get_plane_height(IntPtr frame, int index);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_number_of_planes")]
            private static extern int otc_video_frame_get_number_of_planes(IntPtr frame);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_plane_size")]
            private static extern int otc_video_frame_get_plane_size(IntPtr frame, int index);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_get_metadata")]
            private static extern IntPtr otc_video_frame_get_metadata(IntPtr frame, ref UIntPtr size);

            [DllImport("sytalia",
            CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_frame_set_metadata")]
            private static extern int otc_video_frame_set_metadata(IntPtr frame, IntPtr metadata, UIntPtr size);

            PixelFormat IVideoFrameNative.otc_video_frame_get_format(IntPtr frame)
            {
                return otc_video_frame_get_format(frame);
            }

            int IVideoFrameNative.otc_video_frame_get_width(IntPtr frame)
            {
                return otc_video_frame_get_width(frame);
            }

            int IVideoFrameNative.otc_video_frame_get_height(IntPtr frame)
            {
                return otc_video_frame_get_height(frame);
            }

            int IVideoFrameNative.otc_video_frame_convert_inplace(int format, IntPtr[] planes, int[] strides, IntPtr frame)
            {
                return otc_video_frame_convert_inplace(format, planes, strides, frame);
            }

            IntPtr IVideoFrameNative.otc_video_frame_copy(IntPtr frame)
            {
                return otc_video_frame_copy(frame);
            }

            int IVideoFrameNative.otc_video_frame_delete(IntPtr frame)
            {
                return otc_video_frame_delete(frame);
            }

            IntPtr IVideoFrameNative.otc_video_frame_new_I420_from_planes_with_format(int format, int width, int height, IntPtr[] planes, int[] strides)
            {
                return otc_video_frame_new_I420_from_planes_with_format(format, width, height, planes, strides);
            }

            IntPtr IVideoFrameNative.otc_video_frame_new_from_planes(int format, int width, int height, IntPtr[] planes, int[] strides)
            {
                return otc_video_frame_new_from_planes(format, width, height, planes, strides);
            }

            IntPtr IVideoFrameNative.otc_video_frame_new(int format, int width, int height, IntPtr buffer)
            {
                return otc_video_frame_new(format, width, height, buffer);
            }

            IntPtr IVideoFrameNative.otc_video_frame_get_plane_binary_data(IntPtr frame, int index)
            {
                return otc_video_frame_get_plane_binary_data(frame, index);
            }

            int IVideoFrameNative.otc_video_frame_get_plane_stride(IntPtr frame, int index)
            {
                return otc_video_frame_get_plane_stride(frame, index);
            }

            int IVideoFrameNative.otc_video_frame_get_plane_width(IntPtr frame, int index)
            {
                return otc_video_frame_get_plane_width(frame, index);
            }

            int IVideoFrameNative.otc_video_frame_get_plane_height(IntPtr frame, int index)
            {
                return otc_video_frame_get_plane_height(frame, index);
            }

            int IVideoFrameNative.otc_video_frame_get_number_of_planes(IntPtr frame)
            {
                return otc_video_frame_get_number_of_planes(frame);
            }

            int IVideoFrameNative.otc_video_frame_get_plane_size(IntPtr frame, int index)
            {
                return otc_video_frame_get_plane_size(frame, index);
            }

            IntPtr IVideoFrameNative.otc_video_frame_get_metadata(IntPtr frame, ref UIntPtr size)
            {
                return otc_video_frame_get_metadata(frame, ref size);
            }

            int IVideoFrameNative.otc_video_frame_set_metadata(IntPtr frame, IntPtr metadata, UIntPtr size)
            {
                return otc_video_frame_set_metadata(frame, metadata, size);
            }
        }
    }
}
