/*
 * Managed contract for a custom audio device. It splits into whole-device setup and teardown plus
 * separate capture and render lifecycles, each with init, start, stop, state queries, a delay
 * estimate and settings.
 */
using System;

namespace SytaLia
{
    public interface IAudioDevice
    {
        /// <summary>
        /// InitAudio is the only member that receives an AudioDevice.AudioBus.
        /// </summary>
        void InitAudio(AudioDevice.AudioBus audioBus);
        void DestroyAudio();
        void InitAudioCapturer();
        void DestroyAudioCapturer();
        void StartAudioCapturer();
        void StopAudioCapturer();
        Boolean IsAudioCapturerInitialized();
        Boolean IsAudioCapturerStarted();
        int GetEstimatedAudioCaptureDelay();
        AudioDeviceSettings GetAudioCapturerSettings();

        void InitAudioRenderer();
        void DestroyAudioRenderer();
        void StartAudioRenderer();
        void StopAudioRenderer();
        Boolean IsAudioRendererInitialized();
        Boolean IsAudioRendererStarted();
        int GetEstimatedAudioRenderDelay();
        AudioDeviceSettings GetAudioRendererSettings();
    }
}
