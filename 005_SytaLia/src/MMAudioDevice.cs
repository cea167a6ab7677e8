/*
 * Lists audio devices and runs one capture stream and one render stream through the native
 * SytaLiaMMDevice library. It creates each stream for the device id chosen with
 * SetInputAudioDevice or SetOutputAudioDevice. Each stream moves through init, start, stop and
 * destroy: init needs a selected id, start needs init, and destroy stops first. While a stream
 * runs, native code calls WriteSamples or ReadSamples, which pass the buffer to the AudioBus given
 * to InitAudio, or return 0 if none is set. Device changes arrive through six native callbacks
 * registered by the public constructor and are raised as events through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SytaLia
{
    /// <summary>
    /// Windows implementation of IAudioDevice over the native SytaLiaMMDevice helper. One lock
    /// guards all capturer and renderer state. Each constructor takes an Otkit reference, and
    /// Dispose gives it back.
    /// </summary>
    public class MMAudioDevice : IAudioDevice, IDisposable
    {
        /// <summary>
        /// Capacity of the array handed to the native enumeration calls, and the starting value of
        /// the in/out count passed with it.
        /// </summary>
        private const int AUDIO_DEVICE_LIST_MAX_SIZE = 256;
        /// <summary>
        /// Used by every notification handler to raise its event; only the public constructor sets
        /// it.
        /// </summary>
        private readonly IDispatcher dispatcher;
        /// <summary>
        /// Holds the two sample delegates given to create_audio_capturer and create_audio_renderer;
        /// the field keeps them reachable for as long as this object lives.
        /// </summary>
        private readonly Callbacks callbacks;
        /// <summary>
        /// Read without the lock by the sample callbacks; InitAudio and DestroyAudio swap it under
        /// the lock.
        /// </summary>
        private AudioDevice.AudioBus audioBus = null;
        private IntPtr audioCapturer;
        private IntPtr audioRenderer;

        /// <summary>
        /// Set only after create_audio_capturer returns 0, and cleared by DestroyAudioCapturer;
        /// IsAudioCapturerInitialized also requires a non-zero handle.
        /// </summary>
        private bool isAudioCapturerInitialized;
        private bool isAudioRendererInitialized;
        /// <summary>
        /// True between a start call that returned 0 and the next StopAudioCapturer.
        /// </summary>
        private bool isAudioCapturerStarted;
        private bool isAudioRendererStarted;

        /// <summary>
        /// Device id that InitAudioCapturer opens; a blank value makes it throw.
        /// </summary>
        private string selectedCapturer;
        private string selectedRenderer;

        /// <summary>
        /// Handle from register_for_device_notifications; Dispose unregisters it and sets it back
        /// to zero, so a second pass skips the call.
        /// </summary>
        private IntPtr subscription;
        /// <summary>
        /// The six notification delegates live in fields so they stay reachable while the native
        /// registration holds them; a delegate that is only a call argument can be collected once
        /// the call returns.
        /// </summary>
        private NativeMethods.device_notification_callback onInputDeviceAdded;
        private NativeMethods.device_notification_callback onOutputDeviceAdded;
        private NativeMethods.device_notification_callback onInputDeviceRemoved;
        private NativeMethods.device_notification_callback onOutputDeviceRemoved;
        private NativeMethods.device_notification_callback onDefaultInputDeviceChanged;
        private NativeMethods.device_notification_callback onDefaultOutputDeviceChanged;

        /// <summary>
        /// Monitor locks are re-entrant, so a method holding this lock can call the locked Is… and
        /// Stop… helpers without blocking itself.
        /// </summary>
        private readonly object audioDeviceLock = new object();

        /// <summary>
        /// Takes only the Otkit reference; dispatcher, callbacks and the notification subscription
        /// stay unset, so no device events are registered.
        /// </summary>
        internal MMAudioDevice()
        {
            Context.AddOtkitReference();
        }

        public MMAudioDevice(IDispatcher dispatcher)
        {
            // The reference is taken first, so the finalizer's release stays balanced when the
            // constructor throws.
            Context.AddOtkitReference();
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            Logger.Info(nameof(MMAudioDevice), nameof(MMAudioDevice), "Creating audio device with dispatcher [{0}]", dispatcher.GetType());

            // Method-group conversion wraps WriteSamples and ReadSamples in copy_samples_callback
            // delegates that the native streams call with each buffer.
            this.callbacks = new Callbacks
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
            // Registers all six handlers in one call; the returned handle is what Dispose passes
            // to unregister_from_device_notifications.
            subscription = NativeMethods.register_for_device_notifications(onInputDeviceAdded, onOutputDeviceAdded, onInputDeviceRemoved, onOutputDeviceRemoved, onDefaultInputDeviceChanged, onDefaultOutputDeviceChanged);
        }

        public IList<AudioDevice.InputAudioDevice> EnumerateInputAudioDevices()
        {
            Logger.Info(nameof(MMAudioDevice), nameof(EnumerateInputAudioDevices), "Enumerating audio input devices");

            IList<AudioDevice.InputAudioDevice> outputList = new List<AudioDevice.InputAudioDevice>();

            // size goes in as the array capacity, and the loop reads the count that the native
            // call leaves in it. If it comes back as 3, entries 0 to 2 become devices and the
            // other 253 slots are ignored.
            var size = AUDIO_DEVICE_LIST_MAX_SIZE;
            var deviceInfoList = new NativeMethods.audio_device_info[size];
            // The native return code is not checked here; the device list is built only from the
            // count left in size.
            NativeMethods.get_input_devices(deviceInfoList, ref size);
            for (var i = 0; i < size; i++)
            {
                outputList.Add(new AudioDevice.InputAudioDevice(deviceInfoList[i].Name, deviceInfoList[i].Id));
            }

            Logger.Info(nameof(MMAudioDevice), nameof(EnumerateInputAudioDevices), "Found {0} devices", outputList.Count);

            return outputList;
        }

        public IList<AudioDevice.OutputAudioDevice> EnumerateOutputAudioDevices()
        {
            Logger.Info(nameof(MMAudioDevice), nameof(EnumerateOutputAudioDevices), "Enumerating audio output devices");

            IList<AudioDevice.OutputAudioDevice> outputList = new List<AudioDevice.OutputAudioDevice>();

            var size = AUDIO_DEVICE_LIST_MAX_SIZE;
            var deviceInfoList = new NativeMethods.audio_device_info[size];
            NativeMethods.get_output_devices(deviceInfoList, ref size);
            for (var i = 0; i < size; i++)
            {
                outputList.Add(new AudioDevice.OutputAudioDevice(deviceInfoList[i].Name, deviceInfoList[i].Id));
            }

            Logger.Info(nameof(MMAudioDevice), nameof(EnumerateOutputAudioDevices), "Found {0} devices", outputList.Count);

            return outputList;
        }

        /// <summary>
        /// Returns null when the native call reports a non-zero code or when the returned Id is
        /// null, empty or whitespace; otherwise it wraps the returned name and Id.
        /// </summary>
        public AudioDevice.InputAudioDevice GetDefaultInputAudioDevice()
        {
            Logger.Info(nameof(MMAudioDevice), nameof(GetDefaultInputAudioDevice), "Getting default audio input device");

            var deviceInfo = new NativeMethods.audio_device_info();
            var result = NativeMethods.get_default_input_device(ref deviceInfo);
            if (result != 0 || string.IsNullOrWhiteSpace(deviceInfo.Id))
            {
                return null;
            }

            Logger.Info(nameof(MMAudioDevice), nameof(GetDefaultInputAudioDevice), "Found default device with Id [{0}] and name [{1}]", deviceInfo.Id, deviceInfo.Name);

            return new AudioDevice.InputAudioDevice(deviceInfo.Name, deviceInfo.Id);
        }

        /// <summary>
        /// Same rules as the input version: a non-zero code or a blank Id gives null.
        /// </summary>
        public AudioDevice.OutputAudioDevice GetDefaultOutputAudioDevice()
        {
            Logger.Info(nameof(MMAudioDevice), nameof(GetDefaultOutputAudioDevice), "Getting default audio output device");

            var deviceInfo = new NativeMethods.audio_device_info();
            var result = NativeMethods.get_default_output_device(ref deviceInfo);
            if (result != 0 || string.IsNullOrWhiteSpace(deviceInfo.Id))
            {
                return null;
            }

            Logger.Info(nameof(MMAudioDevice), nameof(GetDefaultOutputAudioDevice), "Found default device with Id [{0}] and name [{1}]", deviceInfo.Id, deviceInfo.Name);

            return new AudioDevice.OutputAudioDevice(deviceInfo.Name, deviceInfo.Id);
        }

        /// <summary>
        /// The new id only matters when a capturer is next created. InitAudioCapturer returns early
        /// while one exists, so a capturer that is already open keeps its device until it is
        /// destroyed and initialized again.
        /// </summary>
        public void SetInputAudioDevice(string deviceId)
        {
            lock (audioDeviceLock)
            {
                Logger.Info(nameof(MMAudioDevice), nameof(SetInputAudioDevice), "Setting audio input device [{0}] and restarting input subsystem", deviceId);
                // Stored before the restart call, so anything the restart triggers already sees
                // the new id.
                this.selectedCapturer = deviceId;

                AudioDevice.RestartInputAudioDevice();
            }
        }

        /// <summary>
        /// As with the input side, an existing renderer keeps its device until it is destroyed and
        /// initialized again.
        /// </summary>
        public void SetOutputAudioDevice(string deviceId)
        {
            lock (audioDeviceLock)
            {
                Logger.Info(nameof(MMAudioDevice), nameof(SetInputAudioDevice), "Setting audio output device [{0}] and restarting output subsystem", deviceId);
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

        /// <summary>
        /// Once set, incoming sample callbacks start moving data to and from this bus. Until then,
        /// or after DestroyAudio, they return 0.
        /// </summary>
        public void InitAudio(AudioDevice.AudioBus audioBus)
        {
            lock (audioDeviceLock)
            {
                Logger.Info(nameof(MMAudioDevice), nameof(InitAudio), "Initializing audio device");
                this.audioBus = audioBus;
            }
        }

        public void DestroyAudio()
        {
            lock (audioDeviceLock)
            {
                Logger.Info(nameof(MMAudioDevice), nameof(DestroyAudio), "Destroying audio device");
                this.audioBus = null;
            }
        }

        /// <summary>
        /// Does nothing if a capturer already exists. It throws when no device is selected, or when
        /// the native create call returns a non-zero code, and the message includes that code.
        /// </summary>
        public void InitAudioCapturer()
        {
            lock (audioDeviceLock)
            {
                Logger.Info(nameof(MMAudioDevice), nameof(InitAudioCapturer), "Initializing audio capturer");

                if (IsAudioCapturerInitialized())
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(selectedCapturer))
                {
                    throw new Exception("No selected capturer device");
                }

                // The capturer handle is written straight into the field; the initialized flag is
                // set only after the return code is 0.
                var error = NativeMethods.create_audio_capturer(selectedCapturer, callbacks.write_samples, ref this.audioCapturer);
                if (error != 0)
                {
                    throw new Exception("Error creating capturer: " + error);
                }

                isAudioCapturerInitialized = true;
            }
        }

        /// <summary>
        /// Stops the capturer first, so the native stop always runs before destroy. Calling this
        /// with no capturer is a no-op.
        /// </summary>
        public void DestroyAudioCapturer()
        {
            lock (audioDeviceLock)
            {
                StopAudioCapturer();

                if (!IsAudioCapturerInitialized())
                {
                    return;
                }

                Logger.Info(nameof(MMAudioDevice), nameof(DestroyAudioCapturer), "Destroying audio capturer");

                NativeMethods.destroy_audio_capturer(this.audioCapturer);
                // Zeroing the handle with the flag keeps IsAudioCapturerInitialized false, so
                // later latency or settings calls skip the native side.
                audioCapturer = IntPtr.Zero;
                isAudioCapturerInitialized = false;
            }
        }

        /// <summary>
        /// A second start is a no-op. Starting before InitAudioCapturer throws, as does a non-zero
        /// start result, and in both cases the started flag stays false.
        /// </summary>
        public void StartAudioCapturer()
        {
            lock (audioDeviceLock)
            {
                if (IsAudioCapturerStarted())
                {
                    return;
                }

                Logger.Info(nameof(MMAudioDevice), nameof(StartAudioCapturer), "Starting audio capturer");

                if (!IsAudioCapturerInitialized())
                {
                    throw new Exception("Audio capturer not initialized");
                }

                var error = NativeMethods.start_audio_capturer(this.audioCapturer);
                if (error != 0)
                {
                    throw new Exception("Error starting audio capturer: " + error);
                }

                isAudioCapturerStarted = true;
            }
        }

        /// <summary>
        /// No-op unless started. The flag is cleared whatever the native stop call returns.
        /// </summary>
        public void StopAudioCapturer()
        {
            lock (audioDeviceLock)
            {
                if (!IsAudioCapturerStarted())
                {
                    return;
                }

                Logger.Info(nameof(MMAudioDevice), nameof(StartAudioCapturer), "Stopping audio capturer");

                NativeMethods.stop_audio_capturer(this.audioCapturer);
                isAudioCapturerStarted = false;
            }
        }

        /// <summary>
        /// Both the flag and a non-zero handle are needed, so a handle left over from a failed
        /// create does not count as initialized.
        /// </summary>
        public bool IsAudioCapturerInitialized()
        {
            lock (audioDeviceLock)
            {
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

        /// <summary>
        /// Returns 0 both when there is no capturer and when the native query fails; the failure
        /// case is only logged.
        /// </summary>
        public int GetEstimatedAudioCaptureDelay()
        {
            lock (audioDeviceLock)
            {
                if (!IsAudioCapturerInitialized())
                {
                    return 0;
                }

                long latency = 0;
                var result = NativeMethods.get_audio_capturer_latency(audioCapturer, ref latency);
                if (result != 0)
                {
                    Logger.Warn(nameof(MMAudioDevice), nameof(GetEstimatedAudioCaptureDelay), "Error retrieving latency [{0}]", result);

                    return 0;
                }

                // The native latency is a 64-bit value cast to int for the interface.
                return (int)latency;
            }
        }

        /// <summary>
        /// Unlike the delay query, a native failure here throws. With no capturer it returns a
        /// default AudioDeviceSettings without calling native code.
        /// </summary>
        public AudioDeviceSettings GetAudioCapturerSettings()
        {
            lock (audioDeviceLock)
            {
                if (!IsAudioCapturerInitialized())
                {
                    return new AudioDeviceSettings();
                }

                var settings = new audio_device_settings();

                var error = NativeMethods.get_audio_capturer_settings(audioCapturer, ref settings);
                if (error != 0)
                {
                    throw new Exception("Error retrieving audio capturer settings: " + error);
                }

                // Copies the channel count and sample rate from the native struct into the public
                // settings type.
                return new AudioDeviceSettings
                {
                    NumChannels = settings.num_channels,
                    SamplingRate = settings.sampling_rate
                };
            }
        }

        /// <summary>
        /// Mirrors InitAudioCapturer for output: a no-op if a renderer exists, and it throws on a
        /// blank selection or a non-zero create result.
        /// </summary>
        public void InitAudioRenderer()
        {
            lock (audioDeviceLock)
            {
                Logger.Info(nameof(MMAudioDevice), nameof(InitAudioRenderer), "Initializing audio renderer");

                if (IsAudioRendererInitialized())
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(selectedRenderer))
                {
                    throw new Exception("No selected renderer device");
                }

                // Passes read_samples, so the native renderer pulls its frames through
                // ReadSamples.
                var error = NativeMethods.create_audio_renderer(selectedRenderer, callbacks.read_samples, ref audioRenderer);
                if (error != 0)
                {
                    throw new Exception("Error creating renderer: " + error);
                }

                isAudioRendererInitialized = true;
            }
        }

        /// <summary>
        /// Stops before destroying, like DestroyAudioCapturer; with no renderer it only runs the
        /// stop check.
        /// </summary>
        public void DestroyAudioRenderer()
        {
            lock (audioDeviceLock)
            {
                StopAudioRenderer();

                if (!IsAudioRendererInitialized())
                {
                    return;
                }

                Logger.Info(nameof(MMAudioDevice), nameof(DestroyAudioRenderer), "Destroying audio renderer");

                NativeMethods.destroy_audio_renderer(audioRenderer);
                audioRenderer = IntPtr.Zero;
                isAudioRendererInitialized = false;
            }
        }

        /// <summary>
        /// A second start is a no-op. Starting without init, or a non-zero native result, throws
        /// and leaves the flag false.
        /// </summary>
        public void StartAudioRenderer()
        {
            lock (audioDeviceLock)
            {
                if (IsAudioRendererStarted())
                {
                    return;
                }

                Logger.Info(nameof(MMAudioDevice), nameof(StartAudioRenderer), "Starting audio renderer");

                if (!IsAudioRendererInitialized())
                {
                    throw new Exception("Audio renderer not initialized");
                }

                var error = NativeMethods.start_audio_renderer(this.audioRenderer);
                if (error != 0)
                {
                    throw new Exception("Error starting audio renderer: " + error);
                }

                isAudioRendererStarted = true;
            }
        }

        /// <summary>
        /// No-op unless started; the flag is cleared regardless of the native result.
        /// </summary>
        public void StopAudioRenderer()
        {
            lock (audioDeviceLock)
            {
                if (!IsAudioRendererStarted())
                {
                    return;
                }

                Logger.Info(nameof(MMAudioDevice), nameof(StartAudioRenderer), "Stopping audio renderer");
                NativeMethods.stop_audio_renderer(audioRenderer);
                isAudioRendererStarted = false;
            }
        }

        public bool IsAudioRendererInitialized()
        {
            lock (audioDeviceLock)
            {
                return this.isAudioRendererInitialized && audioRenderer != IntPtr.Zero;
            }
        }

        public bool IsAudioRendererStarted()
        {
            lock (audioDeviceLock)
            {
                return this.isAudioRendererStarted;
            }
        }

        public int GetEstimatedAudioRenderDelay()
        {
            lock (audioDeviceLock)
            {
                // Tests the fields directly under the lock; this is the same condition as
                // IsAudioRendererInitialized.
                if (audioRenderer == IntPtr.Zero || !isAudioRendererInitialized)
                {
                    return 0;
                }

                long latency = 0;
                var result = NativeMethods.get_audio_renderer_latency(audioRenderer, ref latency);
                if (result != 0)
                {
                    Logger.Warn(nameof(MMAudioDevice), nameof(GetEstimatedAudioRenderDelay), "Error retrieving latency [{0}]", result);

                    return 0;
                }

                // Like the capture delay, both a missing renderer and a native error give 0.
                return (int)latency;
            }
        }

        /// <summary>
        /// A missing renderer gives default settings, while a native error throws with the returned
        /// code.
        /// </summary>
        public AudioDeviceSettings GetAudioRendererSettings()
        {
            lock (audioDeviceLock)
            {
                if (audioRenderer == IntPtr.Zero || !isAudioRendererInitialized)
                {
                    return new AudioDeviceSettings();
                }

                var settings = new audio_device_settings();

                var error = NativeMethods.get_audio_renderer_settings(audioRenderer, ref settings);
                if (error != 0)
                {
                    throw new Exception("Error retrieving audio renderer settings: " + error);
                }

                return new AudioDeviceSettings
                {
                    NumChannels = settings.num_channels,
                    SamplingRate = settings.sampling_rate
                };
            }
        }

        /// <summary>
        /// Makes Dispose run its teardown once: a second call, or the finalizer after an explicit
        /// Dispose, returns at the guard.
        /// </summary>
        bool isDisposed;
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            Logger.Info(nameof(MMAudioDevice), nameof(Dispose), "Disposing [{0}]", disposing);
            // Set before teardown starts, so a re-entrant Dispose during teardown returns at the
            // guard.
            isDisposed = true;

            // Notifications are unregistered before the streams are destroyed, and the Otkit
            // reference is released last, balancing the constructor.
            if (subscription != IntPtr.Zero)
            {
                NativeMethods.unregister_from_device_notifications(subscription);
                subscription = IntPtr.Zero;
            }

            // Each destroy stops its stream first and is a no-op when nothing was created, so
            // Dispose is valid in any stream state.
            DestroyAudioCapturer();
            DestroyAudioRenderer();

            Context.RemoveOtkitReference();
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose(true) suppresses finalization.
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

        /// <summary>
        /// Called by the native capturer with a buffer and a frame count. The bus return value goes
        /// back to the native side, and 0 means no bus is attached.
        /// </summary>
        private int WriteSamples(IntPtr buffer, uint numberOfFrames)
        {
            // Reading the field once into a local means a DestroyAudio on another thread between
            // the check and the call cannot turn the call into a null dereference.
            var audioCbLocal = audioBus;
            if (audioCbLocal == null)
            {
                return 0;
            }

            // The uint frame count is cast to int for the bus API.
            return audioCbLocal.WriteCaptureData(buffer, (int)numberOfFrames);
        }

        /// <summary>
        /// Render-side twin of WriteSamples: the native renderer asks for frames and the bus fills
        /// the buffer.
        /// </summary>
        private int ReadSamples(IntPtr buffer, uint numberOfFrames)
        {
            var audioCbLocal = audioBus;
            if (audioCbLocal == null)
            {
                return 0;
            }

            return audioCbLocal.ReadRenderData(buffer, (int)numberOfFrames);
        }

        /// <summary>
        /// Each notification handler wraps the native name and Id in a device object and hands the
        /// event's current delegate to the dispatcher. Handlers added after the notification
        /// arrives do not receive it.
        /// </summary>
        private void OnInputDeviceAdded(NativeMethods.audio_device_info device_info)
        {
            Logger.Info(nameof(MMAudioDevice), nameof(OnInputDeviceAdded), "Audio input device added with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.InputAudioDeviceEventArgs
            {
                Device = new AudioDevice.InputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, InputDeviceAdded, eventArgs);
        }

        /// <summary>
        /// Same pattern for output devices, using the output event-args type.
        /// </summary>
        private void OnOutputDeviceAdded(NativeMethods.audio_device_info device_info)
        {
            Logger.Info(nameof(MMAudioDevice), nameof(OnInputDeviceAdded), "Audio output device added with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.OutputAudioDeviceEventArgs
            {
                Device = new AudioDevice.OutputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, OutputDeviceAdded, eventArgs);
        }

        /// <summary>
        /// Removal events carry the same name and Id data as the added events.
        /// </summary>
        private void OnInputDeviceRemoved(NativeMethods.audio_device_info device_info)
        {
            Logger.Info(nameof(MMAudioDevice), nameof(OnInputDeviceAdded), "Audio input device removed with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.InputAudioDeviceEventArgs
            {
                Device = new AudioDevice.InputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, InputDeviceRemoved, eventArgs);
        }

        /// <summary>
        /// The output device that was removed, forwarded through OutputDeviceRemoved.
        /// </summary>
        private void OnOutputDeviceRemoved(NativeMethods.audio_device_info device_info)
        {
            Logger.Info(nameof(MMAudioDevice), nameof(OnInputDeviceAdded), "Audio output device removed with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.OutputAudioDeviceEventArgs
            {
                Device = new AudioDevice.OutputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, OutputDeviceRemoved, eventArgs);
        }

        /// <summary>
        /// Reports the new default input device with the data the native side supplied.
        /// </summary>
        private void OnDefaultInputDeviceChanged(NativeMethods.audio_device_info device_info)
        {
            Logger.Info(nameof(MMAudioDevice), nameof(OnInputDeviceAdded), "Default audio input device changed with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.InputAudioDeviceEventArgs
            {
                Device = new AudioDevice.InputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, DefaultInputDeviceChanged, eventArgs);
        }

        /// <summary>
        /// Reports the new default output device through DefaultOutputDeviceChanged.
        /// </summary>
        private void OnDefaultOutputDeviceChanged(NativeMethods.audio_device_info device_info)
        {
            Logger.Info(nameof(MMAudioDevice), nameof(OnInputDeviceAdded), "Default audio output device changed with Id [{0}] and name [{1}]", device_info.Id, device_info.Name);

            var eventArgs = new AudioDevice.Notifications.OutputAudioDeviceEventArgs
            {
                Device = new AudioDevice.OutputAudioDevice(device_info.Name, device_info.Id)
            };

            dispatcher.DispatchEvent(this, DefaultOutputDeviceChanged, eventArgs);
        }

        /// <summary>
        /// Cdecl matches the calling convention declared on the native imports that receive these
        /// delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int copy_samples_callback(IntPtr buffer, uint number_of_frames);

        /// <summary>
        /// Groups the two sample delegates so one field roots both for the object's lifetime.
        /// </summary>
        private struct Callbacks
        {
            public copy_samples_callback write_samples;
            public copy_samples_callback read_samples;

        }

        /// <summary>
        /// Sequential layout by default; the two ints are filled in by the native settings queries.
        /// </summary>
        struct audio_device_settings
        {
            public int num_channels;
            public int sampling_rate;
        }

        /// <summary>
        /// Every import uses Cdecl with Unicode strings, so device ids are marshalled as UTF-16.
        /// </summary>
        static class NativeMethods
        {
            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int create_audio_capturer(
                string device_id,
                copy_samples_callback write_samples,
                ref IntPtr o_capturer);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int destroy_audio_capturer(
                IntPtr capturer);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int start_audio_capturer(
                IntPtr capturer);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int stop_audio_capturer(
                IntPtr capturer);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int get_audio_capturer_settings(
                IntPtr capturer,
                ref audio_device_settings io_settings);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int get_audio_capturer_latency(
                IntPtr capturer,
                ref long o_latency);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int create_audio_renderer(
                string device_id,
                copy_samples_callback read_samples,
                ref IntPtr o_renderer);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int destroy_audio_renderer(
                IntPtr renderer);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int start_audio_renderer(
                IntPtr renderer);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int stop_audio_renderer(
                IntPtr renderer);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int get_audio_renderer_settings(
                IntPtr renderer,
                ref audio_device_settings io_settings);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            internal static extern int get_audio_renderer_latency(
                IntPtr renderer,
                ref long o_latency);

            /// <summary>
            /// Marshals as two fixed inline UTF-16 buffers of 128 and 1024 characters. Each element
            /// therefore takes 2304 bytes, and longer native strings are cut to fit, including the
            /// terminator.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct audio_device_info
            {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string Id;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
                public string Name;
            };

            /// <summary>
            /// Receives the device record by value; the parameter is the whole audio_device_info,
            /// not just an id.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void device_notification_callback(audio_device_info deviceId);

            /// <summary>
            /// The array is marshalled in both directions so native code can fill the preallocated
            /// entries, and the count travels by reference.
            /// </summary>
            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int get_input_devices(
                [In][Out] audio_device_info[] o_device_info_list,
                ref int io_device_info_list_size);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int get_output_devices(
                [In][Out] audio_device_info[] o_device_info_list,
                ref int io_device_info_list_size);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int get_default_input_device(ref audio_device_info o_device_info);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int get_default_output_device(ref audio_device_info o_device_info);

            /// <summary>
            /// Returns a handle that Dispose later passes back to
            /// unregister_from_device_notifications.
            /// </summary>
            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern IntPtr register_for_device_notifications(
                device_notification_callback on_input_device_added,
                device_notification_callback on_output_device_added,
                device_notification_callback on_input_device_removed,
                device_notification_callback on_output_device_removed,
                device_notification_callback on_default_input_device_changed,
                device_notification_callback on_default_output_device_changed);

            [DllImport("SytaLiaMMDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern void unregister_from_device_notifications(
                IntPtr registration);
        }
    }
}
