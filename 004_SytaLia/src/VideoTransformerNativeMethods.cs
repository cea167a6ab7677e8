/*
 * Implements IVideoTransformerNative by forwarding each method, arguments and result unchanged, to
 * the same-named export of the native "sytalia" library.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    internal
    class VideoTransformerNativeMethods : IVideoTransformerNative
    {
        /// <summary>
        /// The transformer delegate becomes a native function pointer. It must stay referenced
        /// while the transformer exists, or the collector may free it while native code still calls
        /// it.
        /// </summary>
        [DllImport("sytalia", CharSet = CharSet.Ansi, BestFitMapping = false, CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_transformer_create")]
        static extern System.IntPtr otc_video_transformer_create(MediaTransformerType type, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string properties, on_publisher_video_frame_transform_delegate transformer, System.IntPtr userData);

        [DllImport("sytalia", CharSet = CharSet.Ansi, BestFitMapping = false, CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_video_transformer_delete")]
        static extern int otc_video_transformer_delete(System.IntPtr video_transformer);

        /// <summary>
        /// An explicit implementation cannot be called by its simple name, so the unqualified call
        /// inside binds to the private extern rather than recursing.
        /// </summary>
        IntPtr IVideoTransformerNative.otc_video_transformer_create(MediaTransformerType type, string name, string properties, on_publisher_video_frame_transform_delegate transformer, IntPtr userData)
        {
            return otc_video_transformer_create(type, name, properties, transformer, userData);
        }

        int IVideoTransformerNative.otc_video_transformer_delete(IntPtr video_transformer)
        {
            return otc_video_transformer_delete(video_transformer);
        }
    }
}
