/*
 * Wraps a native video transformer, created either as a built-in one from a name and properties
 * string, or as a custom one that calls back into an ICustomVideoTransformer. In the custom case
 * the native library receives a transform delegate plus userData that IntPtrHelper turns back into
 * the transformer object; each callback wraps the native frame in a VideoFrame without copying and
 * hands it to Transform. Dispose or the finalizer deletes the native transformer once and clears
 * the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    public class VideoTransformer : IDisposable
    {
        /// <summary>
        /// Held in a field so the delegate passed to native code stays reachable as long as this
        /// instance; it stays null for the built-in constructor.
        /// </summary>
        private on_publisher_video_frame_transform_delegate v = null;
        private on_get_models_path_delegate getModelsCallback = null;
        /// <summary>
        /// Built-in constructor: function pointer for the models-path callback. Custom constructor:
        /// the transformer object converted by IntPtrHelper.
        /// </summary>
        private IntPtr userData;
        private ICustomVideoTransformer callback = null;
        private bool disposedValue = false;
        private MediaTransformerType type;

        internal IntPtr c_transformer { get; set; }

        private IVideoTransformerNative otkit { get; set; } = new VideoTransformerNativeMethods();

        /// <summary>
        /// Creates a built-in transformer of type Vonage with no transform delegate; userData
        /// carries the models-path callback pointer instead.
        /// </summary>
        public VideoTransformer(string name, string properties)
        {
            type = MediaTransformerType.Vonage;
            getModelsCallback = VideoTransformCallbacks.SetModelsPath;
            userData = Marshal.GetFunctionPointerForDelegate(getModelsCallback);
            c_transformer = otkit.otc_video_transformer_create(type, name, properties, v, userData);
        }

        /// <summary>
        /// Passes an empty properties string and does not assign type, so type keeps the enum's
        /// default value.
        /// </summary>
        public VideoTransformer(string name, ICustomVideoTransformer transformer)
        {
            v = VideoTransformCallbacks.VideoTransformOnTransform;
            callback = transformer;
            userData = IntPtrHelper.ToIntPtr(transformer);
            c_transformer = otkit.otc_video_transformer_create(type, name, string.Empty, v, userData);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
                try
                {
                    // The handle is zeroed after deletion, so a later call skips the delete.
                    if (c_transformer != IntPtr.Zero)
                    {
                        otkit.otc_video_transformer_delete(c_transformer);
                        c_transformer = IntPtr.Zero;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info("Connection", "Dispose",
                    "Error: {0}",
                    new object[] { ex.ToString() });
                }
            }
        }
        ~VideoTransformer()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal static class VideoTransformCallbacks
        {
            /// <summary>
            /// Returns quietly when userData does not resolve to a transformer. The frame is
            /// wrapped with copy false, so the wrapper never deletes it.
            /// </summary>
            internal static void VideoTransformOnTransform(IntPtr userData, IntPtr frame)
            {
                ICustomVideoTransformer transformer = IntPtrHelper.FromIntPtr<ICustomVideoTransformer>(userData);
                if (transformer == null)
                    return;

                var videoFrame = new VideoFrame(frame, copy: false);
                transformer.Transform(videoFrame);
            }

            public static string SetModelsPath(IntPtr userData, string fileNamePtr, string fileExtensionPtr)
            {
                // userData is ignored; for example "model" and "bin" resolve to the application
                // base directory, then Resources, then model.bin.
                return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", fileNamePtr + "." + fileExtensionPtr);
            }
        }
    }
}
