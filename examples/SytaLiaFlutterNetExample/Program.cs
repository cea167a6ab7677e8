/*
 * Plays the host side once. It builds a SytaLiaConfig, taking the token from the first argument if
 * there is one, and starts the session through the shared DorveVoProxy.Instance with both
 * callbacks. It waits up to five seconds for the Connected callback to set its event, then calls
 * the toggle methods in order, ends the session and disposes the proxy.
 */
using System;
using System.Threading;
using SytaLiaFlutterNet;

namespace SytaLiaFlutterNetExample
{
    // Plays the app host's part: it implements the two callback interfaces and drives DorveVoProxy.
    class Program
    {
        class Connected : ISessionConnectedCallback
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            public void Invoke()
            {
                Console.WriteLine("Host: session connected");
                Done.Set();
            }
        }

        class Error : ISessionErrorCallback
        {
            public void Invoke(int errorCode, string description) => Console.WriteLine($"Host: session error {errorCode}: {description}");
        }

        static void Main(string[] args)
        {
            var config = new SytaLiaConfig
            {
                ApiKey = "example-key",
                SessionId = "example-session",
                Token = args.Length > 0 ? args[0] : "example-token"
            };
            var connected = new Connected();
            var proxy = DorveVoProxy.Instance;
            proxy.InitSession(config, connected, new Error());
            // A timeout is only reported, so the toggles and EndSession still run even if the
            // session never connected.
            if (!connected.Done.WaitOne(5000))
                Console.WriteLine("Host: not connected");
            Thread.Sleep(500);
            Console.WriteLine("Host: audio off, video off, video on, next camera");
            proxy.ToggleAudio(false);
            proxy.ToggleVideo(false);
            proxy.ToggleVideo(true);
            proxy.ToggleCamera();
            Thread.Sleep(500);
            proxy.EndSession();
            Console.WriteLine("Host: session ended");
            proxy.Dispose();
        }
    }
}
