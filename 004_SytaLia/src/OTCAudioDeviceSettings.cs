/*
 * Sampling rate and channel count that the audio settings callbacks fill in place.
 */
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct OTCAudioDeviceSettings
    {
        public int sampling_rate;
        public int num_channels;
    }
}
