using System;
using System.Threading;
using System.Threading.Tasks;
using VelveNex;

namespace VelveNexExample
{
    // What an app does with VelveNex: registers (or reuses its config file), listens, and prints
    // status, tokens and messages. Lines on standard input: disconnect, unregister, connect, quit.
    //   VelveNexExample.exe [config file] [MCS host] [MCS port]
    class Program
    {
        const string AppId = "1:000000000000:web:0000000000000000";
        const string ProjectId = "velvenex-example";
        const string ApiKey = "example-api-key";

        static void Main(string[] args)
        {
            var configFile = args.Length > 0 ? args[0] : "config.json";
            var host = args.Length > 1 ? args[1] : "mtalk.google.com";
            var port = args.Length > 2 ? int.Parse(args[2]) : 5228;

            var listener = MCSListener.FromConfigFile(configFile);
            listener.AutoSaveConfig = true;
            listener.MCSListenerStatus += (s, message) => Console.WriteLine("Status: " + message);
            listener.GCMConnected += (s, token) => Console.WriteLine("GCM token: " + token);
            listener.FCMConnected += (s, token) => Console.WriteLine("FCM token: " + token);
            listener.MessageReceived += (s, message) => Console.WriteLine("Message: " + message);
            listener.Initialize(false);

            Func<Task> listen = () => Task.Run(() => listener.Listen(AppId, ProjectId, ApiKey, host, port));
            listen();
            for (var line = Console.ReadLine(); line != "quit"; line = Console.ReadLine())
            {
                if (line == null)
                    Thread.Sleep(Timeout.Infinite);
                else if (line == "disconnect")
                    listener.Disconnect();
                else if (line == "unregister")
                    listener.UnregisterCurrentSubscription();
                else if (line == "connect")
                    listen();
            }
            listener.Disconnect();
            // Under Mono a Read already under way on the listen thread does not end when Disconnect
            // disposes the stream, and Mono waits for that thread when Main returns.
            Environment.Exit(0);
        }
    }
}
