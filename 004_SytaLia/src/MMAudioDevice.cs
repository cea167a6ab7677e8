/*
 * Wraps a native audio library through P/Invoke so callers can list capture and playback devices,
 * hear about device changes, and run one capturer and one renderer on chosen devices. Selecting a
 * device only stores its id. The Init, Start, Stop and Destroy methods then create, run and
 * release a native handle for that id, with one lock and a pair of flags per direction tracking
 * state. While a stream runs, native code calls delegates that forward sample buffers to the audio
 * bus set by InitAudio. Device notifications registered in the constructor become event args
 * handed to the dispatcher, and Dispose unregisters them and tears down both streams.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SytaLia;

namespace SytaLia
{
    /*
     * Audio device manager implementation on top of a proprietary WASAPI native lib.
     */
    public class MMAudioDevice: IAudioDevice, IDisposable
    {
        /// <summary>
        /// Capacity of the array passed to the native enumeration calls, which write back how many
        /// entries they filled.
        /// </summary>
        private const int AUDIO_DEVICE_LIST_MAX_SIZE = 256;
        /// <summary>
        /// One lock covers selection, handles, flags and the bus. C# lock is reentrant, so a method
        /// holding it can call IsAudioCapturerInitialized, StopAudioCapturer and the other locking
        /// members without deadlocking itself.
        /// </summary>
        private readonly object audioDeviceLock = new object();
        private readonly IDispatcher dispatcher;
        /// <summary>
        /// Holds the sample delegates handed to the native create calls. Keeping them in a field
        /// keeps them reachable, so the garbage collector does not reclaim a delegate whose
        /// function pointer native code still calls.
        /// </summary>
        private readonly Callbacks callbacks;

        /// <summary>
        /// Set by InitAudio and cleared by DestroyAudio. The sample callbacks read it without
        /// taking the lock.
        /// </summary>
        private AudioDevice.AudioBus audioBus;

        /// <summary>
        /// Native handles written through ref by the create calls, and IntPtr.Zero when no stream
        /// exists. The initialized and started flags below are set only after the matching native
        /// call returns 0.
        /// </summary>
        private IntPtr audioCapturer;
        private IntPtr audioRenderer;
        private bool isAudioCapturerInitialized;
        private bool isAudioRendererInitialized;
        private bool isAudioCapturerStarted;
        private bool isAudioRendererStarted;

        /// <summary>
        /// Device ids stored by SetInputAudioDevice and SetOutputAudioDevice and passed to the
        /// native create calls. A null or blank id makes InitAudioCapturer or InitAudioRenderer
        /// throw.
        /// </summary>
        private string selectedCapturer;
        private string selectedRenderer;

        /// <summary>
        /// Registration handle returned by register_for_device_notifications and released in
        /// Dispose.
        /// </summary>
        private IntPtr subscription;
        /// <summary>
        /// These delegates live in fields for the object's lifetime, for the same reason as
        /// callbacks: native code keeps their function pointers after registration.
        /// </summary>
        private NativeMethods.device_notification_callback onInputDeviceAdded;
        private NativeMethods.device_notification_callback onOutputDeviceAdded;
        private NativeMethods.device_notification_callback onInputDeviceRemoved;
        private NativeMethods.device_notification_callback onOutputDeviceRemoved;
        private NativeMethods.device_notification_callback onDefaultInputDeviceChanged;
        private NativeMethods.device_notification_callback onDefaultOutputDeviceChanged;

        public MMAudioDevice(IDispatcher dispatcher)
        {
            // Assigned before registering for notifications, because every notification handler
            // calls dispatcher.DispatchEvent.
            this.dispatcher = dispatcher ?? throw new ArgumentNullException("dispatcher");
            Logger.Info("MMAudioDevice", "MMAudioDevice", "Creating audio device with dispatcher [{0}]", dispatcher.GetType());

            callbacks = new Callbacks
            {
                write_samples = WriteSamples,
                read_samples = ReadSamples
            };

            onInputDeviceAdded = OnInputDeviceAdded;
            onOutputDeviceAdded = OnOutputDeviceAdded;
            onInputDeviceRemoved = OnInputDeviceRemoved;
            onOutputDeviceRemoved = OnOutputDeviceRemoved;
            onDefaultInputDeviceChanged = OnDefaultInputDeviceChanged;
            onDefaultOutputDeviceChanged = OnDefaultOutputDeviceChanged;

            // Registration happens in the constructor, so device events can be dispatched before
            // any Init call. Handlers subscribed later do not see notifications raised before they
            // subscribed.
            subscription = NativeMethods.register_for_device_notifications(
                onInputDeviceAdded,
                onOutputDeviceAdded,
                onInputDeviceRemoved,
                onOutputDeviceRemoved,
                onDefaultInputDeviceChanged,
                onDefaultOutputDeviceChanged);
        }

        /**************************************************************************************************
          * IAudioDevice implementation
        **************************************************************************************************/

        public IList<AudioDevice.InputAudioDevice> EnumerateInputAudioDevices()
        {
            Logger.Info("MMAudioDevice", "EnumerateInputAudioDevices", "Enumerating audio input devices");
            var deviceList = new List<AudioDevice.InputAudioDevice>();
            // In-out count. It goes in as the array capacity of 256 and comes back as the number
            // of filled entries. With three devices it becomes 3, and the loop copies entries 0 to
            // 2.
            int deviceListSize = AUDIO_DEVICE_LIST_MAX_SIZE;
            var deviceInfoList = new NativeMethods.audio_device_info[deviceListSize];
            NativeMethods.get_input_devices(deviceInfoList, ref deviceListSize);
            for (int i = 0; i < deviceListSize; ++i)
            {
                deviceList.Add(new AudioDevice.InputAudioDevice(deviceInfoList[i].Name, deviceInfoList[i].Id));
            }

            Logger.Info("MMAudioDevice", "EnumerateInputAudioDevices", "Found {0} devices", deviceList.Count);
            // Wrapped read-only, so callers cannot add or remove entries from the input list.
            return deviceList.AsReadOnly();
        }

        public IList<AudioDevice.OutputAudioDevice> EnumerateOutputAudioDevices()
        {
            Logger.Info("MMAudioDevice", "EnumerateOutputAudioDevices", "Enumerating audio output devices");
            var deviceList = new List<AudioDevice.OutputAudioDevice>();
            int deviceListSize = AUDIO_DEVICE_LIST_MAX_SIZE;
            var deviceInfoList = new NativeMethods.audio_device_info[deviceListSize];
            NativeMethods.get_output_devices(deviceInfoList, ref deviceListSize);
            for (int i = 0; i < deviceListSize; ++i)
            {
                deviceList.Add(new AudioDevice.OutputAudioDevice(deviceInfoList[i].Name, deviceInfoList[i].Id));
            }

            Logger.Info("MMAudioDevice", "EnumerateOutputAudioDevices", "Found {0} devices", deviceList.Count);
            // Returns the list itself rather than a read-only wrapper.
            return deviceList;
        }

        public AudioDevice.InputAudioDevice GetDefaultInputAudioDevice()
        {
            Logger.Info("MMAudioDevice", "GetDefaultInputAudioDevice", "Getting default audio input device");
            var deviceInfo = new NativeMethods.audio_device_info();
            // A nonzero native status and a blank Id are treated the same way: the caller gets
            // null instead of an exception.
            if (NativeMethods.get_default_input_device(ref deviceInfo) != 0 ||
                string.IsNullOrWhiteSpace(deviceInfo.Id))
            {
                return null;
            }

            Logger.Info("MMAudioDevice", "GetDefaultInputAudioDevice", "Found default device with Id [{0}] and name [{1}]", deviceInfo.Id, deviceInfo.Name);
            return new AudioDevice.InputAudioDevice(deviceInfo.Name, deviceInfo.Id);
        }

        public AudioDevice.OutputAudioDevice GetDefaultOutputAudioDevice()
        {
            Logger.Info("MMAudioDevice", "GetDefaultOutputAudioDevice", "Getting default audio output device");
            var deviceInfo = new NativeMethods.audio_device_info();
            // Same rule as the input case: a native error or an empty Id yields null.
            if (NativeMethods.get_default_output_device(ref deviceInfo) != 0 ||
                string.IsNullOrWhiteSpace(deviceInfo.Id))
            {
                return null;
            }

            Logger.Info("MMAudioDevice", "GetDefaultOutputAudioDevice", "Found default device with Id [{0}] and name [{1}]", deviceInfo.Id, deviceInfo.Name);
            return new AudioDevice.OutputAudioDevice(deviceInfo.Name, deviceInfo.Id);
        }

        public void SetInputAudioDevice(string deviceId)
        {
            lock (audioDeviceLock)
            {
                Logger.Info("MMAudioDevice", "SetInputAudioDevice", "Setting audio input device [{0}] and restarting input subsystem", deviceId);
                // Only the stored id changes here. InitAudioCapturer reads it the next time it
                // creates a native capturer, and a capturer that already exists is not touched by
                // this assignment. The restart call runs while the lock is still held.
                selectedCapturer = deviceId;
                AudioDevice.RestartInputAudioDevice();
            }
        }

        public void SetOutputAudioDevice(string deviceId)
        {
            lock (audioDeviceLock)
            {
                Logger.Info("MMAudioDevice", "SetInputAudioDevice", "Setting audio output device [{0}] and restarting output subsystem", deviceId);
                // Read by InitAudioRenderer the next time a native renderer is created. The
                // restart call below runs under the same lock.
                selectedRenderer = deviceId;
                AudioDevice.RestartOutputAudioDevice();
            }
        }

        public event EventHandler<AudioDevice.Notifications.InputAudioDeviceEventArgs> InputDeviceAdded;
        public event EventHandler<AudioDevice.Notifications.OutputAudioDeviceEventArgs> OutputDeviceAdded;
        public event EventHandler<AudioDevice.Notifications.InputAudioDeviceEventArgs> InputDeviceRemoved;
        public event EventHandler<AudioDevice.Notifications.OutputAudioDeviceEventArgs> OutputDeviceRemoved;
        public event EventHandler<AudioDevice.Notifications.InputAudioDeviceEventArgs> DefaultInputDeviceChanged;
        public event EventHandler<AudioDevice.Notifications.OutputAudioDeviceEventArgs> DefaultOutputDeviceChanged;

        public void InitAudio(AudioDevice.AudioBus audioBus)
        {
            lock (audioDeviceLock)
            {
                Logger.Info("MMAudioDevice", "InitAudio", "Initializing audio device");
                // Publishes the bus that WriteSamples and ReadSamples forward to. Until this runs,
                // and after DestroyAudio, those callbacks return 0 without using the buffer.
                this.audioBus = audioBus;
            }
        }

        public void DestroyAudio()
        {
            lock (audioDeviceLock)
            {
                Logger.Info("MMAudioDevice", "DestroyAudio", "Destroying audio device");
                audioBus = null;
            }
        }

        public void InitAudioCapturer()
        {
            lock (audioDeviceLock)
            {
                Logger.Info("MMAudioDevice", "InitAudioCapturer", "Initializing audio capturer");
                // Repeated calls return early while a capturer exists, so a newly selected device
                // only takes effect after DestroyAudioCapturer and another Init.
                if (IsAudioCapturerInitialized())
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(selectedCapturer))
                {
                    throw new Exception("No selected capturer device");
                }

                // Native code writes the new handle into audioCapturer through ref. On a nonzero
                // status an exception is thrown before the flag is set, so
                // IsAudioCapturerInitialized keeps reporting false.
                int result = NativeMethods.create_audio_capturer(selectedCapturer, callbacks.write_samples, ref audioCapturer);
                if (result != 0)
                {
                    throw new Exception("Error creating capturer: " + result);
                }
                isAudioCapturerInitialized = true;
            }
        }

        public void DestroyAudioCapturer()
        {
            lock (audioDeviceLock)
            {
                // Stops a running stream before its handle is released. This does nothing if the
                // capturer was never started.
                StopAudioCapturer();

                if (!IsAudioCapturerInitialized())
                {
                    return;
                }
                Logger.Info("MMAudioDevice", "DestroyAudioCapturer", "Destroying audio capturer");
                NativeMethods.destroy_audio_capturer(audioCapturer);
                // Zeroing the handle along with clearing the flag makes a second
                // DestroyAudioCapturer call return early.
                audioCapturer = IntPtr.Zero;
                isAudioCapturerInitialized = false;
            }
        }

        public void StartAudioCapturer()
        {
            lock (audioDeviceLock)
            {
                // The started check comes before the initialized check, so a second Start call
                // returns quietly instead of throwing.
                if (IsAudioCapturerStarted())
                {
                    return;
                }
                Logger.Info("MMAudioDevice", "StartAudioCapturer", "Starting audio capturer");
                if (!IsAudioCapturerInitialized())
                {
                    throw new Exception("Audio capturer not initialized");
                }

                int result = NativeMethods.start_audio_capturer(audioCapturer);
                if (result != 0)
                {
                    throw new Exception("Error starting audio capturer: " + result);
                }
                isAudioCapturerStarted = true;
            }
        }

        public void StopAudioCapturer()
        {
            lock (audioDeviceLock)
            {
                if (!IsAudioCapturerStarted())
                {
                    return;
                }
                Logger.Info("MMAudioDevice", "StartAudioCapturer", "Stopping audio capturer");
                // The started flag is cleared whatever status the native stop returns, so a later
                // Start issues a fresh native start.
                NativeMethods.stop_audio_capturer(audioCapturer);
                isAudioCapturerStarted = false;
            }
        }

        public bool IsAudioCapturerInitialized()
        {
            lock (audioDeviceLock)
            {
                // Both the flag and a non-zero handle are required; either one alone counts as not
                // initialized.
                return isAudioCapturerInitialized && audioCapturer != IntPtr.Zero;
            }
        }

        public bool IsAudioCapturerStarted()
        {
            lock (audioDeviceLock)
            {
                return isAudioCapturerStarted;
            }
        }

        public int GetEstimatedAudioCaptureDelay()
        {
            lock (audioDeviceLock)
            {
                // Without a capturer the delay is reported as 0, the same value returned on a
                // native error.
                if (!IsAudioCapturerInitialized())
                {
                    return 0;
                }

                long latency = 0;
                int result = NativeMethods.get_audio_capturer_latency(audioCapturer, ref latency);
                if (result != 0)
                {
                    Logger.Warn("MMAudioDevice", "GetEstimatedAudioCaptureDelay", "Error retrieving latency [{0}]", result);
                    return 0;
                }
                // The native value is 64-bit and is narrowed to int by this explicit cast.
                return (int)latency;
            }
        }

        public AudioDeviceSettings GetAudioCapturerSettings()
        {
            lock (audioDeviceLock)
            {
                if (!IsAudioCapturerInitialized())
                {
                    // With no capturer, a default-constructed settings object is returned without
                    // calling native code. Once a capturer exists, a native error throws instead.
                    return new AudioDeviceSettings();
                }

                // Passed by ref so native code can fill in the channel count and sampling rate,
                // which are then copied field by field into the public type.
                var settings = new audio_device_settings();
                int result = NativeMethods.get_audio_capturer_settings(audioCapturer, ref settings);
                if (result != 0)
                {
                    throw new Exception("Error retrieving audio capturer settings: " + result);
                }
                return new AudioDeviceSettings
                {
                    NumChannels = settings.num_channels,
                    SamplingRate = settings.sampling_rate
                };
            }
        }

        public void InitAudioRenderer()
        {
            lock (audioDeviceLock)
            {
                Logger.Info("MMAudioDevice", "InitAudioRenderer", "Initializing audio renderer");
                // Idempotent like InitAudioCapturer: an existing renderer keeps its device until
                // it is destroyed.
                if (IsAudioRendererInitialized())
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(selectedRenderer))
                {
                    throw new Exception("No selected renderer device");
                }

                // Native code writes the handle through ref, and read_samples becomes the function
                // that native rendering pulls samples from. The flag is set only when the status
                // is 0.
                int result = NativeMethods.create_audio_renderer(selectedRenderer, callbacks.read_samples, ref audioRenderer);
                if (result != 0)
                {
                    throw new Exception("Error creating renderer: " + result);
                }
                isAudioRendererInitialized = true;
            }
        }

        public void DestroyAudioRenderer()
        {
            lock (audioDeviceLock)
            {
                // Halts playback first if it is running, then releases the handle only if one was
                // created.
                StopAudioRenderer();

                if (!IsAudioRendererInitialized())
                {
                    return;
                }
                Logger.Info("MMAudioDevice", "DestroyAudioRenderer", "Destroying audio renderer");
                NativeMethods.destroy_audio_renderer(audioRenderer);
                // Clearing both handle and flag makes later Destroy, Start and settings calls see
                // no renderer.
                audioRenderer = IntPtr.Zero;
                isAudioRendererInitialized = false;
            }
        }

        public void StartAudioRenderer()
        {
            lock (audioDeviceLock)
            {
                // A second Start returns here before the initialized check can throw.
                if (IsAudioRendererStarted())
                {
                    return;
                }

                Logger.Info("MMAudioDevice", "StartAudioRenderer", "Starting audio renderer");
                if (!IsAudioRendererInitialized())
                {
                    throw new Exception("Audio renderer not initialized");
                }

                int result = NativeMethods.start_audio_renderer(audioRenderer);
                if (result != 0)
                {
                    throw new Exception("Error starting audio renderer: " + result);
                }

                isAudioRendererStarted = true;
            }
        }

        public void StopAudioRenderer()
        {
            lock (audioDeviceLock)
            {
                if (!IsAudioRendererStarted())
                {
                    return;
                }

                Logger.Info("MMAudioDevice", "StartAudioRenderer", "Stopping audio renderer");
                // The flag is cleared regardless of the native stop status.
                NativeMethods.stop_audio_renderer(audioRenderer);
                isAudioRendererStarted = false;
            }
        }

        public bool IsAudioRendererInitialized()
        {
            lock (audioDeviceLock)
            {
                // True only when the flag is set and the handle is non-zero.
                return isAudioRendererInitialized && audioRenderer != IntPtr.Zero;
            }
        }

        public bool IsAudioRendererStarted()
        {
            lock (audioDeviceLock)
            {
                return isAudioRendererStarted;
            }
        }

        public int GetEstimatedAudioRenderDelay()
        {
            lock (audioDeviceLock)
            {
                // Tests the handle and the flag directly. This is the same condition
                // IsAudioRendererInitialized checks, so the result matches the capturer path.
                if (audioRenderer == IntPtr.Zero || !isAudioRendererInitialized)
                {
                    return 0;
                }

                long latency = 0;
                int result = NativeMethods.get_audio_renderer_latency(audioRenderer, ref latency);
                if (result != 0)
                {
                    Logger.Warn("MMAudioDevice", "GetEstimatedAudioRenderDelay", "Error retrieving latency [{0}]", result);
                    return 0;
                }

                // The 64-bit native latency is narrowed to int by an explicit cast. A native error
                // returns 0 after the warning above.
                return (int)latency;
            }
        }

        public AudioDeviceSettings GetAudioRendererSettings()
        {
            lock (audioDeviceLock)
            {
                if (audioRenderer == IntPtr.Zero || !isAudioRendererInitialized)
                {
                    // With no renderer, a default settings object is returned. A native error
                    // after creation throws below.
                    return new AudioDeviceSettings();
                }

                var settings = new audio_device_settings();
                int result = NativeMethods.get_audio_renderer_settings(audioRenderer, ref settings);
                if (result != 0)
                {
                    throw new Exception("Error retrieving audio renderer settings: " + result);
                }
                return new AudioDeviceSettings
                {
                    NumChannels = settings.num_channels,
                    SamplingRate = settings.sampling_rate
                };
            }
        }

        /**************************************************************************************************
          * Disposable pattern implementation
        **************************************************************************************************/

        private bool isDisposed;

        /// <summary>
        /// Shared by Dispose and the finalizer. The disposing flag is only logged, so both paths
        /// run the same native cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // After the first call every later call returns here, so the native handles are
            // released at most once.
            if (isDisposed) {
                return;
            }
            Logger.Info("MMAudioDevice", "Dispose", "Disposing [{0}]", disposing);
            isDisposed = true;

            // Releases the notification registration before the streams are destroyed, and zeroes
            // the handle so it is not passed to native code again.
            if (subscription != IntPtr.Zero)
            {
                NativeMethods.unregister_from_device_notifications(subscription);
                subscription = IntPtr.Zero;
            }

            // Each Destroy call stops its stream first and returns early if nothing was created,
            // so this also works when Init was never called.
            DestroyAudioCapturer();
            DestroyAudioRenderer();
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization after
        /// cleanup.
        /// </summary>
        ~MMAudioDevice()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /**************************************************************************************************
         * Native callbacks
        **************************************************************************************************/

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int copy_samples_callback(IntPtr buffer, uint number_of_frames);

        /// <summary>
        /// Pairs the capture and render delegates so the instance owns both for as long as it
        /// lives.
        /// </summary>
        private struct Callbacks
        {
            public copy_samples_callback write_samples;
            public copy_samples_callback read_samples;
        }

        /// <summary>
        /// Mirrors the native settings struct. C# structs use sequential layout by default, so the
        /// field order must match the native side.
        /// </summary>
        private struct audio_device_settings
        {
            public int num_channels;
            public int sampling_rate;
        }

        /// <summary>
        /// Native capture code calls this with a buffer and a frame count. The bus is read into a
        /// local once, so a concurrent DestroyAudio cannot null it between the check and the call.
        /// Returns 0 with no bus, otherwise the value from WriteCaptureData.
        /// </summary>
        private int WriteSamples(IntPtr buffer, uint numberOfFrames)
        {
            var audioBus = this.audioBus;
            if (audioBus == null)
            {
                return 0;
            }
            return audioBus.WriteCaptureData(buffer, (Int32)numberOfFrames);
        }

        /// <summary>
        /// Native render code calls this with a buffer to fill and a frame count. It uses the same
        /// single read of the bus and returns 0 when none is set, otherwise the value from
        /// ReadRenderData.
        /// </summary>
        private int ReadSamples(IntPtr buffer, uint numberOfFrames)
        {
            var audioBus = this.audioBus;
            if (audioBus == null)
            {
                return 0;
            }
            return audioBus.ReadRenderData(buffer, (Int32)numberOfFrames);
        }

        /// <summary>
        /// Native notification callback. It copies the name and id into event args and hands the
        /// current InputDeviceAdded delegate to the dispatcher, with this instance as sender; the
        /// dispatcher, not this method, invokes the handlers.
        /// </summary>
        private void OnInputDeviceAdded(NativeMethods.audio_device_info device_info)
        {
            Logger.Info("MMAudioDevice", "OnInputDeviceAdded", "Audio input device added with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.InputAudioDeviceEventArgs{
                Device = new AudioDevice.InputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, InputDeviceAdded, eventArgs);
        }

        /// <summary>
        /// Same pattern as OnInputDeviceAdded, but builds an OutputAudioDevice and passes
        /// OutputDeviceAdded.
        /// </summary>
        private void OnOutputDeviceAdded(NativeMethods.audio_device_info device_info)
        {
            Logger.Info("MMAudioDevice", "OnInputDeviceAdded", "Audio output device added with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.OutputAudioDeviceEventArgs{
                Device = new AudioDevice.OutputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, OutputDeviceAdded, eventArgs);
        }

        /// <summary>
        /// Builds input event args from the removed device's info and passes InputDeviceRemoved to
        /// the dispatcher.
        /// </summary>
        private void OnInputDeviceRemoved(NativeMethods.audio_device_info device_info)
        {
            Logger.Info("MMAudioDevice", "OnInputDeviceAdded", "Audio input device removed with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.InputAudioDeviceEventArgs{
                Device = new AudioDevice.InputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, InputDeviceRemoved, eventArgs);
        }

        /// <summary>
        /// Builds output event args from the removed device's info and passes OutputDeviceRemoved
        /// to the dispatcher.
        /// </summary>
        private void OnOutputDeviceRemoved(NativeMethods.audio_device_info device_info)
        {
            Logger.Info("MMAudioDevice", "OnInputDeviceAdded", "Audio output device removed with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.OutputAudioDeviceEventArgs{
                Device = new AudioDevice.OutputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, OutputDeviceRemoved, eventArgs);
        }

        /// <summary>
        /// Carries the new default input device in the args and passes DefaultInputDeviceChanged to
        /// the dispatcher.
        /// </summary>
        private void OnDefaultInputDeviceChanged(NativeMethods.audio_device_info device_info)
        {
            Logger.Info("MMAudioDevice", "OnInputDeviceAdded", "Default audio input device changed with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.InputAudioDeviceEventArgs{
                Device = new AudioDevice.InputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, DefaultInputDeviceChanged, eventArgs);
        }

        /// <summary>
        /// Carries the new default output device in the args and passes DefaultOutputDeviceChanged
        /// to the dispatcher.
        /// </summary>
        private void OnDefaultOutputDeviceChanged(NativeMethods.audio_device_info device_info)
        {
            Logger.Info("MMAudioDevice", "OnInputDeviceAdded", "Default audio output device changed with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.OutputAudioDeviceEventArgs{
                Device = new AudioDevice.OutputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, DefaultOutputDeviceChanged, eventArgs);
        }

        /**************************************************************************************************
         * Native interface
        **************************************************************************************************/

        private static class NativeMethods
        {
            /// <summary>
            /// Sequential layout with Unicode strings, so Id and Name map onto fixed inline UTF-16
            /// character arrays in the native struct.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct audio_device_info
            {
                /// <summary>
                /// ByValTStr embeds a fixed 128-character buffer in the struct, and a longer id is
                /// cut to fit, keeping room for the terminating null.
                /// </summary>
                [MarshalAs (UnmanagedType.ByValTStr, SizeConst=128)]
                public string Id;
                /// <summary>
                /// A fixed 1024-character inline buffer for the display name, handled the same way
                /// as Id.
                /// </summary>
                [MarshalAs (UnmanagedType.ByValTStr, SizeConst=1024)]
                public string Name;
            }

            /// <summary>
            /// Receives the whole device info by value, so both Id and Name reach the handlers
            /// despite the parameter name.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void device_notification_callback(audio_device_info deviceId);

            /// <summary>
            /// Every import uses Cdecl and Unicode strings, and the callers treat a returned status
            /// of 0 as success.
            /// </summary>
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 create_audio_capturer(string device_id, copy_samples_callback write_samples, ref IntPtr o_capturer);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 destroy_audio_capturer(IntPtr capturer);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 start_audio_capturer(IntPtr capturer);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 stop_audio_capturer(IntPtr capturer);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 get_audio_capturer_settings(IntPtr capturer, ref audio_device_settings io_settings);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 get_audio_capturer_latency(IntPtr capturer, ref Int64 o_latency);

            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 create_audio_renderer(string device_id, copy_samples_callback read_samples, ref IntPtr o_renderer);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 destroy_audio_renderer(IntPtr renderer);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 start_audio_renderer(IntPtr renderer);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 stop_audio_renderer(IntPtr renderer);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 get_audio_renderer_settings(IntPtr renderer, ref audio_device_settings io_settings);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal extern static Int32 get_audio_renderer_latency(IntPtr renderer, ref Int64 o_latency);

            /// <summary>
            /// The array has [In][Out] because an array of non-blittable structs is marshalled
            /// inbound only by default; Out copies the entries native code filled back into the
            /// managed array.
            /// </summary>
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public extern static Int32 get_input_devices(
                [In][Out]
                audio_device_info[] o_device_info_list,
                ref Int32 io_device_info_list_size);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public extern static Int32 get_output_devices(
                [In][Out]
                audio_device_info[] o_device_info_list,
                ref Int32 io_device_info_list_size);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public extern static Int32 get_default_input_device (ref audio_device_info o_device_info);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public extern static Int32 get_default_output_device (ref audio_device_info o_device_info);

            /// <summary>
            /// Returns an opaque registration handle, which Dispose passes to
            /// unregister_from_device_notifications.
            /// </summary>
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public extern static IntPtr register_for_device_notifications (
                device_notification_callback on_input_device_added,
                device_notification_callback on_output_device_added,
                device_notification_callback on_input_device_removed,
                device_notification_callback on_output_device_removed,
                device_notification_callback on_default_input_device_changed,
                device_notification_callback on_default_output_device_changed);
            [DllImport("SytaLiaMMDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public extern static void unregister_from_device_notifications (IntPtr registration);
        }
    }
}
