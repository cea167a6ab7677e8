/*
 * Wraps a native audio transformer handle. The handle is created either as a built-in transformer
 * configured by a properties string, or as a custom one that forwards audio to managed code. For
 * the custom kind, the constructor gives native code a static callback plus a GCHandle to the
 * ICustomAudioTransformer as user data. AudioTransformCallbacks resolves that handle on each
 * invocation and calls Transform with the AudioData. Disposal deletes the native transformer once.
 */
using System;
using System.Runtime.InteropServices;


namespace SytaLia
{
    public class AudioTransformer : IDisposable
    {
        #region Private Variables
        /// <summary>
        /// Kept in a field so the delegate marshalled to native code stays reachable for as long as
        /// this object lives.
        /// </summary>
        private on_publisher_audio_data_transform_delegate transformDelegate;
        private IntPtr userData = System.IntPtr.Zero;
        private ICustomAudioTransformer callback;
        private MediaTransformerType type;
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;
        #endregion

        #region Internal Properties
        internal IntPtr c_transformer { get; set; }
        #endregion

        #region Public Functions
        public AudioTransformer(string name, string properties)
        {
            type = MediaTransformerType.Vonage;
            transformDelegate = null;
            callback = null;
            userData = System.IntPtr.Zero;

            // Built-in kind: there is no managed callback and the user data is zero, so only the
            // name and the properties string configure the native transformer.
            c_transformer = NativeMethods.otc_audio_transformer_create(type, name, properties, transformDelegate, userData);
        }

        public AudioTransformer(string name, ICustomAudioTransformer transformer)
        {
            type = MediaTransformerType.Custom;
            transformDelegate = AudioTransformCallbacks.AudioTransformOnTransform;
            callback = transformer;
            // The GCHandle keeps the transformer object alive, so native code can pass this
            // pointer back on each callback and still reach it.
            userData = IntPtrHelper.ToIntPtr(transformer);
            c_transformer = NativeMethods.otc_audio_transformer_create(type, name, "", transformDelegate, userData);
        }

#endregion


        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Set first so any later call returns at once, even if the native delete below
                // throws.
                disposedValue = true;
                try
                {
                    if (c_transformer != System.IntPtr.Zero)
                    {
                        NativeMethods.otc_audio_transformer_delete(c_transformer);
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
        ~AudioTransformer()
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

        #region PInvoke

        static class NativeMethods
        {
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern IntPtr otc_audio_transformer_create(MediaTransformerType type, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string properties, on_publisher_audio_data_transform_delegate transformer, IntPtr userData);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern int otc_audio_transformer_delete(IntPtr audio_transformer);
        }
        #endregion
    }

    internal static class AudioTransformCallbacks
    {
        #region Callbacks
        internal static void AudioTransformOnTransform(IntPtr userData, AudioData audioData)
        {
            // Turns the user-data pointer from the custom constructor back into the transformer. A
            // target of another type yields null, and the audio is then ignored.
            ICustomAudioTransformer callback = IntPtrHelper.FromIntPtr<ICustomAudioTransformer>(userData);
            if (callback == null)
            {
                return;
            }
            callback.Transform(audioData);
        }
        #endregion
    }
}
