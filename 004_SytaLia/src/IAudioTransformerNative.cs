/*
 * Creates a native audio transformer around a managed delegate and user data, and deletes it by
 * the returned handle.
 */
using System;

namespace SytaLia
{
    internal interface IAudioTransformerNative
    {
        IntPtr otc_audio_transformer_create(MediaTransformerType type, String name, String properties, on_publisher_audio_data_transform_delegate transformer, IntPtr userData);

        int otc_audio_transformer_delete(IntPtr audio_transformer);
    }
}
