/*
 * Runs event handlers synchronously on the calling thread, does nothing for a null handler, and
 * logs any exception a handler throws as a warning instead of letting it reach the caller.
 */
using System;

namespace SytaLia
{
    public class DirectDispatcher: IDispatcher
    {
        public void DispatchEvent(object sender, EventHandler handler)
        {
            try
            {
                if (handler != null)
                {
                    // For a multicast handler, an exception from one subscriber stops the later
                    // subscribers from running.
                    handler(sender, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                SytaLia.Logger.Warn("DirectDispatcher", "DispatchEvent", "Error excuting job: {0}", new object[] { e.ToString() });
            }
        }

        public void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
        {
            try
            {
                if (handler != null)
                {
                    handler(sender, args);
                }
            }
            catch (Exception e)
            {
                SytaLia.Logger.Warn("DirectDispatcher", "DispatchEvent", "Error excuting typed job: {0}", new object[] { e.ToString() });
            }
        }
    }
}
