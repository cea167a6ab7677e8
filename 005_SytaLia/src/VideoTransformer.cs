/*
 * Wraps a native video transformer handle. The handle is built either as a built-in transformer
 * configured by a properties string, or as a custom one that calls back into managed code for each
 * frame. The built-in constructor passes a function pointer to SetModelsPath as user data, through
 * which native code can resolve model files under the application's Resources folder. The custom
 * constructor passes a static frame callback and a GCHandle to the ICustomVideoTransformer.
 * Disposal deletes the native transformer once.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;


namespace SytaLia
{
    public class VideoTransformer : IDisposable
    {
        #region Private Variables
        /// <summary>
        /// Both delegate fields keep what native code holds reachable for this object's lifetime.
        /// </summary>
        private on_publisher_video_frame_transform_delegate transformDelegate;
        private on_get_models_path_delegate getModelsCallback;
        private IntPtr userData = System.IntPtr.Zero;
        private ICustomVideoTransformer callback;
        private MediaTransformerType type;
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;
        #endregion

        #region Internal Properties
        internal IntPtr c_transformer { get; set; }
        #endregion

        #region Public Functions
        public VideoTransformer(string name, string properties)
        {
            type = MediaTransformerType.Vonage;
            transformDelegate = null;
            getModelsCallback = VideoTransformer.VideoTransformCallbacks.SetModelsPath;
            // The function pointer stays valid only while getModelsCallback is referenced, which
            // is why the delegate is stored in a field rather than a local.
            userData = Marshal.GetFunctionPointerForDelegate(getModelsCallback);

            c_transformer = NativeMethods.otc_video_transformer_create(type, name, properties, transformDelegate, userData);
        }

        public VideoTransformer(string name, ICustomVideoTransformer transformer)
        {
            transformDelegate = VideoTransformer.VideoTransformCallbacks.VideoTransformOnTransform;
            callback = transformer;
            // The GCHandle keeps the transformer alive, so the pointer native code passes back on
            // each frame still resolves.
            userData = IntPtrHelper.ToIntPtr(transformer);
            getModelsCallback = null;
            c_transformer = NativeMethods.otc_video_transformer_create(type, name, "", transformDelegate, userData);
        }
        #endregion

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Set first so later calls return at once, even when the native delete throws.
                disposedValue = true;
                try
                {
                    if (c_transformer != System.IntPtr.Zero)
                    {
                        NativeMethods.otc_video_transformer_delete(c_transformer);
                        c_transformer = System.IntPtr.Zero;
                    }
                }
                catch (Exception e)
                {
                    Logger.Info("Connection", "Dispose", "Error: {0}", e.ToString());

                }
            }
        }

        // This code added to correctly implement the disposable pattern.
        ~VideoTransformer()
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


        #region Static lib PInvoke methods
        static class NativeMethods
        {
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern IntPtr otc_video_transformer_create(MediaTransformerType type, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string properties, on_publisher_video_frame_transform_delegate transformer, IntPtr userData);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern int otc_video_transformer_delete(IntPtr video_transformer);
        }
        #endregion

        #region Delegates

        internal static class VideoTransformCallbacks
        {
            #region Callbacks
            internal static void VideoTransformOnTransform(IntPtr userData, IntPtr frame)
            {
                ICustomVideoTransformer callback = IntPtrHelper.FromIntPtr<ICustomVideoTransformer>(userData);
                if (callback == null)
                {
                    return;
                }
                // Wraps the native frame without copying it and without deleting it on dispose.
                // The frame belongs to native code, and the transformer receives a view of that
                // same frame.
                VideoFrame videoFrame = new VideoFrame(frame, false, false);
                callback.Transform(videoFrame);
            }

            /// <summary>
            /// Builds BaseDirectory/Resources/name.extension using the platform's directory
            /// separator; for example, the name model with extension bin gives
            /// BaseDirectory\Resources\model.bin on Windows. userData is not used.
            /// </summary>
            public static string SetModelsPath(IntPtr userData, [MarshalAs(UnmanagedType.LPStr)] string fileNamePtr, [MarshalAs(UnmanagedType.LPStr)] string fileExtensionPtr)
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", fileNamePtr + "." + fileExtensionPtr);
            }
            #endregion
        }
        #endregion
    }
}
