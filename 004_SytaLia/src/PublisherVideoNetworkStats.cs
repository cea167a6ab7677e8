/*
 * Same layout as the audio stats entry without audio_level. The id pointers still need a separate
 * marshaling step to become strings.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct PublisherVideoNetworkStats
    {
        public IntPtr connection_id;
        public IntPtr subscriber_id;
        public Int64 packets_lost;
        public Int64 packets_sent;
        public Int64 bytes_sent;
        public double timestamp;
        public double start_time;
    }
}
