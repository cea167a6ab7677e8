using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SytaLia
{
    /// <summary>
    /// This class provides the means to access the audio devices from the platform.
    /// </summary>
    public class AudioDevice
    {
        /// <summary>
        /// The number of different audio input and output devices (sources and sinks) is typically
        /// in the range of ten.Under normal circumstances, the names are fairly short - less than 32 bytes.
        /// </summary>
        const int AUDIO_DEVICE_ID_LEN_MAX = 128;
        /// <summary>
        /// Names and ids read from native memory are capped at this many bytes, and a longer one is
        /// returned as null.
        /// </summary>
        const int AUDIO_DEVICE_NAME_LEN_MAX = 128;
        // The number of unique devices is limited to 256
        const int AUDIO_DEVICE_LIST_MAX_SIZE = 256;

        private static AudioDeviceCallbacks audioDeviceCallbacks;
        internal static AudioBus audioBus;

        private AudioDevice()
        {
        }

        /// <summary>
        /// Retrieves an input device list from Audio Module.
        /// </summary>
        /// <returns><list>Names of input audio devices</list></returns>
        public static IList<InputAudioDevice> EnumerateInputAudioDevices()
        {
            Logger.Info(nameof(AudioDevice), nameof(EnumerateInputAudioDevices), "Enumerating audio input devices");

            List<InputAudioDevice> list = new List<InputAudioDevice>();

            // The enumerator is native memory and must be released with the matching delete call
            // below.
            IntPtr audioDeviceEnumerator = NativeMethods.otc_audio_module_input_device_enumerator_new();

            var deviceCount = NativeMethods.otc_audio_module_input_device_enumerator_size(audioDeviceEnumerator);

            // Names and ids are copied into managed strings before the enumerator is deleted,
            // since the returned pointers belong to it.
            for (int i = 0; i < deviceCount; i++)
            {
                InputAudioDevice audioDevice = new InputAudioDevice(
                    ParseUnmanagedString(NativeMethods.otc_audio_module_input_device_enumerator_get_device_name(audioDeviceEnumerator, i), AUDIO_DEVICE_NAME_LEN_MAX),
                    ParseUnmanagedString(NativeMethods.otc_audio_module_input_device_enumerator_get_device_id(audioDeviceEnumerator, i), AUDIO_DEVICE_ID_LEN_MAX)
                    );

                list.Add(audioDevice);
            }

            // Deletion is reached only when no exception occurs in the loop.
            NativeMethods.otc_audio_module_input_device_enumerator_delete(audioDeviceEnumerator);

            Logger.Info(nameof(AudioDevice), nameof(EnumerateInputAudioDevices), "Found {0} devices", list.Count);

            return list;
        }

        /// <summary>
        /// Retrieves an output device list from Audio Module.
        /// </summary>
        /// <returns><list>Names of output audio devices</list></returns>
        public static IList<OutputAudioDevice> EnumerateOutputAudioDevices()
        {
            Logger.Info(nameof(AudioDevice), nameof(EnumerateOutputAudioDevices), "Enumerating audio output devices");

            List<OutputAudioDevice> list = new List<OutputAudioDevice>();

            // Same contract as the input enumerator: copy every string out, then delete.
            IntPtr audioDeviceEnumerator = NativeMethods.otc_audio_module_output_device_enumerator_new();

            int deviceCount = NativeMethods.otc_audio_module_output_device_enumerator_size(audioDeviceEnumerator);

            for (int i = 0; i < deviceCount; i++)
            {
                var audioDevice = new OutputAudioDevice(
                    ParseUnmanagedString(NativeMethods.otc_audio_module_output_device_enumerator_get_device_name(audioDeviceEnumerator, i), AUDIO_DEVICE_NAME_LEN_MAX),
                    ParseUnmanagedString(NativeMethods.otc_audio_module_output_device_enumerator_get_device_id(audioDeviceEnumerator, i), AUDIO_DEVICE_ID_LEN_MAX)
                    );

                list.Add(audioDevice);
            }

            // Deleted only after every name and id has been copied.
            NativeMethods.otc_audio_module_output_device_enumerator_delete(audioDeviceEnumerator);

            Logger.Info(nameof(AudioDevice), nameof(EnumerateOutputAudioDevices), "Found {0} devices", list.Count);

            return list;
        }

        /// <summary>
        /// Selects an input recording device.
        /// </summary>
        /// <param name="device">An audio input device to be set.</param>
        /// <Remarks>
        /// Audio devices must be set prior to publishing or subscribing. Setting audio devices while
        /// publishing or subscribing has no effect.
        /// </Remarks>
        public static void SetInputAudioDevice(InputAudioDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            Logger.Info(nameof(AudioDevice), nameof(SetInputAudioDevice), "Setting audio input device [{0}]", device.Id);

            // The id is encoded as UTF-8 to match how ids are decoded during enumeration, with the
            // terminating zero that the native side reads up to.
            byte[] deviceId = Encoding.UTF8.GetBytes(device.Id + "\0");

            var ret = NativeMethods.otc_audio_module_input_device_select(deviceId);

            // 1 means the id was not recognised and 2 an internal failure; any other value,
            // including 0, is taken as success.
            switch (ret)
            {
                case 1:
                    throw new ArgumentException("Invalid device id: " + device.Id, nameof(device));
                case 2:
                    throw new Exception("Unknown internal error");
            }

            Logger.Info(nameof(AudioDevice), nameof(SetInputAudioDevice), "Audio input device [{0}] set", device.Id);
        }

        /// <summary>
        /// Selects an output audio playback device.
        /// </summary>
        /// <param name="device">An audio output device to be set.</param>
        /// <Remarks>
        /// Audio devices must be set prior to publishing or subscribing. Setting audio devices while
        /// publishing or subscribing has no effect.
        /// </Remarks>
        public static void SetOutputAudioDevice(OutputAudioDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            Logger.Info(nameof(AudioDevice), nameof(SetOutputAudioDevice), "Setting audio output device [{0}]", device.Id);

            // Encoded as UTF-8, with a terminating zero, just like the input id.
            byte[] deviceId = Encoding.UTF8.GetBytes(device.Id + "\0");


            var ret = NativeMethods.otc_audio_module_output_device_select(deviceId);

            // Same result codes as input selection: 1 for an unknown id, 2 for an internal error.
            switch (ret)
            {
                case 1:
                    throw new ArgumentException("Invalid device id: " + device.Id, nameof(device));
                case 2:
                    throw new Exception("Unknown internal error");
            }

            Logger.Info(nameof(AudioDevice), nameof(SetOutputAudioDevice), "Audio output device [{0}] set", device.Id);
        }

        /// <summary>
        /// Gets the default audio input device.
        /// </summary>
        /// <returns>The default input audio device.</returns>
        public static InputAudioDevice GetDefaultInputAudioDevice()
        {
            // A short-lived MMAudioDevice is created for the query and disposed as soon as it
            // returns.
            using (var mmAudioDevice = new MMAudioDevice())
            {
                return mmAudioDevice.GetDefaultInputAudioDevice();
            }
        }

        /// <summary>
        /// Gets the default audio output device.
        /// </summary>
        /// <returns>The default audio output device.</returns>
        public static OutputAudioDevice GetDefaultOutputAudioDevice()
        {
            // Disposed right after the lookup, as with the input default.
            using (var mmAudioDevice = new MMAudioDevice())
            {
                return mmAudioDevice.GetDefaultOutputAudioDevice();
            }
        }

        /// <summary>
        /// Sets a custom audio device (for publishing and subscribing).
        /// </summary>
        /// <remarks>
        /// If this method is used to set a custom audio driver, this must always be called after the
        /// <see
        /// cref="SytaLia.Session.Connect(System.String)" />
        /// method of the Session class. If the custom
        /// audio driver is used, calling the
        /// <see cref="AudioDevice.SetInputAudioDevice(InputAudioDevice)" />
        /// method or the
        /// <see cref="AudioDevice.SetOutputAudioDevice(OutputAudioDevice)" />
        /// method will have no effect.
        /// </remarks>
        /// <param name="context">the context of the application</param>
        /// <param name="audioDevice">the custom audio device</param>
        public static void SetCustomAudioDevice(Context context, IAudioDevice audioDevice)
        {
            // Both arguments are checked before any state changes, so a null argument leaves the
            // bus and callbacks as they were.
            ArgumentChecker.CheckArgument<ArgumentNullException>(context != null, nameof(context));
            ArgumentChecker.CheckArgument<ArgumentNullException>(audioDevice != null, nameof(audioDevice));

            Logger.Info(nameof(AudioDevice), nameof(SetCustomAudioDevice), "Setting custom audio device [{0}]", audioDevice.GetType());

            // The struct is filled in a local first so a failed registration leaves the previously
            // stored callbacks in place.
            AudioDeviceCallbacks tempAudioDeviceCallbacks = default(AudioDeviceCallbacks);

            // The bus is replaced before registration, so InitAudio on the new device receives
            // this instance; it is replaced even if registration then fails.
            audioBus = new AudioBus();
            tempAudioDeviceCallbacks.on_init_audio = new AudioDeviceCallbacks.on_init_audio_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnInitAudio);
            tempAudioDeviceCallbacks.on_destroy_audio = new AudioDeviceCallbacks.on_destroy_audio_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnDestroyAudio);
            tempAudioDeviceCallbacks.on_init_audio_capturer = new AudioDeviceCallbacks.on_init_audio_capturer_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnInitAudioCapturer);
            tempAudioDeviceCallbacks.on_destroy_audio_capturer = new AudioDeviceCallbacks.on_destroy_audio_capturer_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnDestroyAudioCapturer);
            tempAudioDeviceCallbacks.on_start_audio_capturer = new AudioDeviceCallbacks.on_start_audio_capturer_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnStartAudioCapturer);
            tempAudioDeviceCallbacks.on_stop_audio_capturer = new AudioDeviceCallbacks.on_stop_audio_capturer_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnStopAudioCapturer);
            tempAudioDeviceCallbacks.on_is_audio_capturer_initialized = new AudioDeviceCallbacks.on_is_audio_capturer_initialized_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnIsAudioCapturerInitialized);
            tempAudioDeviceCallbacks.on_is_audio_capturer_started = new AudioDeviceCallbacks.on_is_audio_capturer_started_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnIsAudioCapturerStarted);
            tempAudioDeviceCallbacks.on_get_estimated_audio_capture_delay = new AudioDeviceCallbacks.on_get_estimated_audio_capture_delay_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnGetEstimatedAudioCaptureDelay);
            tempAudioDeviceCallbacks.on_get_audio_capture_settings = new AudioDeviceCallbacks.on_get_audio_capture_settings_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnGetAudioCaptureSettings);
            tempAudioDeviceCallbacks.on_init_audio_renderer = new AudioDeviceCallbacks.on_init_audio_renderer_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnInitAudioRenderer);
            tempAudioDeviceCallbacks.on_destroy_audio_renderer = new AudioDeviceCallbacks.on_destroy_audio_renderer_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnDestroyAudioRenderer);
            tempAudioDeviceCallbacks.on_start_audio_renderer = new AudioDeviceCallbacks.on_start_audio_renderer_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnStartAudioRenderer);
            tempAudioDeviceCallbacks.on_stop_audio_renderer = new AudioDeviceCallbacks.on_stop_audio_renderer_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnStopAudioRenderer);
            tempAudioDeviceCallbacks.on_is_audio_renderer_initialized = new AudioDeviceCallbacks.on_is_audio_renderer_initialized_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnIsAudioRendererInitialized);
            tempAudioDeviceCallbacks.on_is_audio_renderer_started = new AudioDeviceCallbacks.on_is_audio_renderer_started_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnIsAudioRendererStarted);
            tempAudioDeviceCallbacks.on_get_estimated_audio_render_delay = new AudioDeviceCallbacks.on_get_estimated_audio_render_delay_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnGetEstimatedAudioRenderDelay);
            tempAudioDeviceCallbacks.on_get_audio_render_settings = new AudioDeviceCallbacks.on_get_audio_render_settings_delegate(AudioDeviceStaticCallbacks.AudioDeviceOnGetAudioRendererSettings);
            // The native side hands this value back as user_data on every callback, where
            // IntPtrHelper turns it back into the IAudioDevice.
            tempAudioDeviceCallbacks.userData = IntPtrHelper.ToIntPtr(audioDevice);

            // Passed by reference so the native side reads the delegate fields as unmanaged
            // function pointers in the declared field order.
            var ret = NativeMethods.otc_set_audio_device(ref tempAudioDeviceCallbacks);
            // Any non-zero result is surfaced as an SytaLiaException carrying that code.
            if (ret != (int)ErrorCode.None)
            {
                throw new SytaLiaException((ErrorCode)ret);
            }
            // The callbacks are stored only after the native call succeeds; the static field keeps
            // the delegates reachable so the garbage collector cannot collect them while native
            // code still holds their function pointers.
            audioDeviceCallbacks = tempAudioDeviceCallbacks;
        }

        /// <summary>
        /// Restarts the audio input device.
        /// </summary>
        /// <remarks>
        /// Use this method to restart the microphone, and reset the audio input device to the preferred audio input
        /// device (recording device) as follows:
        /// </remarks>
        /// <see cref="AudioDevice.SetInputAudioDevice(InputAudioDevice)" />
        /// <seealso cref="AudioDevice.GetDefaultInputAudioDevice()" />
        public static void RestartInputAudioDevice()
        {
            Logger.Info(nameof(AudioDevice), nameof(RestartInputAudioDevice), "Restarting input audio device");

            // The native result code is discarded, so a failed restart goes unreported here.
            NativeMethods.otc_audio_device_restart_input();
        }

        /// <summary>
        /// Restarts the audio output device.
        /// </summary>
        /// <remarks>
        /// Use this method to restart the audio output device, and reset the audio output device to the preferred audio output
        /// device (playback device) as follows:
        /// </remarks>
        /// <see cref="AudioDevice.SetOutputAudioDevice(OutputAudioDevice)" />
        /// <seealso cref="AudioDevice.GetDefaultOutputAudioDevice()" />
        public static void RestartOutputAudioDevice()
        {
            Logger.Info(nameof(AudioDevice), nameof(RestartOutputAudioDevice), "Restarting output audio device");

            // As with input, the native result is not checked.
            NativeMethods.otc_audio_device_restart_output();
        }

        #region Helpers

        /// <summary>
        /// Reads at most maxLength bytes looking for the terminating zero; a string with no
        /// terminator within that limit yields null rather than a truncated value. For example,
        /// with maxLength 128 a 10-byte name plus its terminator is decoded as UTF-8, while 128
        /// non-zero bytes give null.
        /// </summary>
        private static unsafe string ParseUnmanagedString(IntPtr unmanagedString, int maxLength)
        {
            // A null native pointer becomes a null name or id.
            if (unmanagedString == IntPtr.Zero)
            {
                return null;
            }

            byte* p = (byte*)unmanagedString;

            for (int i = 0; i < maxLength; ++i)
            {
                if (*(p + i) == 0)
                {
                    // The length i excludes the terminator, so an empty native string (first byte
                    // zero) becomes an empty string, not null.
                    byte[] buff = new byte[i];
                    Marshal.Copy(unmanagedString, buff, 0, i);
                    return Encoding.UTF8.GetString(buff);
                }
            }

            return null;
        }

        /// <summary>
        /// Decodes as ASCII up to the first zero; a buffer without any zero gives null.
        /// </summary>
        private static string ParseUnmanagedString(byte[] unmanagedString)
        {
            if (unmanagedString == null)
            {
                return null;
            }
            for (int i = 0; i < unmanagedString.Length; i++)
            {
                if (unmanagedString[i] == 0)
                {
                    return Encoding.ASCII.GetString(unmanagedString, 0, i);
                }
            }
            return null;
        }

        /// <summary>
        /// Requires a zero somewhere in the array but then builds the string from the whole array,
        /// so the zero and everything after it are kept in the result.
        /// </summary>
        private static string ParseUnmanagedString(char[] unmanagedString)
        {
            if (unmanagedString == null)
            {
                return null;
            }
            for (int i = 0; i < unmanagedString.Length; i++)
            {
                if (unmanagedString[i] == 0)
                {
                    return new string(unmanagedString);
                }
            }
            return null;
        }


        #endregion

        #region Device classes

        /// <summary>
        /// Represents an input audio device (recording device).
        /// </summary>
        public class InputAudioDevice
        {
            /// <summary>
            /// The name of the audio device.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// The unique device id of the audio device.
            /// </summary>
            public string Id { get; }

            internal InputAudioDevice(string name, string id)
            {
                Name = name;
                Id = id;
            }

            /// <inheritdoc/>
            public override int GetHashCode()
            {
                // Hashes on Id alone, which is consistent with Equals because equal objects always
                // have equal ids. A null Id throws here.
                return this.Id.GetHashCode();
            }

            /// <inheritdoc/>
            public override bool Equals(object obj)
            {
                var otherAudioDevice = obj as InputAudioDevice;
                // Equality requires both Id and Name to match; a null Id or Name on this instance
                // throws.
                return otherAudioDevice != null && this.Id.Equals(otherAudioDevice.Id) && this.Name.Equals(otherAudioDevice.Name);
            }
            
            /// <inheritdoc/>
            public override string ToString()
            {
                // Falls back to the id when the name could not be read.
                return this.Name ?? this.Id;
            }
        }

        /// <summary>
        /// Represents an output audio device (playback device).
        /// </summary>
        public class OutputAudioDevice
        {
            /// <summary>
            /// The name of the audio device.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// The unique device id of the audio device.
            /// </summary>
            public string Id { get; }

            internal OutputAudioDevice(string name, string id)
            {
                Name = name;
                Id = id;
            }

            /// <inheritdoc/>
            public override int GetHashCode()
            {
                // Hashes on Id alone, matching Equals, which also compares Id.
                return this.Id.GetHashCode();
            }

            /// <inheritdoc/>
            public override bool Equals(object obj)
            {
                var otherAudioDevice = obj as OutputAudioDevice;
                // Both Id and Name must match, as for input devices.
                return otherAudioDevice != null && this.Id.Equals(otherAudioDevice.Id) && this.Name.Equals(otherAudioDevice.Name);
            }

            /// <inheritdoc/>
            public override string ToString()
            {
                // Shows the id when the name is null.
                return this.Name ?? this.Id;
            }
        }
        #endregion

        #region IAudioDevice private implementation
        /// <summary>
        /// Entry points invoked from native code. Each one resolves the app device from user_data
        /// and never lets an exception escape into native code; a missing device or any thrown
        /// exception becomes false, or 0 for the delay queries.
        /// </summary>
        internal static class AudioDeviceStaticCallbacks
        {

            static internal bool AudioDeviceOnInitAudio(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    // The device receives the shared static bus, so any later SetCustomAudioDevice
                    // call replaces the bus this device was given.
                    instance.InitAudio(audioBus);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnDestroyAudio(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    instance.DestroyAudio();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnInitAudioCapturer(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    instance.InitAudioCapturer();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnDestroyAudioCapturer(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    instance.DestroyAudioCapturer();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnStartAudioCapturer(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    instance.StartAudioCapturer();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnStopAudioCapturer(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    instance.StopAudioCapturer();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            static internal bool AudioDeviceOnIsAudioCapturerInitialized(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    return instance.IsAudioCapturerInitialized();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            static internal bool AudioDeviceOnIsAudioCapturerStarted(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    return instance.IsAudioCapturerStarted();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            /// <summary>
            /// A delay of 0 is returned both when the device is missing and when it throws, so it
            /// cannot be told apart from a true zero delay.
            /// </summary>
            static internal int AudioDeviceOnGetEstimatedAudioCaptureDelay(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return 0;
                }
                try
                {
                    return instance.GetEstimatedAudioCaptureDelay();
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            static internal bool AudioDeviceOnGetAudioCaptureSettings(System.IntPtr audio_device, System.IntPtr user_data, ref OTCAudioDeviceSettings settings)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    // Only channel count and sampling rate are copied back; if the app throws, the
                    // native settings are left unchanged and false reports the failure.
                    var settingsResult = instance.GetAudioCapturerSettings();

                    settings.num_channels = settingsResult.NumChannels;
                    settings.sampling_rate = settingsResult.SamplingRate;

                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnInitAudioRenderer(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    instance.InitAudioRenderer();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnDestroyAudioRenderer(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    instance.DestroyAudioRenderer();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnStartAudioRenderer(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    instance.StartAudioRenderer();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnStopAudioRenderer(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    instance.StopAudioRenderer();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            static internal bool AudioDeviceOnIsAudioRendererInitialized(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    return instance.IsAudioRendererInitialized();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            static internal bool AudioDeviceOnIsAudioRendererStarted(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    return instance.IsAudioRendererStarted();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            static internal int AudioDeviceOnGetEstimatedAudioRenderDelay(System.IntPtr audio_device, System.IntPtr user_data)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return 0;
                }
                try
                {
                    return instance.GetEstimatedAudioRenderDelay();
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            static internal bool AudioDeviceOnGetAudioRendererSettings(System.IntPtr audio_device, System.IntPtr user_data, ref OTCAudioDeviceSettings settings)
            {
                var instance = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);
                if (instance == null)
                {
                    return false;
                }
                try
                {
                    var settingsResult = instance.GetAudioRendererSettings();

                    settings.num_channels = settingsResult.NumChannels;
                    settings.sampling_rate = settingsResult.SamplingRate;
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion


        /// <summary>
        /// Provides notifications on audio device events.
        /// </summary>
        public class Notifications : IDisposable
        {
            private readonly IDispatcher dispatcher;
            private readonly MMAudioDevice mmAudioDevice;

            /// <summary>
            /// Creates an instance of AudioDevice Notifications.
            /// </summary>
            /// <param name="dispatcher">A dispatcher used to invoke events on. Default to thread pool.</param>
            public Notifications(IDispatcher dispatcher)
            {
                // A null dispatcher falls back to the thread pool, so events may arrive on pool
                // threads.
                this.dispatcher = dispatcher ?? new ThreadPoolDispatcher();

                Logger.Info(nameof(AudioDevice), nameof(Notifications), "Creating notifications with dispatcher [{0}]", this.dispatcher.GetType());

                mmAudioDevice = new MMAudioDevice(this.dispatcher);
                // Forwarders read the public event when they run, so handlers added after
                // construction still receive notifications.
                mmAudioDevice.InputDeviceAdded += (s, d) => this.InputDeviceAdded?.Invoke(s, d);
                mmAudioDevice.OutputDeviceAdded += (s, d) => this.OutputDeviceAdded?.Invoke(s, d);
                mmAudioDevice.InputDeviceRemoved += (s, d) => this.InputDeviceRemoved?.Invoke(s, d);
                mmAudioDevice.OutputDeviceRemoved += (s, d) => this.OutputDeviceRemoved?.Invoke(s, d);
                mmAudioDevice.DefaultInputDeviceChanged += (s, d) => this.DefaultInputDeviceChanged?.Invoke(s, d);
                mmAudioDevice.DefaultOutputDeviceChanged += (s, d) => this.DefaultOutputDeviceChanged?.Invoke(s, d);
            }


            /// <summary>
            /// Occurs when there is an input audio device plugged in.
            /// </summary>
            public event EventHandler<InputAudioDeviceEventArgs> InputDeviceAdded;

            /// <summary>
            /// Occurs when there is an output audio device plugged in.
            /// </summary>
            public event EventHandler<OutputAudioDeviceEventArgs> OutputDeviceAdded;

            /// <summary>
            /// Occurs when an input audio device is removed.
            /// </summary>
            public event EventHandler<InputAudioDeviceEventArgs> InputDeviceRemoved;

            /// <summary>
            /// Occurs when an output audio device is removed.
            /// </summary>
            public event EventHandler<OutputAudioDeviceEventArgs> OutputDeviceRemoved;

            /// <summary>
            /// Occurs when there is a change to the default input audio device.
            /// </summary>
            public event EventHandler<InputAudioDeviceEventArgs> DefaultInputDeviceChanged;

            /// <summary>
            /// Occurs when there is a change to the default output audio device.
            /// </summary>
            public event EventHandler<OutputAudioDeviceEventArgs> DefaultOutputDeviceChanged;

            /// <summary>
            /// Represents a <see cref="EventArgs"/> class for <see cref="AudioDevice.Notifications.InputDeviceAdded"/>,
            /// <see cref="AudioDevice.Notifications.InputDeviceRemoved"/>, and <see cref="AudioDevice.Notifications.DefaultInputDeviceChanged"/> events.
            /// </summary>
            public class InputAudioDeviceEventArgs : EventArgs
            {
                /// <summary>
                /// The input audio device.
                /// </summary>
                public InputAudioDevice Device { get; internal set; }
            }

            /// <summary>
            /// Represents a <see cref="EventArgs"/> class for <see cref="AudioDevice.Notifications.OutputDeviceAdded"/>,
            /// <see cref="AudioDevice.Notifications.OutputDeviceRemoved"/>, and <see cref="DefaultOutputDeviceChanged"/> events.
            /// </summary>
            public class OutputAudioDeviceEventArgs : EventArgs
            {
                /// <summary>
                /// The output audio device.
                /// </summary>
                public OutputAudioDevice Device { get; internal set; }
            }

            /// <summary>
            /// The finalizer also disposes mmAudioDevice, so it is released even if Dispose is
            /// never called.
            /// </summary>
            ~Notifications()
            {
                Dispose(false);
            }

            /// <inheritdoc />
            public void Dispose()
            {
                this.Dispose(true);
                // After explicit disposal the finalizer is suppressed, so mmAudioDevice is not
                // disposed a second time by it.
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Releases the unmanaged resources, and optionally releases the managed resources.
            /// </summary>
            /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
            protected virtual void Dispose(bool disposing)
            {
                // Runs for both disposing values, so the wrapped device is released on explicit
                // disposal and on finalization alike.
                mmAudioDevice.Dispose();
            }
        }

        /// <summary>
        /// A class that can be used for Audio playback and recording.
        /// </summary>
        /// <remarks>
        /// This class must be used on the publisher side of an app for push model, where publisher pushes audio data to the SytaLia server.
        /// For pull model, where SytaLia server does the audio capture and provides the audio packets to subscribers, this class can be used only
        /// if the publisher set the audio source to none. For example:
        /// For publishing with custom audio device with pull model:
        /// Publisher publisher = new Publisher.Builder(context) {
        ///     audioTrack = true,
        ///     audioSourceType = PublisherAudioSourceType.None
        /// }.Build();
        /// </remarks>
        public class AudioBus
        {
            /// <summary>
            /// Reads a buffer of playback data from the Sytalia SDK
            /// </summary>
            /// <remarks>
            /// This method must be called frequently enough to meet the audio playback sample rate.
            /// Call it on the same thread that invoked the <see cref="IAudioDevice.InitAudio"/> method.
            /// </remarks>
            /// <param name="buffer">A pointer to a data buffer with N samples of 16-bit mono playback
            /// audio data.</param>
            /// <param name="numberOfSamples">The number of samples requested.</param>
            /// <returns>The total number of samples playback audio data read.</returns>
            public int ReadRenderData(IntPtr buffer, int numberOfSamples)
            {
                // The sample count is widened to the native size type; the native count of samples
                // read is narrowed back to int for the caller.
                return (int)(SytaLia.AudioDevice.NativeMethods.otc_audio_device_read_render_data(buffer, new UIntPtr((ulong)numberOfSamples))).ToUInt32();
            }

            /// <summary>
            /// Sends a buffer of recording data to the Sytalia SDK.
            /// </summary>
            /// <remarks>
            /// This method must be called on the same thread that invoked the
            /// <see cref="IAudioDevice.InitAudio"/> method.
            /// </remarks>
            /// <param name="buffer">A pointer to a buffer with N samples of 16-bit mono recording data.
            /// audio data.</param>
            /// <param name="numberOfSamples">The number of audio data samples in the buffer.</param>
            /// <returns>The number of samples of audio data successfully sent to the Sytalia SDK.</returns>
            public int WriteCaptureData(IntPtr buffer, int numberOfSamples)
            {
                // The native call returns a status code rather than a count.
                var result = SytaLia.AudioDevice.NativeMethods.otc_audio_device_write_capture_data(buffer, new UIntPtr((ulong)numberOfSamples));

                // Any non-zero status is reported as UnknownError; the native code itself is not
                // passed on.
                if (result != (int)ErrorCode.None)
                {
                    throw new SytaLiaException(ErrorCode.UnknownError);
                }

                // On success the full requested count is reported as sent.
                return numberOfSamples;
            }
        }

        #region CppInterop

        /// <summary>
        /// Field order must match the native callback table exactly, since the struct is marshalled
        /// by position; reordering, adding or removing a field shifts every pointer after it.
        /// </summary>
        internal struct AudioDeviceCallbacks
        {
            /// <summary>
            /// Cdecl matches the calling convention declared on the native imports; every callback
            /// delegate in this struct uses the same one.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_init_audio_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_destroy_audio_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_init_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_destroy_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_start_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_stop_audio_capturer_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_is_audio_capturer_initialized_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_is_audio_capturer_started_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate int on_get_estimated_audio_capture_delay_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_get_audio_capture_settings_delegate(IntPtr audio_device, IntPtr user_data, ref OTCAudioDeviceSettings settings);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_init_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_destroy_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_start_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_stop_audio_renderer_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_is_audio_renderer_initialized_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_is_audio_renderer_started_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate int on_get_estimated_audio_render_delay_delegate(IntPtr audio_device, IntPtr user_data);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate bool on_get_audio_render_settings_delegate(IntPtr audio_device, IntPtr user_data, ref OTCAudioDeviceSettings settings);

            public on_init_audio_delegate on_init_audio;
            public on_destroy_audio_delegate on_destroy_audio;
            public on_init_audio_capturer_delegate on_init_audio_capturer;
            public on_destroy_audio_capturer_delegate on_destroy_audio_capturer;
            public on_start_audio_capturer_delegate on_start_audio_capturer;
            public on_stop_audio_capturer_delegate on_stop_audio_capturer;
            public on_is_audio_capturer_initialized_delegate on_is_audio_capturer_initialized;
            public on_is_audio_capturer_started_delegate on_is_audio_capturer_started;
            public on_get_estimated_audio_capture_delay_delegate on_get_estimated_audio_capture_delay;
            public on_get_audio_capture_settings_delegate on_get_audio_capture_settings;
            public on_init_audio_renderer_delegate on_init_audio_renderer;
            public on_destroy_audio_renderer_delegate on_destroy_audio_renderer;
            public on_start_audio_renderer_delegate on_start_audio_renderer;
            public on_stop_audio_renderer_delegate on_stop_audio_renderer;
            public on_is_audio_renderer_initialized_delegate on_is_audio_renderer_initialized;
            public on_is_audio_renderer_started_delegate on_is_audio_renderer_started;
            public on_get_estimated_audio_render_delay_delegate on_get_estimated_audio_render_delay;
            public on_get_audio_render_settings_delegate on_get_audio_render_settings;
            public IntPtr userData;
            /// <summary>
            /// Never set here, so it is always passed as zero; it still occupies a slot so the
            /// layout matches the native table.
            /// </summary>
            IntPtr reserved;
        }

        static class NativeMethods
        {
            #region AudioBus
            /// <summary>
            /// All imports bind to the native "sytalia" library with Cdecl; a mismatch in
            /// convention or signature corrupts the stack rather than failing cleanly.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern UIntPtr otc_audio_device_read_render_data(IntPtr buffer, UIntPtr number_of_samples);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_audio_device_write_capture_data(IntPtr buffer, UIntPtr number_of_samples);

            #endregion

            #region CustomAudioDevice

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_set_audio_device(ref AudioDeviceCallbacks audio_device_cb);
            #endregion

            #region AudioModule
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_audio_module_input_device_enumerator_new();

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_audio_module_input_device_enumerator_size(IntPtr device_enumerator);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_audio_module_input_device_enumerator_get_device_id(IntPtr device_enumerator, int device_index);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_audio_module_input_device_enumerator_get_device_name(IntPtr device_enumerator, int device_index);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_audio_module_input_device_enumerator_delete(IntPtr device_enumerator);

            /// <summary>
            /// The byte array is passed as a pointer to its first element, with no length and no
            /// terminating zero added by the marshaller.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_audio_module_input_device_select(byte[] device_id);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_audio_module_output_device_enumerator_new();

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_audio_module_output_device_enumerator_size(IntPtr device_enumerator);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_audio_module_output_device_enumerator_get_device_id(IntPtr device_enumerator, int device_index);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_audio_module_output_device_enumerator_get_device_name(IntPtr device_enumerator, int device_index);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_audio_module_output_device_enumerator_delete(IntPtr device_enumerator);

            /// <summary>
            /// Takes the id bytes exactly as built in SetOutputAudioDevice.
            /// </summary>
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_audio_module_output_device_select(byte[] device_id);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_audio_device_restart_input();

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_audio_device_restart_output();

            #endregion
        }

        #endregion
    }
}
