/*
 * Discovers cameras and builds capturers that feed native camera frames to a managed consumer.
 * VideoDevice lists its formats, tagging each one with itself, and picks a format directly, by
 * nearest width, height and rate, or by preset; the chosen format's index is later passed to the
 * native capturer. A VideoCapturer must get a consumer through Init, which resolves the device's
 * native API and creates the native capturer, before Start has any effect. Each native frame
 * arrives in onFrame, is copied into a VideoFrame, handed to the consumer and then disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SytaLia
{

    public class VideoCapturer: IVideoCapturer, IDisposable
    {
        public class VideoDevice : IDisposable
        {
            #region Public Properties
            public string Name { get;}
            public string Id { get;}
            #endregion

            #region Internal Properties
            internal int Index = 0;
            #endregion

            #region private variables
            private bool disposedValue = false;
            #endregion

            internal VideoDevice(int index, string name, string id)
            {
                this.Index = index;
                this.Name = name;
                this.Id = id;
            }

            /// <summary>
            /// The device back-reference set here is what CreateVideoCapturer(VideoFormat) checks.
            /// The result is cast to List, so the enumerator must return a List&lt;VideoFormat&gt;
            /// or the cast throws.
            /// </summary>
            public IList<VideoFormat> ListFormats()
            {
                IList<VideoFormat> formats = NativeCapturerFormatEnumerator.ListFormats(this.Id);
                for (var i = 0; i < formats.Count; i++)
                {
                    formats[i].device = this;
                }
                return ( (List<VideoFormat>)formats).AsReadOnly();
            }

            public VideoCapturer CreateVideoCapturer(VideoFormat format)
            {
                // Only formats obtained from this exact VideoDevice instance are accepted. A
                // format from another instance for the same camera fails the reference comparison
                // and is rejected.
                if (!Object.ReferenceEquals(format.device, this))
                {
                    throw new ArgumentException();
                }
                return new VideoCapturer(Id, format);
            }

            /// <summary>
            /// Returns null when the device reports no formats. Otherwise it returns the format
            /// with the smallest CalculateDistance to the request in YUV420p; ties keep the
            /// earliest listed format because the comparison is strict.
            /// </summary>
            public VideoCapturer CreateVideoCapturer(int width, int height, int fps = 30)
            {
                IList<VideoFormat> formats = ListFormats();
                if (formats.Count == 0)
                {
                    return null;
                }

                VideoFormat candidate = formats[0];
                long closerDistance = candidate.CalculateDistance(width, height, fps, PixelFormat.FormatYuv420p);
                foreach (VideoFormat format in formats)
                {
                    long distance = format.CalculateDistance(width, height, fps, PixelFormat.FormatYuv420p);
                    if (distance < closerDistance)
                    {
                        closerDistance = distance;
                        candidate = format;
                    }
                }
                return new VideoCapturer(Id, candidate);
            }

            /// <summary>
            /// Maps a preset to a fixed size (Low 320x240, Medium 640x480, High 1280x720, High1080p
            /// 1920x1080) and uses the FrameRate value itself as fps, then defers to the
            /// nearest-match overload.
            /// </summary>
            public VideoCapturer CreateVideoCapturer(Resolution resolution = Resolution.Medium, FrameRate frameRate = FrameRate.Fps30)
            {
                var width = 0;
                var height = 0;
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
                int fps = (int)frameRate;
                return CreateVideoCapturer(width, height, fps);
            }


            #region IDisposable Support
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    disposedValue = true;
                    try
                    {
                    }
                    catch (Exception e)
                    {
                        Logger.Info("VideoDevice", "Dispose", "Error: {0}", e.ToString());
                    }
                }
            }

            // This code added to correctly implement the disposable pattern.
            ~VideoDevice()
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

        public class VideoFormat
        {
            // Internal variables
            internal VideoDevice device;
            internal int index;

            // Public properties
            public int Width { get; internal set; }
            public int Height { get; internal set; }
            public int Fps { get; internal set; }
            public PixelFormat PixelFormat { get; internal set; }

            /// <summary>
            /// Packs each format into one number, with height shifted by 44 bits, width by 24, fps
            /// by 8 and the pixel format in the low bits, and returns the absolute difference. A
            /// difference in height therefore weighs far more than one in width, and width far more
            /// than fps. Example: for a request of 640x480 at 30 fps, a 640x480 format at 15 fps
            /// differs by 15&lt;&lt;8 = 3840 plus the pixel format difference, far below the
            /// 1&lt;&lt;24 that a one-pixel width difference adds.
            /// </summary>
            internal long CalculateDistance(int width, int height, int fps, PixelFormat pixelFormat)
            {
                long thisBits = ((long)(Height) << (32 + 12)) + ((long)(Width) << (12 + 12)) + ((long)(Fps)  << 8) + (int)PixelFormat;
                long thatBits = ((long)(height) << (32 + 12)) + ((long)(width) << (12 + 12)) + ((long)(fps) << 8) + (int)pixelFormat;

                return Math.Abs(thisBits - thatBits);
            }
        }

        public enum Resolution
        {
            Low,
            Medium,
            High,
            High1080p
        }

        /// <summary>
        /// Values are the frame rates themselves, and the preset overload casts them straight to
        /// fps.
        /// </summary>
        public enum FrameRate
        {
            Fps30 = 30,
            Fps15 = 15,
            Fps7  = 7,
            Fps1 = 1
        };

        private string deviceId;
        private IVideoFrameConsumer frameConsumer;
        /// <summary>
        /// Keeps the onFrame delegate alive while native code may call it; it is freed in Dispose.
        /// </summary>
        private GCHandle gch;
        /// <summary>
        /// Format chosen at creation. Its index selects the native capture mode in Start, and its
        /// fields fill GetCaptureSettings.
        /// </summary>
        private VideoFormat selectedFormat;
        private NativeCapturer nativeCapturer;
        private VideoContentHint videoContentHint;

        #region public methods
        /// <summary>
        /// Returns the devices from every native API, in enumeration order, as a read-only list
        /// without recording which API each came from; GetNativeAPI recovers that by device id.
        /// </summary>
        public static IList<VideoDevice> EnumerateDevices()
        {
            List<VideoDevice> result = new List<VideoDevice>();
            IList<Tuple<NativeAPI, VideoDevice>> devicesByAPI = NativeCapturerDeviceEnumerator.EnumerateDevicesByAPI();
            foreach (Tuple<NativeAPI, VideoDevice> deviceByAPI in devicesByAPI)
            {
                result.Add(deviceByAPI.Item2);
            }
            return result.AsReadOnly();
        }
        #endregion

        #region constructor
        internal VideoCapturer(string id, VideoFormat format)
        {
            deviceId = id;
            selectedFormat = format;
            // The delegate is held behind a GCHandle rather than only a local, so it stays alive
            // after the constructor returns. Init passes gch.Target to the native capturer.
            CapturerOnFrame onFrame = onFrame = new CapturerOnFrame(this.onFrame);
            gch = GCHandle.Alloc(onFrame);
        }
        #endregion

        #region OnFrame listener
        private void onFrame(IntPtr frame)
        {
            // Copies the native frame, so the consumer gets a frame this wrapper owns. The copy is
            // disposed as soon as Consume returns, so a consumer must not keep it.
            VideoFrame videoFrame = new VideoFrame(frame, true, true);
            frameConsumer?.Consume(videoFrame);
            videoFrame.Dispose();
        }
        #endregion

        #region IVideoCapturer implementation
        public void Init(IVideoFrameConsumer frameConsumer)
        {
            if (frameConsumer == null)
            {
                throw new ArgumentNullException(nameof(frameConsumer));
            }
            this.frameConsumer = frameConsumer;
            // The native API is looked up again from the device id here, so Init throws if no
            // currently enumerated device has that id.
            INativeCapturer nativeCapturerImpl = NativeCapturerFactory.CreateCapturer(GetNativeAPI(this.deviceId));
            this.nativeCapturer = new NativeCapturer(nativeCapturerImpl, this.deviceId, (CapturerOnFrame)this.gch.Target);
            // Applies any hint stored earlier by SetVideoContentHint; before Init the hint is only
            // stored.
            this.frameConsumer.SetVideoContentHint(videoContentHint);
        }

        public void SetVideoContentHint(VideoContentHint contentHint)
        {
            videoContentHint = contentHint;
            if (this.frameConsumer != null)
            {
                this.frameConsumer.SetVideoContentHint(this.videoContentHint);
            }
        }

        public VideoContentHint GetVideoContentHint()
        {
            return this.videoContentHint;
        }

        public void Start()
        {
            // Without a prior Init there is no native capturer and Start does nothing. A nonzero
            // native result is logged and raised as CameraFailed.
            if (this.nativeCapturer != null)
            {
                int result = this.nativeCapturer.StartCapturer(selectedFormat.index);
                if (result != 0)
                {
                    Logger.Error("VideoCapturer", "Start", "Error [{0}]", result);
                    throw new SytaLiaException(ErrorCode.CameraFailed);
                }
            }
        }

        public void Stop()
        {
            if (this.nativeCapturer != null)
            {
                // Stop failures are only logged as warnings, never thrown.
                int result = this.nativeCapturer.StopCapturer();
                if (result != 0)
                {
                    Logger.Warn("VideoCapturer", "Stop", "Error [{0}]", result);
                }
            }
        }

        public void Destroy()
        {
            if (this.nativeCapturer != null)
            {
                this.nativeCapturer.DestroyCapturer();
                // Clearing the reference makes later Start, Stop and Destroy calls do nothing
                // until Init creates a new native capturer.
                this.nativeCapturer = null;
            }
        }

        public VideoCaptureSettings GetCaptureSettings()
        {
            // Reports the selected format as it is and always asks for mirrored local rendering.
            return (new VideoCaptureSettings()
            {
                PixelFormat = selectedFormat.PixelFormat,
                Fps = selectedFormat.Fps,
                Height = selectedFormat.Height,
                Width =  selectedFormat.Width,
                MirrorOnLocalRender = true
            });
        }

        #endregion

        #region private methods

        /// <summary>
        /// Re-enumerates all devices and returns the API of the first one whose id equals the given
        /// id. No match raises PublisherCannotAccessCamera.
        /// </summary>
        private NativeAPI GetNativeAPI(string deviceId)
        {
            IList<Tuple<NativeAPI, VideoDevice>> devicesByAPI = NativeCapturerDeviceEnumerator.EnumerateDevicesByAPI();
            foreach (Tuple<NativeAPI, VideoDevice> nativeApiByDevice in devicesByAPI)
            {
                if (nativeApiByDevice.Item2.Id.Equals(deviceId))
                {
                    return nativeApiByDevice.Item1;
                }
            }
            throw new SytaLiaException(ErrorCode.PublisherCannotAccessCamera);
        }

        #endregion

        #region Idisposable
        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Logger.Info("VideoCapturer", "Dispose", "Disposing [{0}]", disposing);
                disposedValue = true;
                try
                {
                    // Destroys the native capturer before freeing the delegate handle it was
                    // given.
                    if (nativeCapturer != null)
                    {
                        nativeCapturer.DestroyCapturer();
                        nativeCapturer = null;
                    }
                    gch.Free();
                }
                catch (Exception e)
                {
                    Logger.Info("VideoCapturer", "Dispose", "Error: {0}", e.ToString());
                }
            }
        }
        // This code added to correctly implement the disposable pattern.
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
        #endregion
    }
}
