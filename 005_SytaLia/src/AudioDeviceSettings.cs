namespace SytaLia
{
    /// <summary>
    ///  Class containing settings to be used to initialize and configure the AudioDevice.
    /// </summary>
    public class AudioDeviceSettings
    {    
		/// <summary>
		/// List of valid sampling rates. (Not implemented)
        /// </summary>
        public int SamplingRate;

		/// <summary>
		/// Number of microphone channels (Not implemented) 
        /// </summary>
        public int NumChannels;
    }
}
