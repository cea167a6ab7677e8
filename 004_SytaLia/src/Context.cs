using System;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;

namespace SytaLia {
    /// <summary>
    /// <para>The Context class represents the SytaLia context
    /// within which your app runs.
    /// </para>
    /// 
    /// <para>
    /// Before using any other method or class in the library, you must instantiate
    /// the Context class.
    /// </para>
    /// </summary>
    public class Context : IDisposable {
        internal class NativeMethods : IContextNative {

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_init(IntPtr ctx);
            int IContextNative.otc_init(IntPtr param) {
                return otc_init(param);
            }
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            private static extern int otc_destroy();
            int IContextNative.otc_destroy() {
                return otc_destroy();
            }

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_get_revision();
            IntPtr IContextNative.otc_get_revision() {
                return otc_get_revision();
            }
        }
        IContextNative otkit { get; set; } = new NativeMethods();

        internal Uri AnvilAddress = new Uri("https://api.sytalia.com:443");

        internal void SetAPIRootUrl(string url) {
            // An invalid string throws UriFormatException and leaves the current address
            // unchanged.
            this.AnvilAddress = new Uri(url);
        }

        internal void tryToLoadAssembly(String name) {
            try {
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                // The path is this assembly's directory plus name. Failures such as a missing file
                // are only logged.
                var assemblyName = System.Reflection.AssemblyName.GetAssemblyName(
                    System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)) + "\\" + name
                );

                System.AppDomain.CurrentDomain.Load(assemblyName); 
            } catch (System.Exception e) {
                Logger.Warn("Context.TryToLoadAssembly -> Failed to load assembly [{0}]. Error: {1}", name, e.Message);
            }
        }

        /// <summary>
        /// Returns an instance of the first type with this full name across loaded assemblies, or
        /// null when nothing fits. Exceptions from GetTypes, the constructor or the cast to T are
        /// swallowed, so the rest of that assembly is skipped and the search goes on with the next
        /// one.
        /// </summary>
        internal T instantiateClassIfAvailable<T>(String name) where T : class {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies) {
                try {
                    var types = assembly.GetTypes();
                    foreach(var type in types) {
                        if(type.FullName == name) {
                            return (T)Activator.CreateInstance(type);
                        }
                    }
                } catch {
                }
            }
            return null;
        }

        private Context() {
            Logger.Info("Context", "Context", "Creating singleton context");

            // The assembly is loaded before the lookup below so the WPF dispatcher type is among
            // the searched assemblies if the file exists.
            tryToLoadAssembly("WPFVideoRenderer.dll");

            Dispatcher = instantiateClassIfAvailable < IDispatcher > ("SytaLia.WPFDispatcher");
            if (Dispatcher == null) {
                Dispatcher = new ThreadPoolDispatcher();
            }

            // avoid race here when we have multiple object instances
            if(Interlocked.Increment(ref OtcRefCount) == 1) {
                otkit.otc_init(IntPtr.Zero);
            }
        }

        /// <summary>
        /// This count is shared by every Context, including the singleton. otc_init runs only when
        /// it goes from 0 to 1, and otc_destroy only when it returns to 0. For example, with two
        /// contexts of which one is disposed, the count is 1 and the native runtime stays up.
        /// </summary>
        private static int OtcRefCount = 0;

        internal IDispatcher Dispatcher;
        [Obsolete("This singleton constructor IS NOW DEPRECATED AND WILL BE REMOVED in the next version. Please use new Context(IDispatcher) instead. The equivalent of [Context.Instance], would be [new Context(new WPFDispatcher())]")]
        public static Context Instance {
            get {
                return lazy.Value;
            }
        }
			
        /// <summary>
        /// Initializes a new instance of the Context class.
        /// </summary>
        ///
        /// <param name="dispatcher">
        /// The dispatcher used by this context. If <c>null</c>, a thread pool dispatcher is used.
        /// </param>
        public Context(IDispatcher dispatcher = null) {
            Dispatcher = dispatcher ?? new ThreadPoolDispatcher();
            Logger.Info("Context", "Context", "Creating context with dispatcher [{0}]", Dispatcher.GetType());
            // Interlocked when adding/subtracting to the ref count
            // we only want to initialize/destroy the native library once.
            if(Interlocked.Increment(ref OtcRefCount) == 1) {
                IntPtr initParams = IntPtr.Zero;
                otkit.otc_init(initParams);
            }
        }
       
        /// <summary>
        /// A singleton instance of the Context class.
        /// </summary>
        private static Lazy<Context> lazy =
            new Lazy<Context>(() => new Context());

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing) {
            if(!disposedValue) {
                Logger.Info("Context", "Dispose", "Disposing [{0}]", disposing);
                // The flag is set first so one instance decrements the count at most once,
                // whatever path reaches here again.
                disposedValue = true;
                try {
                    // On .Net lets make sure the lazy singleton is within a valid
                    // state so that if during a GC sweep Instance is called (from another object)
                    // death is prevented.
                    if(disposing && lazy.IsValueCreated && lazy.Value == this) {
                        // This runs only on an explicit Dispose of the singleton. The fresh Lazy
                        // builds a new context, which takes its own count reference, on the next
                        // Instance read.
                        lazy = new Lazy<Context>(() => new Context());
                    }

                    // avoid race here when we have multiple object instances
                    if(Interlocked.Decrement(ref OtcRefCount) == 0) {
                        otkit.otc_destroy();
                    }
                } catch(Exception e) {
                    Logger.Info("Context", "Dispose", "Error: {0}", e.ToString());
                }
            }
        }

        ~Context() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
