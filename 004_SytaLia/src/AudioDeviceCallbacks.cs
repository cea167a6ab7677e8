/*
 * Describes, as a sequentially laid out struct, the table of callbacks that native audio code uses
 * to drive a custom audio device, and is passed by reference to otc_set_audio_device in
 * IAudioDeviceNative. Each entry is a Cdecl delegate that receives the native device pointer and a
 * user_data pointer. The lifecycle entries report success as a Boolean, the delay entries return
 * an int, and the settings entries fill an OTCAudioDeviceSettings in place. The managed
 * IAudioDevice interface mirrors the same init, start, stop, query and destroy steps for capture
 * and render.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    /// <summary>
    /// Field order, not the order of the delegate type declarations above, fixes the native layout,
    /// so fields must not be reordered, inserted or removed unless the native struct changes to
    /// match.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AudioDeviceCallbacks
    {
        /// <summary>
        /// Boolean and bool are the same type, and with no MarshalAs attribute a delegate's Boolean
        /// return is marshaled as a 4-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_destroy_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_destroy_audio_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_destroy_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

        /// <summary>
        /// The callback writes the sampling rate and channel count into the caller's struct through
        /// the ref parameter, alongside its bool result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate bool on_get_audio_capture_settings_delegate(IntPtr audio_device, IntPtr user_data, ref OTCAudioDeviceSettings settings);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate bool on_get_audio_render_settings_delegate(IntPtr audio_device, IntPtr user_data, ref OTCAudioDeviceSettings settings);

        /// <summary>
        /// Returns an estimated delay as a plain int, and the struct carries no unit for it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int on_get_estimated_audio_capture_delay_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int on_get_estimated_audio_render_delay_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_init_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_init_audio_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_init_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_is_audio_capturer_initialized_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_is_audio_capturer_started_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_is_audio_renderer_initialized_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_is_audio_renderer_started_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_start_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_start_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_stop_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate Boolean on_stop_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

        /// <summary>
        /// If native code keeps these function pointers after otc_set_audio_device returns, the
        /// delegate instances stored here must stay referenced from managed code, because a
        /// marshaled function pointer does not keep its delegate alive.
        /// </summary>
        internal on_init_audio_delegate on_init_audio;

        internal on_destroy_audio_delegate on_destroy_audio;

        internal on_init_audio_capturer_delegate on_init_audio_capturer;

        internal on_destroy_audio_capturer_delegate on_destroy_audio_capturer;

        internal on_start_audio_capturer_delegate on_start_audio_capturer;

        internal on_stop_audio_capturer_delegate on_stop_audio_capturer;

        internal on_is_audio_capturer_initialized_delegate on_is_audio_capturer_initialized;

        internal on_is_audio_capturer_started_delegate on_is_audio_capturer_started;

        internal on_get_estimated_audio_capture_delay_delegate on_get_estimated_audio_capture_delay;

        internal on_get_audio_capture_settings_delegate on_get_audio_capture_settings;

        internal on_init_audio_renderer_delegate on_init_audio_renderer;

        internal on_destroy_audio_renderer_delegate on_destroy_audio_renderer;

        internal on_start_audio_renderer_delegate on_start_audio_renderer;

        internal on_stop_audio_renderer_delegate on_stop_audio_renderer;

        internal on_is_audio_renderer_initialized_delegate on_is_audio_renderer_initialized;

        internal on_is_audio_renderer_started_delegate on_is_audio_renderer_started;

        internal on_get_estimated_audio_render_delay_delegate on_get_estimated_audio_render_delay;

        internal on_get_audio_render_settings_delegate on_get_audio_render_settings;

        /// <summary>
        /// Pointer-sized value copied along with the struct; each delegate has a user_data
        /// parameter of the same type.
        /// </summary>
        internal IntPtr userData;

        /// <summary>
        /// Private and never assigned in the struct, so it always stays IntPtr.Zero while still
        /// taking a pointer-sized slot at the end of the layout.
        /// </summary>
        private IntPtr reserved;
    }
}
