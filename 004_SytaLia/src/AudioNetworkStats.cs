/*
 * Sequential snapshot of receive-side audio counters, an audio level and a timestamp, laid out to
 * match native memory.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct AudioNetworkStats
    {
        public UInt64 packets_lost;
        public UInt64 packets_received;
        public UInt64 bytes_received;
        public float audio_level;
        public double timestamp;
    }
}
