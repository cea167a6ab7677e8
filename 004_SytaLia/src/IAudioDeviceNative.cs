/*
 * Native audio entry points for moving sample buffers to and from the device, installing an
 * AudioDeviceCallbacks table, listing and selecting input and output devices, and restarting input
 * or output.
 */
using System;

namespace SytaLia
{
    internal interface IAudioDeviceNative
    {
        /// <summary>
        /// Reads render data into the caller's buffer and returns a UIntPtr count, unlike the
        /// capture write below, which returns an int.
        /// </summary>
        UIntPtr otc_audio_device_read_render_data(IntPtr buffer, UIntPtr number_of_samples);

        int otc_audio_device_write_capture_data(IntPtr buffer, UIntPtr number_of_samples);

        int otc_set_audio_device(ref AudioDeviceCallbacks audio_device_cb);

        /// <summary>
        /// Input enumeration works on one handle: create it, query its size and the id or name at
        /// an index, then pass it to the delete call.
        /// </summary>
        IntPtr otc_audio_module_input_device_enumerator_new();

        int otc_audio_module_input_device_enumerator_size(IntPtr device_enumerator);

        String otc_audio_module_input_device_enumerator_get_device_id(IntPtr device_enumerator, int device_index);

        String otc_audio_module_input_device_enumerator_get_device_name(IntPtr device_enumerator, int device_index);

        int otc_audio_module_input_device_enumerator_delete(IntPtr device_enumerator);

        int otc_audio_module_input_device_select(String device_id);

        IntPtr otc_audio_module_output_device_enumerator_new();

        int otc_audio_module_output_device_enumerator_size(IntPtr device_enumerator);

        String otc_audio_module_output_device_enumerator_get_device_id(IntPtr device_enumerator, int device_index);

        String otc_audio_module_output_device_enumerator_get_device_name(IntPtr device_enumerator, int device_index);

        int otc_audio_module_output_device_enumerator_delete(IntPtr device_enumerator);

        int otc_audio_module_output_device_select(String device_id);

        int otc_audio_device_restart_input();

        int otc_audio_device_restart_output();
    }
}
