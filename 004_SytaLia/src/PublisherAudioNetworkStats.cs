/*
 * One publisher-side audio stats entry. The two ids are raw pointers, so turning them into strings
 * needs a separate marshaling step.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct PublisherAudioNetworkStats
    {
        public IntPtr connection_id;
        public IntPtr subscriber_id;
        public Int64 packets_lost;
        public Int64 packets_sent;
        public Int64 bytes_sent;
        public float audio_level;
        public double timestamp;
        public double start_time;
    }
}
