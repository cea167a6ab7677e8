/*
 * Read-only view of one block of audio passed from native code. The fields have no setters, so
 * their values come only from marshalling, and their declaration order fixes the marshalled
 * layout.
 */
using System;

namespace SytaLia
{
    public struct AudioData
    {
        private IntPtr sample_buffer;
        private int bits_per_sample;
        private int sample_rate;
        private UIntPtr number_of_channels;
        private UIntPtr number_of_samples;

        public IntPtr SampleBuffer { get { return sample_buffer; } }
        public int BitsPerSample { get { return bits_per_sample; } }
        public int SampleRate { get { return sample_rate; } }
        public UIntPtr NumberOfChannels { get { return number_of_channels; } }
        public UIntPtr NumberOfSamples { get { return number_of_samples; } }
    }
}
