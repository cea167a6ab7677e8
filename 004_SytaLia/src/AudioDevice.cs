/*
 * Lists, selects and restarts the desktop's audio capture and playback devices through a native
 * library, and lets an app install its own audio device implementation. Enumeration creates a
 * native enumerator, copies each device's name and id out as managed strings, and then deletes the
 * enumerator. Selection sends a device id back as zero-terminated UTF-8 and turns the native
 * result code into exceptions. SetCustomAudioDevice fills a callback table with static methods,
 * stores the implementation as userData and a new AudioBus in static state, and native code then
 * calls into that implementation through the table. Notifications relays device add, remove and
 * default-change events from an MMAudioDevice watcher.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SytaLia
{
    /// <summary>
    /// Allows SytaLia clients to select the audio devices in a publisher or subscriber.
    /// </summary>
    public class AudioDevice
    {
        /// <summary>
        /// Byte caps used by ParseUnmanagedString when it scans a native id or name for its
        /// terminating zero. The ID cap also fixes the inline Id width of audio_device_info, whose
        /// Name field is eight times the NAME cap.
        /// </summary>
        private const int AUDIO_DEVICE_ID_LEN_MAX = 128;
        private const int AUDIO_DEVICE_NAME_LEN_MAX = 128;

        private const int AUDIO_DEVICE_LIST_MAX_SIZE = 256;

        /// <summary>
        /// Holds the callback table the native library last accepted. It is written only after
        /// set_win_audio_device returns 0, so a failed call leaves the previous table in place.
        /// Keeping the struct here keeps its delegates reachable from managed code for as long as
        /// native code may call them.
        /// </summary>
        private static AudioDeviceCallbacks audioDeviceCallbacks;
        /// <summary>
        /// Shared by every callback: AudioDeviceOnInitAudio hands this bus to the custom device's
        /// InitAudio. Each SetCustomAudioDevice call replaces it before the native call, so it is
        /// replaced even when that call fails.
        /// </summary>
        internal static AudioBus audioBus;

        /// <summary>
        /// Private constructor, so the outer class is never instantiated; only its static members
        /// and nested types are used.
        /// </summary>
        private AudioDevice()
        {

        }

        /// <summary>
        /// Returns a fresh NativeMethods on each call, typed as the interface so that callers reach
        /// its explicit implementations. NativeMethods has no instance fields, so separate
        /// instances share nothing beyond the native library's own state.
        /// </summary>
        internal static IAudioDeviceNative GetNativeInstance()
        {
            return new NativeMethods();
        }

        /// <summary>
        /// Enumerate the desktop's audio capture devices.
        /// 
        /// The returned list contains the desktop's physical microphones and driver aliases.
        /// Driver aliases are virtual devices that map to physical devices defined by the
        /// operating system.
        /// 
        /// The list is recalculed each time this method is called so it is advised to call it
        /// sparely.
        /// </summary>
        /// <returns>A list of InputAudioDevice including driver aliases</returns>
        public static IList<InputAudioDevice> EnumerateInputAudioDevices()
        {
            Logger.Info(nameof(AudioDevice), nameof(EnumerateInputAudioDevices), "Enumerating audio input devices");
            List < InputAudioDevice > audioDevices = new List<InputAudioDevice>();

            IAudioDeviceNative native = GetNativeInstance();

            // The enumerator is a native handle. Names and ids are read from it by index and
            // copied into managed strings by ParseUnmanagedString, so the returned list does not
            // point into the enumerator after it is deleted below.
            IntPtr device_enumerator = native.otc_audio_module_input_device_enumerator_new();
            int size = native.otc_audio_module_input_device_enumerator_size(device_enumerator);
            // When size is zero or negative, the loop body never runs and an empty list is
            // returned.
            for (int i = 0; i < size; i++)
            {
                // C# evaluates arguments left to right, so for each index the name is read before
                // the id, matching the constructor's order. Either can come back null when the
                // native pointer is zero or no zero byte appears within the first 128 bytes.
                InputAudioDevice audioDevice = new InputAudioDevice(
                    native.otc_audio_module_input_device_enumerator_get_device_name(device_enumerator, i),
                    native.otc_audio_module_input_device_enumerator_get_device_id(device_enumerator, i));
                audioDevices.Add(audioDevice);
            }
            // Releases the native enumerator. The device objects already hold their own managed
            // strings, so they stay valid afterwards.
            native.otc_audio_module_input_device_enumerator_delete(device_enumerator);

            // When size is non-negative, the logged count equals size, because exactly one device
            // is added per index.
            Logger.Info(nameof(AudioDevice), nameof(EnumerateInputAudioDevices), "Found {0} devices", audioDevices.Count);
            return audioDevices;
        }

        /// <summary>
        /// Enumerate the audio playback devices.
        /// 
        /// The returned list contains the desktop's physical audio devices and driver aliases.
        /// Driver aliases are virtual devices that map to physical devices defined by the
        /// operating system.
        /// 
        /// The list is recalculed each time this method is called so it is advised to call it 
        /// sparely.
        /// </summary>
        /// <returns>A list of OutputAudioDevice including driver aliases</returns>
        public static IList<OutputAudioDevice> EnumerateOutputAudioDevices()
        {
            Logger.Info(nameof(AudioDevice), nameof(EnumerateOutputAudioDevices), "Enumerating audio output devices");
            List<OutputAudioDevice> audioDevices = new List<OutputAudioDevice>();

            IAudioDeviceNative native = GetNativeInstance();

            // Follows the same sequence as the input enumeration (create, size, per-index name and
            // id, delete), but calls the output enumerator functions.
            IntPtr device_enumerator = native.otc_audio_module_output_device_enumerator_new();
            int size = native.otc_audio_module_output_device_enumerator_size(device_enumerator);
            for (int i = 0; i < size; i++)
            {
                OutputAudioDevice audioDevice = new OutputAudioDevice(
                    native.otc_audio_module_output_device_enumerator_get_device_name(device_enumerator, i),
                    native.otc_audio_module_output_device_enumerator_get_device_id(device_enumerator, i));
                audioDevices.Add(audioDevice);
            }
            native.otc_audio_module_output_device_enumerator_delete(device_enumerator);

            Logger.Info(nameof(AudioDevice), nameof(EnumerateOutputAudioDevices), "Found {0} devices", audioDevices.Count);
            return audioDevices;
        }

        /// <summary>
        /// Set the device to be used for audio capture including microphone input.
        /// 
        /// May throw exception if the playback device has been removed from the operating
        /// system and will not be available for new Publisher instances.
        /// </summary>
        /// <param name="device">An InputAudioDevice</param>
        public static void SetInputAudioDevice(InputAudioDevice device)
        {
            // Only a null device is rejected before the native call. A device whose Id is null
            // passes this check; in the select wrapper, null + "\0" becomes a single zero byte, so
            // native code receives an empty id.
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            Logger.Info(nameof(AudioDevice), nameof(SetInputAudioDevice), "Setting audio input device [{0}]", device.Id);
            // Result code 1 becomes an ArgumentException that names the id, and 2 becomes a
            // general Exception. Any other value, 0 included, is treated as success and logged.
            // For example, a device with Id "abc" is sent as the three bytes of "abc" followed by
            // a zero byte.
            switch (GetNativeInstance().otc_audio_module_input_device_select(device.Id))
            {
                case 1:
                    throw new ArgumentException("Invalid device id: " + device.Id, nameof(device));
                case 2:
                    throw new Exception("Unknown internal error");
                default:
                    Logger.Info(nameof(AudioDevice), nameof(SetInputAudioDevice), "Audio input device [{0}] set", device.Id);
                    break;
            }
        }


        /// <summary>
        /// Set the device to be used for audio playback.
        /// 
        /// May throw an exception if the playback device has been removed from the 
        /// operating system and will not be available for new Publisher instances. 
        /// </summary>
        /// <param name="device">An OutputAudioDevice</param>
        public static void SetOutputAudioDevice(OutputAudioDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            Logger.Info(nameof(AudioDevice), nameof(SetOutputAudioDevice), "Setting audio output device [{0}]", device.Id);
            // Mirrors the input path with the same mapping: 1 raises ArgumentException, 2 raises
            // Exception, and every other value is logged as success.
            switch (GetNativeInstance().otc_audio_module_output_device_select(device.Id))
            {
                case 1:
                    throw new ArgumentException("Invalid device id: " + device.Id, nameof(device));
                case 2:
                    throw new Exception("Unknown internal error");
                default:
                    Logger.Info(nameof(AudioDevice), nameof(SetOutputAudioDevice), "Audio output device [{0}] set", device.Id);
                    break;
            }
        }


        /// <summary>
        ///  Get the default input device.
        ///  
        ///  Currently always returns null.
        /// </summary>
        /// <returns>Always null</returns>
        public static InputAudioDevice GetDefaultInputAudioDevice()
        {
            return null;
        }


        /// <summary>
        /// Gets the default output device.
        /// 
        /// Currently always returns null.
        /// </summary>
        /// <returns>Always null</returns>
        public static OutputAudioDevice GetDefaultOutputAudioDevice()
        {
            return null;
        }

        /// <summary>
        /// Set a custom IAudioDevice implementation for use as the default audio output to use
        /// across all subscribers in an app.
        /// </summary>
        /// <param name="context">The context to use</param>
        /// <param name="audioDevice">The IAudioDevice implementation to use</param>
        public static void SetCustomAudioDevice(Context context, IAudioDevice audioDevice)
        {
            // The generic argument names ArgumentNullException for both checks, and each check
            // passes an empty message string.
            ArgumentChecker.CheckArgument<ArgumentNullException>(context != null, "");
            ArgumentChecker.CheckArgument<ArgumentNullException>(audioDevice != null, "");

            Logger.Info(nameof(AudioDevice), nameof(SetCustomAudioDevice), "Setting custom audio device [{0}]", audioDevice.GetType());

            // A new table is built on every call, so a failed native call never touches the table
            // held in audioDeviceCallbacks.
            AudioDeviceCallbacks newCallbacks = new AudioDeviceCallbacks();

            // The bus is created before the table is handed to native code, so it already exists
            // when native code first calls AudioDeviceOnInitAudio.
            audioBus = new AudioBus();
            
            // Every slot gets a static method from AudioDeviceStaticCallbacks. Each method finds
            // the implementation through userData instead of capturing it, so the same methods
            // serve whichever device is installed.
            newCallbacks.on_init_audio = AudioDeviceStaticCallbacks.AudioDeviceOnInitAudio;
            newCallbacks.on_destroy_audio = AudioDeviceStaticCallbacks.AudioDeviceOnDestroyAudio;
            newCallbacks.on_init_audio_capturer = AudioDeviceStaticCallbacks.AudioDeviceOnInitAudioCapturer;
            newCallbacks.on_destroy_audio_capturer = AudioDeviceStaticCallbacks.AudioDeviceOnDestroyAudioCapturer;
            newCallbacks.on_start_audio_capturer = AudioDeviceStaticCallbacks.AudioDeviceOnStartAudioCapturer;
            newCallbacks.on_stop_audio_capturer = AudioDeviceStaticCallbacks.AudioDeviceOnStopAudioCapturer;
            newCallbacks.on_is_audio_capturer_initialized = AudioDeviceStaticCallbacks.AudioDeviceOnIsAudioCapturerInitialized;
            newCallbacks.on_is_audio_capturer_started = AudioDeviceStaticCallbacks.AudioDeviceOnIsAudioCapturerStarted;
            newCallbacks.on_get_estimated_audio_capture_delay = AudioDeviceStaticCallbacks.AudioDeviceOnGetEstimatedAudioCaptureDelay;
            newCallbacks.on_get_audio_capture_settings = AudioDeviceStaticCallbacks.AudioDeviceOnGetAudioCaptureSettings;
            newCallbacks.on_init_audio_renderer = AudioDeviceStaticCallbacks.AudioDeviceOnInitAudioRenderer;
            newCallbacks.on_destroy_audio_renderer = AudioDeviceStaticCallbacks.AudioDeviceOnDestroyAudioRenderer;
            newCallbacks.on_start_audio_renderer = AudioDeviceStaticCallbacks.AudioDeviceOnStartAudioRenderer;
            newCallbacks.on_stop_audio_renderer = AudioDeviceStaticCallbacks.AudioDeviceOnStopAudioRenderer;
            newCallbacks.on_is_audio_renderer_initialized = AudioDeviceStaticCallbacks.AudioDeviceOnIsAudioRendererInitialized;
            newCallbacks.on_is_audio_renderer_started = AudioDeviceStaticCallbacks.AudioDeviceOnIsAudioRendererStarted;
            newCallbacks.on_get_estimated_audio_render_delay = AudioDeviceStaticCallbacks.AudioDeviceOnGetEstimatedAudioRenderDelay;
            newCallbacks.on_get_audio_render_settings = AudioDeviceStaticCallbacks.AudioDeviceOnGetAudioRendererSettings;

            // The implementation travels to native code as an opaque pointer. It comes back as
            // user_data in every callback, where IntPtrHelper.FromIntPtr turns it back into the
            // IAudioDevice.
            newCallbacks.userData = IntPtrHelper.ToIntPtr(audioDevice);

            // Zero means the native library accepted the table. Any other code is reported in a
            // SytaLiaException; for example, a return of 3 produces the message "Error setting
            // custom audio device: 3".
            int errorCode = NativeMethods.set_win_audio_device(ref newCallbacks);
            if (errorCode != 0)
            {
                throw new SytaLiaException("Error setting custom audio device: " + errorCode);
            }
            // Stored only after success, replacing the previously accepted table.
            audioDeviceCallbacks = newCallbacks;
        }

        /// <summary>
        /// Restart the selected audio input device and ensure that any internal thread states are recreated.
        /// This method is not intended for extended usage, primarily as a last-resort.
        /// A potential use-case for this method is a fallback across different platforms (e.g, Windows WASAPI-RESTART, which can be a bit flaky).
        /// </summary>
        public static void RestartInputAudioDevice()
        {
            Logger.Info(nameof(AudioDevice), nameof(RestartInputAudioDevice), "Restarting input audio device");
            // Logs the request, then calls the native restart for the selected input device
            // through a fresh NativeMethods.
            GetNativeInstance().otc_audio_device_restart_input();
        }

        /// <summary>
        /// Restart the selected audio output device and ensure that any internal thread states are recreated.
        /// This method is not intended for extended usage, primarily as a last-resort.
        /// A potential use-case for this method is a fallback across different platforms (e.g, Windows WASAPI-RESTART, which can be a bit flaky).
        /// </summary>
        public static void RestartOutputAudioDevice()
        {
            Logger.Info(nameof(AudioDevice), nameof(RestartOutputAudioDevice), "Restarting output audio device");
            // Logs the request, then calls the native restart for the selected output device
            // through a fresh NativeMethods.
            GetNativeInstance().otc_audio_device_restart_output();
        }

        /// <summary>
        /// Reads a zero-terminated native byte string as UTF-8, scanning at most maxLength bytes; a
        /// zero pointer gives null. With maxLength 128, the bytes of "Mic" followed by a zero stop
        /// the scan at i = 3, so three bytes are copied and decoded to "Mic". If none of the first
        /// 128 bytes is zero, the result is null.
        /// </summary>
        private static unsafe string ParseUnmanagedString(IntPtr unmanagedString, int maxLength)
        {
            if (unmanagedString == IntPtr.Zero)
            {
                return null;
            }

            byte* p = (byte*)unmanagedString;
            // Bytes are read one at a time, so the scan never touches more than maxLength bytes
            // past the pointer.
            for (int i = 0; i < maxLength; i++)
            {
                if (p[i] == 0)
                {
                    // The copy takes exactly i bytes, so the terminator is not part of the string.
                    // A zero at position 0 gives an empty string, not null.
                    var buff = new byte[i];
                    System.Runtime.InteropServices.Marshal.Copy(unmanagedString, buff, 0, i);
                    return Encoding.UTF8.GetString(buff);
                }
            }
            return null;
        }

        /// <summary>
        /// Byte-array variant: decodes the bytes before the first zero as ASCII, so {0x41, 0x42,
        /// 0x00, ...} gives "AB". A null array, or one with no zero byte, gives null.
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
        /// Char-array variant: returns null for a null array or for one that contains no zero char.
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


        /// <summary>
        /// An input audio device that can be selected.
        /// </summary>
        public class InputAudioDevice
        {
            /// <summary>
            /// The name of the device. 
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// The internal device id which may map to a physical device id or to a
            /// driver defined alias.
            /// 
            /// The id unique across devices in an enumeration but may vary across
            /// enumarations.
            /// </summary>
            public string Id { get; }

            /// <summary>
            /// Internal, so instances are created only within this assembly, from enumeration
            /// results. Either value may be null when its native string could not be read.
            /// </summary>
            internal InputAudioDevice(string name, string id)
            {
                Name = name;
                Id = id;
            }

            public override int GetHashCode()
            {
                // The hash uses only Id, while Equals also compares Name; objects that compare
                // equal therefore always hash the same. Both members throw when Id is null; a null
                // Name only equals another null Name.
                return Id.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                // Only another InputAudioDevice can be equal; an OutputAudioDevice with the same
                // Id and Name returns false. Two enumerations that report the same id with a
                // changed name give objects that are not equal but share a hash code.
                if (obj is InputAudioDevice compareTo)
                {
                    return Id.Equals(compareTo.Id) && string.Equals(Name, compareTo.Name);
                }
                return false;
            }

            public override string ToString()
            {
                // Display text is the name, falling back to the id when the name could not be
                // read.
                return Name ?? Id;
            }
        }

        /// <summary>
        /// An audio output device that can be selected.
        /// </summary>
        public class OutputAudioDevice
        {
            /// <summary>
            /// The name of the device. 
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// The internal device id which may map to a physical device id or to a
            /// driver defined alias.
            /// 
            /// The id unique across devices in an enumeration but may vary across
            /// enumarations.
            /// </summary>
            public string Id { get; }

            /// <summary>
            /// Internal, so instances are created only within this assembly, from output
            /// enumeration results. Either value may be null when its native string could not be
            /// read.
            /// </summary>
            internal OutputAudioDevice(string name, string id)
            {
                Name = name;
                Id = id;
            }

            public override int GetHashCode()
            {
                // Uses the same scheme as InputAudioDevice: the hash covers Id alone while
                // equality covers Id and Name, so equal objects hash alike. A null Id makes both
                // this member and Equals throw.
                return Id.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                // Only another OutputAudioDevice can be equal. Name is compared with the static
                // string.Equals, so two null names count as equal.
                if (obj is OutputAudioDevice compareTo)
                {
                    return Id.Equals(compareTo.Id) && string.Equals(Name, compareTo.Name);
                }
                return false;
            }

            public override string ToString()
            {
                return Name ?? Id;
            }
        }

        /// <summary>
        /// Static entry points that native code calls through the table built in
        /// SetCustomAudioDevice. Each one turns user_data back into the installed IAudioDevice,
        /// calls the matching member and returns true on success. Any exception is caught and
        /// reported as false, or as 0 for the delay queries, so no managed exception propagates
        /// into the native caller.
        /// </summary>
        internal static class AudioDeviceStaticCallbacks
        {
            internal static bool AudioDeviceOnInitAudio(IntPtr audio_device, IntPtr user_data)
            {
                // user_data is the pointer that SetCustomAudioDevice stored in userData for the
                // installed implementation.
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    // The implementation receives the static audioBus, through which it can read
                    // render samples and write capture samples.
                    self.InitAudio(audioBus);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnDestroyAudio(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    self.DestroyAudio();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// The capturer lifecycle callbacks below report only whether the implementation's call
            /// completed without throwing.
            /// </summary>
            internal static bool AudioDeviceOnInitAudioCapturer(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    self.InitAudioCapturer();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnDestroyAudioCapturer(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    self.DestroyAudioCapturer();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnStartAudioCapturer(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    self.StartAudioCapturer();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnStopAudioCapturer(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    self.StopAudioCapturer();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnIsAudioCapturerInitialized(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    // Returns the implementation's own answer. Because a thrown exception also
                    // yields false, the native side cannot tell "not initialized" from a failure.
                    return self.IsAudioCapturerInitialized();
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnIsAudioCapturerStarted(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    return self.IsAudioCapturerStarted();
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static int AudioDeviceOnGetEstimatedAudioCaptureDelay(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    // Passes the implementation's delay value through unchanged; an exception
                    // reads as a delay of 0.
                    return self.GetEstimatedAudioCaptureDelay();
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            /// <summary>
            /// settings is the native side's struct, passed by reference. Its two fields are
            /// written only after GetAudioCapturerSettings returns, by copying NumChannels and
            /// SamplingRate. For example, a capturer reporting 1 channel at 48000 sets num_channels
            /// to 1 and sampling_rate to 48000, then returns true.
            /// </summary>
            internal static bool AudioDeviceOnGetAudioCaptureSettings(IntPtr audio_device, IntPtr user_data, ref OTCAudioDeviceSettings settings)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    var audioDeviceSettings = self.GetAudioCapturerSettings();
                    settings.num_channels = audioDeviceSettings.NumChannels;
                    settings.sampling_rate = audioDeviceSettings.SamplingRate;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// The renderer callbacks follow the same pattern as the capturer ones above, each
            /// calling the corresponding renderer member of the implementation.
            /// </summary>
            internal static bool AudioDeviceOnInitAudioRenderer(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    self.InitAudioRenderer();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnDestroyAudioRenderer(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    self.DestroyAudioRenderer();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnStartAudioRenderer(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    self.StartAudioRenderer();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnStopAudioRenderer(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    self.StopAudioRenderer();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnIsAudioRendererInitialized(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    // Returns the implementation's own answer; false also covers a thrown
                    // exception.
                    return self.IsAudioRendererInitialized();
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static bool AudioDeviceOnIsAudioRendererStarted(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    return self.IsAudioRendererStarted();
                }
                catch (Exception)
                {
                    return false;
                }
            }

            internal static int AudioDeviceOnGetEstimatedAudioRenderDelay(IntPtr audio_device, IntPtr user_data)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    // Passes the renderer delay through unchanged; an exception reads as 0.
                    return self.GetEstimatedAudioRenderDelay();
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            internal static bool AudioDeviceOnGetAudioRendererSettings(IntPtr audio_device, IntPtr user_data, ref OTCAudioDeviceSettings settings)
            {
                var self = IntPtrHelper.FromIntPtr<IAudioDevice>(user_data);

                try
                {
                    // Copies the same two fields as the capture settings, taken from
                    // GetAudioRendererSettings, and writes them only after that call returns.
                    var audioDeviceSettings = self.GetAudioRendererSettings();
                    settings.num_channels = audioDeviceSettings.NumChannels;
                    settings.sampling_rate = audioDeviceSettings.SamplingRate;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Raises device add, remove and default-change events by relaying those of an
        /// MMAudioDevice created with the chosen dispatcher. Disposing this object disposes that
        /// watcher.
        /// </summary>
        public class Notifications : IDisposable
        {
            public class InputAudioDeviceEventArgs : EventArgs
            {
                /// <summary>
                /// The setter is internal, so only code in this assembly fills in Device;
                /// subscribers can only read it.
                /// </summary>
                public InputAudioDevice Device { get; internal set; }
            }

            public class OutputAudioDeviceEventArgs : EventArgs
            {
                public OutputAudioDevice Device { get; internal set; }
            }

            private IDispatcher dispatcher;
            private MMAudioDevice mmAudioDevice;

            public Notifications(IDispatcher dispatcher)
            {
                // A null dispatcher falls back to a new ThreadPoolDispatcher, so the watcher
                // always receives a non-null dispatcher. The log line records which dispatcher
                // type was chosen.
                this.dispatcher = dispatcher ?? new ThreadPoolDispatcher();
                Logger.Info(nameof(AudioDevice), nameof(Notifications), "Creating notifications with dispatcher [{0}]", this.dispatcher.GetType());

                mmAudioDevice = new MMAudioDevice(this.dispatcher);

                // Each lambda reads the public event when the watcher raises its own event, not at
                // subscription time. Handlers added to this object after construction therefore
                // still receive events, and with no subscribers the null-conditional call does
                // nothing. Sender and args are passed on unchanged.
                mmAudioDevice.InputDeviceAdded += (s, e) => InputDeviceAdded?.Invoke(s, e);
                mmAudioDevice.OutputDeviceAdded += (s, e) => OutputDeviceAdded?.Invoke(s, e);
                mmAudioDevice.InputDeviceRemoved += (s, e) => InputDeviceRemoved?.Invoke(s, e);
                mmAudioDevice.OutputDeviceRemoved += (s, e) => OutputDeviceRemoved?.Invoke(s, e);
                mmAudioDevice.DefaultInputDeviceChanged += (s, e) => DefaultInputDeviceChanged?.Invoke(s, e);
                mmAudioDevice.DefaultOutputDeviceChanged += (s, e) => DefaultOutputDeviceChanged?.Invoke(s, e);
            }
            public event EventHandler<InputAudioDeviceEventArgs> InputDeviceAdded;
            public event EventHandler<OutputAudioDeviceEventArgs> OutputDeviceAdded;
            public event EventHandler<InputAudioDeviceEventArgs> InputDeviceRemoved;
            public event EventHandler<OutputAudioDeviceEventArgs> OutputDeviceRemoved;
            public event EventHandler<InputAudioDeviceEventArgs> DefaultInputDeviceChanged;
            public event EventHandler<OutputAudioDeviceEventArgs> DefaultOutputDeviceChanged;

            /// <summary>
            /// The disposing flag is not consulted: both Dispose() and the finalizer dispose
            /// mmAudioDevice.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                mmAudioDevice.Dispose();
            }

            ~Notifications()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                // Disposes the watcher, then suppresses finalization so the finalizer does not
                // dispose it a second time.
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// A stateless bridge handed to a custom IAudioDevice through InitAudio. It moves render
        /// samples from the native library into a caller buffer and capture samples from a caller
        /// buffer into the native library.
        /// </summary>
        public class AudioBus
        {
            /// <summary>
            /// Returns the native count of samples read into buffer.
            /// win_audio_device_read_render_data first converts numberOfSamples to an unsigned
            /// pointer-sized value.
            /// </summary>
            public int ReadRenderData(IntPtr buffer, int numberOfSamples)
            {
                return NativeMethods.win_audio_device_read_render_data(buffer, numberOfSamples);
            }

            /// <summary>
            /// Returns the native int result of writing numberOfSamples capture samples from
            /// buffer, after the same count conversion.
            /// </summary>
            public int WriteCaptureData(IntPtr buffer, int numberOfSamples)
            {
                return NativeMethods.win_audio_device_write_capture_data(buffer, numberOfSamples);
            }
        }

        /// <summary>
        /// Holds the P/Invoke declarations for the "sytalia" library, each using the Cdecl calling
        /// convention. They are exposed to managed callers through explicit IAudioDeviceNative
        /// members and three public static helpers, which SetCustomAudioDevice and AudioBus use.
        /// The string-returning members convert native pointers with ParseUnmanagedString before
        /// returning.
        /// </summary>
        internal class NativeMethods : IAudioDeviceNative
        {
            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern UIntPtr otc_audio_device_read_render_data(IntPtr buffer, UIntPtr number_of_samples);

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_audio_device_write_capture_data(IntPtr buffer, UIntPtr number_of_samples);

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_set_audio_device(ref AudioDeviceCallbacks audio_device_cb);

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern IntPtr otc_audio_module_input_device_enumerator_new();

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_audio_module_input_device_enumerator_size(IntPtr device_enumerator);

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern IntPtr otc_audio_module_input_device_enumerator_get_device_id(
                IntPtr device_enumerator,
                int device_index);


            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern IntPtr otc_audio_module_input_device_enumerator_get_device_name(
                IntPtr device_enumerator,
                int device_index);


            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_audio_module_input_device_enumerator_delete(IntPtr device_enumerator);

            /// <summary>
            /// Native layout with fixed inline UTF-16 strings: Id holds up to 128 chars and Name up
            /// to 1024 (128 × 8), each count including its terminator. It is the by-value argument
            /// of device_notification_callback.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            internal struct audio_device_info
            {
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = AUDIO_DEVICE_ID_LEN_MAX)]
                public string Id;

                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = AUDIO_DEVICE_NAME_LEN_MAX * 8)]
                public string Name;
            }

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_audio_module_input_device_select(byte[] device_id);

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern IntPtr otc_audio_module_output_device_enumerator_new();

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_audio_module_output_device_enumerator_size(IntPtr device_enumerator);

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern IntPtr otc_audio_module_output_device_enumerator_get_device_id(
                IntPtr device_enumerator,
                int device_index);


            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern IntPtr otc_audio_module_output_device_enumerator_get_device_name(
                IntPtr device_enumerator,
                int device_index);


            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_audio_module_output_device_enumerator_delete(IntPtr device_enumerator);

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_audio_module_output_device_select(byte[] device_id);

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_audio_device_restart_input();

            [System.Runtime.InteropServices.DllImport("sytalia", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            private static extern int otc_audio_device_restart_output();

            /// <summary>
            /// The explicit interface members below forward to the private externs of the same
            /// name. The natives are therefore reachable only through an IAudioDeviceNative
            /// reference or through the static helpers.
            /// </summary>
            UIntPtr IAudioDeviceNative.otc_audio_device_read_render_data(IntPtr buffer, UIntPtr number_of_samples)
            {
                return otc_audio_device_read_render_data(buffer, number_of_samples);
            }

            int IAudioDeviceNative.otc_audio_device_write_capture_data(IntPtr buffer, UIntPtr number_of_samples)
            {
                return otc_audio_device_write_capture_data(buffer, number_of_samples);
            }

            int IAudioDeviceNative.otc_set_audio_device(ref AudioDeviceCallbacks audio_device_cb)
            {
                return otc_set_audio_device(ref audio_device_cb);
            }

            IntPtr IAudioDeviceNative.otc_audio_module_input_device_enumerator_new()
            {
                return otc_audio_module_input_device_enumerator_new();
            }

            int IAudioDeviceNative.otc_audio_module_input_device_enumerator_size(IntPtr device_enumerator)
            {
                return otc_audio_module_input_device_enumerator_size(device_enumerator);
            }

            string IAudioDeviceNative.otc_audio_module_input_device_enumerator_get_device_id(IntPtr device_enumerator, int device_index)
            {
                // Ids are scanned for a terminator over at most AUDIO_DEVICE_ID_LEN_MAX bytes and
                // names over at most AUDIO_DEVICE_NAME_LEN_MAX bytes, both 128. A longer string,
                // or a zero pointer, yields null.
                return ParseUnmanagedString(otc_audio_module_input_device_enumerator_get_device_id(device_enumerator, device_index), AUDIO_DEVICE_ID_LEN_MAX);
            }

            string IAudioDeviceNative.otc_audio_module_input_device_enumerator_get_device_name(IntPtr device_enumerator, int device_index)
            {
                return ParseUnmanagedString(otc_audio_module_input_device_enumerator_get_device_name(device_enumerator, device_index), AUDIO_DEVICE_NAME_LEN_MAX);
            }

            int IAudioDeviceNative.otc_audio_module_input_device_enumerator_delete(IntPtr device_enumerator)
            {
                return otc_audio_module_input_device_enumerator_delete(device_enumerator);
            }

            int IAudioDeviceNative.otc_audio_module_input_device_select(string device_id)
            {
                // The native function receives a byte array, so the id is sent as UTF-8 bytes with
                // a zero appended. A null id concatenates to "\0" and sends a single zero byte.
                return otc_audio_module_input_device_select(Encoding.UTF8.GetBytes(device_id + "\0"));
            }

            IntPtr IAudioDeviceNative.otc_audio_module_output_device_enumerator_new()
            {
                return otc_audio_module_output_device_enumerator_new();
            }

            int IAudioDeviceNative.otc_audio_module_output_device_enumerator_size(IntPtr device_enumerator)
            {
                return otc_audio_module_output_device_enumerator_size(device_enumerator);
            }

            string IAudioDeviceNative.otc_audio_module_output_device_enumerator_get_device_id(IntPtr device_enumerator, int device_index)
            {
                return ParseUnmanagedString(otc_audio_module_output_device_enumerator_get_device_id(device_enumerator, device_index), AUDIO_DEVICE_ID_LEN_MAX);
            }

            string IAudioDeviceNative.otc_audio_module_output_device_enumerator_get_device_name(IntPtr device_enumerator, int device_index)
            {
                return ParseUnmanagedString(otc_audio_module_output_device_enumerator_get_device_name(device_enumerator, device_index), AUDIO_DEVICE_NAME_LEN_MAX);
            }

            int IAudioDeviceNative.otc_audio_module_output_device_enumerator_delete(IntPtr device_enumerator)
            {
                return otc_audio_module_output_device_enumerator_delete(device_enumerator);
            }

            int IAudioDeviceNative.otc_audio_module_output_device_select(string device_id)
            {
                // Uses the same encoding as input selection: UTF-8 bytes of the id followed by a
                // zero byte.
                return otc_audio_module_output_device_select(Encoding.UTF8.GetBytes(device_id + "\0"));
            }

            /// <summary>
            /// Cdecl delegate type for native device notifications, carrying an audio_device_info
            /// by value.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public delegate void device_notification_callback(audio_device_info deviceId);

            /// <summary>
            /// Called by SetCustomAudioDevice, which treats 0 as success; the native code is
            /// returned unchanged.
            /// </summary>
            public static int set_win_audio_device(ref AudioDeviceCallbacks audio_device_cb)
            {
                return otc_set_audio_device(ref audio_device_cb);
            }

            /// <summary>
            /// The count must be non-negative, because the (uint) cast reinterprets a negative int;
            /// for example, -1 becomes 4294967295. The native result is narrowed to 32 bits and
            /// then to int before it is returned.
            /// </summary>
            public static int win_audio_device_read_render_data(IntPtr buffer, int number_of_samples)
            {
                var number_of_samples_ptr = new UIntPtr((uint)number_of_samples);
                var read_frames = otc_audio_device_read_render_data(buffer, number_of_samples_ptr).ToUInt32();
                return (int)read_frames;
            }

            /// <summary>
            /// Converts the count in the same way; the native int result is returned as is.
            /// </summary>
            public static int win_audio_device_write_capture_data(IntPtr buffer, int number_of_samples)
            {
                var number_of_samples_ptr = new UIntPtr((uint)number_of_samples);
                return otc_audio_device_write_capture_data(buffer, number_of_samples_ptr);
            }

            int IAudioDeviceNative.otc_audio_device_restart_input()
            {
                return otc_audio_device_restart_input();
            }

            int IAudioDeviceNative.otc_audio_device_restart_output()
            {
                return otc_audio_device_restart_output();
            }
        }
    }
}
