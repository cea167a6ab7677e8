/*
 * Wraps a native audio transformer handle, created either from a built-in named transformer with a
 * properties string or from a managed ICustomAudioTransformer paired with a static callback
 * delegate. Both constructors store the resulting handle in c_transformer, and disposal or
 * finalization deletes it once.
 */
using System;
using SytaLia;

namespace SytaLia {
    public class AudioTransformer : IDisposable {
        /// <summary>
        /// Holds the transform delegate given to the native create call, so it stays reachable for
        /// as long as this object does; it is null for the built-in kind.
        /// </summary>
        on_publisher_audio_data_transform_delegate a;

        IAudioTransformerNative otkit { get; set; } = new AudioTransformerNativeMethods();
        System.IntPtr userData;
        ICustomAudioTransformer callback;
        MediaTransformerType type;
        internal System.IntPtr c_transformer { get; set; }

        public AudioTransformer(string name, string properties) {
            type = MediaTransformerType.Vonage;
            a = null;
            callback = null;
            userData = IntPtr.Zero;
            c_transformer = otkit.otc_audio_transformer_create(type, name, properties, a, userData);
        }

        public AudioTransformer(string name, ICustomAudioTransformer transformer) {
            type = MediaTransformerType.Custom;

            // The API needs it to be a delegate
            a = new on_publisher_audio_data_transform_delegate(AudioTransformCallbacks.AudioTransformOnTransform);

            callback = transformer;
            // The custom transformer goes to native code as a pointer in userData, next to the
            // static callback, and is also kept in callback.
            userData = IntPtrHelper.ToIntPtr(transformer);
            c_transformer = otkit.otc_audio_transformer_create(type, name, "", a, userData);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                // The flag is set before the delete, so a delete that throws is only logged and is
                // not attempted again on a later Dispose or by the finalizer.
                disposedValue = true;
                try {
                    if (c_transformer != System.IntPtr.Zero) {
                        otkit.otc_audio_transformer_delete(c_transformer);
                        c_transformer = System.IntPtr.Zero;
                    }
                } catch (Exception ex) {
                    Logger.Info("Connection", "Dispose", "Error: {0}", ex.ToString());
                }
            }
        }

        ~AudioTransformer() {
            // Finalization takes the same path, so a transformer that is never disposed still has
            // its native handle deleted.
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
