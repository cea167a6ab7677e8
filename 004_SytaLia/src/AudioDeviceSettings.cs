/*
 * Plain holder for an audio device's sampling rate and channel count.
 */
namespace SytaLia

{
    public class AudioDeviceSettings
    {
        public int SamplingRate;
        public int NumChannels;

        public AudioDeviceSettings()
        {
        }
    }
}
