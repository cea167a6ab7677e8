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
                    // BeginInvoke only works on a delegate with a single target; with several
                    // subscribers it throws, and that exception is only logged. The EndInvoke
                    // callback ends the async call, and an exception thrown by the handler
                    // surfaces there on the pool thread, outside this catch.
                    handler.BeginInvoke(sender, EventArgs.Empty, (ar) => { handler.EndInvoke(ar); }, null);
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
                    handler.BeginInvoke(sender, args, (ar) => { handler.EndInvoke(ar); }, null);
                }
                catch (Exception e)
                {
                    SytaLia.Logger.Warn("ThreadPoolDispatcher", "DispatchEvent", "Error excuting typed job: {0}", new object[] { e.ToString() });
                }
            }
        }
    }
}
