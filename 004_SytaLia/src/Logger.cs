/*
 * Routes log lines from both the managed wrapper and the native library to one callback, filtered
 * by a maximum level. Enable stores the level, the timestamp flag and the callback in static
 * fields, then registers AddTimestampAndSend as the native callback and sets the native level;
 * Disable reverses this. Managed messages get level, class and method added before the shared
 * timestamp-and-send step, while native messages are only timestamped.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SytaLia
{
    public static class Logger
    {
        /// <summary>
        /// Smaller numbers are more severe; a message passes when its level is at or below the
        /// configured one.
        /// </summary>
        public enum Level : int
        {
            Error = 1,
            Warn = 2,
            Info = 3,
            Debug = 4
        }

        public delegate void LogCallback(String message);
        /// <summary>
        /// The Cdecl delegate type lets native code call back into managed code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NativeLogCallback(String message);

        /// <summary>
        /// Holding the delegate in an object referenced from a static field stops the garbage
        /// collector from reclaiming it while native code still holds its function pointer.
        /// </summary>
        private class NativeLogCallbackHolder
        {
            public NativeLogCallbackHolder() {
                Callback = new NativeLogCallback(AddTimestampAndSend);
            }

            public NativeLogCallback Callback { get; }
        }

        private static class NativeMethods
        {
            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void otc_log_set_logger_callback(NativeLogCallback callback);

            [DllImport("sytalia", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void otc_log_enable(int level);
        }

        private static Level level;
        private static bool addTimestamps;
        private static LogCallback callback;
        private static bool isEnabled = false;

        private static NativeLogCallbackHolder nativeLogCallbackHolder;

        /// <summary>
        /// Validation runs before any state changes, so an undefined level leaves the logger as it
        /// was. A null callback falls back to writing to the console.
        /// </summary>
        public static void Enable(Level level = Level.Debug, bool addTimestamps = true, LogCallback callback = null) {
            if (!Enum.IsDefined(typeof(Level), level)) {
                throw new ArgumentException("Invalid value for level", nameof(level));
            }

            Logger.level = level;
            Logger.addTimestamps = addTimestamps;
            Logger.callback = callback ?? DefaultLogCallback;
            isEnabled = true;

            nativeLogCallbackHolder = new NativeLogCallbackHolder();

            // The callback is registered before the level is enabled, so native logging starts
            // with a callback already set.
            NativeMethods.otc_log_set_logger_callback(nativeLogCallbackHolder.Callback);
            NativeMethods.otc_log_enable((int)level);
        }

        public static void Disable() {
            isEnabled = false;
            // Native logging is turned off with level 0 before the callback is cleared, so no
            // native message arrives while no callback is set.
            NativeMethods.otc_log_enable(0);
            NativeMethods.otc_log_set_logger_callback(null);
            nativeLogCallbackHolder = null;
        }

        /**
         * A log statement issued by the client library from a class (`className`)
         * and method `methodName`.
         *
         * @param className The name of the class calling this method (e.g. Publisher or Subscriber).
         * @param methodName The name of the method calling this method (e.g. startPublishing)
         *
         * @param message a format string containing the log entry, formatted with `args`.
         */
        internal static void Log(Level level, String className, String methodName, String message, params object[] args)
        {
            // Example: with the level configured as Info (3), Debug (4) messages are dropped and
            // Error, Warn and Info are kept; nothing passes while the logger is disabled.
            if (!isEnabled || level > Logger.level)
            {
                return;
            }
            if (message == null)
                message = "";

            // The message is a composite format string, so literal braces in it must be doubled,
            // and an unmatched brace throws FormatException.
            message = String.Format(message, args);
            // Example: a Warn from class Publisher and method start gives "[WARN] Publisher.start
            // - text".
            message = String.Format("[{0}] {1}.{2} - {3}", LevelToString(level), className, methodName, message);

            AddTimestampAndSend(message);
        }

        internal static void Debug(String className, String methodName, String message, params object[] args)
        {
            Log(Level.Debug, className, methodName, message, args);
        }

        internal static void Info(String className, String methodName, String message, params object[] args)
        {
            Log(Level.Info, className, methodName, message, args);
        }

        internal static void Warn(String className, String methodName, String message, params object[] args)
        {
            Log(Level.Warn, className, methodName, message, args);
        }

        internal static void Error(String className, String methodName, String message, params object[] args)
        {
            Log(Level.Error, className, methodName, message, args);
        }

        private static void AddTimestampAndSend(String message)
        {
            if (addTimestamps)
            {
                // Prefixes the local time as year/month/day hour:minute:second.milliseconds.
                message = String.Format("{0:yyyy/MM/dd HH:mm:ss.fff} {1}", DateTime.Now, message);
            }

            // Runs only after Enable has set callback, because Log checks isEnabled and only
            // Enable registers the native callback.
            callback(message);
        }

        private static void DefaultLogCallback(String message)
        {
            Console.WriteLine(message);
        }


        private static String LevelToString(Level level)
        {
            switch (level)
            {
                case Level.Error:
                    return "ERROR";
                case Level.Warn:
                    return "WARN";
                case Level.Info:
                    return "INFO";
                case Level.Debug:
                // Any undefined value prints as DEBUG.
                default:
                    return "DEBUG";
            }
        }
    }
}
