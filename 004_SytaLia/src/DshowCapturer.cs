/*
 * Wraps a native capture library so the program can list video devices and their formats, choose
 * one, and pass captured frames to a consumer. The constructor picks the first device and its
 * first format, and keeps the frame callback delegate in a GCHandle. Init then creates the native
 * capturer with that delegate, and Start and Stop drive it with the index of the chosen format.
 * SelectDevice owns a native format enumerator in a field that EnumerateFormats and Start both
 * read, so a device must be selected before its formats are listed. Dispose releases the capturer,
 * the handle and the enumerator; Destroy can release the capturer earlier.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace SytaLia
{
    internal class DshowCapturer : IVideoCapturer, IDisposable
    {
        public class Device
        {
            /// <summary>
            /// Position of the device in the enumerator that listed it; that enumerator is deleted
            /// as soon as the listing ends.
            /// </summary>
            internal int index;
            public string Name { get; internal set; }
            public string Id { get; internal set; }
        }
        public class CapturerFormat
        {
            /// <summary>
            /// Position in the format enumerator that was current when this format was listed;
            /// Start passes it to native code, so it only has meaning for that device's enumerator.
            /// </summary>
            internal int index;
            public int Width { get; internal set; }
            public int Height { get; internal set; }
            public int Fps { get; internal set; }

            public PixelFormat Format { get; internal set; }
        }
        /// <summary>
        /// Cdecl bindings to the DshowCapturer library; each IntPtr they return is released through
        /// the matching delete entry point.
        /// </summary>
        private class NativeMethods
        {
			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_device_enumerator_new")]
			public static extern IntPtr dshow_capturer_device_enumerator_new();

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_device_enumerator_number_of_devices")]
			public static extern int dshow_capturer_device_enumerator_number_of_devices(IntPtr cap_enum);

			/// <summary>
			/// Marshal.PtrToStringAnsi copies the native ANSI text into a managed string and yields
			/// null for a null pointer; the native buffer is not freed here.
			/// </summary>
			public static string dshow_capturer_device_enumerator_get_device_id(IntPtr cap_enum, int device)
			{
				return Marshal.PtrToStringAnsi(internal_dshow_capturer_device_enumerator_get_device_id(cap_enum, device));
			}

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_device_enumerator_get_device_id")]
			public static extern IntPtr internal_dshow_capturer_device_enumerator_get_device_id(IntPtr cap_enum, int device);

			public static string dshow_capturer_device_enumerator_get_device_name(IntPtr cap_enum, int device)
			{
				return Marshal.PtrToStringAnsi(internal_dshow_capturer_device_enumerator_get_device_name(cap_enum, device));
			}

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_device_enumerator_get_device_name")]
			public static extern IntPtr internal_dshow_capturer_device_enumerator_get_device_name(IntPtr cap_enum, int device);

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_device_enumerator_delete")]
			public static extern int dshow_capturer_device_enumerator_delete(IntPtr cap_enum);



			/// <summary>
			/// With BestFitMapping off and ThrowOnUnmappableChar on, a device id holding characters
			/// that have no ANSI mapping throws ArgumentException instead of being silently
			/// altered.
			/// </summary>
			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true, EntryPoint = "dshow_capturer_format_enumerator_new")]
			public static extern IntPtr dshow_capturer_format_enumerator_new([In][MarshalAs(UnmanagedType.LPStr)] string device_id);

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_format_enumerator_delete")]
			public static extern int dshow_capturer_format_enumerator_delete(IntPtr format_enum);

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_format_enumerator_number_of_formats")]
			public static extern int dshow_capturer_format_enumerator_number_of_formats(IntPtr format_enum);

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_format_enumerator_get_format")]
			public static extern int dshow_capturer_format_enumerator_get_format(IntPtr format_enum, int index, ref dshow_capturer_format output);

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_format_enumerator_get_best_format")]
			public static extern int dshow_capturer_format_enumerator_get_best_format(IntPtr format_enum, ref dshow_capturer_format desired);



			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true, EntryPoint = "dshow_capturer_new")]
			public static extern IntPtr dshow_capturer_new([In][MarshalAs(UnmanagedType.LPStr)] string capturer_id, dshow_capturer_cb_on_frame framecallback);

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_start")]
			public static extern int dshow_capturer_start(IntPtr capturer, IntPtr format_enum, int format_index);

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_stop")]
			public static extern int dshow_capturer_stop(IntPtr capturer);

			[DllImport("DshowCapturer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dshow_capturer_delete")]
			public static extern int dshow_capturer_delete(IntPtr capturer);
        };

        /// <summary>
        /// Creates a temporary native device enumerator, copies each device's name and id into
        /// managed objects, and then deletes it; with zero devices the list is empty.
        /// </summary>
        public List<Device> EnumerateDevices()
        {
            List<Device> result = new List<Device>();

			IntPtr device_enumerator = NativeMethods.dshow_capturer_device_enumerator_new();

			int nDevices = NativeMethods.dshow_capturer_device_enumerator_number_of_devices(device_enumerator);

			for (int i = 0; i < nDevices; i++)
			{
				Device device = new Device();
				device.index = i;

				device.Name = NativeMethods.dshow_capturer_device_enumerator_get_device_name(device_enumerator, i);
				device.Id = NativeMethods.dshow_capturer_device_enumerator_get_device_id(device_enumerator, i);

				result.Add(device);
			}

			// The enumerator is deleted only after the loop, and the names and ids are already
			// managed copies by then, so they outlive it.
			NativeMethods.dshow_capturer_device_enumerator_delete(device_enumerator);

            return result;
        }

        /// <summary>
        /// Reads from the enumerator that SelectDevice created, so a device has to be selected
        /// first; each native format is copied into a fresh struct, and its pixel_format int is
        /// cast to PixelFormat.
        /// </summary>
        public List<CapturerFormat> EnumerateFormats()
        {
            List<CapturerFormat> result = new List<CapturerFormat>();

			int nFormats = NativeMethods.dshow_capturer_format_enumerator_number_of_formats(formatEnumerator);

			for (int i = 0; i < nFormats; i++)
			{
				CapturerFormat format = new CapturerFormat();

			    // A new zeroed struct on each pass, so no values carry over from the previous
			    // format.
			    dshow_capturer_format cnative = new dshow_capturer_format();
                NativeMethods.dshow_capturer_format_enumerator_get_format(formatEnumerator, i, ref cnative);

				format.index = i;
				format.Width = cnative.width;
				format.Height = cnative.height;
				format.Fps = cnative.fps;
				format.Format = (PixelFormat)cnative.pixel_format;

				result.Add(format);
			}

            return result;
        }

        /// <summary>
        /// Replaces the format enumerator with one for this device and defaults to its first
        /// format; if the device reports no formats, formats[0] throws ArgumentOutOfRangeException.
        /// </summary>
        public void SelectDevice(Device device)
        {
            this.deviceId = device.Id;

            // The old native enumerator is deleted before the field is overwritten, so switching
            // devices does not leave it behind.
            if (this.formatEnumerator != IntPtr.Zero)
            {
				NativeMethods.dshow_capturer_format_enumerator_delete(this.formatEnumerator);
				this.formatEnumerator = IntPtr.Zero;
            }

			this.formatEnumerator = NativeMethods.dshow_capturer_format_enumerator_new(this.deviceId);

            List<CapturerFormat> formats = this.EnumerateFormats();
            this.SelectFormat(formats[0]);
        }

        public void SelectFormat(CapturerFormat format)
        {
            this.selectedFormat = format;
        }

        /// <summary>
        /// Throws when there are no devices; otherwise the object ends with a device and a format
        /// chosen, but with no native capturer until Init runs.
        /// </summary>
        public DshowCapturer()
        {
            List<Device> devices = this.EnumerateDevices();
            if (devices.Count < 1)
            {
                throw new Exception("Not available devices for capturing");
            }
            // select first device
            this.SelectDevice(devices[0]);

            // This lists the same enumerator again, so it selects the same first format that
            // SelectDevice already chose.
            List<CapturerFormat> formats = this.EnumerateFormats();
            // select format
            this.SelectFormat(formats[0]);

            // The GCHandle keeps the delegate reachable, so the garbage collector cannot reclaim
            // it while native code holds its pointer; Init reads it back through Target.
            this.gch = GCHandle.Alloc(new dshow_capturer_cb_on_frame(this.onFrame));
        }

        /// <summary>
        /// Native code calls this for each frame. It wraps the pointer, passes the frame to the
        /// consumer if Init has set one, and disposes the wrapper once Consume returns, so a
        /// consumer that keeps otFrame keeps a disposed object.
        /// </summary>
        private void onFrame(IntPtr frame)
        {
            VideoFrame otFrame = new VideoFrame(frame, true);

            this.frameConsumer?.Consume(otFrame);

            otFrame.Dispose();
        }

        /// <summary>
        /// Call after construction: it creates the native capturer from the selected deviceId and
        /// the delegate held in gch, and Start, Stop and Destroy all act on that capturer.
        /// </summary>
        public void Init(IVideoFrameConsumer frameConsumer)
        {
            this.frameConsumer = frameConsumer;

			this.dshowCapturer = NativeMethods.dshow_capturer_new(this.deviceId, (dshow_capturer_cb_on_frame)this.gch.Target);
		}

        public void SetVideoContentHint(VideoContentHint contentHint)
        {
            // Before Init there is no consumer to forward the hint to.
            if (frameConsumer == null)
            {
                throw new InvalidOperationException(
                    "Content hint can only be set after constructing the Publisher and Capturer.");
            }
            frameConsumer.SetVideoContentHint(contentHint);
        }

        public VideoContentHint GetVideoContentHint()
        {
            // Before Init this falls back to VideoContentHint.NONE.
            return frameConsumer?.GetVideoContentHint() ?? VideoContentHint.NONE;
        }

        public void Start()
        {
            // The enumerator and the index go together so that native code can look up the format;
            // the index has to come from the current device's enumerator.
            NativeMethods.dshow_capturer_start(this.dshowCapturer, this.formatEnumerator, this.selectedFormat.index);
        }

        public void Stop()
        {
			NativeMethods.dshow_capturer_stop(this.dshowCapturer);
		}

        public void Destroy()
        {
			NativeMethods.dshow_capturer_delete(this.dshowCapturer);
			// Zeroing the pointer lets Dispose skip a second delete.
			this.dshowCapturer = IntPtr.Zero;
		}

        /// <summary>
        /// Reports the selected format's size, rate and pixel format; MirrorOnLocalRender is always
        /// true.
        /// </summary>
        public VideoCaptureSettings GetCaptureSettings()
        {
            return new VideoCaptureSettings()
            {
                PixelFormat = this.selectedFormat.Format,
                Fps = this.selectedFormat.Fps,
                Height = this.selectedFormat.Height,
                Width = this.selectedFormat.Width,
                MirrorOnLocalRender = true
            };
        }

        /// <summary>
        /// Native capturer created by Init; IntPtr.Zero before Init and after Destroy or Dispose.
        /// </summary>
        IntPtr dshowCapturer;
        string deviceId;
        /// <summary>
        /// Native format enumerator owned by this object for the selected device; SelectDevice
        /// replaces it and Dispose deletes it.
        /// </summary>
        IntPtr formatEnumerator;

        IVideoFrameConsumer frameConsumer;
        GCHandle gch;

        CapturerFormat selectedFormat;

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        ~DshowCapturer()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Runs from Dispose or from the finalizer; disposing is not checked, because every
        /// resource here is unmanaged. The capturer is deleted before the handle is freed, so the
        /// delegate stays alive while native code may still call it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
				if (this.dshowCapturer != IntPtr.Zero)
				{
					NativeMethods.dshow_capturer_delete(this.dshowCapturer);
					this.dshowCapturer = IntPtr.Zero;
				}
				if (this.gch.IsAllocated)
				{
					this.gch.Free();
				}

				if (this.formatEnumerator != IntPtr.Zero)
				{
					NativeMethods.dshow_capturer_format_enumerator_delete(this.formatEnumerator);
					this.formatEnumerator = IntPtr.Zero;
				}

				this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is skipped because cleanup has already run.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
