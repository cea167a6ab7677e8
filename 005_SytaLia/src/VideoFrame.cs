/*
 * Wraps a native video frame pointer, with two flags chosen at construction: whether to copy the
 * incoming frame, and whether Dispose deletes the native frame. Size, format, plane count, plane
 * data and metadata are read through native calls on each access rather than cached. Static
 * factories build new native frames from raw planes, a single buffer or a Bitmap and take
 * ownership of the result. ConvertInPlace writes this frame's content into caller-supplied planes
 * in another format.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SytaLia
{
    public class VideoFrame : IDisposable
    {
        #region Internal Properties
        /// <summary>
        /// Native frame pointer: either a copy made by the constructor or the caller's pointer as
        /// given.
        /// </summary>
        internal IntPtr frame;
        /// <summary>
        /// False for frames borrowed from native code, such as those passed to a custom video
        /// transformer, so disposal leaves them alone.
        /// </summary>
        internal bool deleteInternalReferenceOnDispose;
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;
        #endregion

        #region PInvoke
        /// <summary>
        /// Cdecl bindings to the native library. For the functions returning int that this class
        /// checks, zero means success.
        /// </summary>
        static class NativeMethods
        {
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern PixelFormat otc_video_frame_get_format(IntPtr frame);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_get_width(IntPtr frame);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_get_height(IntPtr frame);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_convert_inplace(int format, IntPtr[] planes, int[] strides, IntPtr frame);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr otc_video_frame_copy(IntPtr frame);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_delete(IntPtr frame);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr otc_video_frame_new_I420_from_planes_with_format(int format, int width, int height, IntPtr[] planes, int[] strides);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr otc_video_frame_new_from_planes(int format, int width, int height, IntPtr[] planes, int[] strides);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr otc_video_frame_new(int format, int width, int height, IntPtr buffer);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr otc_video_frame_get_plane_binary_data(IntPtr frame, int index);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_get_plane_stride(IntPtr frame, int index);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_get_plane_width(IntPtr frame, int index);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_get_plane_height(IntPtr frame, int index);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_get_number_of_planes(IntPtr frame);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_get_plane_size(IntPtr frame, int index);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr otc_video_frame_get_metadata(IntPtr frame, ref UIntPtr size);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int otc_video_frame_set_metadata(IntPtr frame, IntPtr metadata, UIntPtr size);
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Ownership follows from the two flags. onFrame copies and deletes its own copy, the
        /// factories adopt the new frame without copying and delete it, and the video transform
        /// callback neither copies nor deletes.
        /// </summary>
        internal VideoFrame(IntPtr frame, bool copy = true, bool deleteInternalReferenceOnDispose = true)
        {
            this.deleteInternalReferenceOnDispose = deleteInternalReferenceOnDispose;
            if (copy)
            {
                this.frame = NativeMethods.otc_video_frame_copy(frame);
            }
            else
            {
                // Taken as it is; whether it is deleted later depends only on
                // deleteInternalReferenceOnDispose.
                this.frame = frame;
            }
        }

        #endregion

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Marked first so the native delete runs at most once per instance.
                disposedValue = true;
                try
                {
                    if (deleteInternalReferenceOnDispose)
                    {
                        // A nonzero native result is only logged, and exceptions are caught and
                        // logged too, so disposal never throws.
                        int result = NativeMethods.otc_video_frame_delete(frame);
                        if (result != 0)
                        {
                            Logger.Warn("VideoFrame", "Dispose", "Error deleting frame [{0}]", result);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Info("VideoFrame", "Dispose", "Error: {0}", e.ToString());
                }
            }
        }

        // This code added to correctly implement the disposable pattern.
        ~VideoFrame()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Each property calls into native code on every read, so nothing is cached on the managed
        /// side.
        /// </summary>
        public int Width { get { return NativeMethods.otc_video_frame_get_width(frame); } }
        public int Height { get { return NativeMethods.otc_video_frame_get_height(frame); } }
        public PixelFormat PixelFormat { get { return NativeMethods.otc_video_frame_get_format(frame); } }
        public int NumberOfPlanes { get { return  NativeMethods.otc_video_frame_get_number_of_planes(frame); } }
        /// <summary>
        /// The setter pins the array only for the native call and releases the pin on both paths; a
        /// nonzero native result becomes ArgumentOutOfRangeException. The getter returns null when
        /// the frame has no metadata pointer, otherwise size bytes read from it.
        /// </summary>
        public Byte[] Metadata { set {
                GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
                IntPtr metadataPtr = handle.AddrOfPinnedObject();

                if (NativeMethods.otc_video_frame_set_metadata(frame, metadataPtr, (UIntPtr)(uint)value.Length) != 0)
                {
                    handle.Free();
                    throw new System.ArgumentOutOfRangeException();
                }

                handle.Free();
            }
            get {
                UIntPtr size = (UIntPtr)0;
                IntPtr metadataPtr = NativeMethods.otc_video_frame_get_metadata(frame, ref size);
                if (metadataPtr == IntPtr.Zero)
                {
                    return null;
                }
                // Copied into a fresh array, so changes to the result do not reach the native
                // frame.
                Byte[] metadata = new Byte[size.ToUInt32()];
                Marshal.Copy(metadataPtr, metadata, 0, (int)size.ToUInt32());
                return metadata;
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Every plane accessor checks the index against NumberOfPlanes, itself a native call,
        /// before asking native code. GetPlane returns the native pointer without copying the data.
        /// </summary>
        public IntPtr GetPlane(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            return NativeMethods.otc_video_frame_get_plane_binary_data(frame, index);
        }
        public int GetPlaneStride(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            return NativeMethods.otc_video_frame_get_plane_stride(frame, index);
        }
        public int GetPlaneSize(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            return NativeMethods.otc_video_frame_get_plane_size(frame, index);
        }
        public int GetPlaneWidth(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            return NativeMethods.otc_video_frame_get_plane_width(frame, index);
        }
        public int GetPlaneHeight(int index)
        {
            if (index < 0 || index >= NumberOfPlanes)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            return NativeMethods.otc_video_frame_get_plane_height(frame, index);
        }

        /// <summary>
        /// Asks native code to convert this frame into destinationFormat using the caller's planes
        /// and strides. UnexpectedError is reported as an unsupported destination format, and any
        /// other nonzero code as a SytaLiaException carrying that code.
        /// </summary>
        public void ConvertInPlace(PixelFormat destinationFormat, IntPtr[] planes, int[] strides)
        {
            var returnCode = NativeMethods.otc_video_frame_convert_inplace((int)destinationFormat, planes, strides, frame);
            if (returnCode != 0)
            {
                if(returnCode == (int)ErrorCode.UnexpectedError)
                {
                    throw new SytaLiaException("Destination Format not supported.");
                }
                throw new SytaLiaException(returnCode);
            }
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Builds a YUV420p frame from planes in sourceFormat. A zero native result becomes
        /// ArgumentException, and the returned wrapper owns the new native frame and deletes it on
        /// dispose.
        /// </summary>
        public static VideoFrame CreateYuv420pFrameFromBuffer(PixelFormat sourceFormat, int width, int height, IntPtr[] planes, int[] strides)
        {
            // Source Planes and Strides will be copied internally
            IntPtr newFrame = NativeMethods.otc_video_frame_new_I420_from_planes_with_format((int)sourceFormat, width, height, planes, strides);
            if (newFrame == IntPtr.Zero)
            {
                throw new System.ArgumentException();
            }
            return new VideoFrame(newFrame, false, true);
        }

        /// <summary>
        /// Creates a frame in the given format from per-plane pointers and strides. Ownership and
        /// failure handling match the YUV420p factory.
        /// </summary>
        public static VideoFrame CreateFrameFromBuffer(PixelFormat format, int width, int height, IntPtr[] planes, int[] strides)
        {
            // Source Buffer will be copied internally
            IntPtr newFrame = NativeMethods.otc_video_frame_new_from_planes((int)format, width, height, planes, strides);
            if (newFrame == IntPtr.Zero)
            {
                throw new System.ArgumentException();
            }
            return new VideoFrame(newFrame, false, true);
        }

        /// <summary>
        /// Single-buffer variant that takes one buffer instead of planes, with the same ownership
        /// and failure handling.
        /// </summary>
        public static VideoFrame CreateFrameFromBuffer(PixelFormat format, int width, int height, IntPtr buffer)
        {
            // Source Buffer will be copied internally
            IntPtr newFrame = NativeMethods.otc_video_frame_new((int)format, width, height, buffer);
            if (newFrame == IntPtr.Zero)
            {
                throw new System.ArgumentException();
            }
            return new VideoFrame(newFrame, false, true);
        }

        /// <summary>
        /// Locks the whole bitmap as 32-bit ARGB and passes its Scan0 pointer and stride as a
        /// single plane tagged FormatArgb32.
        /// </summary>
        public static VideoFrame CreateYuv420pFrameFromBitmap(Bitmap bitmap)
        {
            // New Frame will copy and properly convert remaning data.
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bmpData =
                bitmap.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IntPtr[] planes = new IntPtr[1] { bmpData.Scan0 };
            int[] strides = new int[1] { bmpData.Stride };

            IntPtr newFrame = NativeMethods.otc_video_frame_new_I420_from_planes_with_format((int)PixelFormat.FormatArgb32, bmpData.Width, bmpData.Height, planes, strides);
            // Unlocked before the zero check, so the bitmap is released even when frame creation
            // fails.
            bitmap.UnlockBits(bmpData);
            if (newFrame ==IntPtr.Zero)
            {
                throw new System.ArgumentException();
            }
            return new VideoFrame(newFrame, false, true);
        }
        #endregion
    }
}
