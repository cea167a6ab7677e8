using System;

namespace SytaLia
{
    /// <summary>
    /// Some environments will need the callbacks directly. Please be mindful if you choose this
    /// and block the main thread. Don't worry since this will never be the default solution, that is
    /// the thread pool is the fallback.
    ///
    /// You only need to use this if you want minimal latency when in the main thread.
    /// </summary>
    public class DirectDispatcher : IDispatcher
    {
        /// <summary>
        /// Runs the handler synchronously on the calling thread. A null handler does nothing.
        /// </summary>
        public void DispatchEvent(object sender, EventHandler handler)
        {
            try
            {
                // Exceptions are logged and swallowed, so they never reach the code raising the
                // event. A throwing subscriber still stops the later ones in the same delegate.
                handler?.Invoke(sender, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Logger.Warn("DirectDispatcher", "DispatchEvent", "Error excuting job: {0}", e.ToString());
            }
        }

        public void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
        {
            try
            {
                handler?.Invoke(sender, args);
            }
            catch (Exception e)
            {
                Logger.Warn("DirectDispatcher", "DispatchEvent", "Error excuting typed job: {0}", e.ToString());
            }
        }
    }
}
