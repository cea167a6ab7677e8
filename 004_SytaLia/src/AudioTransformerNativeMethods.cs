/*
 * Declares the sytalia library's native audio-transformer create and delete functions and exposes
 * them only through explicit IAudioTransformerNative implementations, each passing its arguments
 * through unchanged and returning the native result.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    internal
    class AudioTransformerNativeMethods : IAudioTransformerNative
    {
        /// <summary>
        /// ANSI strings with best-fit mapping off keep unmappable characters from being swapped for
        /// look-alikes, and the Cdecl convention must match the native export.
        /// </summary>
        [DllImport("sytalia", CharSet = CharSet.Ansi, BestFitMapping = false, CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_audio_transformer_create")]
        static extern System.IntPtr otc_audio_transformer_create(MediaTransformerType type, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string properties, on_publisher_audio_data_transform_delegate transformer, System.IntPtr userData);

        [DllImport("sytalia", CharSet = CharSet.Ansi, BestFitMapping = false, CallingConvention = CallingConvention.Cdecl, EntryPoint = "otc_audio_transformer_delete")]
        static extern int otc_audio_transformer_delete(System.IntPtr audio_transformer);

        /// <summary>
        /// The native side holds the transformer delegate, so it must stay referenced while the
        /// native transformer exists.
        /// </summary>
        IntPtr IAudioTransformerNative.otc_audio_transformer_create(MediaTransformerType type, string name, string properties, on_publisher_audio_data_transform_delegate transformer, IntPtr userData)
        {
            return otc_audio_transformer_create(type, name, properties, transformer, userData);
        }

        int IAudioTransformerNative.otc_audio_transformer_delete(IntPtr audio_transformer)
        {
            return otc_audio_transformer_delete(audio_transformer);
        }
    }
}
