#region

using System;
using System.Runtime.InteropServices;
using System.Threading;

#endregion

namespace SytaLia
{
    ///<summary>
    /// The Context is the object which handles the configuration of the SDK within your .NET application 
    /// (or across all your .NET applications). You need to create a Context object prior to working with 
    /// other features of the SytaLia SDK. 
    /// 
	/// It's important to understand 2 things about this object:
	/// - It MUST be disposed when you are done with it. This means it will clean up after the SytaLia SDK when you
    ///   are finished working with it.
	/// - It supposed to be disposed only when your entire application is done.
	/// - Whenever a new context is created (without the previous one being disposed), SDK will clear non-disposed references
	///   to all current resources (including active sessions, streams, publishers etc.). This means that those resources will stop
	///   working properly, possibly without warning. Current SDK design expects application to provide single Context instance and
	///   keep is alive as long as SDK is needed.
	/// - IMPORTANT: Make sure you understand thread-affinity when creating the Session object, as all events and calls will be performed
	///              in the same thread as your session was created on. The exception is that the OnStreamReceived and OnSessionDropped
    ///              methods are always dispatched on the ThreadPool during publish-only connections.
    ///</summary>
    public class Context : IDisposable
    {
        internal const string DLLIMPORT = "sytalia";

        internal IDispatcher Dispatcher;
        
        /// <summary>
        /// Process-wide reference count on the native engine. Every Context constructor adds one,
        /// and only the first reference initialises the engine.
        /// </summary>
        internal static void AddOtkitReference()
        {
            // Interlocked keeps the count exact across threads. Only the call that moves it from 0
            // to 1 runs otc_init.
            if (Interlocked.Increment(ref otkitReferences) == 1)
            {
                Logger.Info("Context", "Context", "Initializing OTKIT");
                var ctx = new JVMContext();
                var error = NativeMethods.otc_init(ref ctx);
                // A nonzero code aborts construction with an exception.
                if (error != 0)
                {
                    throw new System.Exception("Error initializing OTKIT: " + error);
                }
            }
        }

        internal static void RemoveOtkitReference()
        {
            // Only the release that brings the count back to 0 tears the engine down. Failures are
            // logged, not thrown, because this runs from Dispose and from the finalizer.
            if (Interlocked.Decrement(ref otkitReferences) == 0)
            {
                Logger.Info("Context", "Context", "Destroying OTKIT");
                var error = NativeMethods.otc_destroy();
                if (error != 0)
                {
                    Logger.Error("Context", "Context", "Error destroying OTKIT: {0}", error);
                }
            }
        }

        internal static bool UseInternalLinkage { get; private set; } = false;

        internal static class NativeMethods
        {
            [DllImport("sytalia", EntryPoint = "otc_init", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_init(ref JVMContext ctx);

            [DllImport("sytalia", EntryPoint = "otc_destroy", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_destroy();

            [DllImport(DLLIMPORT, EntryPoint = "otc_get_revision", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_get_revision();
        }

        internal Uri AnvilAddress = new Uri("https://api.sytalia.com:443");
        private static int otkitReferences = 0;
        /// <summary>
        /// Backs the obsolete Instance property. It is built on first access, on whichever thread
        /// touches it first.
        /// </summary>
        static Lazy<Context> lazy = new Lazy<Context>(() => new Context());

        /// <summary>
        /// The Uri constructor throws on a malformed or relative string, so AnvilAddress stays
        /// unchanged in that case.
        /// </summary>
        internal void SetAPIRootUrl(string url) {
            this.AnvilAddress = new Uri(url);
        }

        /// <summary>
        /// Loads an optional assembly from the folder holding this library's own file. Any failure
        /// is only logged, so a missing file is not an error.
        /// </summary>
        internal void tryToLoadAssembly(string name)
        {
            try
            {
                var uri = new System.UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                var path = System.Uri.UnescapeDataString(uri.Path);
                var directory = System.IO.Path.GetDirectoryName(path);
                var assemblyName = System.Reflection.AssemblyName.GetAssemblyName(directory + "\\" + name);
                System.AppDomain.CurrentDomain.Load(assemblyName);
            }
            catch (System.Exception e)
            {
                Logger.Warn("Context.TryToLoadAssembly -> Failed to load assembly [{0}]. Error: {1}", name, e.Message);
            }
        }

        internal T instantiateClassIfAvailable<T>(string name) where T : class
        {
            // Searches every assembly loaded in the AppDomain by full type name and creates the
            // first match with its parameterless constructor. Returns null when no match is found.
            var assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                // Assemblies whose types cannot be read, and types whose constructor throws, are
                // skipped silently.
                try {
                var types = assembly.GetTypes();
                    foreach (var type in types)
                    {
                        if (type.FullName == name)
                        {
                            return (T) System.Activator.CreateInstance(type);
                        }
                    }
                }
                catch {}
            }

            return default(T);
        }
        
        private Context() 
        {
            Logger.Info("Context", "Context", "Creating singleton context");
            AddOtkitReference();
            // The optional assembly has to be loaded before the type search. Otherwise the WPF
            // dispatcher is not found and the thread pool one is used.
            tryToLoadAssembly("WPFVideoRenderer.dll");
            Dispatcher = instantiateClassIfAvailable<IDispatcher>("SytaLia.WPFDispatcher") ?? new ThreadPoolDispatcher();
        }

        /// <summary>
        /// Singleton instance of the context which you can use to do all interations. This will use [WPFDispatcher]
        /// as a default if the dll is available. If you wish to control this, use the overload(s) with specific
        /// dispatcher. IMPORTANT: This is deprecated as it always creates the context with a WPFDispatcher which
        /// may cause issues for WPF applications, everything that creates an Override
        /// IMPORTANT: You need to CALL THIS FROM THE MAIN THREAD or you will always get a [ThreadPoolDispatcher], FYI :)
        /// </summary>
        [Obsolete("This singleton constructor IS NOW DEPRECATED AND WILL BE REMOVED in the next version. Please use new Context(IDispatcher) instead. " +
                  "The equivalent of [Context.Instance], would be [new Context(new WPFDispatcher())]")]
        public static Context Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        /// <summary>
        /// Creates a context instance with the specified dispatcher. By default will use [ThreadPoolDispatcher] if no dispatcher
        /// is specified. Known dispatchers: [WPFDispatcher]
        /// </summary>
        /// <param name="dispatcher"></param>
        public Context(IDispatcher dispatcher = null)
        {
            // With no dispatcher given, events are raised on the thread pool.
            Dispatcher = dispatcher ?? new ThreadPoolDispatcher();
            Logger.Info("Context", "Context", "Creating context with dispatcher [{0}]", Dispatcher);
            AddOtkitReference();
        }
        
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                Logger.Info("Context", "Dispose", "Disposing: {0}", disposing);
                // Each context releases exactly one engine reference. The flag stops a second
                // Dispose from dropping the count early.
                this.disposedValue = true;
                try {
                }
                catch (Exception e) 
                {
                    Logger.Info("Context", "Dispose", "Error: {0}", e.ToString());
                }
                RemoveOtkitReference();
            }
        }

        ~Context()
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
    }
}
