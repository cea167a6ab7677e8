/*
 * Declares the structs and Cdecl delegate types used to pass data and callbacks to and from native
 * libraries. These are the dshow_capturer format record and frame callback that DshowCapturer
 * uses, a pair of pointers for a JVM context, and a family of audio device callbacks. Each audio
 * callback receives the native device pointer and an opaque user_data pointer that is handed back
 * to it.
 */
using System;
using System.Runtime.InteropServices;

using context = System.IntPtr;
using session = System.IntPtr;
using audio_device = System.IntPtr;

namespace SytaLia
{
    /// <summary>
    /// Field order and int widths must match the native struct, because get_format and
    /// get_best_format write into it by ref; DshowCapturer casts pixel_format to PixelFormat.
    /// </summary>
    internal struct dshow_capturer_format
    {
        public int width;
        public int height;
        public int fps;
        public int pixel_format;
    }

	/// <summary>
	/// Native code invokes this through a function pointer, so the delegate instance has to stay
	/// reachable; DshowCapturer holds it in a GCHandle.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void dshow_capturer_cb_on_frame(IntPtr frame);



    internal struct JVMContext
	{
		public IntPtr jvm;
		public IntPtr context;
	}

    /// <summary>
    /// A bool return is marshalled by default as a four-byte Win32 BOOL, so the native caller reads
    /// an int-sized result.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_destroy_audio_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_destroy_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_destroy_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_get_audio_capture_settings_delegate(IntPtr audio_device, IntPtr user_data, ref OTCAudioDeviceSettings settings);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_get_audio_render_settings_delegate(IntPtr audio_device, IntPtr user_data, ref OTCAudioDeviceSettings settings);

	/// <summary>
	/// The delay callbacks return an int count instead of a success flag.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate int on_get_estimated_audio_capture_delay_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate int on_get_estimated_audio_render_delay_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_init_audio_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_init_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_init_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_is_audio_capturer_initialized_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_is_audio_capturer_started_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_is_audio_renderer_initialized_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_is_audio_renderer_started_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_start_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_start_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_stop_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate bool on_stop_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);
}
