/*
 * Runs each dispatched handler in its own thread-pool task, so handlers may run at the same time
 * and in no fixed order. Exceptions are caught inside each task and logged as warnings, so they do
 * not surface to the caller.
 */
using System;
using System.Threading.Tasks;

namespace SytaLia
{
    // a dispatcher used for Unity games
    public class ThreadPoolDispatcher : IDispatcher
    {
        public void DispatchEvent(object sender, EventHandler handler)
        {
            if (handler != null)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The untyped handler receives null as its event argument, not an
                        // EventArgs instance.
                        handler(sender, null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(nameof(ThreadPoolDispatcher), nameof(DispatchEvent), "Error excuting job: {0}", ex.ToString());
                    }
                });
            }
        }

        public void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // sender and args are captured by the closure, so the handler gets the
                        // objects passed at dispatch time.
                        handler(sender, args);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(nameof(ThreadPoolDispatcher), nameof(DispatchEvent), "Error excuting typed job: {0}", ex.ToString());
                    }
                });
            }
        }
    }
}
