using System;

namespace SytaLia
{
	/**
     * @class AudioData
     *
     * @brief A structure holding audio samples recorded or rendered by SytaLia.
     */
    public struct AudioData {
		/// <summary>
		/// Field order and types follow the native layout; the channel and sample counts use
		/// UIntPtr so they match a native pointer-sized unsigned size.
		/// </summary>
		private IntPtr sample_buffer;
		private int bits_per_sample;
		private int sample_rate;
		private UIntPtr number_of_channels;
		private UIntPtr number_of_samples;
		public IntPtr SampleBuffer{ get { return this.sample_buffer; } }
		public int BitsPerSample{ get { return this.bits_per_sample; } }
		public int SampleRate{ get { return this.sample_rate; } }
		public UIntPtr NumberOfChannels{ get { return this.number_of_channels; } }
		public UIntPtr NumberOfSamples{ get { return this.number_of_samples; } }
    }
}
