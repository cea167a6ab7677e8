/*
 * Turns the system's power mode notifications into this library's PowerStatus values. The
 * constructor attaches to the static SystemEvents.PowerModeChanged event, OnPowerModeChanged maps
 * each notification and raises PowerStatusChanged, and Dispose detaches again.
 */
using System;
using Microsoft.Win32;

namespace VelveNex
{
    /// <summary>
    /// Raises PowerStatusChanged from the system's power events until disposed.
    /// </summary>
    public class PowerManager : IDisposable
    {
        public event EventHandler<PowerStatus> PowerStatusChanged;

        public PowerManager()
        {
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    PowerStatusChanged?.Invoke(this, PowerStatus.Suspend);
                    break;
                case PowerModes.Resume:
                    PowerStatusChanged?.Invoke(this, PowerStatus.ResumeAutomatic);
                    break;
                case PowerModes.StatusChange:
                    PowerStatusChanged?.Invoke(this, PowerStatus.PowerStatusChange);
                    break;
            }
        }

        public void Dispose()
        {
            // The static event reaches this instance through the handler, so without this call the
            // handler stays attached and the object cannot be collected.
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        }
    }
}
