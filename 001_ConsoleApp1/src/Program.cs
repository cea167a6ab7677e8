/*
 * Keeps one executable running. Main first resolves the executable's path and a dated log file,
 * then exits if more than one process named telveza is running or if the executable is missing.
 * After that it checks every 30 seconds and starts the executable whenever no process with its
 * file name is running. Log appends timestamped lines and ignores any errors. The watchdog kills
 * itself when the Windows session ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace ConsoleApp1
{
    internal class Program
    {

        static string _appPath;
        static string _processName;
        static string _logPath;

        static void Main(string[] args)
        {
            // The date is fixed at startup, so a watchdog that runs past midnight keeps writing to
            // the first day's file.
            _logPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "AlrorixInc",
                "Alrorix 360",
                $"{DateTime.Now:yyyy_MM_dd}_watchdog.log"
                );

            _appPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alrorix360.exe");
            // The fallback path is rooted but has no drive letter, so it resolves against the
            // current drive.
            if (!File.Exists(_appPath))
                _appPath = "\\Program Files\\Alrorix 360\\alrorix360.exe";
            // Lookup by process name needs the file name without ".exe", for example "alrorix360".
            _processName = Path.GetFileNameWithoutExtension(_appPath);

            //validate logfile folder existence.
            if(!Directory.Exists(Path.GetDirectoryName(_logPath)))
                Directory.CreateDirectory(Path.GetDirectoryName(_logPath));

            //check if another watchdog is already running
            if (GetProcessCount("telveza") > 1)
            {
                Log("Watchdog already running. Exiting.");
                return;
            }

            //check if app exists, if not, cancel execution.
            if (!File.Exists(_appPath))
            {
                Log($"App not found at {_appPath}. Exiting.");
                return;
            }

            //Shut down the watchdog when session ends.
            SystemEvents.SessionEnding += (sender, e) =>
            {
                Process.GetCurrentProcess().Kill();
            };

            Log($"App Watchdog starting. Process:{_processName}, AppPath:{_appPath}");

            while (true)
            {
                //check process exists and launch if not.
                if (GetProcessCount(_processName) == 0)
                {
                    LaunchApp();
                }

                //sleep for 30 seconds
                Thread.Sleep(TimeSpan.FromSeconds(30));
            }
        }

        private static void Log(string message)
        {
            try
            {
                // Any I/O failure, such as a locked file, is ignored so that logging never stops
                // the polling loop.
                File.AppendAllLines(_logPath, new[] { $"{DateTime.Now:s} {message}" });
            }
            catch { /*best effort*/ }
        }

        private static int GetProcessCount(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            var count = processes.Length;
            // The count is read before the Process objects are disposed, which frees their handles
            // without affecting the processes.
            processes.ToList().ForEach(p => p.Dispose());
            return count;
        }

        private static void LaunchApp()
        {
            try
            {
                Log("Lauching App");
                // Start returns without waiting, and if the app later exits, the next 30-second
                // poll launches it again.
                Process.Start(_appPath);
            }
            catch (Exception ex)
            {
                //app launch failure. just log and proceed.
                Log($"Failed to launch {_appPath}: {ex.Message}");
            }
        }
    }
}
