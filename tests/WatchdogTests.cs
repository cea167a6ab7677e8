/*
 * Runs a watchdog executable under mono in a fresh temporary folder and observes it from outside,
 * through the apps it starts and the dated log it writes. XDG_CONFIG_HOME points at that folder,
 * so the log lands inside it. App processes are matched by command line, so only those started
 * from this folder count. WaitFor polls these observations until a deadline, and Dispose deletes
 * the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public class WatchdogTests : IDisposable
    {
        static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder name.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "watchdog-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(folder, true);

        // Runs telveza.exe with mono in a folder of its own, the application-data folder pointed at it.
        (Process watchdog, string folder) Start(bool withApp)
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Bin, "telveza.exe"), Path.Combine(folder, "telveza.exe"));
            if (withApp)
                File.Copy(Path.Combine(Bin, "alrorix360.exe"), Path.Combine(folder, "alrorix360.exe"));
            var info = new ProcessStartInfo("mono", "telveza.exe") { WorkingDirectory = folder, UseShellExecute = false };
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = folder;
            return (Process.Start(info), folder);
        }

        static string ReadLog(string folder)
        {
            var dir = Path.Combine(folder, "AlrorixInc", "Alrorix 360");
            // The log file name carries today's date. A missing file reads as empty, so an
            // assertion on it fails instead of throwing.
            var file = Path.Combine(dir, $"{DateTime.Now:yyyy_MM_dd}_watchdog.log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// A process's cmdline starts with its executable path, which here lies in the test folder.
        /// Processes that exit or can't be read during the scan are skipped by the catch.
        /// </summary>
        static Process[] Apps(string folder) => Process.GetProcessesByName("alrorix360")
            .Where(p => { try { return File.ReadAllText($"/proc/{p.Id}/cmdline").StartsWith(folder); } catch { return false; } })
            .ToArray();

        static bool WaitFor(Func<bool> condition, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(200);
            }
            // One last check after the deadline counts a condition that became true during the
            // final sleep.
            return condition();
        }

        [Fact]
        public void StartsTheAppOnceAndAgainAfterItEnds()
        {
            var (watchdog, folder) = Start(withApp: true);
            try
            {
                Assert.True(WaitFor(() => Apps(folder).Length == 1, 20));
                Assert.Contains("App Watchdog starting. Process:alrorix360", ReadLog(folder));
                var first = Apps(folder)[0];
                // After a second there must still be one instance, so the watchdog doesn't launch
                // duplicates.
                Thread.Sleep(1000);
                Assert.Single(Apps(folder));
                first.Kill();
                // A new process id shows the app was started again after the kill.
                Assert.True(WaitFor(() => Apps(folder).Any(p => p.Id != first.Id), 40));
                Assert.Equal(2, ReadLog(folder).Split('\n').Count(l => l.Contains("Lauching App")));
            }
            finally
            {
                if (!watchdog.HasExited) watchdog.Kill();
                watchdog.WaitForExit();
                // Processes that have already ended throw InvalidOperationException and are
                // ignored.
                foreach (var app in Apps(folder)) try { app.Kill(); app.WaitForExit(); } catch (InvalidOperationException) { }
            }
        }

        [Fact]
        public void EndsWhenNoAppIsBesideIt()
        {
            var (watchdog, folder) = Start(withApp: false);
            // The watchdog must exit by itself within 20,000 ms when no app is beside it.
            Assert.True(watchdog.WaitForExit(20000));
            Assert.Contains("App not found at", ReadLog(folder));
        }
    }
}
