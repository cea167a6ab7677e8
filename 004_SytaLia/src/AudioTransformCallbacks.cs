/*
 * Forwards each native audio-transform callback to the managed transformer that its user-data
 * pointer refers to.
 */
using System;

namespace SytaLia
{
    internal static class AudioTransformCallbacks
    {
        internal static void AudioTransformOnTransform(IntPtr userData, AudioData audioData)
        {
            ICustomAudioTransformer audioTransformer = IntPtrHelper.FromIntPtr<ICustomAudioTransformer>(userData);
            // If the pointer yields no transformer, the call returns without transforming.
            if (audioTransformer == null)
            {
                return;
            }

            audioTransformer.Transform(audioData);
        }
    }
}
