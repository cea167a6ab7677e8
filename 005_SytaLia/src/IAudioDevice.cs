namespace SytaLia
{
	/// <summary>
	/// Custom audio device driven by the SDK audio bus. Capture and render sides each follow Init,
	/// Start, Stop, Destroy on their own, and the Is* queries should report that state exactly,
	/// since the bus uses them to decide its next call.
	/// </summary>
	public interface IAudioDevice
	{
		/// <summary>
		/// Initializes audio device.
		/// </summary>
		/// <param name="audioBus">Used to process audio data for audio send/recv.</param>
		void InitAudio(AudioDevice.AudioBus audioBus);

		/// <summary>
		/// Destroys audio and releases any used resource.
		/// </summary>
		void DestroyAudio();

		/// <summary>
		/// Prepares the audio device for capturing.
		/// </summary>
		void InitAudioCapturer();

		/// <summary>
		/// Releases any audio resources session prepared via <seealso cref="InitAudioCapturer()"/>
		/// </summary>
		void DestroyAudioCapturer();

		/// <summary>
		/// Called by SDK Audio Bus to start capturing audio.
		/// Device must tell the bus to start asking for audio samples to be sent over network to subscriber.
		/// </summary>
		void StartAudioCapturer();

		/// <summary>
		///  Called by SDK Audio Bus to stop capturing audio. SDK calls this to save resources when publisher
		/// is not available.
		/// Device code must tell the bus to stop capturing more audio samples.
		/// </summary>
		void StopAudioCapturer();

		/// <summary>
		/// Verifies whether audio capturer has been initialized.
		/// </summary>
		bool IsAudioCapturerInitialized();

		/// <summary>
		/// Checks whether audio capturer has started. To ensure that audio has started by this device
		/// call <seealso cref="StartAudioCapturer"/>
		/// </summary>
		bool IsAudioCapturerStarted();

		/// <summary>
		/// Gets the estimated audio capture delay in milliseconds.
		/// </summary>
		int GetEstimatedAudioCaptureDelay();

		/// <summary>
		/// Gets the audio device sampling rate and number of channels.
		/// </summary>
		/// <remarks>Called only if custom audio device is used.</remarks>
		/// <returns>Sampling rate used by the custom audio device.</returns>
		AudioDeviceSettings GetAudioCapturerSettings();

		/// <summary>
		/// Prepares the audio device for playback. SDK call this to ask the device to initialize internal
		/// structures for audio playback.
		/// </summary>
		void InitAudioRenderer();

		/// <summary>
		/// Called by SDK Audio Bus to reset audio renderer so SDK can release used resources. Allows other
		/// application to use the device in different sampling rate.
		/// </summary>
		void DestroyAudioRenderer();

		/// <summary>
		/// Called by SDK Audio Bus to start rendering audio samples.
		/// </summary>
		void StartAudioRenderer();

		/// <summary>
		/// Stops rendering audio samples.
		/// </summary>
		void StopAudioRenderer();

		/// <summary>
		/// Verifies whether audio renderer has been initialized.
		/// </summary>
		bool IsAudioRendererInitialized();

		/// <summary>
		/// Checks whether audio renderer is started.
		/// </summary>
		bool IsAudioRendererStarted();

		/// <summary>
		/// Estimates the time between capturing an audio frame and when it is rendered on an audio device.
		/// </summary>
		/// <returns>Estimated render delay in milliseconds. </returns>
		int GetEstimatedAudioRenderDelay();

		/// <summary>
		/// Gets the audio device sampling rate and number of channels.
		/// </summary>
		/// <remarks>Called only if custom audio device is used.</remarks>
		/// <returns>Sampling rate used by the custom audio device.</returns>
		AudioDeviceSettings GetAudioRendererSettings();
	}
}
