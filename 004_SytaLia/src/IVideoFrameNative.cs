/*
 * Native video frame access. It creates frames from a buffer or from plane pointers with strides,
 * converts, copies or deletes them, reads format, size and per-plane data, and gets or sets
 * metadata.
 */
using System;

namespace SytaLia
{
    internal interface IVideoFrameNative
    {
        PixelFormat otc_video_frame_get_format(IntPtr frame);

        int otc_video_frame_get_width(IntPtr frame);

        int otc_video_frame_get_height(IntPtr frame);

        /// <summary>
        /// The planes and strides arrays are parallel, with one pointer and one stride per plane,
        /// as in the plane-based constructors below.
        /// </summary>
        int otc_video_frame_convert_inplace(int format, IntPtr[] planes, int[] strides, IntPtr frame);

        IntPtr otc_video_frame_copy(IntPtr frame);

        int otc_video_frame_delete(IntPtr frame);

        IntPtr otc_video_frame_new_I420_from_planes_with_format(int format, int width, int height, IntPtr[] planes, int[] strides);

        IntPtr otc_video_frame_new_from_planes(int format, int width, int height, IntPtr[] planes, int[] strides);

        IntPtr otc_video_frame_new(int format, int width, int height, IntPtr buffer);

        IntPtr otc_video_frame_get_plane_binary_data(IntPtr frame, int index);

        int otc_video_frame_get_plane_stride(IntPtr frame, int index);

        int otc_video_frame_get_plane_width(IntPtr frame, int index);

        int otc_video_frame_get_plane_height(IntPtr frame, int index);

        int otc_video_frame_get_number_of_planes(IntPtr frame);

        int otc_video_frame_get_plane_size(IntPtr frame, int index);

        /// <summary>
        /// The metadata size is returned through the ref UIntPtr alongside the returned pointer.
        /// </summary>
        IntPtr otc_video_frame_get_metadata(IntPtr frame, ref UIntPtr size);

        int otc_video_frame_set_metadata(IntPtr frame, IntPtr metadata, UIntPtr size);
    }
}
