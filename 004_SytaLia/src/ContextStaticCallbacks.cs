/*
 * Writes each log message passed to it on its own line on the console.
 */
using System;

namespace SytaLia
{
    internal static class ContextStaticCallbacks
    {
        internal static void ContextOnLog(string message)
        {
            Console.WriteLine(message);
        }
    }
}
