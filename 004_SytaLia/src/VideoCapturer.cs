/*
 * Wraps a native camera into a managed capturer that hands frames to a consumer. Devices come from
 * the native enumerator through EnumerateDevices. Each VideoDevice lists its formats and builds a
 * VideoCapturer either from one of those formats or from the format closest to a requested size
 * and frame rate. The capturer pins its frame callback with a GCHandle when it is constructed, and
 * Init must create the native capturer before Start or Stop do anything. Dispose destroys the
 * native capturer and then frees the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SytaLia
{
    public class VideoCapturer : IVideoCapturer, IDisposable
    {
        public class VideoDevice : IDisposable
        {
            private bool disposedValue;

            public string Name { get; }

            public string Id { get; }

            internal int Index;

            internal VideoDevice(int index, string name, string id)
            {
                Index = index;
                Name = name;
                Id = id;
            }

            public IList<VideoFormat> ListFormats()
            {
                var formats = NativeCapturerFormatEnumerator.ListFormats(Id);
                // Stamping each format with this device lets CreateVideoCapturer(VideoFormat)
                // reject formats listed by a different VideoDevice object.
                for (int i = 0; i < formats.Count; i++) formats[i].device = this;
                return ((List<VideoFormat>)formats).AsReadOnly();
            }

            public VideoCapturer CreateVideoCapturer(VideoFormat format)
            {
                // This is a reference comparison, so a format from another VideoDevice instance is
                // rejected even if that instance has the same Id, for example one from a second
                // EnumerateDevices call.
                if (format.device != this) { throw new ArgumentException(); }

                return new VideoCapturer(Id, format);
            }

            public VideoCapturer CreateVideoCapturer(int width, int height, int fps = 30)
            {
                IList<VideoFormat> formats = this.ListFormats();
                // With no formats this returns null instead of throwing, so callers must check the
                // result.
                if (formats.Count == 0) return null;

                // Only a strictly smaller distance replaces the current choice, so on a tie the
                // earliest listed format wins. The first format is compared again in the loop,
                // which changes nothing.
                VideoFormat selectedFormat = formats[0];
                long smallestDistance = selectedFormat.CalculateDistance(
                        width, height, fps, PixelFormat.FormatYuv420p);

                foreach (VideoFormat format in formats)
                {
                    long distance = format.CalculateDistance(
                        width, height, fps, PixelFormat.FormatYuv420p);

                    if (distance < smallestDistance)
                    {
                        smallestDistance = distance;
                        selectedFormat = format;
                    }
                }

                return new VideoCapturer(Id, selectedFormat);
            }

            public VideoCapturer CreateVideoCapturer(
                Resolution resolution = Resolution.Medium, FrameRate frameRate = FrameRate.Fps30)
            {
                int width = 0, height = 0;
                switch (resolution)
                {
                    case Resolution.Low:
                        width = 320;
                        height = 240;
                        break;
                    case Resolution.Medium:
                        width = 640;
                        height = 480;
                        break;
                    case Resolution.High:
                        width = 1280;
                        height = 720;
                        break;
                    case Resolution.High1080p:
                        width = 1920;
                        height = 1080;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // FrameRate values equal their frames per second, so the cast yields the number
                // directly, for example Fps15 gives 15.
                return CreateVideoCapturer(width, height, (int)frameRate);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    disposedValue = true;
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("VideoDevice", "Dispose", @"Error: {0}", ex.ToString());
                    }
                }
            }

            ~VideoDevice()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        public class VideoFormat
        {
            internal VideoDevice device;
            internal int index = 0;

            public int Width { get; internal set; }
            public int Height { get; internal set; }
            public int Fps { get; internal set; }
            public PixelFormat PixelFormat { get; internal set; }

            internal long CalculateDistance(int width, int height, int fps, PixelFormat pixelFormat)
            {
                // Height, width, fps and pixel format are packed into one number, from the most
                // significant part to the least, so the distance favours a matching height first,
                // then width, then fps, then pixel format. This ordering holds as long as width
                // stays below 2^20 and fps below 2^16. For a request of 640x480 at 30, a 640x480
                // at 15 format differs by 15<<8 = 3840, while a 640x360 at 30 format differs by
                // 120<<44. The fps mismatch is therefore the nearer match.
                var thisBits = ((long)this.Height << 44) + ((long)this.Width << 24) + ((long)this.Fps << 8) + (int)this.PixelFormat;
                var thatBits = ((long)height << 44) + ((long)width << 24) + ((long)fps << 8) + (int)pixelFormat;
                return Math.Abs(thisBits - thatBits);
            }
        }

        // Devices and formats.

        public static IList<VideoDevice> EnumerateDevices()
        {
            var list = new List<VideoDevice>();

            // Each item pairs a native API with a device, and only the device is kept here.
            // GetNativeAPI later searches the same enumeration again to recover the API.
            foreach (var item in NativeCapturerDeviceEnumerator.EnumerateDevicesByAPI())
            {
                list.Add(item.Item2);
            }

            return list.AsReadOnly();
        }

        // Video Capturer

        private string deviceId;
        private IVideoFrameConsumer frameConsumer;
        /// <summary>
        /// Holding the delegate through this handle keeps it from being collected while native code
        /// may still call it. Dispose frees the handle.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle gch;
        public enum Resolution
        {
            Low,
            Medium,
            High,
            High1080p
        }
        public enum FrameRate
        {
            Fps30 = 30,
            Fps15 = 15,
            Fps7 = 7,
            Fps1 = 1
        }

        private VideoFormat selectedFormat;

        internal VideoCapturer(string id, VideoFormat format)
        {
            deviceId = id;
            selectedFormat = format;
            // The same delegate object is handed to the native capturer in Init through
            // gch.Target, so the pinned instance is the one native code calls.
            gch = System.Runtime.InteropServices.GCHandle.Alloc(new CapturerOnFrame(onFrame));
        }

        private NativeCapturer nativeCapturer;

        private void onFrame(System.IntPtr frame)
        {
            // The frame is disposed as soon as Consume returns, so a consumer must not keep the
            // VideoFrame after the call.
            var videoFrame = new VideoFrame(frame, true);
            frameConsumer?.Consume(videoFrame);
            videoFrame.Dispose();
        }

        private NativeAPI GetNativeAPI(string deviceId)
        {
            // Devices are enumerated afresh on every call. If the device has disappeared since it
            // was listed, the lookup falls through to the camera access error.
            var list = NativeCapturerDeviceEnumerator.EnumerateDevicesByAPI();

            foreach (var item in list)
            {
                if (item.Item2.Id.Equals(deviceId)) return item.Item1;
            }

            throw new SytaLiaException(ErrorCode.PublisherCannotAccessCamera);
        }

        public void Init(IVideoFrameConsumer frameConsumer)
        {
            this.frameConsumer = frameConsumer;

            // The consumer is stored before the native capturer exists, so any frame the native
            // side delivers already has somewhere to go.
            var capturer = NativeCapturerFactory.CreateCapturer(GetNativeAPI(deviceId));
            nativeCapturer = new NativeCapturer(capturer, deviceId, (CapturerOnFrame)gch.Target);
            if (nativeCapturer == null)
            {
                throw new SytaLiaException(ErrorCode.PublisherCannotAccessCamera);
            }
        }

        public void SetVideoContentHint(VideoContentHint contentHint)
        {
            // The consumer is only set by Init, so setting a hint before Init throws.
            if (frameConsumer == null)
            {
                throw new InvalidOperationException(
                    "Content hint can only be set after constructing the Publisher and Capturer.");
            }
            frameConsumer.SetVideoContentHint(contentHint);
        }

        public VideoContentHint GetVideoContentHint()
        {
            // Before Init this reports NONE instead of throwing.
            return frameConsumer?.GetVideoContentHint() ??
                   VideoContentHint.NONE;
        }

        public void Start()
        {
            if (nativeCapturer != null)
            {
                // The index is the one assigned to the format when it was listed. Any nonzero
                // native result is logged and turned into a CameraFailed exception.
                int result = nativeCapturer.StartCapturer(selectedFormat.index);
                if (result != 0)
                {
                    Logger.Error("VideoCapturer", "Start", "Error [{0}]", result);
                    throw new SytaLiaException(ErrorCode.CameraFailed);
                }
            }
        }

        public void Stop()
        {
            if (nativeCapturer != null)
            {
                int result = nativeCapturer.StopCapturer();
                if (result != 0)
                {
                    // A failed stop is only logged, so shutdown code can go on to Destroy or
                    // Dispose.
                    Logger.Warn("VideoCapturer", "Stop", "Error [{0}]", result);
                }
            }
        }

        /// <summary>
        /// Only the native capturer is released here and the callback handle stays allocated, so
        /// Init can create a new native capturer afterwards.
        /// </summary>
        public void Destroy()
        {
            if (nativeCapturer != null)
            {
                nativeCapturer.DestroyCapturer();
                nativeCapturer = null;
            }
        }

        public VideoCaptureSettings GetCaptureSettings()
        {
            return new VideoCaptureSettings
            {
                PixelFormat = selectedFormat.PixelFormat,
                Fps = selectedFormat.Fps,
                Height = selectedFormat.Height,
                Width = selectedFormat.Width,
                MirrorOnLocalRender = true
            };
        }

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The flag makes repeated calls do nothing. Errors during cleanup are logged instead of
        /// thrown, so Dispose never fails.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Logger.Info("VideoCapturer", "Dispose", "Disposing [{0}]", disposing);
                disposedValue = true;

                try
                {
                    if (nativeCapturer != null)
                    {
                        nativeCapturer.DestroyCapturer();
                        nativeCapturer = null;
                    }

                    // The handle is freed only after the native capturer is destroyed, so native
                    // code cannot call the delegate after it has been released.
                    gch.Free();
                }
                catch (Exception ex)
                {
                    Logger.Info("VideoCapturer", "Dispose", @"Error: {0}", ex.ToString());
                }
            }
        }
        ~VideoCapturer()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
