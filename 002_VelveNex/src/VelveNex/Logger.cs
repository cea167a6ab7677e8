/*
 * Passes log text to the ExternalLogging delegate when one is set and drops it otherwise. Error
 * also writes the message of each exception in the inner-exception chain, and Debug writes only
 * while IsDebug is true.
 */
using System;

namespace VelveNex
{
    public static class Logger
    {
        public static bool IsDebug { get; set; }
        public static Action<string> ExternalLogging { get; set; }

        public static void Info(string message)
        {
            ExternalLogging?.Invoke(message);
        }

        public static void Error(String message, Exception exception)
        {
            Info(message);

            // Add inner exceptions
            while (exception.InnerException != null)
            {
                // For A wrapping B wrapping C, the loop writes A's and B's messages, and C's is
                // written after the loop.
                Info(exception.Message);
                exception = exception.InnerException;
            }

            // Exception exception property message
            Info(exception.Message);
        }


        internal static void Debug(string message)
        {
            if (IsDebug)
            {
                Info(message);
            }
        }
    }
}
