/*
 * Public video frame transform hook, with Cdecl callback types for native frame transforms and for
 * returning a models path given a file name and extension.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    public interface ICustomVideoTransformer
    {
    	void Transform(VideoFrame frame);
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_publisher_video_frame_transform_delegate(IntPtr userData, IntPtr frame);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate string on_get_models_path_delegate(IntPtr userData, string fileNamePtr, string fileExtensionPtr);
}
