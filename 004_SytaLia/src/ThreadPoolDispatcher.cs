using System;

namespace SytaLia
{
    public class ThreadPoolDispatcher : IDispatcher
    {
        public void DispatchEvent(object sender, EventHandler handler)
        {
            if (handler != null)
            {
                try
                {
                    // BeginInvoke only works on a delegate with a single target, so each
                    // subscriber is invoked on its own. The EndInvoke callback ends the async
                    // call, and an exception thrown by the handler surfaces there on the pool
                    // thread, outside this catch.
                    foreach (EventHandler target in handler.GetInvocationList())
                        target.BeginInvoke(sender, EventArgs.Empty, (ar) => { target.EndInvoke(ar); }, null);
                }
                catch (Exception e)
                {
                    SytaLia.Logger.Warn("ThreadPoolDispatcher", "DispatchEvent", "Error excuting job: {0}", new object[] { e.ToString() });
                }
            }
        }

        public void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                try
                {
                    foreach (EventHandler<T> target in handler.GetInvocationList())
                        target.BeginInvoke(sender, args, (ar) => { target.EndInvoke(ar); }, null);
                }
                catch (Exception e)
                {
                    SytaLia.Logger.Warn("ThreadPoolDispatcher", "DispatchEvent", "Error excuting typed job: {0}", new object[] { e.ToString() });
                }
            }
        }
    }
}
