/*
 * Creates a native video transformer around a managed delegate and user data, and deletes it by
 * the returned handle.
 */
using System;

namespace SytaLia
{
    internal interface IVideoTransformerNative
    {
        IntPtr otc_video_transformer_create(MediaTransformerType type, String name, String properties, on_publisher_video_frame_transform_delegate transformer, IntPtr userData);

        int otc_video_transformer_delete(IntPtr video_transformer);
    }

}
