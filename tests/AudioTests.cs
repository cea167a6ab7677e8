/*
 * Checks the SDK's audio paths against the engine: listing and selecting its input and output
 * devices, sending samples through a caller-supplied device, running an audio transformer, and
 * capturing and watching device changes through MMAudioDevice. A custom device is handed to the
 * engine with AudioDevice.SetCustomAudioDevice before any publishing. PublishedAndHeard then
 * builds one session that publishes and a second that subscribes. Samples written to the device's
 * bus come back as the subscriber's AudioData and as render data read from the same bus. The tests
 * wait on Events queues with Next, so each assertion follows the callbacks in the order the engine
 * raises them.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.CSharp;
using SytaLia;
using Xunit;

namespace Tests
{
    public class AudioTests : SdkTest
    {
        // A caller's audio device: records what the engine asks of it and keeps the bus it is given.
        class TestAudioDevice : IAudioDevice
        {
            /// <summary>
            /// Set by InitAudio. The tests write capture samples into it and read render samples
            /// out of it.
            /// </summary>
            public AudioDevice.AudioBus Bus;
            /// <summary>
            /// Records the capturer calls the engine makes, which the tests take with Next in the
            /// order they expect.
            /// </summary>
            public readonly Events<string> Calls = new Events<string>();
            bool capturing, rendering;

            public void InitAudio(AudioDevice.AudioBus audioBus) => Bus = audioBus;
            public void DestroyAudio() { }
            public void InitAudioCapturer() => Calls.Add("init capturer");
            public void DestroyAudioCapturer() => Calls.Add("destroy capturer");
            public void StartAudioCapturer() { capturing = true; Calls.Add("start capturer"); }
            public void StopAudioCapturer() { capturing = false; Calls.Add("stop capturer"); }
            /// <summary>
            /// Reports the capturer as initialized whatever has been called, while the started
            /// flags follow the Start and Stop calls.
            /// </summary>
            public bool IsAudioCapturerInitialized() => true;
            public bool IsAudioCapturerStarted() => capturing;
            public int GetEstimatedAudioCaptureDelay() => 0;
            /// <summary>
            /// 16000 Hz mono, so a write of 160 samples is 10 ms of audio.
            /// </summary>
            public AudioDeviceSettings GetAudioCapturerSettings() => new AudioDeviceSettings { SamplingRate = 16000, NumChannels = 1 };
            public void InitAudioRenderer() { }
            public void DestroyAudioRenderer() { }
            public void StartAudioRenderer() => rendering = true;
            public void StopAudioRenderer() => rendering = false;
            public bool IsAudioRendererInitialized() => true;
            public bool IsAudioRendererStarted() => rendering;
            public int GetEstimatedAudioRenderDelay() => 0;
            public AudioDeviceSettings GetAudioRendererSettings() => new AudioDeviceSettings { SamplingRate = 16000, NumChannels = 1 };
        }

        class Listener : ICustomAudioTransformer
        {
            public readonly Events<int> Samples = new Events<int>();
            /// <summary>
            /// NumberOfSamples is converted through ToUInt32 and then cast, so tests compare it
            /// with plain int sample counts.
            /// </summary>
            public void Transform(AudioData audioData) => Samples.Add((int)audioData.NumberOfSamples.ToUInt32());
        }

        /// <summary>
        /// Alternates 16384 and -1000, so Tone(4) is {16384, -1000, 16384, -1000}. The peak is
        /// 16384, half of the 16-bit full scale.
        /// </summary>
        static short[] Tone(int count) => Enumerable.Range(0, count).Select(i => (short)(i % 2 == 0 ? 16384 : -1000)).ToArray();

        static void Write(AudioDevice.AudioBus bus, short[] samples)
        {
            // Pinned so the array cannot move while the native write reads through the raw
            // pointer. The count passed is in samples, not bytes.
            var handle = GCHandle.Alloc(samples, GCHandleType.Pinned);
            try { bus.WriteCaptureData(handle.AddrOfPinnedObject(), samples.Length); }
            finally { handle.Free(); }
        }

        // A publisher with audio (one with a TestCapturer unless one is given) in one session and its subscriber, with the
        // AudioData it hears, in another.
        (Publisher publisher, Subscriber subscriber, Events<byte[]> heard, Session session) PublishedAndHeard(string room, Publisher publisher = null)
        {
            var first = Connected(room);
            var streams = new Events<SytaLia.Stream>();
            // StreamReceived on the second session fills streams, and PublishedAndHeard subscribes
            // to its first entry.
            var second = Connected(room, before: s => s.StreamReceived += (o, e) => streams.Add(e.Stream));
            if (publisher == null)
                (publisher, _, _) = Published(first);
            else
                first.Publish(publisher);
            var (subscriber, _) = Subscribed(second, streams.Next());
            var heard = new Events<byte[]>();
            subscriber.AudioData += (s, e) => heard.Add(e.SampleBuffer);
            // The first session is returned so callers can unpublish from the session that
            // published.
            return (publisher, subscriber, heard, first);
        }

        [Fact]
        public void EnumeratesAndSelectsTheEnginesDevices()
        {
            var inputs = AudioDevice.EnumerateInputAudioDevices();
            Assert.Equal(new[] { "Stand-in Microphone", "Stand-in USB Microphone (Größe M)" }, inputs.Select(d => d.Name));
            var outputs = AudioDevice.EnumerateOutputAudioDevices();
            Assert.Equal(3, outputs.Count);
            // The third output entry has no name, and an entry from a second enumeration must
            // still compare equal to it.
            Assert.Null(outputs[2].Name);
            Assert.Contains(outputs[2], AudioDevice.EnumerateOutputAudioDevices());

            AudioDevice.SetInputAudioDevice(inputs[1]);
            AudioDevice.SetOutputAudioDevice(outputs[1]);
            AudioDevice.RestartInputAudioDevice();
            AudioDevice.RestartOutputAudioDevice();
            Assert.Throws<ArgumentNullException>(() => AudioDevice.SetInputAudioDevice(null));
            Assert.Throws<ArgumentNullException>(() => AudioDevice.SetOutputAudioDevice(null));
            // An input device built through the non-public constructor with an id the engine never
            // listed, which selection must reject.
            var gone = (AudioDevice.InputAudioDevice)Activator.CreateInstance(typeof(AudioDevice.InputAudioDevice),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "Gone", "unplugged-device" }, null);
            Assert.Throws<ArgumentException>(() => AudioDevice.SetInputAudioDevice(gone));
        }

        [Fact]
        public void TheFirstSelectOfAProcessFindsTheListedDevice()
        {
            // A program of its own, so that the select is the first thing in the process to encode a string.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"select-{Guid.NewGuid():N}.exe");
            // The program references the SDK assembly and is written into the test output
            // directory, where that assembly can be found at run time.
            var built = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters(new[] { typeof(AudioDevice).Assembly.Location }, exe) { GenerateExecutable = true },
                "class Select { static void Main() { var inputs = SytaLia.AudioDevice.EnumerateInputAudioDevices(); " +
                "SytaLia.AudioDevice.SetInputAudioDevice(inputs[0]); } }");
            Assert.Empty(built.Errors);
            try
            {
                var run = Process.Start(new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardError = true });
                var error = run.StandardError.ReadToEnd();
                run.WaitForExit();
                // Any text on standard error means the select in the new process failed.
                Assert.Equal("", error);
            }
            finally
            {
                // Deleted whether the run passed or failed.
                File.Delete(exe);
            }
        }

        [Fact]
        public void CustomDeviceSamplesReachTheSubscriberAndTheRenderSide()
        {
            var device = new TestAudioDevice();
            AudioDevice.SetCustomAudioDevice(context, device);
            // Handing over the device initializes its capturer at once, before anything is
            // published.
            Assert.Equal("init capturer", device.Calls.Next());
            var (_, subscriber, heard, _) = PublishedAndHeard("custom audio");
            // Publishing starts the capturer, and subscribing has started the renderer.
            Assert.Equal("start capturer", device.Calls.Next());
            Assert.True(device.IsAudioRendererStarted());
            var levels = new Events<float>();
            subscriber.AudioLevel += (s, e) => levels.Add(e.AudioLevel);

            var samples = Tone(160);
            Write(device.Bus, samples);
            // 160 samples copied in memory order become 320 bytes, the exact SampleBuffer the
            // subscriber should hear.
            var bytes = new byte[samples.Length * 2];
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            Assert.Equal(bytes, heard.Next());
            // The expected level 0.5 is the peak sample 16384 divided by 32768.
            Assert.Equal(0.5f, levels.Next());

            var rendered = new short[400];
            var handle = GCHandle.Alloc(rendered, GCHandleType.Pinned);
            // Asks for up to 400 samples, but only the 160 written are available, so 160 is
            // returned.
            try { Assert.Equal(160, device.Bus.ReadRenderData(handle.AddrOfPinnedObject(), 400)); }
            finally { handle.Free(); }
            Assert.Equal(samples, rendered.Take(160));
        }

        [Fact]
        public void AudioTransformerSeesThePublishedAudio()
        {
            var device = new TestAudioDevice();
            AudioDevice.SetCustomAudioDevice(context, device);
            var (publisher, _, heard, _) = PublishedAndHeard("audio transformer");
            var listener = new Listener();
            // The transformer list is set after the publisher is already publishing.
            publisher.AudioTransformers = new System.Collections.Generic.List<AudioTransformer> { Own(new AudioTransformer("listener", listener)) };
            Write(device.Bus, Tone(320));
            Assert.Equal(320, listener.Samples.Next());
            // The published audio must still reach the subscriber while the transformer runs.
            heard.Next();
        }

        [Fact]
        public void MMAudioDeviceCapturesThroughTheEngineAndReportsDeviceChanges()
        {
            var list = Path.GetTempFileName();
            // Each line gives the direction, an optional star, the id and the name. The starred
            // entry of a direction is the one the test takes as its default.
            File.WriteAllLines(list, new[] { "input* mm-in-0001 Kopfhörer (Größe L)", "output* mm-out-0001 Stand-in Speakers" });
            Environment.SetEnvironmentVariable("SYTALIA_STANDIN_AUDIO_DEVICES", list);
            try
            {
                using (var mm = new MMAudioDevice(new DirectDispatcher()))
                {
                    var changes = new Events<string>();
                    mm.InputDeviceAdded += (s, e) => changes.Add("added " + e.Device.Id);
                    mm.InputDeviceRemoved += (s, e) => changes.Add("removed " + e.Device.Id);
                    mm.DefaultOutputDeviceChanged += (s, e) => changes.Add("default " + e.Device.Id);
                    // The name must come through with its non-ASCII letters intact.
                    Assert.Equal("Kopfhörer (Größe L)", mm.EnumerateInputAudioDevices().Single().Name);
                    mm.SetInputAudioDevice(mm.GetDefaultInputAudioDevice().Id);
                    mm.SetOutputAudioDevice(mm.GetDefaultOutputAudioDevice().Id);
                    AudioDevice.SetCustomAudioDevice(context, mm);

                    // With no capturer the publisher takes the first camera.
                    var (publisher, subscriber, heard, first) = PublishedAndHeard("mm audio", new Publisher.Builder(context).Build());
                    Assert.True(mm.IsAudioCapturerStarted());
                    Assert.True(mm.IsAudioRendererStarted());
                    // Real capture through the engine must deliver some nonzero byte to the
                    // subscriber.
                    Assert.Contains(heard.Next(), b => b != 0);

                    File.WriteAllLines(list, new[] { "input mm-in-0001 Stand-in Microphone", "input* mm-in-0002 Stand-in Line In",
                        "output mm-out-0001 Stand-in Speakers", "output* mm-out-0002 Stand-in Headphones" });
                    // The added input and the new default output arrive in no fixed order, so they
                    // are sorted before comparing. Renaming mm-in-0001 raises no event here.
                    Assert.Equal(new[] { "added mm-in-0002", "default mm-out-0002" }, new[] { changes.Next(), changes.Next() }.OrderBy(c => c));
                    File.WriteAllLines(list, new[] { "input* mm-in-0002 Stand-in Line In", "output* mm-out-0002 Stand-in Headphones" });
                    Assert.Equal("removed mm-in-0001", changes.Next());

                    // The device is stopped while its capture thread writes.
                    var ended = Task.Run(() => { first.Unpublish(publisher); subscriber.Dispose(); publisher.Dispose(); });
                    Assert.True(ended.Wait(1000));
                }
            }
            finally
            {
                // Cleared so later tests do not read this device list.
                Environment.SetEnvironmentVariable("SYTALIA_STANDIN_AUDIO_DEVICES", null);
                File.Delete(list);
            }
        }
    }
}
